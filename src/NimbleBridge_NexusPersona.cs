/*
 * A managed copy of a persona that the Nexus service reports, filled from UnmanagedNexusPersona.
 */
using SimpleJSON;

public class NimbleBridge_NexusPersona
{
    public string personaId;
    public string pidId;
    public string name;
    public string displayName;
    public string nickName;
    public string namespaceName;
    public bool isVisible;
    public NimbleBridge_Persona.Status status;
    public NimbleBridge_Persona.StatusReasonCodes statusReasonCode;
    public NimbleBridge_Persona.PrivacyLevel privacyLevel;
    public string dateCreated;
    public string lastAuthenticated;
    public JSONNode personaProperties;
}
