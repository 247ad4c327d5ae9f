/*
 * Saves and restores the player's PersistedData as one JSON object in persistedData.json under
 * Unity's persistent data path, using MiniJSON. Save copies the fields of the public data field
 * into a Hashtable under fixed keys, and turns nested record lists into string arrays through
 * ToString. Load reads the file, casts the parsed root to a dictionary and passes it to
 * populateCachedData. That method rebuilds data field by field through typed getters, which fall
 * back to defaults on missing or malformed values. Nested records come back through
 * ConstructFromString, so their text form must round-trip, and data is left null whenever Load
 * returns false.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.IO;
using MiniJSON;

public class JSONDataPersistor : IDataPersistor
{
	/// <summary>
	/// Both directions share this state: Save dereferences it to gather values, while Load replaces
	/// it with a new instance on success or with null on failure.
	/// </summary>
	public PersistedData data;
    
    /// <summary>
    /// The key strings, not the constant names, are the property names written to the file; e.g.
    /// participatedEvents is stored under participatedEventsBefore. If a string is renamed, older
    /// files lose that value, and it then loads as its default.
    /// </summary>
    private const string SchemaVersionKey = "schemaVersion";

    private const string LifeCountKey = "lifeCount";
    private const string CoinBalanceKey = "coinBalance";
    private const string NextLifeTimeKey = "nextLifeTime";
    private const string IsMonetizerKey = "isMonetizer";
    private const string BoughtLifePackKey = "boughtLifePack";
    private const string BoughtPOLExtraBallsKey = "boughtPOLExtraBalls";
    private const string HasSentFBRequestKey = "hasSentFBRequest";
    private const string PlayerIDKey = "playerID";
    private const string PlayerFBIDKey = "playerFBID";
    private const string PlayerFBTokenKey = "playerFBToken";
    private const string RoundIDKey = "roundID";
    private const string MaxLevelPlayedKey = "maxLevelPlayed";
    private const string CrewGateNameKey = "crewGateName";
    private const string CrewGateTimerEndTimeKey = "crewGateTimerEndTime";
    private const string CrewGateIsCompletedKey = "crewGateIsCompleted";
    private const string LocalNotificationEnabledKey = "localNotificationEnabled";
    private const string ExtraBallBoostEnabledKey = "extraBallBoostEnabled";
    private const string LastReturnFlowTimeKey = "lastReturnFlowTime";
    private const string BoostsUsedCountKey = "boostsUsedCount";
    private const string LevelsKey = "levels";
    private const string PreferencesKey = "preferences";
    private const string InventoryKey = "inventory";
    private const string CrewGateFacebookIDsKey = "crewGateFacebookIDs";
    private const string AcceptedRewardsKey = "acceptedRewards";
    private const string LifeRewardKey = "lifeReward";
    private const string LifeDataKey = "lifeData";
    private const string UnlimitedLivesActiveKey = "unlimitedLivesActive";
    private const string BossBattleCurrentSeriesIndexKey = "bossBattleCurrentSeriesIndex";
    private const string HasCompletedAllAvailableContentKey = "hasCompletedAllAvailableContent";
    private const string ActiveEventKey = "activeEvent";
    private const string EventOptInDateKey = "eventOptInDate";
    private const string InstallDateKey = "installDate";
    private const string LifetimePurchaseCountKey = "lifetimePurchaseCount";
    private const string LastPurchaseDateKey = "lastPurchaseDate";
    private const string AchievementsTrackingDataKey = "achievementsTrackingData";
    private const string CompletedEventsKey = "completedEvents";
    private const string ParticipatedEventsKey = "participatedEventsBefore";
    private const string LastEventNameKey = "lastEventName";
    private const string EventBoostAvailabilityKey = "EventBoostAvailability";
    private const string HasShownMasterCreditTutorialKey = "hasShownMasterCreditTutorial";

    private const string ChallengeTrackingDataKey = "challengeTrackingData";
    private const string ChallengeSpinsKey = "challengeSpinsToday";
    private const string ChallengeConfigurationKey = "dailyChallengeConfiguration";
    private const string ChallengeResetDateKey = "lastChallengeResetDate";
    private const string ChallengeTutorialKey = "hasSeenChallengeTutorial";


    /// <summary>
    /// Written into every save; Load copies the stored number into data.schemaVersion, or 0 when a
    /// file lacks it, without acting on it here.
    /// </summary>
    public static int CurrentSchemaVersion = 5;

#region IDataPersistor

    public bool Save()
	{
        // Load and Delete build the same path, so the file name must match in all three.
        string filePath = Application.persistentDataPath + "/persistedData.json";

        Hashtable mainMap = new Hashtable();

        mainMap[SchemaVersionKey] = CurrentSchemaVersion;

        mainMap[LifeCountKey] = data.lifeCount;
        mainMap[CoinBalanceKey] = data.coinBalance;
        mainMap[NextLifeTimeKey] = data.nextLifeTime;
        mainMap[IsMonetizerKey] = data.isMonetizer;
        mainMap[BoughtLifePackKey] = data.boughtLifePacks;
        mainMap[BoughtPOLExtraBallsKey] = data.boughtPOLExtraBalls;
        mainMap[HasSentFBRequestKey] = data.hasSentFBRequest;
        mainMap[PlayerIDKey] = data.playerID;
        mainMap[PlayerFBIDKey] = data.playerFBID;
        mainMap[PlayerFBTokenKey] = data.playerFBToken;
        mainMap[RoundIDKey] = data.roundID;
        mainMap[MaxLevelPlayedKey] = data.maxLevelPlayed;
        mainMap[CrewGateNameKey] = data.crewGateName;
        mainMap[CrewGateTimerEndTimeKey] = data.crewGateTimerEndTime;
        mainMap[CrewGateIsCompletedKey] = data.crewGateIsCompleted;
        mainMap[LocalNotificationEnabledKey] = data.localNotificationEnabled;
        mainMap[ExtraBallBoostEnabledKey] = data.extraBallBoostEnabled;
        mainMap[LastReturnFlowTimeKey] = data.lastReturnFlowTime;
        mainMap[BoostsUsedCountKey] = data.boostsUsedCount;

        mainMap[UnlimitedLivesActiveKey] = data.unlimitedLivesActive;
        mainMap[BossBattleCurrentSeriesIndexKey] = data.bossBattleCurrentSeriesIndex;
        mainMap[HasCompletedAllAvailableContentKey] = data.hasCompletedAllAvailableContent;
        mainMap[ActiveEventKey] = data.activeEvent;
        mainMap[EventOptInDateKey] = data.eventOptInDate;
        mainMap[InstallDateKey] = data.installDate;
        mainMap[LifetimePurchaseCountKey] = data.lifetimePurchaseCount;
        mainMap[LastPurchaseDateKey] = data.lastPurchaseDate;

        // Nested records are stored as arrays of their ToString text. Load rebuilds each one with
        // ConstructFromString, so any text that method rejects makes that entry drop out on the
        // next load.
        List<string> outputLevels = new List<string>();
        foreach (PersistedLevelData level in data.levels)
        {
            outputLevels.Add(level.ToString());
        }
        mainMap[LevelsKey] = outputLevels;

        List<string> outputPreferences = new List<string>();
        foreach (PersistedPreferenceData pref in data.preferences)
        {
            outputPreferences.Add(pref.ToString());
        }
        mainMap[PreferencesKey] = outputPreferences;

        List<string> outputInventory = new List<string>();
        foreach (InventoryItemData item in data.inventory)
        {
            outputInventory.Add(item.ToString());
        }
        mainMap[InventoryKey] = outputInventory;

        // Plain string lists go in as they are and become JSON arrays; on load, only their string
        // elements are kept.
        mainMap[CrewGateFacebookIDsKey] = data.crewGateFacebookIDs;

        mainMap[AcceptedRewardsKey] = data.acceptedRewards;

        mainMap[LifeRewardKey] = data.lifeReward;

        List<string> outputLifeDatas = new List<string>();
        foreach (PersistedLifeData lifeData in data.lifeData)
        {
            outputLifeDatas.Add(lifeData.ToString());
        }
        mainMap[LifeDataKey] = outputLifeDatas;

        List<string> outputWinTrackingData = new List<string>();
        foreach (AchievementsTrackingData winTrackingData in data.achievementsTrackingData)
        {
            outputWinTrackingData.Add(winTrackingData.ToString());
        }
        mainMap[AchievementsTrackingDataKey] = outputWinTrackingData;

        List<string> outputChallengeData = new List<string>();
        foreach (AchievementsTrackingData challengeData in data.challengeTrackingData)
        {
            outputChallengeData.Add(challengeData.ToString());
        }
        mainMap[ChallengeTrackingDataKey] = outputChallengeData;
        mainMap[ChallengeResetDateKey] = data.lastChallengeResetDate;
        mainMap[ChallengeSpinsKey] = data.challengeSpinsToday;
        mainMap[ChallengeTutorialKey] = data.hasSeenChallengeTutorial;
        mainMap[ChallengeConfigurationKey] = data.dailyChallengeConfiguration;

        mainMap[CompletedEventsKey] = data.completedEvents;
        mainMap[ParticipatedEventsKey] = data.participatedEvents;
        mainMap[LastEventNameKey] = data.lastEventName;
        mainMap[EventBoostAvailabilityKey] = data.eventBoostAvailability;
        mainMap[HasShownMasterCreditTutorialKey] = data.hasShownMasterCreditTutorial;

            

        // Only serialization and writing are guarded here; an exception while gathering the fields
        // above is not caught and reaches the caller.
        try
		{
			string mainJSONString = Json.Serialize(mainMap);

			// Opening a StreamWriter on a path replaces any existing file; returning inside the
			// using still disposes the writer, which flushes the text before true is returned.
			using (StreamWriter sw = new StreamWriter(filePath))
			{
				sw.Write(mainJSONString);
                return true;
			}
		}
		catch
		{
			PDebug.LogError("Error while saving the json save file");
		}

		return false;
	}

	public bool Load()
	{
        string filePath = Application.persistentDataPath + "/persistedData.json";

		// Cleared first, so a missing file or any failure leaves data null rather than holding the
		// previous contents.
		data = null;

		try 
		{
			// A missing file is not treated as an error: nothing is logged and false is returned.
			if (File.Exists(filePath))
			{
				using (StreamReader sr = new StreamReader(filePath))
				{
					string mainJSONString = sr.ReadToEnd();

					// If the root is not a JSON object the cast throws, and the catch below
					// reports the failure.
					Dictionary<string, object> mainMap = (Dictionary<string, object>)Json.Deserialize(mainJSONString);

					populateCachedData(mainMap);

                    return true;
				}
			}
		}
		catch(System.Exception exc)
		{
			PDebug.LogError("Error while loading the json save file");
            PDebug.LogError(exc.StackTrace);
            // Discards the partly built object that populateCachedData may have assigned before
            // throwing, so callers never see a half-loaded state.
            data = null;
		}

        return false;
	}

	/// <summary>
	/// Each value goes through a typed getter that returns the given default when the key is
	/// missing, null or unconvertible, so files written without newer keys still load. Defaults
	/// differ per field; for example lifeCount is 5, coinBalance 10, boostsUsedCount 5 and
	/// localNotificationEnabled true.
	/// </summary>
	private void populateCachedData(Dictionary<string, object> input)
	{
		// Build the cache

        data = new PersistedData();

        data.schemaVersion = GetIntFromDictionary(ref input, SchemaVersionKey, 0);

        data.lifeCount = GetIntFromDictionary(ref input, LifeCountKey, 5);
        data.coinBalance = GetLongFromDictionary(ref input, CoinBalanceKey, 10);
        data.nextLifeTime = GetStringFromDictionary(ref input, NextLifeTimeKey, null);
        data.isMonetizer = GetBoolFromDictionary(ref input, IsMonetizerKey, false);
        data.boughtLifePacks = GetBoolFromDictionary(ref input, BoughtLifePackKey, false);
        data.boughtPOLExtraBalls = GetBoolFromDictionary(ref input, BoughtPOLExtraBallsKey, false);
        data.hasSentFBRequest = GetBoolFromDictionary(ref input, HasSentFBRequestKey, false);
        data.playerID = GetStringFromDictionary(ref input, PlayerIDKey, null);
        data.playerFBID = GetStringFromDictionary(ref input, PlayerFBIDKey, null);
        data.playerFBToken = GetStringFromDictionary(ref input, PlayerFBTokenKey, null);
        data.roundID = GetIntFromDictionary(ref input, RoundIDKey, 0);
        data.maxLevelPlayed = GetIntFromDictionary(ref input, MaxLevelPlayedKey, 0);
        data.crewGateName = GetStringFromDictionary(ref input, CrewGateNameKey, string.Empty);
        data.crewGateTimerEndTime = GetStringFromDictionary(ref input, CrewGateTimerEndTimeKey, string.Empty);
        data.crewGateIsCompleted = GetBoolFromDictionary(ref input, CrewGateIsCompletedKey, false);
        data.localNotificationEnabled = GetBoolFromDictionary(ref input, LocalNotificationEnabledKey, true);
        data.extraBallBoostEnabled = GetBoolFromDictionary(ref input, ExtraBallBoostEnabledKey, false);
        data.lastReturnFlowTime = GetStringFromDictionary(ref input, LastReturnFlowTimeKey, string.Empty);
        data.boostsUsedCount = GetIntFromDictionary(ref input, BoostsUsedCountKey, 5);
        data.unlimitedLivesActive = GetBoolFromDictionary(ref input, UnlimitedLivesActiveKey, false);
        data.bossBattleCurrentSeriesIndex = GetIntFromDictionary(ref input, BossBattleCurrentSeriesIndexKey, 0);

        data.levels = GetDataListFromDictionary<PersistedLevelData>(ref input, LevelsKey, new List<PersistedLevelData>());

        data.preferences = GetDataListFromDictionary<PersistedPreferenceData>(ref input, PreferencesKey, new List<PersistedPreferenceData>());

        data.inventory = GetDataListFromDictionary<InventoryItemData>(ref input, InventoryKey, new List<InventoryItemData>());

        data.crewGateFacebookIDs = GetStringListFromDictionary(ref input, CrewGateFacebookIDsKey, new List<string>());

        data.acceptedRewards = GetStringListFromDictionary(ref input, AcceptedRewardsKey, new List<string>());

        data.lifeReward = GetIntFromDictionary(ref input, LifeRewardKey, 0);

        data.lifeData = GetDataListFromDictionary<PersistedLifeData>(ref input, LifeDataKey, new List<PersistedLifeData>());

        data.hasCompletedAllAvailableContent = GetBoolFromDictionary(ref input, HasCompletedAllAvailableContentKey, false);
        data.activeEvent = GetStringFromDictionary(ref input, ActiveEventKey, string.Empty);
        data.eventOptInDate = GetStringFromDictionary(ref input, EventOptInDateKey, string.Empty);
        data.installDate = GetStringFromDictionary(ref input, InstallDateKey, string.Empty);
        data.lifetimePurchaseCount = GetIntFromDictionary(ref input, LifetimePurchaseCountKey, 0);
        data.participatedEvents = GetBoolFromDictionary(ref input, ParticipatedEventsKey, false);
        data.lastEventName = GetStringFromDictionary(ref input, LastEventNameKey, string.Empty);
        data.lastPurchaseDate = GetStringFromDictionary(ref input, LastPurchaseDateKey, string.Empty);
        data.completedEvents = GetStringListFromDictionary(ref input, CompletedEventsKey, new List<string>());
        data.eventBoostAvailability = GetIntFromDictionary(ref input, EventBoostAvailabilityKey, 0);
        data.hasShownMasterCreditTutorial = GetBoolFromDictionary(ref input, HasShownMasterCreditTutorialKey, false);

        // This call runs after lifeCount and lifeData are both assigned above, so it must stay
        // below them.
        data.SyncPersistedLifeData();//Make sure Life data is properly set relative to life count
        
        //Win tracking
        List<string> cachedWinTracking = GetStringListFromDictionary(ref input, AchievementsTrackingDataKey, new List<string>());
        int loadedSize = cachedWinTracking.Count;
        // Entries are parsed one by one as in GetDataListFromDictionary. An entry whose
        // ConstructFromString throws is logged and skipped while the rest are kept, and a missing
        // key yields an empty list.
        data.achievementsTrackingData = new List<AchievementsTrackingData>();
        for (int i = 0; i < loadedSize; ++i)
        {
            try
            {
                AchievementsTrackingData curLoadedWinData = new AchievementsTrackingData();
                curLoadedWinData.ConstructFromString(cachedWinTracking[i]);
                data.achievementsTrackingData.Add(curLoadedWinData);
            }
            catch
            {
                PDebug.LogError("Failed to parse challenge data tracking string " + cachedWinTracking[i]);
            }
        }

        // Challenge records use the same AchievementsTrackingData type and the same
        // skip-on-failure parsing, but have their own key and list.
        List<string> cachedChallengeTracking = GetStringListFromDictionary(ref input, ChallengeTrackingDataKey, new List<string>());
        loadedSize = cachedChallengeTracking.Count;
        data.challengeTrackingData = new List<AchievementsTrackingData>();
        for (int i = 0; i < loadedSize; ++i)
        {
            try
            {
                AchievementsTrackingData curLoadedChallengeData = new AchievementsTrackingData();
                curLoadedChallengeData.ConstructFromString(cachedChallengeTracking[i]);
                data.challengeTrackingData.Add(curLoadedChallengeData);
            }
            catch
            {
                PDebug.LogError("Failed to parse challenge data tracking string " + cachedChallengeTracking[i]);
            }
        }

        data.lastChallengeResetDate = GetStringFromDictionary(ref input, ChallengeResetDateKey, string.Empty);
        data.challengeSpinsToday = GetIntFromDictionary(ref input, ChallengeSpinsKey, 0);
        data.hasSeenChallengeTutorial = GetBoolFromDictionary(ref input, ChallengeTutorialKey, false);
        data.dailyChallengeConfiguration = GetStringFromDictionary(ref input, ChallengeConfigurationKey, string.Empty);
    }

	/// <summary>
	/// Converts through the value's string form, so a JSON number and a numeric string both work:
	/// 42 or "42" give 42. Values such as 3.5, other text or a number beyond int range throw, are
	/// logged, and give defaultValue; a missing key or JSON null returns the default without
	/// logging.
	/// </summary>
	private int GetIntFromDictionary(ref Dictionary<string, object> dict, string key, int defaultValue)
	{
		object val;
		dict.TryGetValue(key, out val);
		if (val != null)
		{
			try { return System.Convert.ToInt32(val.ToString()); }
			catch (System.Exception) { PDebug.LogError("Invalid value for " + key); }
		}
		
		return defaultValue;
	}

    /// <summary>
    /// Same scheme as GetIntFromDictionary but at 64-bit width, so coin balances above int.MaxValue
    /// load intact.
    /// </summary>
    private long GetLongFromDictionary(ref Dictionary<string, object> dict, string Key, long defaultValue)
    {
        object val;
        dict.TryGetValue(Key, out val);

        if (val != null)
        {
            try { return System.Convert.ToInt64(val.ToString()); }
            catch (System.Exception) { PDebug.LogError("Invalid value for " + Key); }
        }

        return defaultValue;
    }

	/// <summary>
	/// Convert.ToBoolean on a string accepts only true or false in any letter case. A JSON true
	/// becomes "True" and parses, while 1 or "yes" are logged and fall back to the default.
	/// </summary>
	private bool GetBoolFromDictionary(ref Dictionary<string, object> dict, string key, bool defaultValue)
	{
		object val;
		dict.TryGetValue(key, out val);
		if (val != null)
		{
			try { return System.Convert.ToBoolean(val.ToString()); }
			catch (System.Exception) { PDebug.LogError("Invalid value for " + key); }
		}
		
		return defaultValue;
	}

	/// <summary>
	/// No conversion happens here: only values that are already strings are returned, so a number
	/// stored under a string key silently yields the default.
	/// </summary>
	private string GetStringFromDictionary(ref Dictionary<string, object> dict, string key, string defaultValue)
	{
		object val;
		dict.TryGetValue(key, out val);
		if (val is string)
			return (string)val;

		return defaultValue;
	}

    /// <summary>
    /// Returns a new list holding only the string elements of a JSON array and silently drops the
    /// others, e.g. ["a", 3, "b"] gives ["a", "b"]. A missing key or a non-array value returns
    /// defaultValue itself, which may be null, as GetDataListFromDictionary relies on.
    /// </summary>
    private List<string> GetStringListFromDictionary(ref Dictionary<string, object> dict, string key, List<string> defaultValue)
    {
        object val;
        dict.TryGetValue(key, out val);
        if (val is List<object>)
        {
            List<string> listOut = new List<string>();

            foreach (object element in (List<object>)val)
            {
                string stringElement = element as string;
                if (stringElement != null)
                {
                    listOut.Add(stringElement);
                }
            }

            return listOut;
        }

        return defaultValue;
        
    }

    /// <summary>
    /// Treats any non-null value as an array and converts each element with Convert.ToInt32. Unlike
    /// the other readers nothing is caught here, so a non-array value or an unconvertible element
    /// throws to the caller.
    /// </summary>
    private List<int> GetIntListFromDictionary(ref Dictionary<string, object> dict, string key, List<int> defaultValue)
    {
        object val;
        dict.TryGetValue(key, out val);
        if (val != null)
        {
            List<int> listOut = new List<int>();

            foreach (object element in (List<object>)val)
            {
                
                int intElement = System.Convert.ToInt32(element);
                    listOut.Add(intElement);
                
            }

            return listOut;
        }

        return defaultValue;

    }

    /// <summary>
    /// Passes null as the default to tell a missing key from an empty array: a missing key returns
    /// the caller's default, while an existing array always yields a fresh list. Each string builds
    /// a new T through ConstructFromString; entries that throw are logged and left out, so the
    /// result can be shorter than the stored array.
    /// </summary>
    private List<T> GetDataListFromDictionary<T>(ref Dictionary<string, object> dict, string key, List<T> defaultValue) where T : StringConstructable, new()
    {
        List<string> input = GetStringListFromDictionary(ref dict, key, null);
        if (input == null)
        {
            return defaultValue;
        }

        List<T> listOut = new List<T>();

        foreach (string element in input)
        {
            try
            {
                T dataElement = new T();
                dataElement.ConstructFromString(element);

                listOut.Add(dataElement);
            }
            catch (System.Exception)
            {
                PDebug.LogError("Failed to parse data string " + element);
            }
        }

        return listOut;
    }

    /// <summary>
    /// Uses the same path as Save and Load; File.Delete raises no error when the file is already
    /// absent.
    /// </summary>
    public void Delete()
    {
        string filePath = Application.persistentDataPath + "/persistedData.json";
        File.Delete(filePath);
    }

#endregion
}
