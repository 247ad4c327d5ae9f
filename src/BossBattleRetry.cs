/*
 * Boost that, when activated, changes the RainbowBall count in the persisted Boosts inventory by
 * RainbowBallAmount.
 */
using UnityEngine;





public class BossBattleRetry : Boost
{
    public int RainbowBallAmount;

    public override BoostType boostType
    {
        get { return BoostType.BossBattleRetry; }
    }

    public override void Activate()
    {
        PersistedDataManager.instance.ModifyInventoryItemCount("Boosts", BoostType.RainbowBall.ToString(), RainbowBallAmount);
    }
}
