/*
 * Boost of type CrewGateDeferred that returns a localized deferred-grant message, looked up by the
 * key stored in deferredGrantMessage.
 */
using UnityEngine;





public class CrewGateDeferred : Boost
{
    public string deferredGrantMessage = "DeferredPurchaseCrewGate";

    public override BoostType boostType
    {
        get { return BoostType.CrewGateDeferred; }
    }

    public override string GetDeferredGrantMessage()
    {
        return SharedManagers.localizationManager.GetLocalizedString(deferredGrantMessage, null);
    }

    public override void Activate()
    {
    }
}
