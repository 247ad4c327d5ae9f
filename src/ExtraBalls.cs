/*
 * Boost that adds amountToAdd balls, three by default, both to the board's ball count and, one
 * increment at a time, to the primary shooter's remaining balls.
 */
using UnityEngine;





public class ExtraBalls : Boost
{
    public int amountToAdd = 3;

    public override BoostType boostType
    {
        get { return BoostType.ExtraBalls; }
    }

    public override void Activate()
    {
        Managers.boardManager.AlterBallCount(amountToAdd);

        Shooter shooter = Managers.objectRegistry.primaryShooter;
        for (int i = 0; i < amountToAdd; i++)
        {
            shooter.IncrementRemainingBalls();
        }
    }

    public override bool CanActivate()
    {
        return PersistedDataManager.instance.GetExtraBallBoostEnabled();
    }
}
