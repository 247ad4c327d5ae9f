/*
 * Keeps the player's save data: one long-lived component holds a PersistedData record plus
 * dictionaries of levels, preferences and inventory for fast lookup, writes it to a local JSON
 * file, and pushes its private and public parts to an online save server through Endure
 * persistors. The first read of instance builds the object, loads local JSON or legacy XML through
 * PersistedDataMigrator, and starts a coroutine that flushes pending saves once a second. Most
 * setters only mark the data dirty through Save(), and the coroutine or SaveImmediate copies the
 * dictionaries back into the record before writing. Server loads arrive through callbacks that
 * merge, migrate, re-cache and rewrite the local file.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PersistedDataManager : MonoBehaviour
{
    /// <summary>
    /// Name given to the GameObject that the instance getter creates to host this component.
    /// </summary>
    public const string StaticInstanceName = "_PersistedDataManager";

    private static PersistedDataManager _instance = null;
    /// <summary>
    /// Lazy singleton: reading this is what creates, persists and initializes the manager, so any
    /// caller can trigger the whole load sequence.
    /// </summary>
    public static PersistedDataManager instance
    {
        get
        {
            if (_instance == null)
            {
                // DontDestroyOnLoad keeps the object across Unity scene loads, so the same data
                // and save coroutine survive level changes.
                GameObject singleton = new GameObject(StaticInstanceName);
                DontDestroyOnLoad(singleton);
                _instance = singleton.AddComponent<PersistedDataManager>();
                _instance.Initialize();
            }
            return _instance;
        }
    }

    /// <summary>
    /// Checks for the singleton without creating it, unlike reading instance, so it can be used
    /// where a load must not be started.
    /// </summary>
    public static bool InstanceInitialized()
    {
        return _instance != null;
    }

    public const string OnlineSaveServerURL_Stage = "https://stage.game-saves.example/PeggleMobileWeb/";
    public const string OnlineSaveServerURL_Live = "https://live.game-saves.example/PeggleMobileWeb";

    /// <summary>
    /// Owns the local JSON file; DoLocalSave assigns its data right before each write.
    /// </summary>
    private JSONDataPersistor jsonPersistor = new JSONDataPersistor();
    /// <summary>
    /// These dictionaries are the working copy between saves: CachePersistedData fills them from
    /// the record's lists and DoLocalSave copies their values back over those lists, so level,
    /// preference and inventory edits must go here rather than into the record.
    /// </summary>
    private Dictionary<string, PersistedLevelData> _levelsData = new Dictionary<string, PersistedLevelData>();
    private Dictionary<string, PersistedPreferenceData> _preferences = new Dictionary<string, PersistedPreferenceData>();
    private Dictionary<string, InventoryItemData> _inventory = new Dictionary<string, InventoryItemData>();

    /// <summary>
    /// The full save record; methods that read fields from it directly need Load or
    /// SetupNewPersistedData to have set it first.
    /// </summary>
    private PersistedData _persistedData = null;
    /// <summary>
    /// Each persistor is bound to the shared HTTP poster, the local data path and the server URL,
    /// and calls back the matching Resolve and Load methods of this class.
    /// </summary>
    private Endure.Persistor<PrivatePersistedData> _privateDataPersistor;
    private Endure.Persistor<PublicPersistedData> _publicDataPersistor;
    /// <summary>
    /// Used only by SanityCheckServerData to fetch the private data back from the server.
    /// </summary>
    private Endure.Loader<PrivatePersistedData> _sanityCheckLoader;

    /// <summary>
    /// Parsed form of the record's nextLifeTime string, kept so GetNextLifeTime does not parse on
    /// every call; RecordLifeData updates both together.
    /// </summary>
    private DateTime _parsedNextLifeTime;

    /// <summary>
    /// Inventory dictionary key: category "A" and type "B" give "A:B".
    /// </summary>
    const string InventoryKeyFormat = "{0}:{1}";

    // Scores recorded for a level that is open but not beaten.
    public static class LevelData
    {
        public const int Unlocked = 1;
    }

    /// <summary>
    /// Of these values, this class only assigns NewUser, when no save file is found at all.
    /// </summary>
    public enum MIGRATION_STATUS
    {
        MigrationFailed = 0,
        NewUser = 1,
        V2ToV3User = 2,
        ExistingUser = 3,
        V3ToV4User = 4,
        V2ToV4User = 5,
        V4ToV5User = 6,
        V3ToV5User = 7,
        V2ToV5User = 8,
    }

    /// <summary>
    /// True while the local file lags behind memory; only a jsonPersistor.Save that returns true
    /// clears it.
    /// </summary>
    bool _localSaveDataNeedsUpdate = true;
    /// <summary>
    /// When set, the throttling coroutine runs a local and online save on its next tick.
    /// </summary>
    bool _needSave = false;

    /// <summary>
    /// Period of the save coroutine in seconds, so many Save calls within one second collapse into
    /// one write.
    /// </summary>
    const float MinSaveInterval = 1f;

    /// <summary>
    /// A pending save that the coroutine has not reached yet is flushed here, local and online,
    /// before the app closes.
    /// </summary>
    void OnApplicationQuit()
    {
        if (_needSave)
        {
            PDebug.Log("PersistedDataManager::OnApplicationQuit trying to save...");
            SaveImmediate(true);
            PDebug.Log("PersistedDataManager::OnApplicationQuit save complete.");
        }
    }

    /// <summary>
    /// The persistors are built before Load because Load's failure path calls DoOnlineSave, which
    /// uses them; the save coroutine starts last, once data exists.
    /// </summary>
    void Initialize()
    {
        // Load replaces this record, so the player ID set here only matters if nothing else is
        // loaded.
        _persistedData = new PersistedData();
        _persistedData.playerID = PeggleUtil.Instance.EncryptedPlayerId;

        string serverUrl = GetServerURL();
        var httpPoster = Endure.UnityHttpStringPoster.GetInstance();
        _privateDataPersistor = Endure.Persistor<PrivatePersistedData>.Create(
            httpPoster, 
            Application.persistentDataPath, 
            serverUrl, 
            ResolvePrivateDataCallback,
            LoadPrivateDataCallback);
        _publicDataPersistor = Endure.Persistor<PublicPersistedData>.Create(
            httpPoster,
            Application.persistentDataPath,
            serverUrl,
            ResolvePublicDataCallback,
            LoadPublicDataCallback);
        _sanityCheckLoader = Endure.Loader<PrivatePersistedData>.Create(httpPoster, serverUrl);

        Load();

        if (Application.isPlaying)
        {
            PDebug.Log("<PersistedDataManager> User ID set to " + _persistedData.playerID);
        }

        StartCoroutine(SaveThrottlingCoroutine());
    }

    /// <summary>
    /// Live server environment selects the live URL; any other environment falls back to stage.
    /// </summary>
    public static string GetServerURL()
    {
        string serverURL = null;
        if (Platform.GetServerEnv() == EPlatform_Server_Environment.Server_Environment_Live)
        {
            serverURL = OnlineSaveServerURL_Live;
        }
        else
        {
            serverURL = OnlineSaveServerURL_Stage;
        }
        return serverURL;
    }

    /// <summary>
    /// Chooses a single source: legacy XML alone is migrated and then rewritten as JSON, JSON alone
    /// is migrated in place, neither means a new user, and both at once is treated as an error that
    /// leads to new data.
    /// </summary>
    void Load()
    {
		// Every cache is reset first so nothing from an earlier record survives when this path
		// sets up new data.
		_persistedData = null;
		
        _levelsData.Clear();
        _preferences.Clear();
        _inventory.Clear();
        _parsedNextLifeTime = System.DateTime.UtcNow;

        if ( Application.isPlaying )
		{
			// Both formats are tried so the checks below can tell which single one exists.
			bool wasJSONLoaded = jsonPersistor.Load();
			
			// Attempt to load existing save data
            XMLDataPersistor xmlPersistor = new XMLDataPersistor();

            bool wasXMLLoaded = xmlPersistor.Load();

            if ( wasXMLLoaded || wasJSONLoaded)
            {
                try
                {
                    PersistedData loadedData = null;
                    
                    if (wasXMLLoaded && !wasJSONLoaded)
                    {
                        loadedData = PersistedDataMigrator.Migrate(xmlPersistor.data);
                    }
                    else if (!wasXMLLoaded && wasJSONLoaded)
                    {
                        loadedData = PersistedDataMigrator.Migrate(jsonPersistor.data);
                    }
                    else
                    {
                        // Thrown on purpose so the catch block below resets to new data and pushes
                        // it online.
                        throw new System.Exception("<PersistedDataManager> Something is very wrong with the save data");
                    }

                    if (loadedData != null)
                    {
                        PDebug.Log("<PersistedDataManager> Save data is loaded successfully.");

                        _persistedData = loadedData;

                        // Load existing data
                        if (_persistedData.playerID == "Unknown" || _persistedData.playerID != PeggleUtil.Instance.EncryptedPlayerId)
                        {
                            _persistedData.playerID = PeggleUtil.Instance.EncryptedPlayerId;
                        }
                        // Must run before the local save below, because DoLocalSave rebuilds the
                        // record's lists from the dictionaries, which are empty at this point;
                        // without it the migrated levels, preferences and inventory would be
                        // written as empty lists.
                        CachePersistedData();

                        // Sync the telemetry persisted fields with what is actually persisted
                        MetricsManager.SyncPersistedFields();

						if ( wasXMLLoaded )
						{
							// Write the migrated data locally before removing the old XML
							_localSaveDataNeedsUpdate = true;
							// Forcing the flag and passing false makes DoLocalSave write now
							// without any online push.
							DoLocalSave(false);

							// Remove old XML
							if (!_localSaveDataNeedsUpdate)
							{
								xmlPersistor.Delete(); 
							}
						}
                    }
                    else
                    {
                        PDebug.Log("<PersistedDataManager> Data Migration Failed");

                        // Setup new data
                        SetupNewPersistedData();
                    }
                }
                catch (System.Exception e)
                {
					PDebug.LogException(e);
                    MetricsManager.SendErrorData("MIGRATION", "exception", string.Empty, string.Empty, string.Empty, string.Empty);
                    PDebug.LogError("<PersistedDataManager> Exception encountered while migrating user data, setting up new user data");

                    // Setup new data
                    SetupNewPersistedData();

                    // After a failed migration the fresh record is also sent to the server.
                    DoOnlineSave(false);
                }
            }
            else
            {
                MetricsManager.telemetry_mig = (int)MIGRATION_STATUS.NewUser;
                PDebug.Log("<PersistedDataManager> No save data found");

                // Setup new data
                SetupNewPersistedData();
            }
        }
    }

    /// <summary>
    /// Rebuilds the lookup dictionaries from the record's lists; with duplicate level names,
    /// preference keys or inventory keys, the later list entry wins.
    /// </summary>
    void CachePersistedData()
    {
        _levelsData.Clear ();
        foreach ( PersistedLevelData level in _persistedData.levels )
        {
            _levelsData[level.name] = level;
        }

        try
        {
            // DateTime.Parse uses the current culture; a missing or unreadable value is caught and
            // the next life time falls back to now.
            _parsedNextLifeTime = System.DateTime.Parse(_persistedData.nextLifeTime);
        }
        catch
        {
            _parsedNextLifeTime = System.DateTime.UtcNow;
        }

        _preferences.Clear();
        foreach (PersistedPreferenceData preference in _persistedData.preferences)
        {
            _preferences[preference.key] = preference;
        }

        _inventory.Clear();
        foreach (InventoryItemData itemData in _persistedData.inventory)
        {
            string itemKey = GetInventoryItemKey(itemData.category, itemData.type);
            _inventory[itemKey] = itemData;
        }
    }

    /// <summary>
    /// Raised at the end of LoadPrivateDataCallback, after the server data has been merged, cached
    /// and written locally.
    /// </summary>
    public event System.Action OnPrivateDataLoaded;
	
    /// <summary>
    /// Conflict resolution between the last successful save, the attempted save and the server copy
    /// is handed to PrivatePersistedData.ResolveDataCallback.
    /// </summary>
    PrivatePersistedData ResolvePrivateDataCallback(PrivatePersistedData lastSuccessfulSave, PrivatePersistedData attempted, PrivatePersistedData onServer)
    {
        PDebug.Log("<PersistedDataManager> ResolvePrivateDataCallback");
        return PrivatePersistedData.ResolveDataCallback(lastSuccessfulSave, attempted, onServer);
    }

    /// <summary>
    /// Merges server private data into the current record, migrates it, rebuilds the caches and
    /// writes the local file, then notifies listeners.
    /// </summary>
    void LoadPrivateDataCallback(PrivatePersistedData data)
    {
        PDebug.Log("<PersistedDataManager> LoadPrivateDataCallback");
        
        // Captured before the merge so both error reports carry the server copy's schema version.
        var schemaVersion = data.schemaVersion.ToString();
        
        try
        {
            _persistedData.LoadPrivateData(data);
            try
            {
                // If migration throws, the merged but unmigrated record is kept, because the
                // exception is caught here.
                _persistedData = PersistedDataMigrator.Migrate(_persistedData);
            }
            catch (System.Exception e)
            {
                PDebug.LogException(e);
                MetricsManager.SendErrorData("ONLINE_MIGRATION", "exception", schemaVersion, string.Empty, string.Empty, string.Empty);
                PDebug.LogError("<PersistedDataManager> Exception encountered while migrating user data");
            }
        }
        catch (System.Exception e)
        {
            PDebug.LogException(e);
            MetricsManager.SendErrorData("ONLINE_LOADING", "exception", schemaVersion, string.Empty, string.Empty, string.Empty);
            PDebug.LogError("<PersistedDataManager> Exception encountered while loading user data");
        }

        // Only a null result from migration reaches this branch; a load exception keeps the
        // previous record.
        if (_persistedData == null)
        {
            PDebug.LogError("<PersistedDataManager> Load/migrate failed after server load, setting up new user data");
            SetupNewPersistedData();
        }

        CachePersistedData();
        // Forcing the flag and passing false writes the merged data locally without sending it
        // straight back online.
        _localSaveDataNeedsUpdate = true;
        DoLocalSave(false);

        if (OnPrivateDataLoaded != null)
        {
            // Notify that the private data callback has been completed
            OnPrivateDataLoaded();
        }
    }

    /// <summary>
    /// Public data conflicts are always settled in favour of the server copy.
    /// </summary>
    PublicPersistedData ResolvePublicDataCallback(PublicPersistedData lastSuccessfulSave, PublicPersistedData attempted, PublicPersistedData onServer)
    {
        PDebug.Log("<PersistedDataManager> ResolvePublicDataCallback");
        return onServer;
    }

    /// <summary>
    /// Server public data is only logged; nothing is merged into the record.
    /// </summary>
    void LoadPublicDataCallback(PublicPersistedData data)
    {
        Debug.Log("<PersistedDataManager> LoadPublicDataCallback");
    }

    /// <summary>
    /// Resets to an empty record, clearing every cache, then applies default preferences, stamps
    /// the install date, writes locally and pushes online.
    /// </summary>
    void SetupNewPersistedData()
    {
        PDebug.Log("<PersistedDataManager> SetupNewPersistedData");
        // Setup new user
        _persistedData = new PersistedData();
        _levelsData.Clear();
        _parsedNextLifeTime = System.DateTime.UtcNow;
        _preferences.Clear();
        // Preferences are cleared before the defaults are applied, so the defaults start from an
        // empty dictionary.
        Preferences.SetDefaultPreferences();
        _inventory.Clear();
        // Stored as a UtcNow string; GetDaysSinceInstall parses it back.
        _persistedData.installDate = System.DateTime.UtcNow.ToString();
        _localSaveDataNeedsUpdate = true;
        // DoLocalSave(true) also calls DoOnlineSave after the write.
        DoLocalSave(true);
        
        MetricsManager.SyncPersistedFields();
    }
	
    /// <summary>
    /// SaveImmediate calls this first, so the online save it triggers is issued after both
    /// persistors' intervals are cleared.
    /// </summary>
    public void ClearEndureThrottles()
    {
		_privateDataPersistor.ClearInterval();
		_publicDataPersistor.ClearInterval();
    }

    /// <summary>
    /// Only sets flags; the coroutine performs the actual local and online save within about
    /// MinSaveInterval.
    /// </summary>
    public void Save()
    {
        _needSave = true;
        _localSaveDataNeedsUpdate = true;
    }

    /// <summary>
    /// Writes the local file now instead of waiting for the coroutine, optionally followed by an
    /// online save.
    /// </summary>
    public void SaveImmediate(bool doOnlineSave = true)
    {
        instance.ClearEndureThrottles();

        _localSaveDataNeedsUpdate = true;

        DoLocalSave(doOnlineSave);
    }

    /// <summary>
    /// Example: three Save calls in the same second set _needSave once; on the next tick one
    /// DoLocalSave(true) writes the file and pushes online, then _needSave becomes false unless the
    /// write failed.
    /// </summary>
    IEnumerator SaveThrottlingCoroutine()
    {
        while (true)
        {
            yield return new WaitForSeconds(MinSaveInterval);

            if (_needSave)
            {
                DoLocalSave(true);
            }
        }
    }

    /// <summary>
    /// Copies the dictionaries back into the record, writes JSON, updates the pending flags, then
    /// optionally starts an online save.
    /// </summary>
    void DoLocalSave(bool doOnlineSave)
    {
        if (Application.isPlaying)
        {
            // Check if the save data needs updating
            if (_localSaveDataNeedsUpdate || !doOnlineSave)
            {
                PDebug.Log("Saving local data");
                // Every local write is stamped with the current schema version, so the migrator
                // sees it as current on the next load.
                _persistedData.schemaVersion = JSONDataPersistor.CurrentSchemaVersion;

                var sortedLevels = new List<PersistedLevelData>(_levelsData.Values);
                // Levels are sorted by name so the saved order does not depend on dictionary
                // order.
                sortedLevels.Sort((PersistedLevelData a, PersistedLevelData b) => { return string.Compare(a.name, b.name); });
                _persistedData.levels = sortedLevels;
                _persistedData.preferences = new List<PersistedPreferenceData>(_preferences.Values);
                _persistedData.inventory = new List<InventoryItemData>(_inventory.Values);

                try
                {
                    jsonPersistor.data = _persistedData;
                    // jsonPersistor.Save returning false keeps the flag set so the write is
                    // retried; an exception also leaves it set.
                    _localSaveDataNeedsUpdate = !jsonPersistor.Save();
                }
                catch (System.Exception e)
                {
                    PDebug.LogError("<PersistedDataManager> Failed to save data to " + Application.persistentDataPath + "/persistedData.json, " + e);
                }
            }
            
            // A failed write keeps _needSave set for a retry on the next tick. After a rate-limit
            // response only _needSave is set, so that tick skips the local write and just pushes
            // online again.
            _needSave = _localSaveDataNeedsUpdate;

			// Update save data online
            if ( doOnlineSave)
            {
                DoOnlineSave(false);
            }
        }
    }

    /// <summary>
    /// Uses a Facebook account when both a stored ID and token exist, otherwise a no-auth account
    /// keyed by the player ID.
    /// </summary>
    Endure.Account GetOnlineAccount ()
    {
        Endure.Account account = null;

        if ( !string.IsNullOrEmpty(_persistedData.playerFBID) && !string.IsNullOrEmpty (_persistedData.playerFBToken) )
        {
			if ( Facebook.Unity.FB.IsLoggedIn == true )
			{
				// Make sure the saved fb token values are up to date
				if ( Facebook.Unity.AccessToken.CurrentAccessToken.UserId != _persistedData.playerFBID || Facebook.Unity.AccessToken.CurrentAccessToken.TokenString != _persistedData.playerFBToken )
				{
					SetFBID(Facebook.Unity.AccessToken.CurrentAccessToken.UserId, Facebook.Unity.AccessToken.CurrentAccessToken.TokenString);
				}
			}

            account = Endure.Account.CreateFacebook (_persistedData.playerFBID, _persistedData.playerFBToken);
        }
        else
        {
            account = Endure.Account.CreateNoAuth (_persistedData.playerID);
        }

        return account;
    }
	
	/// <summary>
	/// Sends private and public data as two separate saves with the same account; each reports its
	/// status to OnSaveComplete.
	/// </summary>
	void DoOnlineSave (bool sanityCheck)
    {
        if ( !CanDoOnlineTasks () )
        {
            return;
        }
        PDebug.Log ("<PersistedDataManager> Do Online Save");

        Endure.Account account = GetOnlineAccount();

        // Save the private data
        {
            PrivatePersistedData data = _persistedData.GetPrivateData();

            _privateDataPersistor.save(account, data, OnSaveComplete);
        }
		
        // Save the public data
        {
            PublicPersistedData data = _persistedData.GetPublicData();

            _publicDataPersistor.save(account, data, OnSaveComplete);
        }
		
		PDebug.Log("<PersistedDataManager> Saved data to server");
		
		if (sanityCheck)
		{
			SanityCheckServerData();
		}
	}

    /// <summary>
    /// An authentication error while logged in to Facebook logs the user out and shows an alert; a
    /// rate-limit response schedules another save through the coroutine.
    /// </summary>
    void OnSaveComplete(Endure.EndureResponseStatus status)
    {
        if (status == Endure.EndureResponseStatus.AuthenticationError && SharedManagers.facebookManager.IsFBLoggedIn())
        {
            Debug.LogWarning(">>>>> OnSaveComplete: " + status);
            SharedManagers.facebookManager.FBLogout();
            NativeAlertHelper.ShowNativeAlert("Logged Out", "Please log back into Facebook!", gameObject, string.Empty, string.Empty);
        }
        else if (status == Endure.EndureResponseStatus.RequestLimitExceeded)
        {
            _needSave = true;
        }
    }

    /// <summary>
    /// Loads the private data for the current account back from the server and logs its schema
    /// version; nothing in memory is changed.
    /// </summary>
    public void SanityCheckServerData()
    {
        if (!CanDoOnlineTasks())
        {
            return;
        }

        Endure.Account account = GetOnlineAccount();
        string accountID = account.Id;

        _sanityCheckLoader.load(new string[] { accountID }, (Endure.EndureResponseStatus responseStatus, IDictionary<string, PrivatePersistedData> data) =>
        {
            if (data.ContainsKey(accountID))
            {
                PDebug.Log("<PersistedDataManager> Loaded! " + data[accountID].schemaVersion);
            }
        });
    }

    /// <summary>
    /// Returns the level's record, creating and registering an empty one when absent, so a call for
    /// an unknown name adds an entry.
    /// </summary>
    PersistedLevelData GetLevelData(string name)
    {
        PersistedLevelData levelData = null;
        _levelsData.TryGetValue(name, out levelData);
        if (levelData == null)
        {
            levelData = new PersistedLevelData();
            _levelsData[name] = levelData;
        }
        levelData.name = name;
        return levelData;
    }

    /// <summary>
    /// Keeps the best result and unlocks the level: stored maxScore 5000 with score 3200 stays
    /// 5000, stored 2 stars with 3 becomes 3. No save is scheduled here.
    /// </summary>
    public void RecordLevelData(string name, int score, int stars)
    {
        PersistedLevelData levelData = GetLevelData(name);
        levelData.locked = false;
		levelData.maxScore = Math.Max(levelData.maxScore, score);
		levelData.maxStars = Math.Max(levelData.maxStars, stars);
	}

    /// <summary>
    /// Creates the level record if needed; no save is scheduled here.
    /// </summary>
    public void RecordLostLife(string levelName)
    {
        PersistedLevelData levelData = GetLevelData(levelName);
        levelData.livesLost += 1;
    }

    public void UnlockLevel(string name)
    {
        PersistedLevelData levelData = GetLevelData(name);
        levelData.locked = false;
    }

    /// <summary>
    /// Removes the whole record, so the level's scores, stars, lives lost and secret peg flag are
    /// dropped too.
    /// </summary>
    public void LockLevel(string name)
    {
        _levelsData.Remove(name);
    }

    /// <summary>
    /// A level with no record counts as locked.
    /// </summary>
    public bool IsLevelLocked(string name)
    {
        PersistedLevelData levelData = null;
        _levelsData.TryGetValue(name, out levelData);
        return levelData != null ? levelData.locked : true;
    }

	/// <summary>
	/// An unlocked level still counts as blocked when it is the crew gate level and that gate is
	/// not completed.
	/// </summary>
	public bool IsLevelLockedOrBlockedByCrewGate(string name)
	{
		if (IsLevelLocked(name))
		{
			// Level is locked, use that
			return true;
		}
		else if (_persistedData.crewGateName == name && _persistedData.crewGateIsCompleted == false)
		{
			// This level is blocked by the crew gate
			return true;
		}

		return false;
	}

    /// <summary>
    /// This getter and the next three return 0 or false for a level without a record, and do not
    /// create one.
    /// </summary>
    public int GetLevelMaxStars(string name)
    {
        PersistedLevelData levelData = null;
        _levelsData.TryGetValue(name, out levelData);
        return levelData != null ? levelData.maxStars : 0;
    }

    public int GetLevelMaxScore(string name)
    {
        PersistedLevelData levelData = null;
        _levelsData.TryGetValue(name, out levelData);
        return levelData != null ? levelData.maxScore : 0;
    }

    public int GetLivesLostOnLevel(string name)
    {
        PersistedLevelData levelData = null;
        _levelsData.TryGetValue(name, out levelData);
        return levelData != null ? levelData.livesLost : 0;
    }

    public bool IsSecretPegFoundOnLevel(string name)
    {
        PersistedLevelData levelData = null;
        _levelsData.TryGetValue(name, out levelData);
        return levelData != null ? levelData.secretPegFound : false;
    }

    /// <summary>
    /// Creates the level record if needed and schedules a save.
    /// </summary>
    public void MarkSecretPegFoundOnLevel(string name, bool found = true)
    {
        PersistedLevelData levelData = GetLevelData(name);
        levelData.secretPegFound = found;
        Save();
    }

	public void ActivateCrewGate(string crewGateName, int crewGateTimerDurationInHours)
	{
		// End time is UtcNow plus the given hours, stored as a string: 24 gives a moment one day
		// from now.
		string timerEndTime = DateTime.UtcNow.AddHours (crewGateTimerDurationInHours).ToString();

		_persistedData.crewGateName = crewGateName;
		_persistedData.crewGateIsCompleted = false;
		_persistedData.crewGateTimerEndTime = timerEndTime;

		Save();
	}
	
    /// <summary>
    /// Completion clears the timer end time and the collected Facebook IDs.
    /// </summary>
    public void MarkCrewGateComplete()
    {
        _persistedData.crewGateIsCompleted = true;
		_persistedData.crewGateTimerEndTime = "";
		_persistedData.crewGateFacebookIDs.Clear();
		
		Save();
    }
	
    public void SetLocalNotificationEnabled(bool enabled)
    {
        _persistedData.localNotificationEnabled = enabled;

        Save();
    }
	
    public string GetCrewGateName()
    {
        return _persistedData.crewGateName;
    }
	
    public bool IsCrewGateCompleted()
    {
        return _persistedData.crewGateIsCompleted;
    }

    public bool IsLocalNotificationEnabled()
    {
        return _persistedData.localNotificationEnabled;
    }

    public string GetCrewGateTimerEndTime()
    {
        return _persistedData.crewGateTimerEndTime;
    }

    public string GetLastReturnFlowTime()
    {
        return _persistedData.lastReturnFlowTime;
    }

    public void SetLastReturnFlowTime(string time)
    {
        _persistedData.lastReturnFlowTime = time;
        Save();
    }

    /// <summary>
    /// Returns the record's own list, so changes made through it are only written with a later
    /// save.
    /// </summary>
    public List<string> GetCrewGateFacebookIDs()
	{
		return _persistedData.crewGateFacebookIDs;
	}
	
	public void AddCrewGateFacebookID(string facebookID)
	{
		_persistedData.crewGateFacebookIDs.Add(facebookID);
		
		Save();
	}
	
    public bool IsRewardAccepted(string receipt)
    {
        return _persistedData.acceptedRewards.Contains(receipt);
    }

    /// <summary>
    /// Each receipt is stored once, and a save is scheduled only when a new one is added.
    /// </summary>
    public void MarkRewardAccepted(string receipt)
    {
        if (!_persistedData.acceptedRewards.Contains(receipt))
        {
            _persistedData.acceptedRewards.Add(receipt);
            Save();
        }
    }

    /// <summary>
    /// After deleting the JSON file, SetupNewPersistedData writes a new file and pushes the fresh
    /// record online.
    /// </summary>
    public void DeleteData()
    {
        if (Application.isPlaying)
        {
            try
            {
                jsonPersistor.Delete();
                PDebug.Log("<PersistedDataManager> Deleted data from " + Application.persistentDataPath + "/persistedData.json");
            }
            catch
            {
                PDebug.LogError("<PersistedDataManager> Failed to delete data from " + Application.persistentDataPath + "/persistedData.json");
            }

            // Setup new data
            SetupNewPersistedData();
        }
    }

    public int GetLifeCount()
    {
        return _persistedData.lifeCount;
    }

    public long GetCoinBalance()
    {
        return _persistedData.coinBalance;
    }

    public System.DateTime GetNextLifeTime()
    {
        return _parsedNextLifeTime;
    }

    /// <summary>
    /// Keeps the record and the parsed next life time in step, then schedules a save.
    /// </summary>
    public void RecordLifeData(int lifeCount, System.DateTime nextLifeTime)
    {
        _persistedData.SetLifeCount(lifeCount, nextLifeTime);
        _parsedNextLifeTime = nextLifeTime;
        Save();
    }

    public void RecordCoinData(long amount)
    {
        _persistedData.SetCoinBalance(amount);
        Save();
    }

    public bool GetUnlimitedLivesActive()
    {
        return _persistedData.unlimitedLivesActive;
    }

    public void SetUnlimitedLivesActive(bool active)
    {
        _persistedData.unlimitedLivesActive = active;
        Save();
    }

    public int GetBossBattleCurrentSeriesIndex()
    {
        return _persistedData.bossBattleCurrentSeriesIndex;
    }

    public void IncrementBossBattleCurrentSeriesIndex()
    {
        _persistedData.bossBattleCurrentSeriesIndex++;
        Save();
    }

    public void ClearBossBattleCurrentSeriesIndex()
    {
        _persistedData.bossBattleCurrentSeriesIndex = 0;
        Save();
    }

    public int GetPreferencesCount()
    {
        return _preferences.Count;
    }

    /// <summary>
    /// Reading a missing key creates and stores a new entry, which raises GetPreferencesCount.
    /// </summary>
    public bool GetPreference(string key)
    {
        PersistedPreferenceData preferenceData = GetPreferenceData(key);
        return preferenceData.value;
    }

    /// <summary>
    /// No save is scheduled; the value is written with the next save that something else triggers.
    /// </summary>
    public void SetPreference(string key, bool value)
    {
        PersistedPreferenceData preferenceData = GetPreferenceData(key);
        preferenceData.value = value;
    }

    PersistedPreferenceData GetPreferenceData(string key)
    {
        PersistedPreferenceData preferenceData = null;
        _preferences.TryGetValue(key, out preferenceData);
        if (preferenceData == null)
        {
            preferenceData = new PersistedPreferenceData();
            _preferences[key] = preferenceData;
        }
        preferenceData.key = key;
        return preferenceData;
    }

    /// <summary>
    /// Returns a copy, so editing it does not change the stored preferences.
    /// </summary>
    public Dictionary<string, bool> GetPreferences()
    {
        Dictionary<string, bool> prefs = new Dictionary<string, bool>();
        foreach (PersistedPreferenceData value in _preferences.Values)
        {
            prefs[value.key] = value.value;
        }
        return prefs;
    }

    string GetInventoryItemKey(string category, string type)
    {
        return string.Format(InventoryKeyFormat, category, type);
    }

    public int GetInventoryItemCount(string category, string type)
    {
        int count = 0;
        string itemKey = GetInventoryItemKey(category, type);
        if (_inventory.ContainsKey(itemKey))
        {
            count = _inventory[itemKey].count;
        }
        return count;
    }

    /// <summary>
    /// Creates the entry on first use and never lets the count drop below zero: count 2 with delta
    /// -5 becomes 0. No save is scheduled here.
    /// </summary>
    public void ModifyInventoryItemCount(string category, string type, int delta)
    {
        string itemKey = GetInventoryItemKey(category, type);
        InventoryItemData data = null;
        if (!_inventory.TryGetValue(itemKey, out data))
        {
            data = new InventoryItemData();
            data.category = category;
            data.type = type;
            _inventory[itemKey] = data;
        }
        data.count = Math.Max(0, data.count + delta);
    }

    public bool GetInventoryItemSeeded(string category, string type)
    {
        bool seeded = false;
        string itemKey = GetInventoryItemKey(category, type);
        InventoryItemData data = null;
        if (_inventory.TryGetValue(itemKey, out data))
        {
            seeded = data.seeded;
        }
        return seeded;
    }

    /// <summary>
    /// Only an existing entry is flagged, but a save is scheduled either way.
    /// </summary>
    public void RecordInventoryItemSeeded(string category, string type)
    {
        string itemKey = GetInventoryItemKey(category, type);
        InventoryItemData data = null;
        if (_inventory.TryGetValue(itemKey, out data))
        {
            data.seeded = true;
        }
        Save();
    }

    /// <summary>
    /// False when the item has no inventory entry; otherwise the entry decides per level name.
    /// </summary>
    public bool GetInventoryItemExtraSeeded(string category, string type, string levelDescriptiveName)
    {
        bool seeded = false;
        string itemKey = GetInventoryItemKey(category, type);
        InventoryItemData data = null;
        if (_inventory.TryGetValue(itemKey, out data))
        {
            seeded = data.GetExtraSeeded(levelDescriptiveName);
        }
        return seeded;
    }

    public void RecordInventoryItemExtraSeeded(string category, string type, string levelDescriptiveName)
    {
        string itemKey = GetInventoryItemKey(category, type);
        InventoryItemData data = null;
        if (_inventory.TryGetValue(itemKey, out data))
        {
            data.RecordExtraSeeded(levelDescriptiveName);
        }
        Save();
    }

    /// <summary>
    /// Usage is recorded only on an existing entry; a save is scheduled either way.
    /// </summary>
    public void RecordItemUsed(string category, string type, int delta = 1)
    {
        string itemKey = GetInventoryItemKey(category, type);
        InventoryItemData data = null;
        if (_inventory.TryGetValue(itemKey, out data))
        {
            data.RecordItemUsed(delta);
        }
        Save();
    }

    public int GetItemUsedCount(string category, string type)
    {
        int count = 0;
        string itemKey = GetInventoryItemKey(category, type);
        if (_inventory.ContainsKey(itemKey))
        {
            count = _inventory[itemKey].used;
        }
        return count;
    }

    public bool GetIsMonetizer()
    {
        return _persistedData.isMonetizer;
    }

    public bool GetBoughtLifePacks()
    {
        return _persistedData.boughtLifePacks;
    }

    public bool GetBoughtPOLPurchase()
    {
        return _persistedData.boughtPOLExtraBalls;
    }

    /// <summary>
    /// This and the next two purchase flags change memory only; they are written with the next save
    /// that something else triggers.
    /// </summary>
    public void RecordUserHasMonetized()
    {
        _persistedData.isMonetizer = true;
    }

    public void RecordLifePacksPurchase()
    {
        _persistedData.boughtLifePacks = true;
    }

    public void RecordPOLPurchase()
    {
        _persistedData.boughtPOLExtraBalls = true;
    }

    /// <summary>
    /// Counts the purchase and stamps the time as a UtcNow string for GetDaysSinceLastPurchase.
    /// </summary>
    public void RecordPurchase()
    {
        _persistedData.lifetimePurchaseCount += 1;

        _persistedData.lastPurchaseDate = System.DateTime.UtcNow.ToString();

        Save();
    }

    public int GetLifetimePurchaseCount()
    {
        return _persistedData.lifetimePurchaseCount;
    }

    /// <summary>
    /// Returns -1 when no date is stored; otherwise whole days elapsed, truncated, so 36 hours
    /// gives 1. An unreadable date is cleared, saved, and gives -1.
    /// </summary>
    public int GetDaysSinceLastPurchase()
    {
        int daysSinceLastPurchase = -1;

        if (!string.IsNullOrEmpty(_persistedData.lastPurchaseDate))
        {
            try
            {
                DateTime lastPurchase = DateTime.Parse(_persistedData.lastPurchaseDate);
                TimeSpan timePassed = DateTime.UtcNow - lastPurchase;
                daysSinceLastPurchase = timePassed.Days;
            }
            catch
            {
                PDebug.LogError("Could not parse install date string " + _persistedData.lastPurchaseDate);
                _persistedData.lastPurchaseDate = string.Empty;
                Save();
            }
        }

        return daysSinceLastPurchase;
    }

    /// <summary>
    /// Same rules as GetDaysSinceLastPurchase, applied to the install date.
    /// </summary>
    public int GetDaysSinceInstall()
    {
        int daysSinceInstall = -1;

        if (!string.IsNullOrEmpty(_persistedData.installDate))
        {
            try
            {
                DateTime installDate = DateTime.Parse(_persistedData.installDate);

                TimeSpan timePassed = DateTime.UtcNow - installDate;

                daysSinceInstall = timePassed.Days;
            }
            catch
            {
                PDebug.LogError("Could not parse install date string " + _persistedData.installDate);
                _persistedData.installDate = string.Empty;

                Save();
            }
        }

        return daysSinceInstall;
    }

    public bool GetHasSentFBRequest()
    {
        return _persistedData.hasSentFBRequest;
    }

    /// <summary>
    /// Sets the flag and the telemetry field together; no save is scheduled here.
    /// </summary>
    public void RecordUserHasSentFBRequest()
    {
        _persistedData.hasSentFBRequest = true;
        MetricsManager.telemetry_fbs = true;
    }

	public string GetPlayerID()
	{
		return _persistedData.playerID;
	}

    /// <summary>
    /// Returns the incremented value, so a stored 41 becomes and returns 42.
    /// </summary>
    public int IncrementRoundIDAndSave()
    {
        _persistedData.roundID += 1;
        Save();
        return _persistedData.roundID;
    }

    /// <summary>
    /// Sums best stars for levels known to the LevelManager, plus the name "level000", while
    /// skipping boss levels.
    /// </summary>
    public int GetTotalStars()
    {
        int totalStars = 0;
        LevelManager levelManager = SharedManagers.levelManager;
        foreach (PersistedLevelData levelData in _levelsData.Values)
        {
            if (levelManager.GetLevelIndex(levelData.name)>=0 || levelData.name == "level000")
            {
                if (!levelManager.IsBossLevel(levelData.name))
                {
                    totalStars += levelData.maxStars;
                }
            }
        }
        return totalStars;
    }

    public int GetTotalSecretPegsFound()
    {
        int totalSecretPegsFound = 0;
        foreach (PersistedLevelData levelData in _levelsData.Values)
        {
            if (levelData.secretPegFound)
            {
                totalSecretPegsFound++;
            }
        }
        return totalSecretPegsFound;
    }

    /// <summary>
    /// No save is scheduled here.
    /// </summary>
    public void RecordMaxLevelPlayed(int maxLevelPlayed)
    {
        _persistedData.maxLevelPlayed = maxLevelPlayed;
    }

    public int GetMaxLevelPlayed()
    {
        return _persistedData.maxLevelPlayed;
    }

    /// <summary>
    /// Returns true, so online saves and the sanity check always go ahead.
    /// </summary>
    bool CanDoOnlineTasks()
    {
        return true;
    }
	
    public string GetFBID ()
    {
        return _persistedData.playerFBID;
    }

    /// <summary>
    /// A save is scheduled only when the ID or token actually changes.
    /// </summary>
    public void SetFBID(string fbid, string token)
    {
        if (_persistedData.playerFBID != fbid || _persistedData.playerFBToken != token)
        {
            _persistedData.playerFBID = fbid;
            _persistedData.playerFBToken = token;
            Save();
        }
    }
	
    public bool GetExtraBallBoostEnabled()
    {
        return _persistedData.extraBallBoostEnabled;
    }

    public void EnableExtraBallBoost()
    {
        _persistedData.extraBallBoostEnabled = true;
        Save();
    }

    public int GetBoostsUsedCount()
    {
        return _persistedData.boostsUsedCount;
    }

    /// <summary>
    /// This and DecrementBoostsUsedCount change memory only, with no save scheduled.
    /// </summary>
    public void IncrementBoostsUsedCount()
    {
        _persistedData.boostsUsedCount += 1;
    }
	
	public void DecrementBoostsUsedCount()
    {
        _persistedData.boostsUsedCount -= 1;
    }

    public int GetLifeReward()
    {
        return _persistedData.lifeReward;
    }

    public void SetLifeReward(int lifeReward)
    {
        _persistedData.lifeReward = lifeReward;
        Save();
    }

    public string GetActiveEvent()
    {
        return _persistedData.activeEvent;
    }

    /// <summary>
    /// A new event name sets the opt-in date to midnight of the current local day; an empty name
    /// clears it. Nothing happens when the name is unchanged.
    /// </summary>
    public void SetActiveEvent(string eventName)
    {
        if (eventName != _persistedData.activeEvent)
        {
            _persistedData.activeEvent = eventName;

            if (string.IsNullOrEmpty(eventName))
            {
                _persistedData.eventOptInDate = string.Empty;
            }
            else
            {
                DateTime now = DateTime.Now;
                DateTime optInDateTime = new DateTime(now.Year, now.Month, now.Day, 0, 0, 0);
                _persistedData.eventOptInDate = optInDateTime.ToString();
            }
            Save();
        }
    }

    public bool IsEventBoostAvailable()
    {
        return _persistedData.eventBoostAvailability > 0;
    }

    /// <summary>
    /// This and DecreaseEventBoostAvailability change memory only; availability above zero means a
    /// boost is available.
    /// </summary>
    public void SetEventBoostAvailability(int num)
    {
        _persistedData.eventBoostAvailability = num;
    }

    public void DecreaseEventBoostAvailability()
    {
        _persistedData.eventBoostAvailability--;
    }

    public bool IsEventCompleted(string eventName)
    {
        return _persistedData.completedEvents.Contains(eventName);
    }

    public bool HasParticipatedEventsBefore()
    {
        return _persistedData.participatedEvents;
    }

    public void ParticipatedEvents(bool did)
    {
        _persistedData.participatedEvents = did;
    }

    /// <summary>
    /// Returns 1 when the name matches the last seen event, 0 when it differs and becomes the new
    /// last event, and -1 when either value is null, in which case the name is stored.
    /// </summary>
    public int DidSeeEvent(string name)
    {
        if (_persistedData.lastEventName == null || name == null)
        {
            _persistedData.lastEventName = name;
            return -1;
        }

        if (string.Compare(name, _persistedData.lastEventName) == 0)
        {
            return 1;
        }
        else
        {
            _persistedData.lastEventName = name;
            return 0;
        }
    }

    /// <summary>
    /// Adds the active event to the completed list once, then clears the active event and its
    /// opt-in date.
    /// </summary>
    public void MarkActiveEventCompleted()
    {
        if (!string.IsNullOrEmpty(_persistedData.activeEvent))
        {
            if (!_persistedData.completedEvents.Contains(_persistedData.activeEvent))
            {
                _persistedData.completedEvents.Add(_persistedData.activeEvent);
            }
            SetActiveEvent(string.Empty);
            Save();
        }
    }

    /// <summary>
    /// DateTime.MinValue when no event is active or the stored date cannot be parsed.
    /// </summary>
    public System.DateTime GetEventOptInDate()
    {
        DateTime optInDateTime=DateTime.MinValue;
        if (!string.IsNullOrEmpty(_persistedData.activeEvent))
        {
            if (string.IsNullOrEmpty(_persistedData.eventOptInDate) || !DateTime.TryParse(_persistedData.eventOptInDate, out optInDateTime))
            {
                optInDateTime = DateTime.MinValue;
            }
        }
        return optInDateTime;
    }

    public string GetInstallDateString()
    {
        return _persistedData.installDate;
    }

    public bool HasCompletedAllAvailableContent() 
    {
        return _persistedData.hasCompletedAllAvailableContent;
    }

    public void SetHasCompletedAllAvailableContent(bool val) 
    {
        _persistedData.hasCompletedAllAvailableContent = val;
    }

    /// <summary>
    /// Linear search by key; a missing key reads as 0.
    /// </summary>
    public int GetAchievementsTrackingData(string key)
    {
        int val = 0;
        AchievementsTrackingData data = null;
        data = _persistedData.achievementsTrackingData.Find(x => x.key == key);
        if (data!=null)
        {
            val = data.value;
        }
        return val;
    }

    /// <summary>
    /// A missing key starts at 0, so delta 3 gives 3; a save is then scheduled.
    /// </summary>
    public void UpdateAchievementsTrackingData(string key, int delta)
    {
        AchievementsTrackingData data = null;
        data = _persistedData.achievementsTrackingData.Find(x => x.key == key);
        if (data == null)
        {
            data = new AchievementsTrackingData();
            data.key = key;
            _persistedData.achievementsTrackingData.Add(data);
        }
        data.value += delta;

        Save();
    }

    public bool HasShownMasterCreditTutorial()
    {
        return _persistedData.hasShownMasterCreditTutorial;
    }

    public void SetHasShownMasterCreditTutorial(bool val)
    {
        _persistedData.hasShownMasterCreditTutorial = val;
    }

    public string GetDailyChallengeConfiguration()
    {
        return _persistedData.dailyChallengeConfiguration;
    }

    public int GetChallengeSpinsToday()
    {
        return _persistedData.challengeSpinsToday;
    }

    /// <summary>
    /// Same lookup as GetAchievementsTrackingData, but over the challenge list.
    /// </summary>
    public int GetChallengeTrackingData(string key)
    {
        int val = 0;
        AchievementsTrackingData data = null;
        data = _persistedData.challengeTrackingData.Find(x => x.key == key);
        if (data != null)
        {
            val = data.value;
        }
        return val;
    }

    public void UpdateChallengeTrackingData(string key, int delta)
    {
        AchievementsTrackingData data = null;
        data = _persistedData.challengeTrackingData.Find(x => x.key == key);
        if (data == null)
        {
            data = new AchievementsTrackingData();
            data.key = key;
            _persistedData.challengeTrackingData.Add(data);
        }
        data.value += delta;

        Save();
    }

    public void RecordChallengeSpin()
    {
        _persistedData.challengeSpinsToday++;

        Save();
    }

    public void ResetChallengeTrackingData()
    {
        _persistedData.challengeTrackingData.Clear();

        Save();
    }

    /// <summary>
    /// DateTime.MinValue when no date is stored or it cannot be parsed.
    /// </summary>
    public DateTime GetChallengeResetDate()
    {
        DateTime resetDateTime = DateTime.MinValue;
        if (!string.IsNullOrEmpty(_persistedData.lastChallengeResetDate))
        {
            if (!DateTime.TryParse(_persistedData.lastChallengeResetDate, out resetDateTime))
            {
                resetDateTime = DateTime.MinValue;
            }
        }
        return resetDateTime;
    }

    public bool HasSeenChallengeTutorial()
    {
        return _persistedData.hasSeenChallengeTutorial;
    }

    public void SetHasSeenChallengeTutorial(bool val)
    {
        _persistedData.hasSeenChallengeTutorial = val;
    }

    /// <summary>
    /// Begins a challenge day: stores the configuration and reset date, zeroes today's spins, and
    /// clears tracking data, which also schedules the save.
    /// </summary>
    public void StartNewChallengeDay(DateTime resetDate, string configuration)
    {
        _persistedData.dailyChallengeConfiguration = configuration;
        _persistedData.lastChallengeResetDate = resetDate.ToString();
        _persistedData.challengeSpinsToday = 0;
        ResetChallengeTrackingData();
    }
}
