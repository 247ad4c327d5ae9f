/*
 * A persona as the Nexus native library passes it by value. The strings are copied by the marshaller;
 * personaProperties is JSON text that the receiver reads and then frees.
 */
using System;
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential)]
public struct UnmanagedNexusPersona
{
    public string personaId;
    public string pidId;
    public string name;
    public string displayName;
    public string nickName;
    public string namespaceName;
    [MarshalAs(UnmanagedType.I1)]
    public bool isVisible;
    public NimbleBridge_Persona.Status status;
    public NimbleBridge_Persona.StatusReasonCodes statusReasonCode;
    public NimbleBridge_Persona.PrivacyLevel privacyLevel;
    public string dateCreated;
    public string lastAuthenticated;
    public IntPtr personaProperties;
}
