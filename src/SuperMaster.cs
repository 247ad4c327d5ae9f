/*
 * Switches on super master mode in the master powers manager on activation.
 */
using UnityEngine;

public class SuperMaster : Boost
{
	public override BoostType boostType { get { return BoostType.SuperMaster; } }

	public override void Activate()
	{
        Managers.masterPowersManager.SetSuperMasterEnabled(true);
	}
}
