using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The boosts (Boost components on this object and its children, placed in boosts[] by BoostType) and
/// their inventory, counted in the category "Boosts" under each BoostType name. Activating a boost uses
/// one from the inventory; deactivating it gives back the one its activation used. Bundles grant their
/// items as inventory counts; the deferred kinds (coins, lives, crew gate) are kept as tokens the same
/// way, and coins are paid out at once.
/// </summary>
public class BoostManager : MonoBehaviour {
	private const string CreditsCategory = "Credits";
	private const string CreditPrefix = "Credit";

	public Boost[] boosts;
	public GameObject boostConfirmationDialogPrefab;
	public string telemetryLocation = string.Empty;

	public event Action<Boost.BoostType> OnBoostActivated;
	public event Action<Boost.BoostType> OnBoostDeactivated;
	public event Action<Boost.BoostType> OnBoostInventoryChanged;

	// Boosts activated in this level that took one from the inventory.
	private List<Boost.BoostType> _usedBoosts = new List<Boost.BoostType>();

	void Awake() {
		List<Boost> found = new List<Boost>(GetComponentsInChildren<Boost>(true));
		if (boosts != null) {
			found.AddRange(boosts);
		}
		boosts = new Boost[Enum.GetValues(typeof(Boost.BoostType)).Length];
		for (int i = 0; i < found.Count; i++) {
			if (found[i] != null) {
				boosts[(int)found[i].boostType] = found[i];
			}
		}
	}

	void OnLevelWasLoaded(int level) {
		_usedBoosts.Clear();
	}

	#region Inventory

	public static int GetBoostInventoryCount(Boost.BoostType boostType) {
		return PersistedDataManager.instance.GetInventoryItemCount(Boost.InventoryCategory, boostType.ToString());
	}

	/// <summary>
	/// Adds boosts to the inventory. A seed marks the boost as seeded for the current level.
	/// </summary>
	public void GrantBoosts(Boost.BoostType boostType, int amount, Action onGranted = null, bool isSeed = false, bool saveImmediately = false) {
		PersistedDataManager persistedData = PersistedDataManager.instance;
		string type = boostType.ToString();
		persistedData.ModifyInventoryItemCount(Boost.InventoryCategory, type, amount);
		if (isSeed) {
			persistedData.RecordInventoryItemExtraSeeded(Boost.InventoryCategory, type, Managers.boardManager.levelDescriptiveName);
		}
		if (saveImmediately) {
			persistedData.SaveImmediate();
		} else {
			persistedData.Save();
		}

		if (OnBoostInventoryChanged != null) {
			OnBoostInventoryChanged(boostType);
		}
		if (onGranted != null) {
			onGranted();
		}
	}

	public void GrantBundleContents(MTXBundle bundle, Action onGranted = null, bool purchased = true) {
		PDebug.Log("Granting bundle " + bundle + (purchased ? " (purchased" : " (free") + ", " + telemetryLocation + ")");
		GrantRewardBundleItem(bundle.primaryOffer);
		if (bundle.bonusOffers != null) {
			for (int i = 0; i < bundle.bonusOffers.Length; i++) {
				GrantRewardBundleItem(bundle.bonusOffers[i]);
			}
		}
		PersistedDataManager.instance.Save();
		if (onGranted != null) {
			onGranted();
		}
	}

	public void GrantRewardBundleItem(MTXBundleItem item) {
		Boost.BoostType boostType = item.GetItemAsBoost();
		if (boostType == Boost.BoostType.Unknown) {
			string itemName = item.itemID.ToString();
			if (itemName.StartsWith(CreditPrefix)) {
				PersistedDataManager.instance.ModifyInventoryItemCount(CreditsCategory, itemName, item.quantity);
			} else {
				PDebug.LogWarning("Bundle item " + item + " grants nothing");
			}
			return;
		}

		GrantBoosts(boostType, item.quantity);
		if (boostType == Boost.BoostType.CoinsDeferred) {
			for (int i = 0; i < item.quantity; i++) {
				ActivateBoost(boostType);
			}
		}
	}

	#endregion Inventory

	#region Activation

	public bool IsBoostUnlocked(Boost.BoostType boostType) {
		Boost boost = boosts[(int)boostType];
		if (boost == null) {
			return false;
		}
		return string.IsNullOrEmpty(boost.unlockedAtLevel) || !PersistedDataManager.instance.IsLevelLocked(boost.unlockedAtLevel);
	}

	public bool CanActivateBoost(Boost.BoostType boostType) {
		return IsBoostUnlocked(boostType) && boosts[(int)boostType].CanActivate();
	}

