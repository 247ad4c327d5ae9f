using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Holds one MasterPower per id (the power components on the Managers object and its children) and the
/// current master. The current master is the default master at level start; the board's shot events are
/// forwarded to the current master only, while GetMasterPower hands out any power (boosts drive others).
/// Master credits are kept in the inventory category "Credits".
/// </summary>
public class MasterPowersManager : MonoBehaviour {
	public enum MasterPowerID {
		NONE = 0,
		BJORN,
		EVIL_BJORN,
		GOOD_FNORD,
		JIMMY,
		BLUE_YOURSELF,
		SONIC_SCREAM,
		SUPER_SLIME,
		GROWING_BALL,
		DRAGGABLE_BUCKET,
		SHOTGUN,
		TAP_TO_EXPLODE,
		SPAWN_SHOOTERS
	}

	private const string CreditsCategory = "Credits";

	public static bool consumableMasterActive;
	public static bool choseRemix;

	public MasterPowerID defaultMasterPowerID;
	public bool forceDefaultMaster;
	public int seedCreditsAmount = 1;
	public MasterPowerInShotTouchTargetController inShotTouchTarget;

	public event Action OnMasterPowerActivate;
	public event Action OnMasterPowerDeactivate;
	public event Action OnMasterChanged;
	public event Action OnCreditsInventoryChanged;

	private List<MasterPower> _masterPowerList = new List<MasterPower>();
	private Dictionary<MasterPowerID, MasterPower> _masterPowers = new Dictionary<MasterPowerID, MasterPower>();
	private MasterPower _currentMasterPower;

	public MasterPower currentMasterPower {
		get { return _currentMasterPower; }
	}

	void Awake() {
		consumableMasterActive = false;
		MasterPower[] powers = GetComponentsInChildren<MasterPower>(true);
		for (int i = 0; i < powers.Length; i++) {
			MasterPower power = powers[i];
			if (_masterPowers.ContainsKey(power.masterPowerID)) {
				PDebug.LogWarning("Second master power for " + power.masterPowerID + " ignored");
				continue;
			}
			_masterPowers[power.masterPowerID] = power;
			_masterPowerList.Add(power);
		}
		_currentMasterPower = GetMasterPower(defaultMasterPowerID);
	}

	void Start() {
		SetCurrentMaster(defaultMasterPowerID);
	}

	#region Masters

	public MasterPower GetMasterPower(MasterPowerID masterPowerID) {
		MasterPower power = null;
		_masterPowers.TryGetValue(masterPowerID, out power);
		return power;
	}

	/// <summary>
	/// The masters the player has unlocked, in the order of the power components.
	/// </summary>
	public List<MasterPowerID> GetPlayableMasterPowerIDs() {
		List<MasterPowerID> ids = new List<MasterPowerID>();
		PersistedDataManager persistedData = PersistedDataManager.instance;
		for (int i = 0; i < _masterPowerList.Count; i++) {
			MasterPower power = _masterPowerList[i];
			if (power.masterPowerID != MasterPowerID.NONE && !string.IsNullOrEmpty(power.unlockedAtLevel) && !persistedData.IsLevelLocked(power.unlockedAtLevel)) {
				ids.Add(power.masterPowerID);
			}
		}
		return ids;
	}

	/// <summary>
	/// Makes the master current and puts its character on the shooter. A master that becomes current
	/// while the board waits for a shot is set up for that shot.
	/// </summary>
	public MasterPower SetCurrentMaster(MasterPowerID masterPowerID, bool destroyPreviousCharacter = false) {
		MasterPower power = GetMasterPower(masterPowerID);
		if (power == null) {
			PDebug.LogError("No master power for " + masterPowerID);
			return _currentMasterPower;
		}

		bool changed = power != _currentMasterPower;
		_currentMasterPower = power;
		Managers.objectRegistry.primaryShooter.GetComponent<ShooterCharacter>().SetupCharacter(power, destroyPreviousCharacter);

		if (changed) {
			if (Managers.boardManager.state == BoardManager.State.ReadyToShoot) {
				power.OnShotSetup();
			}
			if (OnMasterChanged != null) {
				OnMasterChanged();
			}
		}
		return power;
	}

	public void SwitchToNextMaster() {
		List<MasterPowerID> ids = GetPlayableMasterPowerIDs();
		if (ids.Count == 0) {
			return;
		}
		int index = ids.IndexOf(_currentMasterPower.masterPowerID);
		SetCurrentMaster(ids[(index + 1) % ids.Count]);
	}

