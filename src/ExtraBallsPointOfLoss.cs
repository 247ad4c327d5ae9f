/*
 * Boost that adds ballsToAdd balls to both the board's ball count and the primary shooter's
 * remaining balls, and supplies a localized deferred-grant message.
 */
using UnityEngine;





public class ExtraBallsPointOfLoss : Boost
{
    public int ballsToAdd = 3;
    public string deferredGrantMessage = "DeferredPurchaseMoreBalls";

    public override BoostType boostType
    {
        get { return BoostType.ExtraBallsPointOfLoss; }
    }

    public override string GetDeferredGrantMessage()
    {
        return SharedManagers.localizationManager.GetLocalizedString(deferredGrantMessage, null);
    }

    public override void Activate()
    {
        Managers.boardManager.AlterBallCount(ballsToAdd);

        Shooter shooter = Managers.objectRegistry.primaryShooter;
        for (int i = 0; i < ballsToAdd; i++)
        {
            shooter.IncrementRemainingBalls();
        }
    }

    /// <summary>
    /// Activation is allowed only when the persisted extra-ball setting is enabled.
    /// </summary>
    public override bool CanActivate()
    {
        return PersistedDataManager.instance.GetExtraBallBoostEnabled();
    }
}
