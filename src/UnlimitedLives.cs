/*
 * Activates itself from inventory changes. Start subscribes to them, and when a change of this
 * type leaves a positive count, the handler activates the boost unless the persisted
 * unlimited-lives flag is already set. Activate sets that flag, so later events do not activate it
 * again.
 */
using UnityEngine;

public class UnlimitedLives : Boost
{
    public override Boost.BoostType boostType { get { return BoostType.UnlimitedLives; } }

    protected override void Start()
    {
        base.Start();
        SharedManagers.boostManager.OnBoostInventoryChanged += OnBoostInventoryChanged;
    }

    private void OnBoostInventoryChanged(Boost.BoostType type)
    {
        if (type != Boost.BoostType.UnlimitedLives)
        {
            return;
        }

        int numUnlimitedLivesBoosts = BoostManager.GetBoostInventoryCount(Boost.BoostType.UnlimitedLives);
        if (numUnlimitedLivesBoosts > 0 && !PersistedDataManager.instance.GetUnlimitedLivesActive())
        {
            SharedManagers.boostManager.ActivateBoost(Boost.BoostType.UnlimitedLives);
        }
    }

    public override void Activate()
    {
        PersistedDataManager.instance.SetUnlimitedLivesActive(true);
    }
}