	public bool IsActive(MasterPowerID masterPowerID) {
		MasterPower power = GetMasterPower(masterPowerID);
		return power != null && power.IsActive();
	}

	public void SetSuperMasterEnabled(bool enabled) {
		for (int i = 0; i < _masterPowerList.Count; i++) {
			_masterPowerList[i].SetSuperPower(enabled);
		}
	}

	#endregion Masters

	#region Shot Events

	public void ActivateCurrentPower(Peg activatingPeg, PhysShape activatingCollider) {
		_currentMasterPower.ActivatePower(activatingPeg, activatingCollider);
	}

	public void NotifyPowerActivated(MasterPower power) {
		if (power == _currentMasterPower && OnMasterPowerActivate != null) {
			OnMasterPowerActivate();
		}
	}

	public void NotifyPowerDeactivated(MasterPower power) {
		if (power == _currentMasterPower) {
			power.DeactivatePower();
			if (OnMasterPowerDeactivate != null) {
				OnMasterPowerDeactivate();
			}
		}
	}

	public void OnShotSetup() {
		_currentMasterPower.OnShotSetup();
	}

	public void OnBallShot(bool fromPrimaryShooter) {
		_currentMasterPower.OnBallShot(fromPrimaryShooter);
	}

	/// <summary>
	/// Uses a turn of the current master (not during a lightning strike, which is no shot of the
	/// player's) and deactivates the power once its turns are used up.
	/// </summary>
	public void OnShotEnd() {
		MasterPower power = _currentMasterPower;
		bool wasActive = power.IsActive();
		if (!SharedManagers.boostManager.IsLightningStrikeActive()) {
			power.UseTurn();
		}
		power.OnShotEnd();

		if (wasActive && !power.IsActive()) {
			NotifyPowerDeactivated(power);
		}
	}

	public void SetTouchTargetEnabled(bool enabled) {
		if (inShotTouchTarget == null) {
			return;
		}
		if (enabled) {
			inShotTouchTarget.gameObject.SetActive(true);
			inShotTouchTarget.Activate(_currentMasterPower);
		} else {
			inShotTouchTarget.Deactivate();
			inShotTouchTarget.gameObject.SetActive(false);
		}
	}

	#endregion Shot Events

	#region Credits

	/// <summary>
	/// Gives each master's first credits once.
	/// </summary>
	public void SeedCredits() {
		PersistedDataManager persistedData = PersistedDataManager.instance;
		for (int i = 0; i < _masterPowerList.Count; i++) {
			MasterPower power = _masterPowerList[i];
			if (power.creditsStoreItemID == StoreItemID.Unknown || power.masterPowerID == defaultMasterPowerID) {
				continue;
			}
			string creditID = power.creditsStoreItemID.ToString();
			if (!persistedData.GetInventoryItemSeeded(CreditsCategory, creditID)) {
				persistedData.ModifyInventoryItemCount(CreditsCategory, creditID, seedCreditsAmount);
				persistedData.RecordInventoryItemSeeded(CreditsCategory, creditID);
			}
		}
		RaiseCreditsInventoryChanged();
	}

	public void UseCredit(MasterPowerID masterPowerID) {
		MasterPower power = GetMasterPower(masterPowerID);
		string creditID = power.creditsStoreItemID.ToString();
		PersistedDataManager persistedData = PersistedDataManager.instance;
		if (persistedData.GetInventoryItemCount(CreditsCategory, creditID) <= 0) {
			return;
		}
		persistedData.ModifyInventoryItemCount(CreditsCategory, creditID, -1);
		persistedData.RecordItemUsed(CreditsCategory, creditID);
		consumableMasterActive = true;
		RaiseCreditsInventoryChanged();
	}

	public void BuyCredit(MasterPower masterPower) {
		string creditID = masterPower.creditsStoreItemID.ToString();
		MTXBundle bundle = SharedManagers.mtxBundleManager.GetMTXBundle(masterPower.creditsBundleID);
		int quantity = bundle != null ? bundle.primaryOffer.quantity : 1;
		SharedManagers.transactionDecider.PurchaseBundle(masterPower.creditsBundleID, () => {
			PersistedDataManager.instance.ModifyInventoryItemCount(CreditsCategory, creditID, quantity);
			PersistedDataManager.instance.Save();
			RaiseCreditsInventoryChanged();
		}, reason => {
			PDebug.Log("Master credit purchase failed: " + reason);
		});
	}

	private void RaiseCreditsInventoryChanged() {
		if (OnCreditsInventoryChanged != null) {
			OnCreditsInventoryChanged();
		}
	}

	#endregion Credits
}
