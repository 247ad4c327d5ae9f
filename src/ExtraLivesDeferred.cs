/*
 * Boost that, on activation, adds as many lives as LifeManager.CalculateMaxLives returns, and
 * supplies a localized message for the deferred grant.
 */
using UnityEngine;





public class ExtraLivesDeferred : Boost
{
    public string deferredGrantMessage = "DeferredPurchaseExtraLives";

    public override BoostType boostType
    {
        get { return BoostType.ExtraLivesDeferred; }
    }

    public override string GetDeferredGrantMessage()
    {
        return SharedManagers.localizationManager.GetLocalizedString(deferredGrantMessage, null);
    }

    public override void Activate()
    {
        int maxExtraLives = LifeManager.CalculateMaxLives();
        LifeManager.instance.AddLives(maxExtraLives, float.NaN);
    }
}
