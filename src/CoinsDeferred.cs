/*
 * Boost that deposits coinsToAdd coins, one by default, into the shared coin manager on
 * activation, and gives a localized message for a deferred grant.
 */
using UnityEngine;





public class CoinsDeferred : Boost
{
    public long coinsToAdd = 1;
    public string deferredGrantMessage = "DeferredPurchaseCoins";

    public override BoostType boostType
    {
        get { return BoostType.CoinsDeferred; }
    }

    public override string GetDeferredGrantMessage()
    {
        return SharedManagers.localizationManager.GetLocalizedString(deferredGrantMessage, null);
    }

    public override void Activate()
    {
        SharedManagers.transactionDecider.coinManager.Deposit(coinsToAdd);
    }
}