	/// <summary>
	/// Uses one boost from the inventory (when there is one) and activates it.
	/// </summary>
	public void ActivateBoost(Boost.BoostType boostType) {
		Boost boost = boosts[(int)boostType];
		PersistedDataManager persistedData = PersistedDataManager.instance;
		string type = boostType.ToString();
		if (persistedData.GetInventoryItemCount(Boost.InventoryCategory, type) > 0) {
			persistedData.ModifyInventoryItemCount(Boost.InventoryCategory, type, -1);
			persistedData.RecordItemUsed(Boost.InventoryCategory, type);
			_usedBoosts.Add(boostType);
		}

		boost.Activate();

		if (OnBoostActivated != null) {
			OnBoostActivated(boostType);
		}
		if (OnBoostInventoryChanged != null) {
			OnBoostInventoryChanged(boostType);
		}
	}

	/// <summary>
	/// Deactivates the boost and gives back the boost its activation used.
	/// </summary>
	public void DeactivateBoost(Boost.BoostType boostType) {
		boosts[(int)boostType].Deactivate();
		if (_usedBoosts.Remove(boostType)) {
			PersistedDataManager persistedData = PersistedDataManager.instance;
			persistedData.ModifyInventoryItemCount(Boost.InventoryCategory, boostType.ToString(), 1);
			persistedData.Save();
		}

		if (OnBoostDeactivated != null) {
			OnBoostDeactivated(boostType);
		}
		if (OnBoostInventoryChanged != null) {
			OnBoostInventoryChanged(boostType);
		}
	}

	/// <summary>
	/// Takes back the boosts of this level that have not taken effect yet.
	/// </summary>
	public void DeactivateAllBoosts() {
		List<Boost.BoostType> used = new List<Boost.BoostType>(_usedBoosts);
		for (int i = 0; i < used.Count; i++) {
			if (boosts[(int)used[i]].CanDeactivate()) {
				DeactivateBoost(used[i]);
			}
		}
	}

	public bool IsLightningStrikeActive() {
		RockIt rockIt = boosts[(int)Boost.BoostType.RockIt] as RockIt;
		return rockIt != null && rockIt.IsActive();
	}

	/// <summary>
	/// A player who owns pyro balls plays with one whenever the boost is unlocked.
	/// </summary>
	public bool ShouldForcePyroBall() {
		return IsBoostUnlocked(Boost.BoostType.PyroBall) && GetBoostInventoryCount(Boost.BoostType.PyroBall) > 0;
	}

	#endregion Activation

	#region Purchase

	/// <summary>
	/// Offers the boost's single-item bundle in the boost confirmation dialog and buys it through the
	/// transaction decider when the player confirms. With coins, onSuccess runs after the grant; with a
	/// store purchase, onStoreSuccess does (onSuccess when none is given).
	/// </summary>
	public void GetMoreBoosts(Boost.BoostType boostType, string location, Action onSuccess, Action onFailure = null, Action onStoreSuccess = null, Action onCancel = null, bool activateOnSuccess = false, bool saveImmediately = false) {
		Boost boost = boosts[(int)boostType];
		MTXBundle bundle = SharedManagers.mtxBundleManager.GetSingleItemMTXBundle(Boost.GetStoreItemID(boostType));
		if (bundle == null) {
			PDebug.LogWarning("No bundle sells " + boostType);
			if (onFailure != null) {
				onFailure();
			}
			return;
		}

		GameObject dialogObject = DialogManager.SpawnDialog(boostConfirmationDialogPrefab);
		GUIBoostConfirmationDialog dialog = dialogObject.GetComponent<GUIBoostConfirmationDialog>();
		dialog.SetBoost(boost, bundle.bundleID);

		dialog.OnConfirm += () => {
			bool paidWithCoins = SharedManagers.transactionDecider.PreferCoins();
			Action<string> failed = reason => {
				PDebug.Log("Boost purchase failed at " + location + ": " + reason);
				if (dialog != null) {
					dialog.ResultError(reason);
				}
				if (onFailure != null) {
					onFailure();
				}
			};
			SharedManagers.transactionDecider.PurchaseBundle(bundle.bundleID, () => {
				telemetryLocation = location;
				GrantBundleContents(bundle);
				if (saveImmediately) {
					PersistedDataManager.instance.SaveImmediate();
				}
				if (dialog != null) {
					dialog.ResultSuccess();
				}
				if (activateOnSuccess) {
					ActivateBoost(boostType);
				}
				Action success = (!paidWithCoins && onStoreSuccess != null) ? onStoreSuccess : onSuccess;
				if (success != null) {
					success();
				}
			}, failed, reason => {
				if (dialog != null) {
					dialog.ResultCancel(reason);
				}
				if (onCancel != null) {
					onCancel();
				}
			}, reason => {
				if (dialog != null) {
					dialog.ResultDeferred(reason);
				}
			}, failed);
		};
	}

	#endregion Purchase
}
