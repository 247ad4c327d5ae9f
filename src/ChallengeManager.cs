/*
 * Runs the daily challenge cycle, from choosing each day's goals through recording progress to
 * granting reward spins. On Start it builds a type-to-settings lookup and waits up to three
 * seconds of real time for experiment data. It then restores the saved day from its configuration
 * string, or builds a new one. Update builds a fresh set on the first frame after local midnight.
 * Gameplay hooks add counts to persisted tracking keys, GetProgressForChallenge reads them back,
 * and the number of completed goals decides the spins. AreChallengesAvailable guards almost every
 * entry point, and the events tell listeners about resets, progress and spins.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ChallengeManager : MonoBehaviour, ABTestable
{
    /// <summary>
    /// OnChallengesReset is raised only at the end of StartNewChallengeDay, after the new set is
    /// saved. OnChallengeProgressUpdated follows it there and after every recorded progress.
    /// OnChallengeSpin follows a granted spinner prize once the spin is recorded.
    /// </summary>
    public event Action OnChallengesReset;
    public event Action OnChallengeProgressUpdated;
    public event Action OnChallengeSpin;

    public enum ChallengeType
    {
        EarnAStar,
        HelpAFriend,
        PlayWithCurrentMaster,
        PlayWithRandomMaster,
        WinCurrentLevel,
        HitOrangePegs,
        HitPurplePegs,
        HatchEggs,
        DropGems,
        ExplodePinatas,
        DefuseBombs,
        HitGnomes,
        HitSpiders,
        HitFrogs,
        EnterWarps
    }

    /// <summary>
    /// Keys under which PersistedDataManager accumulates the tracked counts.
    /// GetProgressForChallenge maps each ChallengeType to one of them, so changing a string stops
    /// it matching counts already stored under the old one.
    /// </summary>
    private const string OrangePegKey = "orangePegsTouched";
    private const string PurplePegKey = "purplePegsTouched";
    private const string EggKey = "eggsHatched";
    private const string GemKey = "gemsDropped";
    private const string StarKey = "starsEarned";
    private const string FriendKey = "friendsHelped";
    private const string CurrentLevelKey = "wonCurrentLevel";
    private const string CurrentMasterKey = "playedWithCurrentMaster";
    private const string RandomMasterKey = "playedWithRandomMaster";
    private const string GnomeKey = "gnomesHit";
    private const string BombKey = "bombsDefused";
    private const string PinataKey = "pinatasExploded";
    private const string SpiderKey = "spidersHit";
    private const string FrogKey = "frogsHit";
    private const string WarpKey = "warpsEntered";
    /// <summary>
    /// Seconds of Time.realtimeSinceStartup, which timeScale does not affect.
    /// WaitForABTestsCoroutine waits this long for experiment data before it decides availability
    /// without it.
    /// </summary>
    private const float WaitForABTestsTimeout = 3.0f;

    private MasterPowersManager.MasterPowerID _randomMaster;
    private MasterPowersManager.MasterPowerID _currentMaster;
    /// <summary>
    /// Built by StartNewChallengeDay or restored by TryParseSavedConfiguration. Its order is the
    /// order written to the configuration string and the order of the telemetry slots.
    /// </summary>
    private List<ChallengeDefinition> _todaysChallenges;
    private bool _currentLevelIsEvent;

    /// <summary>
    /// Set to _todaysChallenges.Count whenever a set is built or loaded. The progress loops bound
    /// themselves by it, so they do nothing while it is still 0.
    /// </summary>
    private int _challengeCount;
    /// <summary>
    /// Last-seen values of counters that only grow during a level, kept so RecordShotStats can add
    /// just the increase since the previous shot.
    /// </summary>
    private int _eggTotalLastTurn = 0;
    private int _gemTotalLastTurn = 0;
    private int _baddieTotalLastTurn = 0;
    private int _bombTotalLastTurn = 0;
    /// <summary>
    /// Bumped by the Record* methods during a shot, then added to persisted data and zeroed by
    /// RecordShotStats.
    /// </summary>
    private int _pinatasExplodedThisTurn;
    private int _warpsEnteredThisTurn;
    private int _spidersHitThisTurn;
    private int _frogsHitThisTurn;

    /// <summary>
    /// Midnight of the day the current set was made. Update starts a new day once this falls before
    /// today's midnight, and the reminder is timed from it.
    /// </summary>
    private DateTime _cachedResetTime;
    private string _currentLevelName = string.Empty;

    private string _telemetryLocation;

    //For AB Tests
    private bool? _enabledInABTest;
    /// <summary>
    /// _enabledInABTest stays null unless experiment data sets it, and when set it replaces the
    /// tunables check. While _waitingForABTest is true, AreChallengesAvailable returns false for
    /// every caller.
    /// </summary>
    private bool _waitingForABTest;

    //Unity fields
    public GameObject dialogPrefab;
    public GameObject lootSpinnerPrefab;
    public List<ChallengeSet> challengeDefinitions;
    public List<MasterLevelMapping> masterLevelMapping;
    /// <summary>
    /// Level whose lock or crew gate hides the whole feature. AreChallengesAvailable checks it on
    /// every call.
    /// </summary>
    public string enabledAtLevel = "level031";
    /// <summary>
    /// Hour after the next midnight reset at which the reminder fires. With 8, the note is due at
    /// 08:00 on the day after the set was made.
    /// </summary>
    public int hourToSendLocalNote = 8;

    public MasterPowersManager.MasterPowerID randomMaster { get { return _randomMaster; } }

    public MasterPowersManager.MasterPowerID currentMaster { get { return _currentMaster; } }

    public List<ChallengeDefinition> todaysChallenges { get { return _todaysChallenges; } }

    public string currentLevelName { get { return _currentLevelName; } }

    public bool currentLevelIsEvent { get { return _currentLevelIsEvent; } }

    /// <summary>
    /// Filled once in Start from challengeDefinitions and read only by AddRandomChallenges. Every
    /// random type needs an entry, and Dictionary.Add throws in Start if a type is listed twice.
    /// </summary>
    Dictionary<ChallengeType, ChallengeSet> _challengeDefinitionsByType;

    public string GetABTestResourceID()
    {
        return "abtest_challenges";
    }

    /// <summary>
    /// Only the challenges_enabled variable is read. A value that TryConvertValueAbsolute cannot
    /// convert leaves _enabledInABTest as it was, so availability falls back to the tunables if it
    /// is still null.
    /// </summary>
    public void ApplyABTestVariables(Dictionary<string, string> variables)
    {
        PDebug.LogColor("red", "ChallengeManager.ApplyABTestVariables start");
        foreach (string variable in variables.Keys)
        {
            string value = variables[variable];

            switch(variable)
            {
                case "challenges_enabled":
                    //value should be true or false if the challenges should be enabled
                    bool val = false;
                    if (ABTestManager.TryConvertValueAbsolute(value, ref val))
                    {
                        PDebug.LogColor("red", "ChallengeManager.ApplyABTestVariables value is " + val);
                        _enabledInABTest = val;
                    }
                    break;
            }
        }
    }

    // Use this for initialization
    void Start()
    {
        SharedManagers.abTestManager.RegisterTestable(this);
        // Build the type lookup used by AddRandomChallenges for its unlock filter and target
        // amounts.
        _challengeDefinitionsByType = new Dictionary<ChallengeType, ChallengeSet>();
        ChallengeSet challengeDef;
        int challengeSetCount = challengeDefinitions.Count;
        for (int i = 0; i < challengeSetCount; i++)
        {
            challengeDef = challengeDefinitions[i];
            _challengeDefinitionsByType.Add(challengeDef.challengeType, challengeDef);
        }

        // Start with an empty list so that the first StartNewChallengeDay hands
        // AddRandomChallenges an empty yesterday's set.
        _todaysChallenges = new List<ChallengeDefinition>();
        StartCoroutine(WaitForABTestsCoroutine());
    }

    /// <summary>
    /// Yields one frame at a time until experiment data arrives or the timeout passes, then sets up
    /// the day. _enabledInABTest is cleared first, so only a value applied during this wait counts.
    /// </summary>
    IEnumerator WaitForABTestsCoroutine()
    {
        _enabledInABTest = null;
        _waitingForABTest = true;
        PDebug.LogColor("red", "ChallengeManager.WaitForABTestsCoroutine start");
        float startTime = Time.realtimeSinceStartup;
        while (!SharedManagers.abTestManager.HasReceivedData() && (Time.realtimeSinceStartup - startTime) < WaitForABTestsTimeout)
        {
            //Wait
            yield return null;
        }
        // Clear the flag before the availability check, which returns false while the flag is set.
        // Without this, StartNewChallengeDay below would fail its own check and return.
        _waitingForABTest = false;
        if (AreChallengesAvailable())
        {
            PDebug.LogColor("red", "ChallengeManager.WaitForABTestsCoroutine - challenges available");
            // The saved configuration and reset date are loaded even if they come from an earlier
            // day. A stale date is caught by Update on a later frame, which then starts a new day.
            string challengeConfig = PersistedDataManager.instance.GetDailyChallengeConfiguration();
            _cachedResetTime = PersistedDataManager.instance.GetChallengeResetDate();

            var configParsed = false;
            if (!string.IsNullOrEmpty(challengeConfig))
            {
                // An empty or unparseable string falls through to generating a fresh day.
                configParsed = TryParseSavedConfiguration(challengeConfig);
            }

            if (!configParsed)
            {
                StartNewChallengeDay();
            }
        } else
        {
            PDebug.LogColor("red", "ChallengeManager.WaitForABTestsCoroutine - challenges not available. _enabledInABTest null = " + !_enabledInABTest.HasValue);
        }
    }

    /// <summary>
    /// Called by Unity after a scene loads. Zeroing the last-seen totals makes the first
    /// RecordShotStats of the new scene count its objectives from zero.
    /// </summary>
    void OnLevelWasLoaded(int unityLevelIndex)
    {
        _gemTotalLastTurn = 0;
        _eggTotalLastTurn = 0;
        _bombTotalLastTurn = 0;
        _baddieTotalLastTurn = 0;
        _pinatasExplodedThisTurn = 0;
    }

    /// <summary>
    /// Whether the player is in the group that should see challenges.
    /// </summary>
    /// <returns></returns>
    public bool AreChallengesAvailable()
    {
        //Do not let anything except the wait coroutine run while waiting for the AB test response - from server or local data
        if (_waitingForABTest)
        {
            return false;
        }
        // Every path requires enabledAtLevel to be unlocked and not crew-gated. A set experiment
        // value replaces the tunables check rather than adding to it, so false turns the feature
        // off even when the tunables enable it.
        bool crewGateNotActive = !PersistedDataManager.instance.IsLevelLockedOrBlockedByCrewGate(enabledAtLevel);

        if (_enabledInABTest.HasValue)
        {
            return _enabledInABTest.Value && crewGateNotActive;
        } 
        
        return GameDataTunables.IsGameDataTunablesEnabled() && GameDataTunables.IsDailyChallengesEnabled() && crewGateNotActive;
    }

    /// <summary>
    /// Reads the form GetConfigurationString writes: current master, random master, level name and
    /// challenge list, separated by '|'. Everything is parsed into locals and copied to the fields
    /// only after the whole string succeeds, so a failure leaves the current state untouched.
    /// </summary>
    bool TryParseSavedConfiguration(string savedConfiguration)
    {
        MasterPowersManager.MasterPowerID currentMaster = MasterPowersManager.MasterPowerID.NONE;
        MasterPowersManager.MasterPowerID randomMaster = MasterPowersManager.MasterPowerID.NONE;
        string levelName = string.Empty;
        List<ChallengeDefinition> todaysChallenges = new List<ChallengeDefinition>();
        int challengeCount = 0;

        try
        {
            // Example: NONE|NONE|level010|HelpAFriend:1,DropGems:20 splits into four parts, and
            // the last part gives two challenges with targets 1 and 20.
            string[] components = savedConfiguration.Split('|');
            if (components.Length == 4)
            {
                currentMaster = (MasterPowersManager.MasterPowerID) Enum.Parse(typeof(MasterPowersManager.MasterPowerID), components[0]);

                randomMaster = (MasterPowersManager.MasterPowerID) Enum.Parse(typeof(MasterPowersManager.MasterPowerID), components[1]);

                levelName = components[2];

                string[] challenges = components[3].Split(',');
                challengeCount = challenges.Length;
                for (int i = 0; i < challengeCount; i++)
                {
                    string[] challenge = challenges[i].Split(':');
                    // Enum.Parse and int.Parse throw on an unknown name or a bad amount, and so
                    // does a missing ':' when challenge[1] is read. The catch turns all of these
                    // into a false return.
                    todaysChallenges.Add(new ChallengeDefinition((ChallengeType)Enum.Parse(typeof(ChallengeType), challenge[0]), int.Parse(challenge[1])));
                }
            }
        }
        catch
        {
            PDebug.LogError("Failed to parse challenge configuration string: " + savedConfiguration);
            return false;
        }

        PDebug.LogColor("blue", "Loaded challenge configuration " + savedConfiguration);
        _randomMaster = randomMaster;
        _currentMaster = currentMaster;
        _currentLevelName = levelName;
        // An empty name means there is no current level. A name the level manager cannot index
        // (-1) is taken to be an event puzzle, just as StartNewChallengeDay sets the flag from the
        // event's scene.
        _currentLevelIsEvent = !string.IsNullOrEmpty(levelName) && SharedManagers.levelManager.GetLevelIndex(levelName) == -1;
        _todaysChallenges = todaysChallenges;
        _challengeCount = challengeCount;

        // Reschedule the reminder from the restored reset date.
        UpdateLocalNotification();

        return true;
    }

    /// <summary>
    /// Enum names and the level name are joined by '|', and each challenge's
    /// ChallengeDefinition.ToString form is joined by ','. Only the first _challengeCount entries
    /// are written, which is all of them once a set is built or loaded.
    /// </summary>
    string GetConfigurationString()
    {
        List<string> components = new List<string>();
        for (int i = 0; i < _challengeCount; i++)
        {
            ChallengeDefinition challenge = _todaysChallenges[i];
            components.Add(challenge.ToString());
        }

        string[] componentArray = components.ToArray();
        string configuration = string.Format("{0}|{1}|{2}|{3}", _currentMaster.ToString(), _randomMaster.ToString(), _currentLevelName, string.Join(",", componentArray));
        return configuration;
    }

    /// <summary>
    /// Builds the fixed goals and then fills the rest with random ones. Each fixed goal that does
    /// not apply adds one to the random count, which starts at 1. A player partway through the map
    /// who lacks some stars and passes the age check gets HelpAFriend, PlayWithRandomMaster,
    /// EarnAStar, WinCurrentLevel, PlayWithCurrentMaster and one random goal, six in all. The set
    /// is then saved with today's midnight, the map icon is highlighted, and listeners are
    /// notified.
    /// </summary>
    public void StartNewChallengeDay()
    {
        if (!AreChallengesAvailable())
        {
            return;
        }

        //Store some data before we reset it
        List<ChallengeDefinition> yesterdaysChallenges = _todaysChallenges;
        MasterPowersManager.MasterPowerID yesterdaysRandomMaster = _randomMaster;
        MasterPowersManager.MasterPowerID yesterdaysCurrentMaster = _currentMaster;

        PersistedDataManager persistedData = PersistedDataManager.instance;
        LevelManager levelManager = SharedManagers.levelManager;
        EventManager eventManager = SharedManagers.eventManager;
        
        // The old list object was kept above for AddRandomChallenges, so this must be a new list
        // rather than a Clear of the old one.
        _todaysChallenges = new List<ChallengeDefinition>();
        bool hasPlayedLastLevel = levelManager.HasCompletedLastLevel();
        // An event counts only while today's puzzle is still unbeaten.
        bool eventIsActive = eventManager.IsEventActive() && !eventManager.HasCompletedTodaysPuzzle();

        // Reaching the maximum star total replaces the EarnAStar goal with an extra random goal.
        bool hasStarsForAllLevels = persistedData.GetTotalStars() >= SharedManagers.levelManager.GetMaxPossibleStars();

        _currentLevelName = string.Empty;
        _currentLevelIsEvent = false;
        // After the last level is completed there is no current master, and the only current level
        // is today's event puzzle. Before that, both come from how far the player has got on the
        // map.
        if (hasPlayedLastLevel)
        {
            _currentMaster = MasterPowersManager.MasterPowerID.NONE;
            if (eventIsActive)
            {
                EventData eventData = eventManager.GetCurrentEvent();
                if (eventData != null)
                {
                    EventPuzzleData puzzleData = eventData.GetTodaysPuzzle();
                    if (puzzleData != null)
                    {
                        _currentLevelName = puzzleData.scene;
                        _currentLevelIsEvent = true;
                    }
                }
            }
        }
        else
        {
            ChooseCurrentMasterAndLevel();
        }

        // The random master is drawn after the current one so it can exclude it. When the current
        // master is NONE, no real master is excluded.
        ChooseRandomMaster(_currentMaster);

        // HelpAFriend is offered only when AgeGateTOSDialog.GetUserFBAllowed permits it.
        if (AgeGateTOSDialog.GetUserFBAllowed())
        {
            _todaysChallenges.Add(new ChallengeDefinition(ChallengeType.HelpAFriend, 1));
        }

        _todaysChallenges.Add(new ChallengeDefinition(ChallengeType.PlayWithRandomMaster, 1));

        //Now let's handle the random challenges. If they've earned all the stars they get another random challenge instead of a star challenge.
        int countToAdd = 1;
        // Trace for a player who has finished the map, holds all stars and has no active event:
        // count goes 1 to 2 here, to 3 for the missing WinCurrentLevel and to 4 for the missing
        // PlayWithCurrentMaster. That gives PlayWithRandomMaster plus four random goals.
        if (hasStarsForAllLevels)
        {
            countToAdd++;
        }
        else
        {
            _todaysChallenges.Add(new ChallengeDefinition(ChallengeType.EarnAStar, 1));
        }

        // WinCurrentLevel needs a target, which is either the unfinished map level or an active
        // event puzzle. When neither exists, the slot becomes a random goal.
        if (!hasPlayedLastLevel || eventIsActive)
        {
            _todaysChallenges.Add(new ChallengeDefinition(ChallengeType.WinCurrentLevel, 1));
        }
        else
        {
            countToAdd++;
        }

        if (hasPlayedLastLevel)
        {
            countToAdd++;
        }
        else
        {
            _todaysChallenges.Add(new ChallengeDefinition(ChallengeType.PlayWithCurrentMaster, 1));
        }

        AddRandomChallenges(countToAdd, yesterdaysChallenges);
        // Counted after the random picks, because AddRandomChallenges may add fewer than asked
        // when both of its pools run dry.
        _challengeCount = _todaysChallenges.Count;

        string saveString = GetConfigurationString();
        PDebug.LogColor("blue", "Saved challenge configuration " + saveString);
        // The stored reset time is midnight of the day the set was made, not the moment it was
        // made, so Update and the reminder both work from day boundaries.
        _cachedResetTime = GetStartOfToday();
        persistedData.StartNewChallengeDay(_cachedResetTime, saveString);
        

        // If the map UI is not set up yet, a static flag asks it to highlight the icon later.
        // Otherwise the icon is highlighted now.
        if (!MetaMapManager.IsInitialized())
        {
            MetaMapManager.highlightChallenges = true;
        }
        else 
        {
            MetaMapManager.instance.uiController.SetupChallengeIconIfNeeded();
            MetaMapManager.instance.uiController.challengeIcon.Highlight();
        }

        // Reschedule the reminder from the new reset time before listeners refresh.
        UpdateLocalNotification();

        if (OnChallengesReset != null)
        {
            OnChallengesReset();
        }

        if (OnChallengeProgressUpdated != null)
        {
            OnChallengeProgressUpdated();
        }
    }

    /// <summary>
    /// Polls every frame and does nothing while unavailable, including during the experiment wait.
    /// Because it compares dates, a new day starts on the first frame after local midnight, or soon
    /// after startup if the saved date is from an earlier day.
    /// </summary>
    void Update()
    {
        if (!AreChallengesAvailable())
        {
            return;
        }

        if (_cachedResetTime < GetStartOfToday())
        {
            StartNewChallengeDay();
        }
    }

    /// <summary>
    /// Walks the level list in order and takes the last unlocked level, using the first level of
    /// its series. For example, if the series start of level 10 is locked, the current level is the
    /// series start of level 9. If nothing is locked, the last level's series start is used. It
    /// then picks the current master from the mapping that covers that level.
    /// </summary>
    void ChooseCurrentMasterAndLevel()
    {
        PersistedDataManager persistedData = PersistedDataManager.instance;
        LevelManager levelManager = SharedManagers.levelManager;

        int i = 0;
        int count = levelManager.levelNames.Count;
        _currentLevelName = string.Empty;
        for (; i < count; i++)
        {
            var levelName = levelManager.levelNames[i].sceneName;
            var firstVariation = levelManager.GetFirstLevelInSeries(levelName);
            var checkLevelName = string.IsNullOrEmpty(firstVariation) ? levelName : firstVariation;
            if (persistedData.IsLevelLockedOrBlockedByCrewGate(checkLevelName))
            {
                PDebug.LogColor("orange", checkLevelName + " is locked");
                levelName = levelManager.levelNames[i-1].sceneName;
                firstVariation = levelManager.GetFirstLevelInSeries(levelName);
                _currentLevelName = string.IsNullOrEmpty(firstVariation) ? levelName : firstVariation;
                PDebug.LogColor("orange", _currentLevelName + " will be current level");
                break;
            }
            else if (i == count - 1)
            {
                PDebug.LogColor("orange", checkLevelName + " is final level");
                _currentLevelName = checkLevelName;
                break;
            }
        }

        // Position of the chosen level in the list, compared below against each mapping's unlock
        // level.
        var levelIndex = levelManager.GetLevelIndex(_currentLevelName);

        PDebug.LogColor("orange", levelIndex + " is level index");

        //Figure out the current master
        int levelMasterCount = masterLevelMapping.Count;
        MasterLevelMapping currentLevelMapping = null;


        // Takes the last mapping whose unlock index is not above the current level; the first
        // mapping also covers levels before its own. With mappings unlocking at indices 0, 15 and
        // 40 and a current index of 20, the loop stops at the third and takes the second. Past 40,
        // the last mapping is used.
        for (int mappingIndex = 0; mappingIndex < levelMasterCount; mappingIndex++)
        {
            int unlockIndex = levelManager.GetLevelIndex(masterLevelMapping[mappingIndex].levelName);

            if (unlockIndex > levelIndex && mappingIndex > 0)
            {
                currentLevelMapping = masterLevelMapping[mappingIndex-1];
                break;
            }
            else if (mappingIndex == levelMasterCount - 1)
            {
                currentLevelMapping = masterLevelMapping[mappingIndex];
                break;
            }
        }

        if (currentLevelMapping != null)
        {
            int masterCount = currentLevelMapping.masterChoices.Count;
            // One choice is used directly. Several give a uniform pick, since integer Random.Range
            // excludes its upper bound.
            if (masterCount == 1)
            {
                _currentMaster = currentLevelMapping.masterChoices[0];
            }
            else
            {
                int randomIndex = UnityEngine.Random.Range(0, masterCount);
                _currentMaster = currentLevelMapping.masterChoices[randomIndex];
            }
        }
        else
        {
            _currentMaster = MasterPowersManager.MasterPowerID.NONE;
        }
    }

    /// <summary>
    /// Collects masters from mappings in list order until the first mapping whose level is locked
    /// or crew-gated, so only reachable masters qualify. Mappings with several choices are skipped,
    /// as is the excluded master. A master listed by two mappings is added twice and drawn twice as
    /// often.
    /// </summary>
    void ChooseRandomMaster(MasterPowersManager.MasterPowerID masterToExclude)
    {
        List<MasterPowersManager.MasterPowerID> possibleMasters = new List<MasterPowersManager.MasterPowerID>();
        //Add the master choices from unlocked levels
        PersistedDataManager persistedData = PersistedDataManager.instance;
        int levelMasterCount = masterLevelMapping.Count;
        for (int i = 0; i < levelMasterCount; i++)
        {
            MasterLevelMapping mapping = masterLevelMapping[i];
            if (persistedData.IsLevelLockedOrBlockedByCrewGate(mapping.levelName))
            {
                break;
            }

            if (mapping.masterChoices.Count == 1)
            {
                if (mapping.masterChoices[0] != masterToExclude)
                {
                    possibleMasters.Add(mapping.masterChoices[0]);
                }
            }
        }
        
        //Pick one randomly, since we know we'll have a master to return
        int randomIndex = UnityEngine.Random.Range(0, possibleMasters.Count);
        _randomMaster = possibleMasters[randomIndex];
    }

    /// <summary>
    /// Picks countToAdd distinct types from the ten random kinds. Types whose unlock level is still
    /// locked are dropped, and yesterday's random types are held back at first. Yesterday's types
    /// are drawn only once the fresh pool is empty, and picking stops early when both pools are
    /// empty. If all ten are unlocked and yesterday used DropGems and HatchEggs, the first eight
    /// picks come from the other eight.
    /// </summary>
    void AddRandomChallenges(int countToAdd, List<ChallengeDefinition> yesterdaysChallenges)
    {
        List<ChallengeType> possibleChallenges = new List<ChallengeType>();
        possibleChallenges.Add(ChallengeType.DropGems);
        possibleChallenges.Add(ChallengeType.HatchEggs);
        possibleChallenges.Add(ChallengeType.HitOrangePegs);
        possibleChallenges.Add(ChallengeType.HitPurplePegs);
        possibleChallenges.Add(ChallengeType.HitGnomes);
        possibleChallenges.Add(ChallengeType.DefuseBombs);
        possibleChallenges.Add(ChallengeType.ExplodePinatas);
        possibleChallenges.Add(ChallengeType.HitSpiders);
        possibleChallenges.Add(ChallengeType.HitFrogs);
        possibleChallenges.Add(ChallengeType.EnterWarps);

        // Remove challenges for pickups that have not been unlocked
        PersistedDataManager pdm = PersistedDataManager.instance;
        possibleChallenges.RemoveAll((ChallengeType type) =>
        {
            string unlockAtLevel = _challengeDefinitionsByType[type].unlockedAtLevel;
            // An empty unlockedAtLevel keeps the type in the pool. Otherwise the type stays only
            // once that level is unlocked.
            return !string.IsNullOrEmpty(unlockAtLevel) && pdm.IsLevelLocked(unlockAtLevel);
        });

        List<ChallengeType> yesterdaysChallengeTypes = new List<ChallengeType>();

        int count = yesterdaysChallenges.Count;
        for (int i = 0; i < count; i++)
        {
            ChallengeType type = yesterdaysChallenges[i].challengeType;
            // Only random types matter for the repeat rule, because the fixed goals are rebuilt
            // every day anyway.
            if (IsRandomChallengeType(type))
            {
                yesterdaysChallengeTypes.Add(type);
                possibleChallenges.Remove(type);
            }
        }

        //Now pick 'countToAdd' at random
        for (int i = 0; i < countToAdd; i++)
        {
            int possibleCount = possibleChallenges.Count;
            int yesterdaysCount = yesterdaysChallengeTypes.Count;

            ChallengeType pickType = ChallengeType.HitOrangePegs;

            if (possibleCount > 0)
            {
                // Removing each pick keeps a type from appearing twice in one day.
                pickType = possibleChallenges[UnityEngine.Random.Range(0, possibleCount)];
                possibleChallenges.Remove(pickType);
            }
            else if (yesterdaysCount > 0)
            {
                pickType = yesterdaysChallengeTypes[UnityEngine.Random.Range(0, yesterdaysCount)];
                yesterdaysChallengeTypes.Remove(pickType);
            }
            else
            {
                return;
            }

            ChallengeSet set = _challengeDefinitionsByType[pickType];
            int possibleAmounts = set.possibleAmounts.Count;
            // The target comes uniformly from possibleAmounts, which needs at least one entry for
            // this index.
            int pickAmount = set.possibleAmounts[UnityEngine.Random.Range(0, possibleAmounts)];

            _todaysChallenges.Add(new ChallengeDefinition(pickType, pickAmount));
        }
    }

    /// <summary>
    /// Opens the spinner only while earned spins exceed the spins used today. The first spin of the
    /// day uses the CHALLENGE_1 wheel and later ones use CHALLENGE_2. The dialog's OnClose result
    /// then grants the prize and records the spin.
    /// </summary>
    public void ShowLootSpinner()
    {
        if (GetSpinsRemaining() > 0)
        {
            GameObject newDialog = DialogManager.SpawnDialog(lootSpinnerPrefab, true);
            AdsSpinnerDialog adsDialog = newDialog.GetComponent<AdsSpinnerDialog>();
            adsDialog.OnClose += OnLootSpinnerDialogResult;

            int spinsToday = PersistedDataManager.instance.GetChallengeSpinsToday();
            adsDialog.SetWheelId(spinsToday == 0 ? AdsSpinnerDialog.WheelId.DailyChallengeFirst : AdsSpinnerDialog.WheelId.DailyChallengeSecond);
        }
    }

    /// <summary>
    /// The prize is granted before the spin is recorded, so the metric sent inside GrantReward
    /// reports the remaining spins before this one is subtracted.
    /// </summary>
    void OnLootSpinnerDialogResult(AdsMissionControl.AdsRewardType type, int amount)
    {
        GrantReward(type, amount);
        PersistedDataManager.instance.RecordChallengeSpin();

        if (OnChallengeSpin != null)
        {
            OnChallengeSpin();
        }
    }

    /// <summary>
    /// Returns the DateTime for the start (midnight) of today
    /// </summary>
    public DateTime GetStartOfToday()
    {
        // Uses local time, so the reset follows the device's clock and time zone.
        DateTime now = DateTime.Now;
        DateTime startOfDay = new DateTime(now.Year, now.Month, now.Day, 0, 0, 0);
        return startOfDay;
    }

    /// <summary>
    /// Example: at 21:30 local time, the end is the next midnight and the result is 2 hours 30
    /// minutes.
    /// </summary>
    public TimeSpan GetTimeUntilReset()
    {
        DateTime now = DateTime.Now;
        DateTime end = new DateTime(now.Year, now.Month, now.Day, 0, 0, 0).AddDays(1);
        TimeSpan difference = end - now;
        return difference;
    }

    /// <summary>
    /// True for the ten kinds AddRandomChallenges draws from and false for the five fixed daily
    /// kinds. Any new enum value counts as random unless it is added to this list.
    /// </summary>
    public static bool IsRandomChallengeType(ChallengeType type)
    {
        return
            type != ChallengeType.HelpAFriend &&
            type != ChallengeType.WinCurrentLevel &&
            type != ChallengeType.PlayWithCurrentMaster &&
            type != ChallengeType.EarnAStar &&
            type != ChallengeType.PlayWithRandomMaster;
    }

    /// <summary>
    /// Each condition that matches adds one to its own key, so a single level end can advance up to
    /// four goals. Telemetry and listeners are refreshed after all keys are written.
    /// </summary>
    public void OnLevelEnd(MasterPowersManager.MasterPowerID chosenMaster, bool outcome, bool earnedStar)
    {
        if (!AreChallengesAvailable())
        {
            return;
        }

        PersistedDataManager persistedData = PersistedDataManager.instance;

        if (earnedStar)
        {
            persistedData.UpdateChallengeTrackingData(StarKey, 1);
        }

        if (chosenMaster == _currentMaster)
        {
            persistedData.UpdateChallengeTrackingData(CurrentMasterKey, 1);
        }

        if (chosenMaster == _randomMaster)
        {
            persistedData.UpdateChallengeTrackingData(RandomMasterKey, 1);
        }

        // The played scene is reduced to its series start when one exists, so any variation of the
        // current level counts. ChooseCurrentMasterAndLevel also stores the current level as a
        // series start.
        string loadedLevelName = Application.loadedLevelName;

        string firstInSeries = SharedManagers.levelManager.GetFirstLevelInSeries(loadedLevelName);

        if (!string.IsNullOrEmpty(firstInSeries))
        {
            loadedLevelName = firstInSeries;
        }
        // Only a winning outcome counts toward WinCurrentLevel.
        if (outcome && loadedLevelName == _currentLevelName)
        {
            persistedData.UpdateChallengeTrackingData(CurrentLevelKey, 1);
        }

        UpdateChallengeTelemetry();

        if (OnChallengeProgressUpdated != null)
        {
            OnChallengeProgressUpdated();
        }
    }

    /// <summary>
    /// Only crew and life grants count toward HelpAFriend, and count lets one send to several
    /// friends add several. Other request types return without touching telemetry or listeners.
    /// </summary>
    public void OnMessageSent(MessageData.RequestType requestType, int count = 1)
    {
        if (!AreChallengesAvailable())
        {
            return;
        }


        if (requestType == MessageData.RequestType.GrantCrew ||
            requestType == MessageData.RequestType.GrantLife)
        {
            PersistedDataManager.instance.UpdateChallengeTrackingData(FriendKey, count);

            UpdateChallengeTelemetry();

            if (OnChallengeProgressUpdated != null)
            {
                OnChallengeProgressUpdated();
            }
        }
    }

    /// <summary>
    /// Call once per shot. Peg counts are per-shot values and are added directly. Egg, gem, baddie
    /// and bomb counts are running totals turned into increments. The Record* counters are flushed
    /// and zeroed. If eggs read 3 after one shot and 5 after the next, 3 and then 2 are added.
    /// </summary>
    public void RecordShotStats()
    {
        if (!AreChallengesAvailable())
        {
            return;
        }

        PersistedDataManager persistedData = PersistedDataManager.instance;
        persistedData.UpdateChallengeTrackingData(OrangePegKey, Managers.pegManager.redPegsTouchedThisShot);
        persistedData.UpdateChallengeTrackingData(PurplePegKey, Managers.pegManager.purplePegsTouchedThisShot);

        //Add the difference for any hits that involve a running total
        int eggCount = Managers.eggHatcherObjective.GetCurrentValue();
        // Only growth is counted. If a total reads lower, the stored baseline stays at the higher
        // value, so later growth is measured from it.
        if (eggCount > _eggTotalLastTurn)
        {
            persistedData.UpdateChallengeTrackingData(EggKey, eggCount - _eggTotalLastTurn);
            _eggTotalLastTurn = eggCount;
        }

        int gemCount = Managers.dropTheThingObjective.GetCurrentValue();
        if (gemCount > _gemTotalLastTurn)
        {
            persistedData.UpdateChallengeTrackingData(GemKey, gemCount - _gemTotalLastTurn);
            _gemTotalLastTurn = gemCount;
        }

        int baddieCount = Managers.baddieManager.GetBaddiesDestroyed();
        if (baddieCount > _baddieTotalLastTurn)
        {
            // Every destroyed baddie is credited to GnomeKey, the key HitGnomes reads.
            persistedData.UpdateChallengeTrackingData(GnomeKey, baddieCount - _baddieTotalLastTurn);
            _baddieTotalLastTurn = baddieCount;
        }

        int bombCount = Managers.timeBombManager.GetBombsDefused();
        if (bombCount > _bombTotalLastTurn)
        {
            persistedData.UpdateChallengeTrackingData(BombKey, bombCount - _bombTotalLastTurn);
            _bombTotalLastTurn = bombCount;
        }

        if (_pinatasExplodedThisTurn > 0)
        {
            persistedData.UpdateChallengeTrackingData(PinataKey, _pinatasExplodedThisTurn);
            _pinatasExplodedThisTurn = 0;
        }

        if (_frogsHitThisTurn > 0)
        {
            persistedData.UpdateChallengeTrackingData(FrogKey, _frogsHitThisTurn);
            _frogsHitThisTurn = 0;
        }

        if (_spidersHitThisTurn > 0)
        {
            persistedData.UpdateChallengeTrackingData(SpiderKey, _spidersHitThisTurn);
            _spidersHitThisTurn = 0;
        }

        if (_warpsEnteredThisTurn > 0)
        {
            persistedData.UpdateChallengeTrackingData(WarpKey, _warpsEnteredThisTurn);
            _warpsEnteredThisTurn = 0;
        }

        UpdateChallengeTelemetry();

        if (OnChallengeProgressUpdated != null)
        {
            OnChallengeProgressUpdated();
        }
    }

    /// <summary>
    /// Called during a shot; the count is persisted only at the next RecordShotStats.
    /// </summary>
    public void RecordPinataExploded()
    {
        _pinatasExplodedThisTurn++;
    }

    public void RecordFrogHit()
    {
        _frogsHitThisTurn++;
    }

    public void RecordSpiderHit()
    {
        _spidersHitThisTurn++;
    }

    public void RecordWarpEntered()
    {
        _warpsEnteredThisTurn++;
    }

    /// <summary>
    /// Reports one value per goal, in list order, to five fixed metric slots, reading the first
    /// five entries. CeilToInt of progress over target gives 0 with no progress and 1 for any
    /// partial or exact completion. It gives more only when progress passes the target; for
    /// example, 45 of 20 gives 3.
    /// </summary>
    void UpdateChallengeTelemetry()
    {
        List<int> progress = new List<int>();
        for (int i = 0; i < _challengeCount; i++)
        {
            ChallengeDefinition def = _todaysChallenges[i];
            int challengeProgress = GetProgressForChallenge(def);
            float percentage = (float)challengeProgress / (float)def.amount;
            progress.Add(Mathf.CeilToInt(percentage));
        }

        MetricsManager.telemetry_chl1 = progress[0];
        MetricsManager.telemetry_chl2 = progress[1];
        MetricsManager.telemetry_chl3 = progress[2];
        MetricsManager.telemetry_chl4 = progress[3];
        MetricsManager.telemetry_chl5 = progress[4];
    }

    /// <summary>
    /// automatic picks the "launch" telemetry label instead of "map". The label is kept so the
    /// metric in GrantReward reports where the dialog was opened.
    /// </summary>
    public void ShowDialog(bool automatic = false)
    {
        GameObject dialogObj = Instantiate(dialogPrefab) as GameObject;
        DailyChallengeDialog challengeDialog = dialogObj.GetComponent<DailyChallengeDialog>();
        challengeDialog.telemetryLocation = automatic ? "launch" : "map";
        _telemetryLocation = challengeDialog.telemetryLocation;

    }

    /// <summary>
    /// A goal is complete once its stored count reaches its target; going past the target still
    /// counts it once.
    /// </summary>
    public int GetCompleteChallengesCount()
    {
        int completeCount = 0;

        for (int i = 0; i < _challengeCount; i++)
        {
            ChallengeDefinition def = _todaysChallenges[i];
            int progress = GetProgressForChallenge(def);
            if (progress >= def.amount)
            {
                completeCount++;
            }
        }

        return completeCount;
    }

    /// <summary>
    /// Earned spins are 0 for fewer than four completed goals, 1 for four or five, and 2 for
    /// exactly six. Spins used today are subtracted: five complete with one spin used gives 1 - 1 =
    /// 0. ShowLootSpinner opens only when the result is positive.
    /// </summary>
    public int GetSpinsRemaining()
    {
        int complete = GetCompleteChallengesCount();
        int totalSpins = 0;
        if (complete == 6)
        {
            totalSpins = 2;
        }
        else if (complete >= 4)
        {
            totalSpins = 1;
        }

        PersistedDataManager persistedData = PersistedDataManager.instance;

        return totalSpins - persistedData.GetChallengeSpinsToday();
    }

    /// <summary>
    /// Maps the type to its tracking key and returns the stored count. A new ChallengeType needs a
    /// case here, together with its own key and a place that records it.
    /// </summary>
    public static int GetProgressForChallenge(ChallengeDefinition challengeDef)
    {
        string keyName = string.Empty;
        switch (challengeDef.challengeType)
        {
            case ChallengeType.DropGems:
                keyName = GemKey;
                break;
            case ChallengeType.HatchEggs:
                keyName = EggKey;
                break;
            case ChallengeType.HitOrangePegs:
                keyName = OrangePegKey;
                break;
            case ChallengeType.HitPurplePegs:
                keyName = PurplePegKey;
                break;
            case ChallengeType.HitGnomes:
                keyName = GnomeKey;
                break;
            case ChallengeType.ExplodePinatas:
                keyName = PinataKey;
                break;
            case ChallengeType.DefuseBombs:
                keyName = BombKey;
                break;
            case ChallengeType.EarnAStar:
                keyName = StarKey;
                break;
            case ChallengeType.HelpAFriend:
                keyName = FriendKey;
                break;
            case ChallengeType.WinCurrentLevel:
                keyName = CurrentLevelKey;
                break;
            case ChallengeType.PlayWithRandomMaster:
                keyName = RandomMasterKey;
                break;
            case ChallengeType.PlayWithCurrentMaster:
                keyName = CurrentMasterKey;
                break;
            case ChallengeType.HitFrogs:
                keyName = FrogKey;
                break;
            case ChallengeType.HitSpiders:
                keyName = SpiderKey;
                break;
            case ChallengeType.EnterWarps:
                keyName = WarpKey;
                break;
        }
        return PersistedDataManager.instance.GetChallengeTrackingData(keyName);
    }

    /// <summary>
    /// Sends the reward metric first and then turns the spinner reward into a boost grant or extra
    /// lives. Any other reward type goes to a master-credit attempt in adsMissionControl.
    /// </summary>
    public void GrantReward(AdsMissionControl.AdsRewardType type, int amount)
    {
        MetricsManager.SendPELBERIXCustomEvents("2657", _telemetryLocation, string.Empty, "true", SharedManagers.challengeManager.GetSpinsRemaining().ToString(), String.Empty, String.Empty, false);
        switch (type)
        {
            case AdsMissionControl.AdsRewardType.ExtraGreenPegs:
                SharedManagers.boostManager.GrantBoosts(Boost.BoostType.ExtraGreenPegs, amount);
                break;
            case AdsMissionControl.AdsRewardType.SuperGuide:
                SharedManagers.boostManager.GrantBoosts(Boost.BoostType.SuperGuide, amount);
                break;
            case AdsMissionControl.AdsRewardType.RingOfFire:
                SharedManagers.boostManager.GrantBoosts(Boost.BoostType.RingOfFire, amount);
                break;
            case AdsMissionControl.AdsRewardType.ExtraPurplePegs:
                SharedManagers.boostManager.GrantBoosts(Boost.BoostType.ExtraPurplePegs, amount);
                break;
            case AdsMissionControl.AdsRewardType.RainbowBall:
                SharedManagers.boostManager.GrantBoosts(Boost.BoostType.RainbowBall, amount);
                break;
            case AdsMissionControl.AdsRewardType.ExtraLives:
                LifeManager.instance.AddLives(amount);
                break;
            case AdsMissionControl.AdsRewardType.TimeBombExtender:
                SharedManagers.boostManager.GrantBoosts(Boost.BoostType.TimeBombExtender, amount);
                break;
            case AdsMissionControl.AdsRewardType.EggNet:
                SharedManagers.boostManager.GrantBoosts(Boost.BoostType.EggNet, amount);
                break;
            case AdsMissionControl.AdsRewardType.RockIt:
                SharedManagers.boostManager.GrantBoosts(Boost.BoostType.RockIt, amount);
                break;
            case AdsMissionControl.AdsRewardType.ExtraBallsBoost:
                SharedManagers.boostManager.GrantBoosts(Boost.BoostType.ExtraBalls, amount);
                break;
            default:
                SharedManagers.adsMissionControl.TryAwardMasterCredit(type, amount);
                break;
        }
    }

    /// <summary>
    /// When challenges are available and a notification manager exists, replaces any pending reset
    /// reminder. If the player's preference is off, it only cancels the reminder.
    /// </summary>
    public void UpdateLocalNotification()
    {
        LocalNotificationManager lnm = LocalNotificationManager.GetInstance();

        if (AreChallengesAvailable() && lnm != null)
        {

            // The stored preference is unboxed, so it must hold a bool or the cast throws.
            if ((bool)Preferences.GetPreference("Get challenge notifications"))
            {
                // Target is hourToSendLocalNote hours after the next reset. For a set made on day
                // D with an hour of 8, the target is 08:00 on D+1; called at 22:00 on D, the delay
                // is 36000 seconds. The cast drops fractional seconds.
                DateTime target = _cachedResetTime.AddDays(1).AddHours(hourToSendLocalNote);
                int notificationTime = (int)(target - DateTime.Now).TotalSeconds;

                // Cancel any existing notifications
                lnm.CancelLocalNotficationCategory((int)LocalNotificationManager.NotificationCategory.ChallengeReset);

                LocalNotificationManager.LocalNotificationData notificationData = null;

                // The same localized text fills all three text fields, and the delay is given in
                // seconds from now.
                LocalNotificationManager.AndroidNotificationData androidData = new LocalNotificationManager.AndroidNotificationData(
                    lnm.GetLocalizedNotificationText(LocalNotificationManager.NotificationCategory.ChallengeReset),
                    lnm.GetLocalizedNotificationText(LocalNotificationManager.NotificationCategory.ChallengeReset),
                    lnm.GetLocalizedNotificationText(LocalNotificationManager.NotificationCategory.ChallengeReset), (int)LocalNotificationManager.NotificationCategory.ChallengeReset,
                    notificationTime);
                notificationData = androidData;
                lnm.ScheduleLocalNotification(notificationData, 0);


            }
            else
            {
                // Cancel any existing notifications
                lnm.CancelLocalNotficationCategory((int)LocalNotificationManager.NotificationCategory.ChallengeReset);
            }
        }
    }
}

/// <summary>
/// Inspector entry for one challenge type, read only for random types. possibleAmounts lists the
/// targets drawn uniformly. unlockedAtLevel, when set, keeps the type out of the random pool until
/// that level is unlocked.
/// </summary>
[Serializable]
public class ChallengeSet
{
    public ChallengeManager.ChallengeType challengeType;
    public List<int> possibleAmounts;
    public string unlockedAtLevel;
}

/// <summary>
/// One day's goal, made of a type and the count needed to complete it. ToString gives Type:amount,
/// the per-goal form in the saved configuration that TryParseSavedConfiguration splits on ':'.
/// </summary>
public class ChallengeDefinition
{
    public ChallengeManager.ChallengeType challengeType;
    public int amount;

    public ChallengeDefinition(ChallengeManager.ChallengeType challengeType, int amount)
    {
        this.challengeType = challengeType;
        this.amount = amount;
    }

    public override string ToString()
    {
        return string.Format("{0}:{1}", challengeType.ToString(), amount.ToString());
    }
}

/// <summary>
/// Inspector entry tying a level to masters. The list is walked front to back by
/// ChooseCurrentMasterAndLevel and ChooseRandomMaster, so entries belong in unlock order. One
/// choice fixes the master. Several make the current master a random pick, and such entries are
/// left out when the random master is chosen.
/// </summary>
[Serializable]
public class MasterLevelMapping
{
    public string levelName;
    public List<MasterPowersManager.MasterPowerID> masterChoices;
}
