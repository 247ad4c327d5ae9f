using TouchScript.Gestures;
using TouchScript.Gestures.TransformGestures;
using UnityEngine;

/// <summary>
/// A master's power. Hitting a green peg activates the current master's power for numberOfTurnsActive
/// turns: the power is set up for a shot at shot setup while it has turns left, and each shot it was
/// active for uses one turn at shot end (MasterPowersManager.OnShotEnd), except turns given by
/// SetTurnsLeft, which their giver (the super guide boost) uses up itself. Subclasses override the
/// virtual hooks and often skip the base calls, so the turn bookkeeping lives in the non-virtual members.
/// </summary>
public class MasterPower : MonoBehaviour {
	public MasterPowersManager.MasterPowerID masterPowerID;
	public string masterName;
	public int numberOfTurnsActive = 1;

	public GameObject characterPrefab;
	public bool isCharacterAnimationFacingRight;
	public string customShooterClipName;
	public bool useCustomGuide;
	public GuideParams customGuideParams;
	public string promptString;

	public string unlockedAtLevel;
	public string creditsUnlockedAtLevel;
	public string creditsBundleID;
	public StoreItemID creditsStoreItemID = StoreItemID.Unknown;

	public UIAtlas portraitAtlas;
	public string powerPreviewSprite;
	public string winPortraitSprite;
	public string lossPortraitSprite;

	protected int _turnsLeftWithMasterPower;
	protected bool _activeDuringThisShot;
	protected bool _wasActiveAtStartOfShot;
	protected bool _wasNewlyActivatedDuringThisShot;
	protected bool _isSuperPower;
	private bool _turnsKeptByCaller;

	#region Activation

	public void ActivatePower(Peg activatingPeg = null, PhysShape activatingCollider = null) {
		if (!IsActive()) {
			_wasNewlyActivatedDuringThisShot = true;
		}
		ActivateForAdditionalTurns(numberOfTurnsActive);
		ActivationSetup(activatingPeg, activatingCollider);
		Managers.masterPowersManager.NotifyPowerActivated(this);
	}

	public void ActivateForAdditionalTurns(int turns) {
		_turnsLeftWithMasterPower += turns;
		_turnsKeptByCaller = false;
	}

	public void SetTurnsLeft(int turns) {
		bool wasActive = IsActive();
		_turnsLeftWithMasterPower = Mathf.Max(0, turns);
		_turnsKeptByCaller = true;
		if (wasActive && !IsActive()) {
			Managers.masterPowersManager.NotifyPowerDeactivated(this);
		}
	}

	/// <summary>
	/// Uses the turn of a shot the power was active for; called once at the end of each shot.
	/// </summary>
	public void UseTurn() {
		if (_activeDuringThisShot && !_turnsKeptByCaller && _turnsLeftWithMasterPower > 0) {
			_turnsLeftWithMasterPower--;
		}
	}

	public void SetSuperPower(bool isSuperPower) {
		_isSuperPower = isSuperPower;
	}

	public int GetNumberOfTurnsLeftActive() {
		return _turnsLeftWithMasterPower;
	}

	public bool WillBeActiveDuringNextShot() {
		return _turnsLeftWithMasterPower > 0;
	}

	public bool IsActive() {
		return _turnsLeftWithMasterPower > 0;
	}

	#endregion Activation

	#region Overridable Hooks

	public virtual void ActivationSetup(Peg activatingPeg, PhysShape activatingCollider) {
	}

	public virtual void OnShotSetup() {
		_activeDuringThisShot = _turnsLeftWithMasterPower > 0;
		_wasActiveAtStartOfShot = _activeDuringThisShot;
		_wasNewlyActivatedDuringThisShot = false;
	}

	public virtual void OnBallShot(bool fromPrimaryShooter) {
	}

	public virtual void OnShotEnd() {
	}

	public virtual void DeactivatePower() {
	}

	public virtual void OnTapGesture(TapGesture tapGesture) {
	}

	public virtual void OnPanGesture(TransformGesture panGesture) {
	}

	public virtual void OnReleaseGesture(ReleaseGesture releaseGesture) {
	}

	#endregion Overridable Hooks

	public Bucket GetBucket() {
		return Managers.objectRegistry.bucket;
	}

	public string GetLocalizedName() {
		return SharedManagers.localizationManager.GetLocalizedString("MasterName" + masterName);
	}

	public string GetLocalizedPowerName() {
		return SharedManagers.localizationManager.GetLocalizedString(masterName + "PowerNameID");
	}
}
