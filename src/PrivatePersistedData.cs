/*
 * Holds the player's private save fields and reconciles a locally attempted save with the server's
 * copy. ResolveDataCallback builds its result by writing into the attempted object itself, so each
 * attempted value must be read before its field is overwritten. Flags are ORed, counters take the
 * maximum, keyed lists are merged entry by entry, and the remaining fields come from the server.
 * Helpers handle crew gates, daily challenges, tracking lists, string lists and inventory, each
 * either writing into the result or returning a list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PrivatePersistedData : Endure.PersistableData
{
	private const string ServerBucketKey = "PrivatePersistedData";

	/// <summary>
	/// Each new instance records whatever value this static holds when it is constructed.
	/// </summary>
	public static int CurrentSchemaVersion = 1;

	public int schemaVersion = CurrentSchemaVersion;
	public bool isMonetizer;
	public bool boughtLifePacks;
	public bool boughtPOLExtraBalls;
	public bool hasSentFBRequest;
	public string playerFBID;
	public int roundID;
	public int maxLevelPlayed;
	public string crewGateName = string.Empty;
	public string crewGateTimerEndTime = string.Empty;
	public bool crewGateIsCompleted;
	public bool localNotificationEnabled = true;
	public bool extraBallBoostEnabled;
	public int boostsUsedCount;
	public bool unlimitedLivesActive;
	public int bossBattleCurrentSeriesIndex;
	public bool hasCompletedAllAvailableContent;
	public string lastReturnFlowTime = string.Empty;
	public List<PersistedLevelData> levels = new List<PersistedLevelData>();
	public List<PersistedPreferenceData> preferences = new List<PersistedPreferenceData>();
	public List<InventoryItemData> inventory = new List<InventoryItemData>();
	public List<string> crewGateFacebookIDs = new List<string>();
	public List<string> acceptedRewards = new List<string>();
	public List<PersistedLifeData> lifeData = new List<PersistedLifeData>();
	public List<AchievementsTrackingData> achievementsTrackingData = new List<AchievementsTrackingData>();
	public List<string> completedEvents = new List<string>();
	public bool participatedEvents;
	public string lastEventName = string.Empty;
	public long coinBalance = 10L;
	public string activeEvent = string.Empty;
	public string eventOptInDate = string.Empty;
	public string installDate = string.Empty;
	public int lifetimePurchaseCount;
	public string lastPurchaseDate = string.Empty;
	public bool hasSeenChallengeTutorial;
	public int challengeSpinsToday;
	public string dailyChallengeConfiguration = string.Empty;
	public string lastChallengeResetDate = string.Empty;
	public List<AchievementsTrackingData> challengeTrackingData = new List<AchievementsTrackingData>();
	public int eventBoostAvailability;
	public bool hasShownMasterCreditTutorial;

	public string getServerBucket()
	{
		return ServerBucketKey;
	}

	public static PrivatePersistedData ResolveDataCallback(PrivatePersistedData lastSuccessfulSave, PrivatePersistedData attempted, PrivatePersistedData onServer)
	{
		PDebug.Log("<PrivatePersistedData> Resolve Save Data");

		// resolved is the same object as attempted, not a copy, so every assignment below
		// overwrites the attempted save.
		PrivatePersistedData resolved = attempted;
		resolved.schemaVersion = Math.Max(attempted.schemaVersion, onServer.schemaVersion);
		resolved.isMonetizer = attempted.isMonetizer || onServer.isMonetizer;
		resolved.boughtLifePacks = attempted.boughtLifePacks || onServer.boughtLifePacks;
		resolved.boughtPOLExtraBalls = attempted.boughtPOLExtraBalls || onServer.boughtPOLExtraBalls;
		resolved.hasSentFBRequest = attempted.hasSentFBRequest || onServer.hasSentFBRequest;
		resolved.roundID = Math.Max(attempted.roundID, onServer.roundID);
		// Kept before the next line overwrites maxLevelPlayed, because the
		// hasCompletedAllAvailableContent choice below compares the server against the original
		// attempted value.
		int attemptedMaxLevelPlayed = attempted.maxLevelPlayed;
		resolved.maxLevelPlayed = Math.Max(attempted.maxLevelPlayed, onServer.maxLevelPlayed);
		// The notification setting follows the local side only.
		resolved.localNotificationEnabled = attempted.localNotificationEnabled;
		resolved.hasShownMasterCreditTutorial = attempted.hasShownMasterCreditTutorial || onServer.hasShownMasterCreditTutorial;

		// Levels: start from the attempted save, then merge in the server's copy of each level.
		Dictionary<string, PersistedLevelData> levelsByName = new Dictionary<string, PersistedLevelData>();
		// Within one list, a later level with the same name replaces an earlier one.
		for (int i = 0; i < attempted.levels.Count; i++)
		{
			PersistedLevelData attemptedLevel = attempted.levels[i];
			levelsByName[attemptedLevel.name] = attemptedLevel;
		}

		for (int i = 0; i < onServer.levels.Count; i++)
		{
			PersistedLevelData serverLevel = onServer.levels[i];
			PersistedLevelData existingLevel = null;
			// A level on both sides is merged into the server object, which then takes the
			// attempted copy's place. Example: attempted A, B and server B, C give A from
			// attempted, B merged, C from the server.
			if (levelsByName.TryGetValue(serverLevel.name, out existingLevel))
			{
				serverLevel.Merge(existingLevel);
			}
			levelsByName[serverLevel.name] = serverLevel;
		}

		List<PersistedLevelData> mergedLevels = new List<PersistedLevelData>(levelsByName.Values);
		// Sorting by name makes the order independent of dictionary order; string.Compare here is
		// culture-sensitive.
		mergedLevels.Sort((PersistedLevelData left, PersistedLevelData right) => string.Compare(left.name, right.name));
		resolved.levels = mergedLevels;

		// Lives: keep the server's list, but take the higher life count for the local player.
		List<PersistedLifeData> mergedLifeData = new List<PersistedLifeData>(onServer.lifeData);
		PersistedLifeData attemptedPlayerLife = attempted.lifeData.Find((PersistedLifeData life) => life.playerID == PersistedDataManager.instance.GetPlayerID());
		PersistedLifeData serverPlayerLife = mergedLifeData.Find((PersistedLifeData life) => life.playerID == PersistedDataManager.instance.GetPlayerID());
		if (attemptedPlayerLife != null)
		{
			if (serverPlayerLife != null)
			{
				serverPlayerLife.lifeCount = Math.Max(attemptedPlayerLife.lifeCount, serverPlayerLife.lifeCount);
			}
			else
			{
				mergedLifeData.Add(attemptedPlayerLife);
			}
		}
		resolved.lifeData = mergedLifeData;

		MergeCrewGateData(attempted, onServer, resolved);

		// A tie keeps the attempted value.
		if (onServer.maxLevelPlayed > attemptedMaxLevelPlayed)
		{
			resolved.hasCompletedAllAvailableContent = onServer.hasCompletedAllAvailableContent;
		}
		else
		{
			resolved.hasCompletedAllAvailableContent = attempted.hasCompletedAllAvailableContent;
		}

		// Any tunable value other than "server authoritative", including an absent one, falls into
		// merge-max.
		switch (ServerTunablesManager.QueryString("inventoryMergeMethod", "merge-max"))
		{
			case "server authoritative":
				resolved.inventory = onServer.inventory;
				resolved.coinBalance = onServer.coinBalance;
				resolved.unlimitedLivesActive = onServer.unlimitedLivesActive;
				break;
			case "merge-max":
			default:
				resolved.inventory = MergeInventoryItemData(attempted.inventory, onServer.inventory);
				resolved.coinBalance = Math.Max(attempted.coinBalance, onServer.coinBalance);
				resolved.unlimitedLivesActive = attempted.unlimitedLivesActive || onServer.unlimitedLivesActive;
				break;
		}

		MergeAchievementsTrackingData(attempted, onServer, resolved);
		MergeChallengeData(attempted, onServer, resolved);

		resolved.acceptedRewards = MergeStringLists(attempted.acceptedRewards, onServer.acceptedRewards);
		resolved.completedEvents = MergeStringLists(attempted.completedEvents, onServer.completedEvents);
		resolved.participatedEvents = attempted.participatedEvents || onServer.participatedEvents;

		// The server wins for everything else.
		resolved.lastEventName = onServer.lastEventName;
		resolved.preferences = onServer.preferences;
		resolved.boostsUsedCount = onServer.boostsUsedCount;
		resolved.bossBattleCurrentSeriesIndex = onServer.bossBattleCurrentSeriesIndex;
		resolved.activeEvent = onServer.activeEvent;
		resolved.eventOptInDate = onServer.eventOptInDate;
		resolved.installDate = onServer.installDate;
		resolved.lifetimePurchaseCount = onServer.lifetimePurchaseCount;
		resolved.lastPurchaseDate = onServer.lastPurchaseDate;
		resolved.eventBoostAvailability = onServer.eventBoostAvailability;

		return resolved;
	}

	/// <summary>
	/// Union that keeps the attempted order and appends server entries not yet present, e.g. [a, b]
	/// and [b, c] give [a, b, c]; duplicates already in the attempted list stay.
	/// </summary>
	private static List<string> MergeStringLists(List<string> attempted, List<string> onServer)
	{
		List<string> merged = new List<string>(attempted);
		for (int i = 0; i < onServer.Count; i++)
		{
			string entry = onServer[i];
			if (!merged.Contains(entry))
			{
				merged.Add(entry);
			}
		}
		return merged;
	}

	/// <summary>
	/// Attempted entries are cloned so raising a value leaves the attempted objects alone. Server
	/// entries are matched by key, only the first match counting if a key repeats; a match keeps
	/// the larger value, others are cloned and appended. Example: attempted {k: 3} and server {k:
	/// 5, j: 1} give {k: 5, j: 1}.
	/// </summary>
	private static void MergeAchievementsTrackingData(PrivatePersistedData attempted, PrivatePersistedData onServer, PrivatePersistedData newSave)
	{
		List<AchievementsTrackingData> merged = new List<AchievementsTrackingData>();
		for (int i = 0; i < attempted.achievementsTrackingData.Count; i++)
		{
			merged.Add(attempted.achievementsTrackingData[i].Clone() as AchievementsTrackingData);
		}

		for (int i = 0; i < onServer.achievementsTrackingData.Count; i++)
		{
			AchievementsTrackingData serverEntry = onServer.achievementsTrackingData[i];
			AchievementsTrackingData existing = merged.Find((AchievementsTrackingData entry) => entry.key == serverEntry.key);
			if (existing != null)
			{
				existing.value = Math.Max(existing.value, serverEntry.value);
			}
			else
			{
				merged.Add(serverEntry.Clone() as AchievementsTrackingData);
			}
		}

		newSave.achievementsTrackingData = merged;
	}

	/// <summary>
	/// Treats the challenge fields as one block tied to the last reset date. Matching dates merge
	/// the two blocks; otherwise the later parsable date wins the whole block, and if only the
	/// server's date parses the server wins. When only the attempted date parses, or neither does,
	/// the attempted block is kept.
	/// </summary>
	private static void MergeChallengeData(PrivatePersistedData attempted, PrivatePersistedData onServer, PrivatePersistedData newSave)
	{
		DateTime attemptedResetDate = DateTime.MinValue;
		DateTime serverResetDate = DateTime.MinValue;
		bool attemptedHasDate = DateTime.TryParse(attempted.lastChallengeResetDate, out attemptedResetDate);
		bool serverHasDate = DateTime.TryParse(onServer.lastChallengeResetDate, out serverResetDate);

		if (attemptedHasDate && serverHasDate)
		{
			if (serverResetDate == attemptedResetDate)
			{
				MergeChallengeTrackingData(attempted, onServer, newSave);
				newSave.challengeSpinsToday = Mathf.Max(attempted.challengeSpinsToday, onServer.challengeSpinsToday);
				newSave.hasSeenChallengeTutorial = attempted.hasSeenChallengeTutorial || onServer.hasSeenChallengeTutorial;
				newSave.dailyChallengeConfiguration = onServer.dailyChallengeConfiguration;
				newSave.lastChallengeResetDate = onServer.lastChallengeResetDate;
			}
			else if (serverResetDate > attemptedResetDate)
			{
				newSave.challengeTrackingData = onServer.challengeTrackingData;
				newSave.hasSeenChallengeTutorial = onServer.hasSeenChallengeTutorial;
				newSave.dailyChallengeConfiguration = onServer.dailyChallengeConfiguration;
				newSave.challengeSpinsToday = onServer.challengeSpinsToday;
				newSave.lastChallengeResetDate = onServer.lastChallengeResetDate;
			}
			else
			{
				newSave.challengeTrackingData = attempted.challengeTrackingData;
				newSave.hasSeenChallengeTutorial = attempted.hasSeenChallengeTutorial;
				newSave.dailyChallengeConfiguration = attempted.dailyChallengeConfiguration;
				newSave.challengeSpinsToday = attempted.challengeSpinsToday;
				newSave.lastChallengeResetDate = attempted.lastChallengeResetDate;
			}
		}
		else if (serverHasDate)
		{
			newSave.challengeTrackingData = onServer.challengeTrackingData;
			newSave.hasSeenChallengeTutorial = onServer.hasSeenChallengeTutorial;
			newSave.dailyChallengeConfiguration = onServer.dailyChallengeConfiguration;
			newSave.challengeSpinsToday = onServer.challengeSpinsToday;
			newSave.lastChallengeResetDate = onServer.lastChallengeResetDate;
		}
		else
		{
			newSave.challengeTrackingData = attempted.challengeTrackingData;
			newSave.hasSeenChallengeTutorial = attempted.hasSeenChallengeTutorial;
			newSave.dailyChallengeConfiguration = attempted.dailyChallengeConfiguration;
			newSave.challengeSpinsToday = attempted.challengeSpinsToday;
			newSave.lastChallengeResetDate = attempted.lastChallengeResetDate;
		}
	}

	/// <summary>
	/// Same key-wise maximum merge as MergeAchievementsTrackingData, applied to the challenge
	/// lists; called only when both reset dates match.
	/// </summary>
	private static void MergeChallengeTrackingData(PrivatePersistedData attempted, PrivatePersistedData onServer, PrivatePersistedData newSave)
	{
		List<AchievementsTrackingData> merged = new List<AchievementsTrackingData>();
		for (int i = 0; i < attempted.challengeTrackingData.Count; i++)
		{
			merged.Add(attempted.challengeTrackingData[i].Clone() as AchievementsTrackingData);
		}

		for (int i = 0; i < onServer.challengeTrackingData.Count; i++)
		{
			AchievementsTrackingData serverEntry = onServer.challengeTrackingData[i];
			AchievementsTrackingData existing = merged.Find((AchievementsTrackingData entry) => entry.key == serverEntry.key);
			if (existing != null)
			{
				existing.value = Math.Max(existing.value, serverEntry.value);
			}
			else
			{
				merged.Add(serverEntry.Clone() as AchievementsTrackingData);
			}
		}

		newSave.challengeTrackingData = merged;
	}

	/// <summary>
	/// Compares progress by each gate's level index. A higher server index, or an attempted index
	/// of -1, takes every gate field from the server; that test comes first, so it wins even when
	/// the server is also -1. A higher attempted index keeps the attempted fields.
	/// </summary>
	private static void MergeCrewGateData(PrivatePersistedData attempted, PrivatePersistedData onServer, PrivatePersistedData newSave)
	{
		int serverGateIndex = SharedManagers.levelManager.GetCrewGateIndexForLevel(onServer.crewGateName);
		int attemptedGateIndex = SharedManagers.levelManager.GetCrewGateIndexForLevel(attempted.crewGateName);

		if (serverGateIndex > attemptedGateIndex || attemptedGateIndex == -1)
		{
			newSave.crewGateName = onServer.crewGateName;
			newSave.crewGateTimerEndTime = onServer.crewGateTimerEndTime;
			newSave.crewGateIsCompleted = onServer.crewGateIsCompleted;
			newSave.crewGateFacebookIDs = onServer.crewGateFacebookIDs;
		}
		else if (attemptedGateIndex > serverGateIndex)
		{
			newSave.crewGateName = attempted.crewGateName;
			newSave.crewGateTimerEndTime = attempted.crewGateTimerEndTime;
			newSave.crewGateIsCompleted = attempted.crewGateIsCompleted;
			newSave.crewGateFacebookIDs = attempted.crewGateFacebookIDs;
		}
		else
		{
			// Same gate on both sides: completion on either side counts, and a completed gate
			// drops its timer and friend list. crewGateName is not assigned here, so it keeps
			// newSave's value, which in ResolveDataCallback is the attempted name.
			newSave.crewGateIsCompleted = onServer.crewGateIsCompleted || attempted.crewGateIsCompleted;
			if (newSave.crewGateIsCompleted)
			{
				newSave.crewGateTimerEndTime = string.Empty;
				newSave.crewGateFacebookIDs = new List<string>();
			}
			else
			{
				// The earlier end time wins. An attempted string that fails to parse leaves
				// MinValue, so the server can never be earlier and the attempted string is kept;
				// an unparsable server string also keeps the attempted one.
				DateTime serverEndTime = DateTime.MinValue;
				DateTime attemptedEndTime = DateTime.MinValue;
				bool serverHasEndTime = DateTime.TryParse(onServer.crewGateTimerEndTime, out serverEndTime);
				DateTime.TryParse(attempted.crewGateTimerEndTime, out attemptedEndTime);

				if (serverHasEndTime && serverEndTime < attemptedEndTime)
				{
					newSave.crewGateTimerEndTime = onServer.crewGateTimerEndTime;
				}
				else
				{
					newSave.crewGateTimerEndTime = attempted.crewGateTimerEndTime;
				}

				// A null list counts as zero; the longer list wins and a tie keeps the attempted
				// list.
				int serverFriendCount = onServer.crewGateFacebookIDs != null ? onServer.crewGateFacebookIDs.Count : 0;
				int attemptedFriendCount = attempted.crewGateFacebookIDs != null ? attempted.crewGateFacebookIDs.Count : 0;

				if (serverFriendCount > attemptedFriendCount)
				{
					newSave.crewGateFacebookIDs = onServer.crewGateFacebookIDs;
				}
				else
				{
					newSave.crewGateFacebookIDs = attempted.crewGateFacebookIDs;
				}
			}
		}
	}

	/// <summary>
	/// newSave here is the attempted inventory. Items are keyed by category and type joined with "
	/// : ".
	/// </summary>
	private static List<InventoryItemData> MergeInventoryItemData(List<InventoryItemData> newSave, List<InventoryItemData> onServer)
	{
		List<InventoryItemData> merged = new List<InventoryItemData>();

		switch (ServerTunablesManager.QueryString("inventoryMergeMethod", "merge-max"))
		{
			case "server authoritative":
				// Returns the server's list itself rather than a copy.
				merged = onServer;
				break;
			case "merge-max":
			default:
				HashSet<string> knownItems = new HashSet<string>();
				foreach (InventoryItemData localItem in newSave)
				{
					knownItems.Add(localItem.category + " : " + localItem.type);
					merged.Add(localItem);
				}

				foreach (InventoryItemData serverItem in onServer)
				{
					InventoryItemData itemToAdd = serverItem;
					// A server item whose key is known is combined with the local item through
					// InventoryItemData.Merge; the local one is removed and the result appended,
					// so merged items move to the end. Example: local [coins, ball] and server
					// [ball] give [coins, merged ball]. Items only on the server are appended
					// unchanged.
					if (knownItems.Contains(serverItem.category + " : " + serverItem.type))
					{
						InventoryItemData existing = merged.Find((InventoryItemData data) => data.category == serverItem.category && data.type == serverItem.type);
						itemToAdd = InventoryItemData.Merge(existing, serverItem);
						merged.Remove(existing);
					}
					merged.Add(itemToAdd);
				}
				break;
		}

		return merged;
	}
}
