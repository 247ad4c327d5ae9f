/*
 * Answers each tunable query by asking ServerTunablesManager afresh, so no state is held here.
 * Flags and plain numbers pass defaults straight to QueryBool, QueryFloat or QueryInt. Per-level
 * and per-gate reads first fetch the named entry with GetEntry, then read one key through
 * GetString-based parsers that return null on any gap. Callers therefore receive nullable out
 * values and keep their own defaults when a value is absent. Store and event methods either hand
 * back raw sub-objects or assemble bundle and offer structures, logging and skipping malformed
 * entries.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

// The game's design tunables, read from the data that ServerTunablesManager loaded (defaults shipped
// with the game, then the cached or downloaded copy). Plain values are top-level keys; per-level,
// per-crew-gate and per-item settings are nested objects keyed by level scene name or item name.
public static class GameDataTunables {
	private const string EnabledKey = "gameDataTunablesEnabled";
	private const string EventsEnabledKey = "eventsEnabled";
	private const string DailyChallengesEnabledKey = "dailyChallengesEnabled";
	private const string AchievementsEnabledKey = "achievementsEnabled";
	private const string TeslaEnabledKey = "teslaEnabled";
	private const string ConsumableMastersEnabledKey = "consumableMastersEnabled";
	private const string ABTestsPopulationThrottleKey = "abTestsPopulationThrottle";
	private const string MasterHeartWarningLevelCountKey = "masterHeartWarningLevelCount";

	private const string LevelsKey = "levels";
	private const string CrewGatesKey = "crewGates";
	private const string BundlesKey = "bundles";
	private const string BundleOffersKey = "bundleOffers";
	private const string CoinStoreKey = "coinStore";
	private const string CoinStoreItemsKey = "items";
	private const string SaleTimerKey = "saleTimer";
	private const string EventsKey = "events";
	private const string LootWheelWeightsKey = "lootWheelWeights";
	private const string EA2SettingsKey = "ea2Settings";

	private const string DefaultABTestGroup = "default";

	/// <summary>
	/// The false passed here, and in the flag getters below, is the default given to QueryBool, so
	/// these switches stay off unless the data turns them on.
	/// </summary>
	public static bool IsGameDataTunablesEnabled() {
		return ServerTunablesManager.QueryBool(EnabledKey, false);
	}

	public static bool GetEventsEnabled() {
		return ServerTunablesManager.QueryBool(EventsEnabledKey, false);
	}

	public static bool IsDailyChallengesEnabled() {
		return ServerTunablesManager.QueryBool(DailyChallengesEnabledKey, false);
	}

	public static bool GetAchievementsEnabled() {
		return ServerTunablesManager.QueryBool(AchievementsEnabledKey, false);
	}

	public static bool IsTeslaEnabled() {
		return ServerTunablesManager.QueryBool(TeslaEnabledKey, false);
	}

	public static bool IsConsumableMastersEnabled() {
		return ServerTunablesManager.QueryBool(ConsumableMastersEnabledKey, false);
	}

	public static float GetABTestsPopulationThrottle() {
		// The default of 1 is used when the data sets no throttle.
		return ServerTunablesManager.QueryFloat(ABTestsPopulationThrottleKey, 1f);
	}

	public static void GetMasterHeartWarningLevelCount(out int? levelCount) {
		levelCount = null;
		// int.MinValue serves as an absence marker, so levelCount stays null when the key is
		// missing. A stored int.MinValue would be read as absent too.
		int value = ServerTunablesManager.QueryInt(MasterHeartWarningLevelCountKey, int.MinValue);
		if (value != int.MinValue) {
			levelCount = value;
		}
	}

	#region Levels

	public static void GetLevelShotCount(string levelName, out int? shotCount) {
		// The count is null when the level has no entry, lacks the key, or holds text that does
		// not parse. For example, 10 gives 10 and "ten" gives null.
		shotCount = GetInt(GetEntry(LevelsKey, levelName), "shotCount");
	}

	public static void IsBucketEnabled(string levelName, out bool? bucketEnabled) {
		bucketEnabled = GetBool(GetEntry(LevelsKey, levelName), "bucketEnabled");
	}

	public static void GetBucketScale(string levelName, out float? bucketScale) {
		bucketScale = GetFloat(GetEntry(LevelsKey, levelName), "bucketScale");
	}

	public static void GetLevelScoreThreshold(string levelName, out int? scoreThreshold) {
		scoreThreshold = GetInt(GetEntry(LevelsKey, levelName), "scoreThreshold");
	}

	public static void GetLevelRegPegObjective(string levelName, out int? objectiveCap) {
		objectiveCap = GetInt(GetEntry(LevelsKey, levelName), "redPegObjective");
	}

	public static void GetLevelStyleShotObjective(string levelName, out int? objectiveCap) {
		objectiveCap = GetInt(GetEntry(LevelsKey, levelName), "styleShotObjective");
	}

	public static void GetBaddieCount(string levelName, out int? baddieCount) {
		baddieCount = GetInt(GetEntry(LevelsKey, levelName), "baddieCount");
	}

	public static void IsBossRebattleEnabled(string levelName, out bool? rebattleEnabled) {
		rebattleEnabled = GetBool(GetEntry(LevelsKey, levelName), "bossRebattleEnabled");
	}

	public static void IsBossBattleWarningEnabled(string levelName, out bool? warningEnabled) {
		warningEnabled = GetBool(GetEntry(LevelsKey, levelName), "bossBattleWarningEnabled");
	}

	public static void GetBossBattleDetails(string levelName, out float? probabilityPlayerGoesFirst, out int? minimumShotRefinementIterations, out float? minimumShotRefinementQualityFraction) {
		// One lookup serves all three reads, and each of them may independently come back null.
		Dictionary<string, object> level = GetEntry(LevelsKey, levelName);
		probabilityPlayerGoesFirst = GetFloat(level, "bossProbabilityPlayerGoesFirst");
		minimumShotRefinementIterations = GetInt(level, "minimumShotRefinementIterations");
		minimumShotRefinementQualityFraction = GetFloat(level, "minimumShotRefinementQualityFraction");
	}

	public static bool GetEventFreeBoostEnabled(string levelName) {
		bool? enabled = GetBool(GetEntry(LevelsKey, levelName), "eventFreeBoostEnabled");
		// A missing or unparsable value counts as disabled.
		return enabled.HasValue && enabled.Value;
	}

	// The weights are "MasterPowerID:weight,..." for the level, either one string or one per A/B test group.
	public static string GetStageRemixWeights(string levelName, string abTestGroup) {
		Dictionary<string, object> level = GetEntry(LevelsKey, levelName);
		object weights;
		// A missing level, a missing key or a null value yields null.
		if (level == null || !level.TryGetValue("stageRemixWeights", out weights) || weights == null) {
			return null;
		}
		Dictionary<string, object> byGroup = weights as Dictionary<string, object>;
		if (byGroup == null) {
			// A single string, not a map, applies to every A/B test group.
			return weights.ToString();
		}
		object groupWeights;
		// A null or empty group reads "default". An unknown group falls back to "default" as well.
		// For example, with {"default": x, "B": y}, group "C" gets x, and the result is null if
		// "default" is also missing.
		if (!byGroup.TryGetValue(string.IsNullOrEmpty(abTestGroup) ? DefaultABTestGroup : abTestGroup, out groupWeights)) {
			byGroup.TryGetValue(DefaultABTestGroup, out groupWeights);
		}
		return groupWeights != null ? groupWeights.ToString() : null;
	}

	#endregion

	#region Crew gates

	public static void IsCrewGateEnabled(string unlockedLevelName, out bool? enabled) {
		// Crew-gate entries are keyed by the level the gate unlocks.
		enabled = GetBool(GetEntry(CrewGatesKey, unlockedLevelName), "enabled");
	}

	public static void IsCrewGateTimerShown(string unlockedLevelName, out bool? showTimer) {
		showTimer = GetBool(GetEntry(CrewGatesKey, unlockedLevelName), "showTimer");
	}

	public static void GetCrewGateRequiredFriendsNumber(string unlockedLevelName, out int? requiredFriends) {
		requiredFriends = GetInt(GetEntry(CrewGatesKey, unlockedLevelName), "requiredFriends");
	}

	public static void GetCrewGateBundleID(string unlockedLevelName, out string bundleID) {
		// GetString renders any stored value as invariant text, so a number 12 comes back as "12".
		bundleID = GetString(GetEntry(CrewGatesKey, unlockedLevelName), "bundleID");
	}

	public static void GetCrewGateTimerDurationInHours(string unlockedLevelName, out int? durationInHours) {
		durationInHours = GetInt(GetEntry(CrewGatesKey, unlockedLevelName), "timerDurationInHours");
	}

	#endregion

	#region Store

	// Each bundle is keyed by its bundle ID and holds its store "sku" and its "contents" as "StoreItemID:quantity,...",
	// the first item being the primary offer and the others the bonus offers.
	public static List<MTXBundle> GetBundleSKUDefinitions() {
		Dictionary<string, object> bundles = ServerTunablesManager.QueryObject(BundlesKey);
		if (bundles == null) {
			// A null result, unlike an empty list, means the data has no bundles object at all.
			return null;
		}

		List<MTXBundle> result = new List<MTXBundle>(bundles.Count);
		foreach (KeyValuePair<string, object> entry in bundles) {
			Dictionary<string, object> definition = entry.Value as Dictionary<string, object>;
			string sku;
			MTXBundleItem[] items;
			// A definition is used only when both its sku and its contents read successfully. Bad
			// entries are logged and skipped, so one bad bundle does not drop the rest.
			if (definition == null || !EventManager.TryGetString("sku", definition, out sku) || !EventManager.TryGetBundleItemArray("contents", definition, out items)) {
				PDebug.LogError("Invalid bundle definition " + entry.Key);
				continue;
			}

			// A single-item bundle is built by MakeSingleItemBundle, and any other starts empty.
			// Both then get items[0] as the primary offer.
			MTXBundle bundle = items.Length == 1 ? MTXBundle.MakeSingleItemBundle(items[0].itemID, items[0].quantity) : new MTXBundle();
			bundle.primaryOffer = items[0];
			if (items.Length > 1) {
				bundle.bonusOffers = new MTXBundleItem[items.Length - 1];
				// With three items, bonusOffers has length 2 and holds items[1] and items[2].
				Array.Copy(items, 1, bundle.bonusOffers, 0, bundle.bonusOffers.Length);
			}
			// The bundle ID is the entry's key in the bundles object, not a field of the
			// definition.
			bundle.bundleID = entry.Key;
			bundle.sku = sku;
			result.Add(bundle);
		}
		return result;
	}

	// The offers for an item are keyed by the level index they start at, each a list of { numberOfLosses, bundleID }.
	public static void GetBundleOffers(StoreItemID itemID, ref SortedDictionary<int, List<MTXBundleOfferDefinition>> offerFlow) {
		// offerFlow is filled in place. Levels this item's data does not name keep whatever the
		// caller already had.
		Dictionary<string, object> itemOffers = GetEntry(BundleOffersKey, itemID.ToString());
		if (itemOffers == null) {
			return;
		}

		foreach (KeyValuePair<string, object> entry in itemOffers) {
			int levelIndex;
			List<object> offers = entry.Value as List<object>;
			// The key must parse as an integer level index, otherwise that level's offers are
			// logged and skipped.
			if (!int.TryParse(entry.Key, out levelIndex) || offers == null) {
				PDebug.LogError("Invalid bundle offers for " + itemID + " at level " + entry.Key);
				continue;
			}

			List<MTXBundleOfferDefinition> definitions = new List<MTXBundleOfferDefinition>(offers.Count);
			for (int i = 0; i < offers.Count; i++) {
				Dictionary<string, object> offer = offers[i] as Dictionary<string, object>;
				int? numberOfLosses = GetInt(offer, "numberOfLosses");
				string bundleID = GetString(offer, "bundleID");
				// An offer lacking numberOfLosses or a non-empty bundleID is dropped without a
				// log.
				if (numberOfLosses.HasValue && !string.IsNullOrEmpty(bundleID)) {
					MTXBundleOfferDefinition definition = new MTXBundleOfferDefinition();
					definition.numberOfLosses = numberOfLosses.Value;
					definition.bundleID = bundleID;
					definitions.Add(definition);
				}
			}
			// Offers are sorted by ascending losses, so losses 3, 1, 2 become 1, 2, 3. List.Sort
			// does not keep the order of ties.
			definitions.Sort((a, b) => a.numberOfLosses.CompareTo(b.numberOfLosses));
			// This replaces any list already held for the same level index. SortedDictionary keeps
			// the levels in ascending order.
			offerFlow[levelIndex] = definitions;
		}
	}

	public static List<object> GetCoinStoreItems() {
		Dictionary<string, object> coinStore = ServerTunablesManager.QueryObject(CoinStoreKey);
		object items;
		// The result is null when the coin store or its items key is missing. It is also null,
		// through the cast below, when items is not a list.
		if (coinStore == null || !coinStore.TryGetValue(CoinStoreItemsKey, out items)) {
			return null;
		}
		return items as List<object>;
	}

	public static Dictionary<string, object> GetSaleTimerDef() {
		return ServerTunablesManager.QueryObject(SaleTimerKey);
	}

	#endregion

	#region Events, rewards and ads

	public static Dictionary<string, object> GetEventsData() {
		return ServerTunablesManager.QueryObject(EventsKey);
	}

	public static List<object> GetLootWheelWeights(string wheelId) {
		Dictionary<string, object> wheels = ServerTunablesManager.QueryObject(LootWheelWeightsKey);
		object weights;
		// The result is null for a missing weights object or an unknown wheel id, and also when
		// the value is not a list.
		if (wheels == null || !wheels.TryGetValue(wheelId, out weights)) {
			return null;
		}
		return weights as List<object>;
	}

	public static Dictionary<string, string> GetEA2Settings() {
		Dictionary<string, object> settings = ServerTunablesManager.QueryObject(EA2SettingsKey);
		if (settings == null) {
			return null;
		}

		Dictionary<string, string> result = new Dictionary<string, string>(settings.Count);
		foreach (KeyValuePair<string, object> entry in settings) {
			// Values are flattened to invariant-culture text, so 0.5 becomes "0.5" on any device.
			// Null values stay null.
			result[entry.Key] = entry.Value != null ? Convert.ToString(entry.Value, CultureInfo.InvariantCulture) : null;
		}
		return result;
	}

	#endregion

	#region Helpers

	private static Dictionary<string, object> GetEntry(string objectKey, string entryKey) {
		Dictionary<string, object> entries = ServerTunablesManager.QueryObject(objectKey);
		object entry;
		// A null key returns early because Dictionary.TryGetValue throws ArgumentNullException on
		// null. An entry that is not an object also yields null through the cast.
		if (entries == null || entryKey == null || !entries.TryGetValue(entryKey, out entry)) {
			return null;
		}
		return entry as Dictionary<string, object>;
	}

	private static object GetValue(Dictionary<string, object> data, string key) {
		object value;
		// A missing container, a missing key and a key holding null all come back as the same
		// null.
		if (data == null || !data.TryGetValue(key, out value)) {
			return null;
		}
		return value;
	}

	private static string GetString(Dictionary<string, object> data, string key) {
		object value = GetValue(data, key);
		// Every typed reader goes through this text, so a value stored as the string "5" and one
		// stored as the number 5 read alike. For example, true becomes "True", which GetBool
		// parses back.
		return value != null ? Convert.ToString(value, CultureInfo.InvariantCulture) : null;
	}

	private static int? GetInt(Dictionary<string, object> data, string key) {
		int result;
		string value = GetString(data, key);
		// NumberStyles.Integer allows surrounding whitespace and a leading sign but no decimal
		// point. A double 5 renders as "5" and parses, while 5.5 renders as "5.5" and yields null.
		if (value != null && int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out result)) {
			return result;
		}
		return null;
	}

	private static float? GetFloat(Dictionary<string, object> data, string key) {
		float result;
		string value = GetString(data, key);
		// The invariant culture makes "0.5" parse the same whatever the device's decimal
		// separator.
		if (value != null && float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out result)) {
			return result;
		}
		return null;
	}

	private static bool? GetBool(Dictionary<string, object> data, string key) {
		bool result;
		string value = GetString(data, key);
		// bool.TryParse accepts "true" and "false" in any letter case. Numbers such as 1 yield
		// null.
		if (value != null && bool.TryParse(value, out result)) {
			return result;
		}
		return null;
	}

	#endregion
}
