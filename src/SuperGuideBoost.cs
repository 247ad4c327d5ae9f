/*
 * Lends the BJORN master power for numberOfTurns finished shots. Activate starts the power with
 * that turn count, and each OnShotFinished lowers both the power's count and the boost's own
 * counter. The handler unsubscribes when the counter reaches zero, and Deactivate sets the power's
 * turns to zero.
 */
using UnityEngine;

public class SuperGuideBoost : Boost
{
    public int numberOfTurns;

    private bool _activated;
    private int _turnsRemaining;
    
    public override BoostType boostType { get { return BoostType.SuperGuide; } }

	public override void Activate()
	{
        _activated = true;
        // Example: with numberOfTurns 3, the third counted shot brings this to zero and removes
        // the handler.
        _turnsRemaining = numberOfTurns;
		MasterPower bjornMasterPower = Managers.masterPowersManager.GetMasterPower( MasterPowersManager.MasterPowerID.BJORN );
		bjornMasterPower.ActivatePower(null, null);
		bjornMasterPower.SetTurnsLeft(numberOfTurns);
		bjornMasterPower.OnShotSetup();
        Managers.boardManager.OnShotFinished += OnShotFinished;
	}

	void OnShotFinished( Ball ball, bool ballInBucket, bool coinFlipShot )
	{
        // Shots during a lightning strike count against neither the power's turns nor this
        // counter.
        if (SharedManagers.boostManager.IsLightningStrikeActive())
        {
            // Turn count wasn't counted down in ball updated, don't count down here either
            return;
        }

        MasterPower bjornMasterPower = Managers.masterPowersManager.GetMasterPower( MasterPowersManager.MasterPowerID.BJORN );
        int newNumTurnsLeft = bjornMasterPower.GetNumberOfTurnsLeftActive() - 1;
        bjornMasterPower.SetTurnsLeft( newNumTurnsLeft );
        // Called after each SetTurnsLeft so the power picks up the new count.
        bjornMasterPower.OnShotSetup();

        _turnsRemaining--;
        if (_turnsRemaining == 0)
        {
            Managers.boardManager.OnShotFinished -= OnShotFinished;
            _activated = false;
        }
    }
	
	/// <summary>
	/// Blocked while any of the five listed master powers is active, BJORN itself included.
	/// </summary>
	public override bool CanActivate()
	{
        // can't use while bjorn, fnord, sonic scream, superslime or shotgun are active
		return !(Managers.masterPowersManager.IsActive( MasterPowersManager.MasterPowerID.BJORN ) ||
                Managers.masterPowersManager.IsActive( MasterPowersManager.MasterPowerID.GOOD_FNORD ) ||
                Managers.masterPowersManager.IsActive( MasterPowersManager.MasterPowerID.SONIC_SCREAM ) ||
                Managers.masterPowersManager.IsActive( MasterPowersManager.MasterPowerID.SUPER_SLIME ) ||
                Managers.masterPowersManager.IsActive( MasterPowersManager.MasterPowerID.SHOTGUN ));
	}
	
	public override void Deactivate()
	{
        _activated = false;
		MasterPower bjornMasterPower = Managers.masterPowersManager.GetMasterPower( MasterPowersManager.MasterPowerID.BJORN );
		bjornMasterPower.SetTurnsLeft(0);
		bjornMasterPower.OnShotSetup();
		Managers.boardManager.OnShotFinished -= OnShotFinished;
	}
	
	public override bool CanDeactivate()
	{
        // using it for numberOfTurns turns is not deactivatable
		return false;
	}
}
