/*
 * Holds the player's save state as public fields and lists, which XmlSerializer writes under a
 * root element named Data. LoadPrivateData fills these fields from a PrivatePersistedData.
 * GetPrivateData and GetPublicData copy them back into two cached objects that each call reuses.
 * Lives are kept per player ID in lifeData, and SyncPersistedLifeData keeps the entry for the
 * current playerID equal to lifeCount. Each record class below writes itself with ToString as
 * pipe-separated text, reads that text back through ConstructFromString, and can be cloned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;


[XmlRootAttribute("Data")]
public class PersistedData
{
	/// <summary>
	/// Initial playerID, replaced in the constructor by the player ID from PeggleUtil.
	/// </summary>
	public const string UnknownPlayerID = "Unknown";

	public bool unlimitedLivesActive;
	public int schemaVersion;
	public int lifeCount = 5;
	public string nextLifeTime;
	public long coinBalance = 10; // start the player out with 10 coins
	public bool isMonetizer;
	public bool boughtLifePacks;
	public bool boughtPOLExtraBalls;
	public bool hasSentFBRequest;
	public string playerFBID;
	public string playerFBToken;
	public string playerID = UnknownPlayerID;
	public int roundID;
	public int maxLevelPlayed;
	public bool crewGateIsCompleted; 
	public string crewGateName = string.Empty;
	public string crewGateTimerEndTime = string.Empty;
	public bool localNotificationEnabled = true;

	public int bossBattleCurrentSeriesIndex;
	public bool hasCompletedAllAvailableContent;
	public bool hasSeenChallengeTutorial;
	public bool extraBallBoostEnabled;

	public string lastReturnFlowTime = string.Empty;
	public int boostsUsedCount;
	public int lifeReward;
	public int challengeSpinsToday;
	public string dailyChallengeConfiguration = string.Empty;
	public string lastChallengeResetDate = string.Empty;
	public bool participatedEvents;
	
	/// <summary>
	/// The wrapper element is named Levels and each entry Level; the other XmlArray pairs below
	/// name their elements the same way.
	/// </summary>
	[XmlArray("Levels")]
	[XmlArrayItem("Level")]
	public List<PersistedLevelData> levels = new List<PersistedLevelData>();

	[XmlArray("Preferences")]
	[XmlArrayItem("Preference")]
	public List<PersistedPreferenceData> preferences = new List<PersistedPreferenceData>();

	[XmlArray("Inventory")]
	[XmlArrayItem("Item")]
	public List<InventoryItemData> inventory = new List<InventoryItemData>();

	[XmlArray("CrewGateFacebookIDs")]
	[XmlArrayItem("facebookID")]
	public List<string> crewGateFacebookIDs = new List<string>();

	[XmlArray("AcceptedRewards")]
	[XmlArrayItem("receipt")]
	public List<string> acceptedRewards = new List<string>();

	public List<PersistedLifeData> lifeData = new List<PersistedLifeData>();

	public List<AchievementsTrackingData> achievementsTrackingData = new List<AchievementsTrackingData>();
	public List<AchievementsTrackingData> challengeTrackingData = new List<AchievementsTrackingData>();


	public List<string> completedEvents = new List<string>();

	public string lastEventName = string.Empty;
	public string activeEvent = string.Empty;
	public string eventOptInDate = string.Empty;

	public int eventBoostAvailability;

	public string installDate = string.Empty;
	public int lifetimePurchaseCount;
	public string lastPurchaseDate = string.Empty;

	public bool hasShownMasterCreditTutorial;

	/// <summary>
	/// GetPrivateData and GetPublicData fill these and return them, so every call hands back the
	/// same object and an earlier result shows later values.
	/// </summary>
	PrivatePersistedData _privateData = new PrivatePersistedData();
	PublicPersistedData _publicData = new PublicPersistedData();

	public PersistedData()
	{
		// XmlSerializer runs this constructor before it sets fields, so a playerID stored in the
		// XML replaces this value on load.
		playerID = PeggleUtil.Instance.EncryptedPlayerId;
	}


	/// <summary>
	/// Lists other than lifeData are taken by reference, so later changes to them here also show in
	/// privateData's lists. lifeCount is taken only from the entry matching the current playerID;
	/// with no match it keeps its current value (5 on a new object).
	/// </summary>
	public void LoadPrivateData(PrivatePersistedData privateData)
	{
		schemaVersion = privateData.schemaVersion;
		isMonetizer = privateData.isMonetizer;
		boughtLifePacks = privateData.boughtLifePacks;
		boughtPOLExtraBalls = privateData.boughtPOLExtraBalls;
		hasSentFBRequest = privateData.hasSentFBRequest;

		roundID = privateData.roundID;
		maxLevelPlayed = privateData.maxLevelPlayed;
		levels = privateData.levels;
		preferences = privateData.preferences;
		inventory = privateData.inventory;
		crewGateFacebookIDs = privateData.crewGateFacebookIDs;
		crewGateName = privateData.crewGateName;

		crewGateTimerEndTime = privateData.crewGateTimerEndTime;
		crewGateIsCompleted = privateData.crewGateIsCompleted; 

		localNotificationEnabled = privateData.localNotificationEnabled;
		extraBallBoostEnabled = privateData.extraBallBoostEnabled;
		
		lastReturnFlowTime = privateData.lastReturnFlowTime;

		boostsUsedCount = privateData.boostsUsedCount;
		unlimitedLivesActive = privateData.unlimitedLivesActive;
		bossBattleCurrentSeriesIndex = privateData.bossBattleCurrentSeriesIndex;
		acceptedRewards = privateData.acceptedRewards;
		coinBalance = privateData.coinBalance;
		hasCompletedAllAvailableContent = privateData.hasCompletedAllAvailableContent;				
		activeEvent = privateData.activeEvent;
		eventOptInDate = privateData.eventOptInDate; 
		installDate = privateData.installDate; 
		lifetimePurchaseCount = privateData.lifetimePurchaseCount; 
		lastPurchaseDate = privateData.lastPurchaseDate;

		challengeSpinsToday = privateData.challengeSpinsToday;

		challengeTrackingData = privateData.challengeTrackingData;
		dailyChallengeConfiguration = privateData.dailyChallengeConfiguration;
		lastChallengeResetDate = privateData.lastChallengeResetDate;
		hasSeenChallengeTutorial = privateData.hasSeenChallengeTutorial;

		// The lookup uses the playerID set in the constructor, so entries for other IDs in the
		// save leave this lifeCount alone.
		PersistedLifeData privateLife = privateData.lifeData.Find(x => x.playerID == playerID);

		if (privateLife != null)
		{
			lifeCount = privateLife.lifeCount;
		}

		// A new list, so entries that SyncPersistedLifeData appends do not grow
		// privateData.lifeData; the entry objects themselves are still shared.
		lifeData = new List<PersistedLifeData>(privateData.lifeData);
		achievementsTrackingData = privateData.achievementsTrackingData;
		completedEvents = privateData.completedEvents;
		eventBoostAvailability = privateData.eventBoostAvailability;
		participatedEvents = privateData.participatedEvents;
		lastEventName = privateData.lastEventName;
		hasShownMasterCreditTutorial = privateData.hasShownMasterCreditTutorial;
	
	}


	/// <summary>
	/// Copies every field back into the cached private object and returns it; the same instance is
	/// returned on every call.
	/// </summary>
	public PrivatePersistedData GetPrivateData()
	{
		_privateData.schemaVersion = schemaVersion;
		_privateData.isMonetizer = isMonetizer;
		_privateData.boughtLifePacks = boughtLifePacks;
		_privateData.boughtPOLExtraBalls = boughtPOLExtraBalls;
		_privateData.hasSentFBRequest = hasSentFBRequest;
		_privateData.playerFBID = playerFBID;
		_privateData.roundID = roundID;
		_privateData.maxLevelPlayed = maxLevelPlayed;
		_privateData.levels = levels;
		_privateData.preferences = preferences;
		_privateData.inventory = inventory;
		_privateData.crewGateFacebookIDs = crewGateFacebookIDs;
		_privateData.crewGateName = crewGateName;
		_privateData.crewGateTimerEndTime = crewGateTimerEndTime;
		_privateData.crewGateIsCompleted = crewGateIsCompleted;

		_privateData.localNotificationEnabled = localNotificationEnabled;
		_privateData.extraBallBoostEnabled = extraBallBoostEnabled;
		
		_privateData.lastReturnFlowTime = lastReturnFlowTime;

		_privateData.boostsUsedCount = boostsUsedCount;
		_privateData.unlimitedLivesActive = unlimitedLivesActive;
		_privateData.bossBattleCurrentSeriesIndex = bossBattleCurrentSeriesIndex;
		_privateData.acceptedRewards = acceptedRewards;
		_privateData.hasCompletedAllAvailableContent = hasCompletedAllAvailableContent;		
		_privateData.activeEvent = activeEvent;
		_privateData.eventOptInDate = eventOptInDate; 
		_privateData.installDate = installDate; 
		_privateData.lifetimePurchaseCount = lifetimePurchaseCount; 
		_privateData.lastPurchaseDate = lastPurchaseDate;

		_privateData.challengeSpinsToday = challengeSpinsToday;
		_privateData.challengeTrackingData = challengeTrackingData;
		_privateData.dailyChallengeConfiguration = dailyChallengeConfiguration;
		_privateData.lastChallengeResetDate = lastChallengeResetDate;
		_privateData.hasSeenChallengeTutorial = hasSeenChallengeTutorial;
		// Runs before lifeData is assigned, so the saved list always has an entry for playerID
		// holding the current lifeCount.
		SyncPersistedLifeData();
		_privateData.lifeData = lifeData;
		_privateData.coinBalance = coinBalance;
		_privateData.achievementsTrackingData = achievementsTrackingData;
		_privateData.completedEvents = completedEvents;
		_privateData.participatedEvents = participatedEvents;
		_privateData.lastEventName = lastEventName;
		_privateData.eventBoostAvailability = eventBoostAvailability;
		_privateData.hasShownMasterCreditTutorial = hasShownMasterCreditTutorial;
	
		return _privateData;
	}


	public PublicPersistedData GetPublicData()
	{
		_publicData.playerFBID = playerFBID;
		_publicData.maxLevelPlayed = maxLevelPlayed;

		return _publicData;
	}


	public void SetLifeCount(int lifeCount, DateTime nextLifeTime)
	{
		this.lifeCount = lifeCount;
		// DateTime.ToString uses the current culture's format, so this text follows the device's
		// locale.
		this.nextLifeTime = nextLifeTime.ToString();

		SyncPersistedLifeData();
	}


	public void SetCoinBalance(long coinBalance)
	{
		this.coinBalance = coinBalance;
	}


	/// <summary>
	/// Finds or creates the entry for the current playerID. For example, with lifeData [{A,3}],
	/// playerID B and lifeCount 5, it appends {B,5}; a second call then updates that same entry
	/// instead of adding another.
	/// </summary>
	public void SyncPersistedLifeData()
	{
		PersistedLifeData privateLife = lifeData.Find(x => x.playerID == playerID);

		if (privateLife == null)
		{
			privateLife = new PersistedLifeData();
			privateLife.playerID = playerID;
			lifeData.Add(privateLife);
		}

		privateLife.lifeCount = lifeCount;
	}
}

/// <summary>
/// Does nothing by default; each subclass parses the text its own ToString writes.
/// </summary>
public class StringConstructable
{
	public virtual void ConstructFromString(string data)
	{

	}

}

public class PersistedLevelData : StringConstructable, ICloneable
{
	public string name;

	public bool locked = true;

	public int maxScore;

	public int maxStars;

	public int livesLost;

	public bool secretPegFound;

	/// <summary>
	/// Keeps the best of both copies. A level locked in one copy and unlocked in the other ends up
	/// unlocked; scores 1200 and 900 give 1200.
	/// </summary>
	public void Merge(PersistedLevelData other)
	{
		locked = locked && other.locked;
		maxScore = Math.Max(maxScore, other.maxScore);
		maxStars = Math.Max(maxStars, other.maxStars);
		livesLost = Math.Max(livesLost, other.livesLost);
		secretPegFound = secretPegFound || other.secretPegFound;
	}

	/// <summary>
	/// string.Clone returns the same instance, so name is shared with the original; a null name
	/// throws NullReferenceException.
	/// </summary>
	public object Clone()
	{
		return new PersistedLevelData()
		{
			name = this.name.Clone() as string,
			locked = locked,
			maxScore = maxScore,
			maxStars = maxStars,
			livesLost = livesLost,
			secretPegFound = secretPegFound,
		};
	}

	public override string ToString()
	{
		// For example, "L1|False|1200|3|0|True"; bool writes True or False, and Convert.ToBoolean
		// reads either case back.
		return string.Format("{0}|{1}|{2}|{3}|{4}|{5}", name, locked, maxScore, maxStars, livesLost, secretPegFound);
	}

	/// <summary>
	/// With fewer than 5 parts nothing changes. The sixth part is optional, so 5-part text still
	/// loads and secretPegFound keeps its value. Non-numeric score fields make Convert.ToInt32
	/// throw FormatException.
	/// </summary>
	public override void ConstructFromString(string data)
	{
		string[] components = data.Split('|');
		if (components.Length >= 5)
		{
			name = components[0];
			locked = Convert.ToBoolean(components[1]);
			maxScore = Convert.ToInt32(components[2]);
			maxStars = Convert.ToInt32(components[3]);
			livesLost = Convert.ToInt32(components[4]);

			if(components.Length >= 6)
			{
				secretPegFound = Convert.ToBoolean(components[5]);
			}
		}
	}
}

public class PersistedPreferenceData : StringConstructable, ICloneable
{
	public string key;
	
	public bool value;

	public object Clone()
	{
		return new PersistedPreferenceData()
		{
			key = key.Clone() as string,
			value = value,
		};
	}

	public override string ToString()
	{
		return string.Format("{0}|{1}", key, value);
	}

	public override void ConstructFromString(string data)
	{
		string[] components = data.Split('|');
		// Only text with exactly two parts is taken; anything else leaves key and value unchanged.
		if (components.Length == 2)
		{
			key = components[0];
			value = Convert.ToBoolean(components[1]);
		}
	}
}

public class InventoryItemData : StringConstructable, ICloneable
{
	public string category;
	public string type;
	public int count;
	public bool seeded;
	public string extraSeeded;
	
	public int used;

	/// <summary>
	/// Calls Clone on each string argument, so a null category, type or extraSeeded throws
	/// NullReferenceException.
	/// </summary>
	public static InventoryItemData Create(string _category, string _type, int _count, bool _seeded, string _extraSeeded, int _used)
	{
		return new InventoryItemData()
		{
			category = _category.Clone() as string,
			type = _type.Clone() as string,
			count = _count,
			seeded = _seeded,
			extraSeeded = _extraSeeded.Clone() as string,
			used = _used,
		};
	}

	/// <summary>
	/// A null extraSeeded becomes an empty string in the copy; type is assigned directly, which for
	/// a string is the same reference Clone would give.
	/// </summary>
	public object Clone()
	{
		return new InventoryItemData()
		{
			count = count,
			category = category.Clone() as string,
			type = type,
			seeded = seeded,
			extraSeeded = extraSeeded != null ? extraSeeded.Clone() as string : string.Empty,
			used = used,
		};
	}

	public override string ToString()
	{
		// For example, "balls|extra|3|True|L1_L2_|1", where extraSeeded lists level names, each
		// followed by an underscore.
		return string.Format("{0}|{1}|{2}|{3}|{4}|{5}", category, type, count, seeded, extraSeeded, used);
	}
	
	/// <summary>
	/// Reads in three tiers: 3 or more parts set category, type and count; 5 or more also set
	/// seeded and extraSeeded; 6 set used. Text with 4 parts sets only the first three fields.
	/// </summary>
	public override void ConstructFromString(string data)
	{
		string[] components = data.Split('|');
		if (components.Length >= 3)
		{
			category = components[0];
			type = components[1];
			count = Convert.ToInt32(components[2]);
		}

		if (components.Length >= 5)
		{
			seeded = Convert.ToBoolean(components[3]);
			extraSeeded = components[4];
		}

		if (components.Length >= 6)
		{
			used = Convert.ToInt32(components[5]);
		}
	}
	
	public bool GetExtraSeeded(string levelDescriptiveName)
	{
		if (string.IsNullOrEmpty(extraSeeded))
		{
			return false;
		}
		
		// The leading underscore bounds every name on both sides. With extraSeeded "L1_L12_": "L1"
		// gives "_L1_L12_", which contains "_L1_", so true; "L2" looks for "_L2_", which is
		// absent, so false.
		return ("_" + extraSeeded).Contains("_" + levelDescriptiveName + "_");
	}
	
	public void RecordExtraSeeded(string levelDescriptiveName)
	{
		if (GetExtraSeeded(levelDescriptiveName))
		{
			return;
		}
		
		// String concatenation treats a null extraSeeded as empty, so the first record gives
		// "name_".
		extraSeeded += string.Format("{0}_", levelDescriptiveName);
	}
	
	public void RecordItemUsed(int delta = 1)
	{
		// Never goes below zero: used 1 with delta -3 gives 0.
		used = Math.Max(0, used + delta);
	}

	public static InventoryItemData Merge(InventoryItemData newData, InventoryItemData onServer)
	{
		// The tunable defaults to "merge-max", and any unknown value falls through to that case as
		// well.
		string setting = ServerTunablesManager.QueryString("inventoryMergeMethod", "merge-max");
		switch(setting)
		{
			case "server authoritative":
				// The server's copy wins outright, and a clone keeps callers from sharing it.
				return onServer.Clone() as InventoryItemData;

			case "merge-max":
			default:
				{
					// Counts take the larger value and seeded is set if either copy has it.
					// category and type come from the local copy, while extraSeeded comes only
					// from the server.
					InventoryItemData toReturn = new InventoryItemData()
					{
						category = newData.category,
						count = Math.Max(newData.count, onServer.count),
						extraSeeded = onServer.extraSeeded,
						seeded = newData.seeded || onServer.seeded,
						type = newData.type,
						used = Math.Max(newData.used, onServer.used)
					};
			
					return toReturn;
				}
		}
	}
}


public class PersistedLifeData : StringConstructable, ICloneable
{
	public string playerID;

	public int lifeCount;

	public object Clone()
	{
		return new PersistedLifeData()
		{
			playerID = this.playerID,
			lifeCount = this.lifeCount,
		};
	}

	public override string ToString()
	{
		return string.Format("{0}|{1}", playerID, lifeCount);
	}

	public override void ConstructFromString(string data)
	{
		string[] components = data.Split('|');
		if (components.Length == 2)
		{
			playerID = components[0];
			// TryParse sets lifeCount to 0 when the text is not a number.
			int.TryParse(components[1], out lifeCount);
		}
	}
}


public class AchievementsTrackingData : StringConstructable, ICloneable
{
	public string key;

	public int value;

	public object Clone()
	{
		return new AchievementsTrackingData()
			{
				key = key,
				value = value,
			};
	}

	public override string ToString()
	{
		return string.Format("{0}|{1}", key, value);
	}
	
	public override void ConstructFromString(string data)
	{
		string[] components = data.Split('|');
		if (components.Length == 2)
		{
			key = components[0];
			// As with lives, a non-numeric value leaves value at 0.
			int.TryParse(components[1], out value);
		}
	}
}
