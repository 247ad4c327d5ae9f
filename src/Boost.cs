using UnityEngine;

/// <summary>
/// A boost the player spends from the inventory (category "Boosts", one count per BoostType name).
/// The boosts sit under the BoostManager on the shared objects; BoostManager.ActivateBoost uses one
/// from the inventory and calls Activate.
/// </summary>
public abstract class Boost : MonoBehaviour {
	public enum BoostType {
		Unknown = 0,
		ExtraGreenPegs = 1,
		ExtraPurplePegs = 2,
		SuperGuide = 3,
		SuperMaster = 4,
		RingOfFire = 5,
		RainbowBall = 6,
		TimeBombExtender = 7,
		ExtraBalls = 8,
		ExtraBallsPointOfLoss = 9,
		ExtraLivesDeferred = 10,
		CrewGateDeferred = 11,
		EggNet = 12,
		UnlimitedLives = 13,
		PyroBall = 14,
		CoinsDeferred = 15,
		RockIt = 16,
		BossBattleRetry = 17
	}

	public const string InventoryCategory = "Boosts";

	public string unlockedAtLevel;
	public string tutorialName;
	public string postLevelTutorialName;
	public string reminderTutorialName;
	public int reminderSeedAmount;
	public int postLevelSeedAmount = 1;

	public string BoostNameStringKey;
	public string purchaseConfirmationTitle;
	public string purchaseConfirmationDescription;
	public string iconSpriteName;
	public string largeIconSpriteName;
	public UIAtlas iconSpriteAtlas;

	public abstract BoostType boostType { get; }

	protected virtual void Start() {
	}

	public virtual void Activate() {
	}

	public virtual void Deactivate() {
	}

	public virtual bool CanActivate() {
		return true;
	}

	public virtual bool CanDeactivate() {
		return false;
	}

	public virtual string GetDeferredGrantMessage() {
		return string.Empty;
	}

	/// <summary>
	/// A boost is recalled to a player who never used it, until it has been seeded for the level.
	/// </summary>
	public bool ShouldShowBoostReminder() {
		PersistedDataManager persistedData = PersistedDataManager.instance;
		string type = boostType.ToString();
		return persistedData.GetItemUsedCount(InventoryCategory, type) == 0 &&
			!persistedData.GetInventoryItemExtraSeeded(InventoryCategory, type, Managers.boardManager.levelDescriptiveName);
	}

	/// <summary>
	/// Grants the boost's first free boosts after the level that introduces it; true only the first time.
	/// </summary>
	public bool SeedBoostPostLevel() {
		PersistedDataManager persistedData = PersistedDataManager.instance;
		if (persistedData.GetInventoryItemSeeded(InventoryCategory, boostType.ToString())) {
			return false;
		}
		SharedManagers.boostManager.GrantBoosts(boostType, postLevelSeedAmount);
		persistedData.RecordInventoryItemSeeded(InventoryCategory, boostType.ToString());
		return true;
	}

	public static StoreItemID GetStoreItemID(BoostType boostType) {
		switch (boostType) {
			case BoostType.ExtraGreenPegs: return StoreItemID.ExtraGreenPeg;
			case BoostType.ExtraPurplePegs: return StoreItemID.ExtraPurplePeg;
			case BoostType.RingOfFire: return StoreItemID.RingOfFire;
			case BoostType.RainbowBall: return StoreItemID.RainbowBall;
			case BoostType.SuperGuide: return StoreItemID.SuperGuide;
			case BoostType.SuperMaster: return StoreItemID.SuperMaster;
			case BoostType.TimeBombExtender: return StoreItemID.TimeBombExtender;
			case BoostType.ExtraBalls: return StoreItemID.MoreBalls;
			case BoostType.ExtraBallsPointOfLoss: return StoreItemID.MoreBallsPointOfLoss;
			case BoostType.ExtraLivesDeferred: return StoreItemID.MoreLives;
			case BoostType.CrewGateDeferred: return StoreItemID.CrewGateA;
			case BoostType.EggNet: return StoreItemID.EggNet;
			case BoostType.UnlimitedLives: return StoreItemID.UnlimitedLives;
			case BoostType.PyroBall: return StoreItemID.PyroBall;
			case BoostType.RockIt: return StoreItemID.LightningStrike;
			case BoostType.CoinsDeferred: return StoreItemID.Coins;
			case BoostType.BossBattleRetry: return StoreItemID.BossRebattle;
			default: return StoreItemID.Unknown;
		}
	}
}
