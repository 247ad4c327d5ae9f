/*
 * Runs one board's play session: it orders the pre-level dialogs, keeps the shot state and ball
 * count, and chooses between the next shot, a coin flip, a point-of-loss offer or the level end.
 * Start waits a few seconds at most for A/B data, applies server and level tunables to the ball
 * count, then goes through the intro, master dialogs, remix spinner, instructions and objective
 * banner before RevealBoard. Each shot runs BallShot, then BallFinished once no active or pending
 * ball is left, then a coin flip or board crumble, then SetupNextShot or OnOutOfBalls. Every state
 * change goes through SetState, which honours shotCompleteLock and the final LevelFinished state,
 * and FinishLevel saves stats and telemetry before the post-level dialogs.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System;

/// <summary>
/// Registers itself with the shared A/B test manager in Awake and unregisters in OnDestroy, so
/// ApplyABTestVariables can reach it until the A/B wait coroutine closes that window.
/// </summary>
public class BoardManager : PeggleSerializableManager, ABTestable
{
    public delegate void StateChangedEvent(State currentState);
    /// <summary>
    /// Raised from SetState only when the state really changes, after _state and the screen sleep
    /// timeout are updated, so handlers that read state see the new value.
    /// </summary>
    public event StateChangedEvent OnStateChanged;

    public delegate void ShotFinishedEvent(Ball ball, bool ballInBucket, bool coinFlipShot);
    /// <summary>
    /// Raised from BallFinished once the last active and pending ball is gone; coinFlipShot tells
    /// whether the shot qualified for a coin flip, and it can still be true in boss battles, where
    /// no flip is run.
    /// </summary>
    public event ShotFinishedEvent OnShotFinished;

    public delegate void PauseEvent(bool isPaused);
    /// <summary>
    /// PauseLevel raises it with true only when time was running; UnpauseLevel raises it with false
    /// every time it runs.
    /// </summary>
    public event PauseEvent OnGamePaused;

    /// <summary>
    /// Raised by BallInBucket right after the free ball is granted and before the ball is finished.
    /// </summary>
    public event System.Action OnBucketFreeBall;

    /// <summary>
    /// Raised once at the end of the A/B wait, after the ball count, boss ball split, start metrics
    /// and goop removal, but before level tunables change the shot count and before the intro
    /// dialog.
    /// </summary>
    public event System.Action OnBoardStart;
    /// <summary>
    /// Raised at the end of SetupNextShot, and only when a ball was left to shoot.
    /// </summary>
    public event System.Action OnShotSetup;

    public delegate bool ConditionalEvent();
    /// <summary>
    /// Every subscriber is asked in turn and all of them must return true; OnLevelComplete keeps
    /// polling this until it holds and only then calls FinishLevel.
    /// </summary>
    public event ConditionalEvent AllowLevelToComplete;

    public delegate void BallBurnedEvent(Ball ball);
    public event BallBurnedEvent OnBallBurned;

    public delegate void BallSlideCounterChangedEvent(Ball ball, Peg peg);
    /// <summary>
    /// Relayed unchanged from BallSlideCounterChanged with the ball and peg it is given.
    /// </summary>
    public event BallSlideCounterChangedEvent OnBallSlideCounterChanged;

    /// <summary>
    /// Phases of a board. Only SetState writes them, and once LevelFinished is reached every later
    /// transition is ignored.
    /// </summary>
    public enum State
    {
        IntroDialog,
        ObjectiveBanner,
        InstructionsDialog,
        RevealBoard,
        BeforeFirstShot,  // This state will be used by many levels, but can be overridden by levels that need it
        RefillPegs,
        ReadyToShoot,
        ReadyToShootFromSecondaryCannon,
        ShotInProgress,
        ShotComplete,
        AboutToLose,
        PostLevelTutorial,
        LevelFinished
    }

    public string levelDescriptiveName;

    /// <summary>
    /// Reasons handed to FinishLevel; on a loss each one follows "lose" in the LEVEL_FAIL telemetry
    /// reason string, for example "_lose_balls".
    /// </summary>
    public const string LoseReasonSecondaryObjectives = "secondary_objectives";
    public const string LoseReasonThreshold = "threshold";
    public const string LoseReasonBalls = "balls";
    public const string LoseReasonEggDropped = "egg_dropped";
    public const string LoseReasonLostToAI = "lost_to_ai";
    public const string WinReasonBeatAI = "tasty rainbow poop";
    public const string LoseReasonTimeBombExploded = "time_bomb_exploded";
    public const string LoseReasonObjectiveImpossible = "objective_impossible";

    /// <summary>
    /// Longest time, in real seconds, that WaitForABTestsCoroutine waits for server A/B data before
    /// the level goes on without it.
    /// </summary>
    private const float WaitForABTestsTimeout = 3f;
    /// <summary>
    /// Variable keys recognised by ApplyABTestVariables; any other key is ignored there.
    /// </summary>
    private const string ABTestVariableShotCountAbsolute = "shot_count_absolute";
    private const string ABTestVariableShotCountAdditive = "shot_count_additive";
    private const string ABTestVariableShotCountMultiplier = "shot_count_multiplier";
    private const string ABTestVariableBucketEnabledAbsolute = "bucket_enabled";
    private const string ABTestVariableStageRemix1Variant = "stage_remix_1_variant";
    private const string ABTestVariableGoopDisabled = "goop_disabled";

    /// <summary>
    /// Passed as the bound to each of the three A/B shot count conversions.
    /// </summary>
    private const int MinBallCount = 1;

    /// <summary>
    /// Balls left for the player. BallShot takes one per shot from ReadyToShoot, GrantFreeBall adds
    /// one and SetBallCount clamps it at zero; in a boss battle it is split between the two sides
    /// of the duel, so the displays halve it.
    /// </summary>
    public int ballCount;
    public GameObject ballCounterPrefab;
    /// <summary>
    /// Text placed in front of the number on the ball counter, e.g. "Balls: 7".
    /// </summary>
    public string ballCounterPrefix = "Balls: ";
    public bool showExtendedGuideTrail = false;

    public float ballStuckTimeout;           // The number of seconds a ball must be stopped for before considered stuck. Set to <= 0 to disable.
    public float stuckBallFailsafeTimeout = 15f; // The number of seconds the game will wait after the last ball exits the level before assuming that the game is possibly deadlocked on a ball or pegs.
    public GameObject activateOnWin;
    public GameObject activateOnLoss;
    public GameObject brickPrefab;
    public GameObject postLevelDialogPrefab;
    public GameObject bossBattleResultDialogPrefab;
    public GameObject introDialogPrefab;
    public GameObject replayIntroDialogPrefab;
    public GameObject inLevelPauseMenuDialogPrefab;
    public GameObject lifeBankDialogPrefab;
    public GameObject masterHeartConfirmationDialogPrefab;
    public GameObject quitConfirmationDialogPrefab;
    public GameObject objectiveBannerPrefab;
    public GameObject warningDialogPrefab;
    public GameObject eventUpsellDialogPrefab;

    public int pointOfLossAddBalls;
    public float dropYThreshold;
    /// <summary>
    /// Can be overwritten by the bucket_enabled A/B variable and by the level tunables; both paths
    /// call UpdateBucketEnabled on the bucket when the value changes.
    /// </summary>
    public bool isBucketEnabled = true;
    /// <summary>
    /// Write-only switch; while it is true, BallInBucket still grants the free ball and raises
    /// OnBucketFreeBall but leaves the ball in play instead of finishing it.
    /// </summary>
    public bool disableBallFinishInBucket
    {
        set
        {
            _disableBallFinishInBucket = value;
        }
    }

    /// <summary>
    /// Default place for floating game text, such as the A/B wait message, the balls-left notices
    /// and free-ball text that has no parent transform.
    /// </summary>
    public Vector3 gameTextPosition;
    public StageRemixParameters stageRemixParams;
    private static Vector3 ShortAspectSettingsPosition = new Vector3(-5.85f, 8.8f, -2);
    private static Vector3 ShortAspectObjectivesPosition = new Vector3(-3.537f, 8.8f, -1);

    public State state
    {
        get { return _state; }
    }

    public float boardScale
    {
        get { return _boardScale; }
    }

    public float floorY
    {
        get { return _floorY; }
    }
    /// <summary>
    /// Snapshot ID recorded at the latest shot from ReadyToShoot or the latest MakeASnapShot call;
    /// -1 until either happens.
    /// </summary>
    public int lastShotSnapshotID
    {
        get { return _lastShotSnapshotID; }
    }

    /// <summary>
    /// Returns true if the level is completed
    /// </summary>
    public bool IsLevelFinished()
    {
        return _levelFinished;
    }

    /// <summary>
    /// Starts at IntroDialog, the same state ShowIntroDialog later asks for, so that request is a
    /// no-op in SetState and raises no OnStateChanged.
    /// </summary>
    private State _state = State.IntroDialog;
    /// <summary>
    /// Replaced with TallAspectScale in Awake and applied to the root transform's x and y in Start.
    /// </summary>
    private float _boardScale = 1f;
    /// <summary>
    /// Balls now in play, filled by AddBall; BallFinished, RemoveBall and DestroyActiveBalls take
    /// them out again.
    /// </summary>
    private List<Ball> _activeBalls = new List<Ball>();
    private bool _showFreeBallText;
    private float _floorY;
    private float _leftWallX;
    private float _rightWallX;

    /// <summary>
    /// Set once by FinishLevel; every later FinishLevel call returns at once.
    /// </summary>
    private bool _levelFinished;
    private bool _needSetupNextShot;
    private int _lastShotSnapshotID = -1;

    /// <summary>
    /// Counts every shot, including those fired from the secondary-cannon state; it is written into
    /// snapshots, and the quit and restart paths use it to decide whether a confirmation is needed.
    /// </summary>
    private int _shotsFired;
    protected int turnsLeftWithMasterPower;
    /// <summary>
    /// Set by PreventCoinFlip during a shot and cleared by each BallShot, so it only affects the
    /// shot in progress.
    /// </summary>
    private bool _preventCoinFlip;

    /// <summary>
    /// Balls that count as still in play though they are not in _activeBalls; BallFinished adds
    /// this to the active count and ends the shot only when the sum is zero.
    /// </summary>
    private int _pendingBallCount;
    /// <summary>
    /// Mark that a time bomb or egg drop loss is already under way, so the other loss path skips
    /// its purchase offer; OnPointOfLossResumeGame clears both.
    /// </summary>
    private bool _timeBombLossTriggered;
    private bool _eggDropLossTriggered;

    /// <summary>
    /// Prefab for the stage remix spinner: the default is set in Awake, and the A/B variant can
    /// replace it with the alternate one.
    /// </summary>
    private GameObject _stageRemixPrefab;
    /// <summary>
    /// Values UnpauseLevel restores; nothing in this class changes them from 1.
    /// </summary>
    private float _originalTimeStepModifier = 1f;
    private float _originalTimeScale = 1f;
    /// <summary>
    /// Outcome FinishLevel settled on after the scripted-loss and objective checks; the post-level
    /// dialogs and their buttons read it.
    /// </summary>
    private bool _cachedLevelOutcome;
    /// <summary>
    /// Whether the level was completed before this play. Start reads it before anything is saved,
    /// so a first win still sends the player on to the next level.
    /// </summary>
    private bool _hasCompletedLevelBefore;
    /// <summary>
    /// True only until WaitForABTestsCoroutine stops waiting; after that ApplyABTestVariables does
    /// nothing, so A/B data that arrives late cannot change a level in progress.
    /// </summary>
    private bool _canIntegrateABTests = true;
    /// <summary>
    /// While true, BallShot leaves the shot out of the shots-fired and remaining-ball telemetry.
    /// </summary>
    public bool isFiringAutoBonusShots = false;
    bool _disableBallFinishInBucket = false;

    public const int TargetFramerate = 60;
    private const float TallAspectScale = 0.85f;
    private const float TallAspectOffsetY = 0f;
    private const float ShortAspectCameraOffsetY = 0f;

    private const string settingsButtonTag = "settings_button";
    private const string objectivesButtonTag = "objectives_display";

    /// <summary>
    /// Shared lock that, while held, delays the ShotComplete transition, the end-of-shot crumble
    /// and SetupNextShot. DroppedEgg and DroppedThingImpossibleObjective hold it while they wait,
    /// and Deserialize clears it.
    /// </summary>
    public ObjectLock shotCompleteLock = new ObjectLock();
    #region SequentialVarUpdate
    // Add fields as necessary to support ABTest variables being rolled out sequentially
    // ex. to retroactively alter the ballCount of a level that already has a static Ball Count
    // Prefix to ensure it does not interfere with existing A/B tests
    private const string _levelNameStringIDPrefix = "LevelName_";
    /// <summary>
    /// Per-level server overrides. LoadLevelSpecificServerVariables builds each key from the scene
    /// name, a dash and the key here, then calls the setter with the integer it gets back. The
    /// setters write through the Managers registry, not through this instance.
    /// </summary>
    Dictionary<string, Action<int>> intVars = new Dictionary<string, Action<int>>
    {
        { "ballCount",      (newBallCount)          => Managers.boardManager.ballCount = newBallCount },
        { "orangePegs",     (newOrangePegCount)     => Managers.pegManager.redPegsCount = newOrangePegCount },
        { "greenPegs",      (newGreenPegCount)      => Managers.pegManager.greenPegsCount = newGreenPegCount },
        { "purplePegs",     (newPurplePegCount)     => Managers.pegManager.purplePegsCount = newPurplePegCount }
    };
    #endregion
    /// <summary>
    /// Set when the instructions step is reached on a remix level; once it is set, quitting or
    /// restarting needs a confirmation even before any shot.
    /// </summary>
    bool _stageRemixMasterChosen = false;
    bool _isPaused = false;
    /// <summary>
    /// Set when the master dialogs begin; ShowPauseMenuDialog does nothing before then.
    /// </summary>
    bool _isLevelStarted = false;
    bool _goopDisabled = false;
    bool _initialized = false;
    /// <summary>
    /// Lets SetState keep only one waiter for the shot-complete lock at a time; entering
    /// ReadyToShoot stops that waiter.
    /// </summary>
    private bool _pollingForShotCompleteLock = false;
    private IEnumerator _shotCompletePollingCoroutine;
    #region EventHandling
    public string GetABTestResourceID()
    {
        return null;  // Board Manager doesn't have its own content type ID, it should always use the other components'
    }

    public void ApplyABTestVariables(Dictionary<string, string> variables)
    {
        // Once the A/B wait has ended, the level keeps the values it already has.
        if (!_canIntegrateABTests)
        {
            return;
        }

        bool shotCountChanged = false;
        bool bucketEnabledChanged = false;

        // Keys that match no case are skipped. All three shot count keys act on ballCount, so when
        // several arrive they apply in the dictionary's iteration order.
        foreach (var key in variables.Keys)
        {
            string variableValue = variables[key];

            switch (key)
            {
                case ABTestVariableShotCountAbsolute:
                    // Each conversion edits ballCount in place through ref, and its bool result is
                    // kept in shotCountChanged.
                    shotCountChanged = ABTestManager.TryConvertValueAbsolute(variableValue, ref ballCount, BoardManager.MinBallCount);
                    break;
                case ABTestVariableShotCountAdditive:
                    shotCountChanged = ABTestManager.TryConvertValueAdditive(variableValue, ref ballCount, BoardManager.MinBallCount);
                    break;
                case ABTestVariableShotCountMultiplier:
                    shotCountChanged = ABTestManager.TryConvertValueMultiplier(variableValue, ref ballCount, BoardManager.MinBallCount);
                    break;
                case ABTestVariableBucketEnabledAbsolute:
                    bucketEnabledChanged = ABTestManager.TryConvertValueAbsolute(variableValue, ref isBucketEnabled);
                    break;
                case ABTestVariableStageRemix1Variant:
                    // Ignored on levels that are not stage remixes, so _stageRemixPrefab is not
                    // touched there.
                    if (stageRemixParams.isStageRemixLevel)
                    {
                        int variantIndex = 0;
                        // An unparsable value leaves variantIndex at 0, and the alternate prefab
                        // is used only for 1 when one is assigned.
                        ABTestManager.TryConvertValueAbsolute(variableValue, ref variantIndex);
                        // 0 == control or invalid variant
                        if (variantIndex == 1 && stageRemixParams.altStageRemixSpinDialogPrefab != null)
                        {
                            _stageRemixPrefab = stageRemixParams.altStageRemixSpinDialogPrefab;
                        }
                        else
                        {
                            _stageRemixPrefab = stageRemixParams.stageRemixSpinDialogPrefab;
                        }
                    }
                    break;
                case ABTestVariableGoopDisabled:
                    // A value that fails to convert puts goop back to enabled; the goop itself is
                    // removed only at the end of the A/B wait.
                    if (!ABTestManager.TryConvertValueAbsolute(variableValue, ref _goopDisabled))
                    {
                        _goopDisabled = false;
                    }
                    break;
            }
        }

        // Refreshed once after all keys, and only when the bucket key converted.
        if (bucketEnabledChanged)
        {
            Managers.objectRegistry.bucket.UpdateBucketEnabled();
        }
    }
    #endregion
    public bool canShoot
    {
        // True in either ready state, but BallShot takes a ball from the count only in
        // ReadyToShoot.
        get { return _state == State.ReadyToShoot || _state == State.ReadyToShootFromSecondaryCannon; }
    }

    public override PeggleSerializableManager.SerializableManagerType serializableType
    {
        get { return SerializableManagerType.BoardManager; }
    }

    public bool IsInitialized()
    {
        return _initialized;
    }

    public void OnBackButtonClicked()
    {
        // Opens the pause menu only while time runs, outside scene index 0, and while fever is
        // inactive or in the fevering state; ShowPauseMenuDialog also returns early before the
        // level has started.
        if (Time.timeScale != 0 && Application.loadedLevel != 0 &&
            (Managers.feverManager.state == FeverManager.State.Inactive || Managers.feverManager.state == FeverManager.State.Fevering))
        {
            Managers.boardManager.ShowPauseMenuDialog();
        }
    }
    void OnApplicationFocus(bool focusStatus)
    {
        // Losing focus freezes time unless a scene is loading; getting focus back restarts time at
        // 1 unless the pause menu has paused the level.
        if (!focusStatus && !Application.isLoadingLevel)
        {
            Time.timeScale = 0;
        }
        else if (focusStatus && !_isPaused)
            Time.timeScale = 1;
    }
    #region StringIDGetters
    public string GetLevelNameStringID()
    {
        string stringID = _levelNameStringIDPrefix;
        // Builds the key from the prefix, e.g. the name "Forest" gives "LevelName_Forest" and an
        // empty name gives "LevelName_unknown".
        if (levelDescriptiveName.Length > 0)
        {
            stringID += levelDescriptiveName;
        }
        else 
        {
            stringID += "unknown";
        }
        return stringID;
    }
    #endregion
    #region sharedBoardManagementMethods
    public void AlterBallCount(int delta)
    {
        // Relative change that goes through SetBallCount, so the clamp and the counter label
        // apply; e.g. 0 with delta -1 stays at 0.
        int newBallCount = ballCount + delta;
        SetBallCount(newBallCount);
    }

    /// Changes the ball count in a way that can update in game objects like the ball UIcounter level
    /// Use SetBallCount for initialization outside of playing a level
    /// Use AlterBallCount for updates during gameplay, ABTests
    public void SetBallCount(int _ballCount)
    {
        // Negative values are clamped to zero before anything is displayed.
        ballCount = _ballCount;
        if (ballCount < 0)
            ballCount = 0;
        int displayBallCount = ballCount;
        if (Managers.bossBattleManager.isBossBattleActive)
        {
            // Integer halving for boss battles, e.g. 7 balls shows 3, while the SetupNextShot
            // notice rounds the same count up to 4.
            displayBallCount = displayBallCount / 2;
        }
        tk2dTextMesh ballText = Managers.objectRegistry.ballCounterText;
        // Sets the counter label and commits the text mesh so the new string is rebuilt.
        ballText.text = ballCounterPrefix + displayBallCount;
        ballText.Commit();
    }

    /// <summary>
    /// For implementation of PeggleSerializableManager - needed for our snapshot system
    /// </summary>
    /// <param name="writer"></param>
    public override void Serialize(BinaryWriter writer)
    {
        // Base data first; Deserialize reads these fields in the same order, so the two methods
        // must change together.
        base.Serialize(writer);

        // Write the number of balls, and then write the shots fired
        writer.Write(ballCount);
        writer.Write(_shotsFired);
    }

    /// <summary>
    /// For implementation of PeggleSerializableManager - needed for our snapshot system
    /// </summary>
    /// <param name="reader"></param>
    public override void Deserialize(BinaryReader reader)
    {
        base.Deserialize(reader);

        // Read the number of balls, and then the shots fired
        int readBallCount = reader.ReadInt32();
        // Read order mirrors Serialize: ball count, then shots fired. Going through SetBallCount
        // makes the counter label match the restored value.
        SetBallCount(readBallCount);
        _shotsFired = reader.ReadInt32();
        // A restored board starts with no holder of the shot-complete lock.
        shotCompleteLock.Clear();
    }

    #endregion

    public bool IsMasterPowerActive(MasterPowersManager.MasterPowerID masterPowerID)
    {
        return Managers.masterPowersManager.IsActive(masterPowerID);
    }

    public bool IsReaganing()
    {
        return showExtendedGuideTrail;
    }

    protected override void Awake()
    {
        base.Awake();
        // Runs once per board scene and before Start: frame rate, gameplay metrics reset, default
        // remix prefab, A/B registration and per-level server tunables.
        Application.targetFrameRate = TargetFramerate;

        MetricsManager.ResetGameplayFields();

        if (stageRemixParams.isStageRemixLevel)
        {
            _stageRemixPrefab = stageRemixParams.stageRemixSpinDialogPrefab;
        }

        // Registration lets ApplyABTestVariables run until the A/B wait closes it.
        SharedManagers.abTestManager.RegisterTestable(this);
        // Server values can set ballCount and peg counts here, before Start and before any A/B
        // variables are applied.
        LoadLevelSpecificServerVariables();
        isFiringAutoBonusShots = false;
        // Always the tall scale here; Start applies it to the root.
        _boardScale = BoardManager.TallAspectScale;
        _initialized = true;
    }

    void OnDestroy()
    {
        SharedManagers.abTestManager.UnregisterTestable(this);
    }

    private void LoadLevelSpecificServerVariables()
    {
        string levelName = Application.loadedLevelName;
        // Sentinel meaning no value came back, so a server value equal to it is treated as absent.
        int invalidVarValue = -9999;
        foreach (KeyValuePair<string, Action<int>> entry in intVars)
        {
            // E.g. a scene "lvlA" with key "ballCount" queries "lvlA-ballCount", and a returned 14
            // sets ballCount to 14.
            string key = levelName + "-" + entry.Key;
            int val = ServerTunablesManager.QueryInt(key, invalidVarValue);
            if (val != invalidVarValue)
            {
                entry.Value(val);
            }
        }
    }

    private void Start()
    {
        // Scales the root on x and y by the board scale and moves it to the origin before
        // FindLevelObjects, so the wall and floor positions are read after scaling.
        Transform rootTransform = Managers.objectRegistry.root.transform;
        rootTransform.localScale = new Vector3(_boardScale, _boardScale, 1);
        rootTransform.position = new Vector3(0, 0, 0);

        FindLevelObjects();

        // Handlers for crumble end, peg touches and peg removal; OnCrumbleComplete moves the board
        // from ShotComplete to the next shot.
        Managers.pegManager.OnCrumbleComplete += OnCrumbleComplete;
        Managers.pegManager.OnPegTouched += OnPegTouched;
        Managers.pegManager.OnPegRemoved += OnPegRemoved;

        // Only a level in a series that is not its last one moves straight on to the next level
        // when all objectives are met.
        if (SharedManagers.levelManager.isNonFinalLevelInSeries())
        {
            Managers.objectivesManager.OnAllObjectivesSatisfied += OnAllObjectivesSatisfiedInNonFinalLevelSeries;
        }

        // Read before anything is saved during this play, so a win here still counts as a first
        // completion.
        _hasCompletedLevelBefore = SharedManagers.levelManager.HasCompletedLevel(Application.loadedLevelName);
        // The rest of the start, including the intro dialogs, runs when this coroutine ends.
        StartCoroutine(WaitForABTestsCoroutine());

        SharedManagers.BoardManagerStart();
    }

    /// <summary>
    /// Set the Level Data needed for Telemetry Metrics calls
    /// </summary>
    private void SetCurrentLevelMetricsData()
    {
        // Fills the start-of-level telemetry fields, raises and persists the maximum level played,
        // then sends the level-start events and the max level user attribute.
        PersistedDataManager persistedData = PersistedDataManager.instance;

        // Track the level that we are currently on
        MetricsManager.telemetry_llp = SharedManagers.levelManager.GetCurrentLevelIndex() + 1;

        // Track the descriptive name for the level
        MetricsManager.telemetry_ldn = levelDescriptiveName;

        // Store the max level that the user has played in the past
        if (MetricsManager.telemetry_llp > MetricsManager.telemetry_mlp)
        {
            // Raised only when this level is higher, e.g. playing level 5 after reaching 8 keeps
            // 8.
            MetricsManager.telemetry_mlp = MetricsManager.telemetry_llp;
            persistedData.RecordMaxLevelPlayed(MetricsManager.telemetry_mlp);
        }

        // Number of Shots Before Round
        MetricsManager.telemetry_sbc = ballCount;

        // Round Number
        MetricsManager.telemetry_rid = persistedData.IncrementRoundIDAndSave();

        // Master Up Upgrade
        MetricsManager.telemetry_mu = Managers.masterPowersManager.currentMasterPower.masterPowerID.ToString();

        // First Play
        int maxStars = persistedData.GetLevelMaxStars(Application.loadedLevelName);
        // True when no stars were ever recorded for this level.
        MetricsManager.telemetry_faw = ((maxStars <= 0) ? true : false);

        MetricsManager.SendPELBERIXCustomEvents("2643", "LEVEL_START", string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, false);
        MetricsManager.SendPELBERIXCustomEvents("2644", "FUNNEL_PROGRESS", MetricsManager.telemetry_ldn, "start", string.Empty, string.Empty, string.Empty, false);
        SwrveComponent.Instance.SDK.NamedEvent("gameplay.level.start");
        SwrveComponent.Instance.SDK.NamedEvent("gameplay.level." + Application.loadedLevelName + ".start");

        // Sends the current maximum level played as a user attribute after the start events.
        Dictionary<string, string> newUserAttributes = new Dictionary<string, string>();
        newUserAttributes.Add(UserPropertyMaxLevelPlayed, MetricsManager.telemetry_mlp.ToString());
        SwrveComponent.Instance.SDK.UserUpdate(newUserAttributes);
    }

    private IEnumerator WaitForABTestsCoroutine()
    {
        // Stays null when the data has already arrived, so no message is shown or removed.
        GameTextController gameText = null;
        ABTestManager abTestManager = SharedManagers.abTestManager;

        // If we haven't gotten the latest A/B test data from the server...
        if (!abTestManager.HasReceivedData())
        {
            // Show the UI message to communicate to the user that there is a delay (for a good reason)
            gameText = Managers.gameTextManager.ActivateGameText(SharedManagers.localizationManager.GetLocalizedString("PegglefyingLevelID"),
                gameTextPosition, 10f, ObjectPoolManager.PoolType.GameText_CoinFlip);
            // Floats the message up one unit over a second.
            gameText.SetPositionTween(gameTextPosition, gameTextPosition + Vector3.up, 1f);

            // Block the user from interacting with anything
            SharedManagers.uiHelper.SetFullscreenInputBlockerActive(true);
        }

        float startTime = Time.realtimeSinceStartup;
        // Uses the real-time clock, so the wait goes on even while timeScale is 0; it ends on data
        // arrival or after WaitForABTestsTimeout seconds, whichever comes first.
        while (!abTestManager.HasReceivedData() && (Time.realtimeSinceStartup - startTime) < WaitForABTestsTimeout)
        {
            yield return null;
        }

        if (gameText != null)
        {
            gameText.Deactivate();
        }
        
        // Released in every case, even if the blocker was never raised.
        SharedManagers.uiHelper.SetFullscreenInputBlockerActive(false);

        // From here on A/B variables are ignored, so the ball count below changes only through the
        // level tunables.
        _canIntegrateABTests = false;
        // Refreshes the counter label with the count after the server and A/B changes.
        SetBallCount(ballCount);
        if (Managers.bossBattleManager.isBossBattleActive)
        {
            Shooter shooter = Managers.objectRegistry.primaryShooter;
            // Each duel side gets half the balls, e.g. 9 balls gives 4 to each side.
            int playerBallCount = ballCount / 2;
            shooter.SetRemainingBallsForDuel(playerBallCount, true);
            shooter.SetRemainingBallsForDuel(playerBallCount, false);
        }
        SetCurrentLevelMetricsData();

        // Goop removal from the A/B variable waits until here, after the data has had its chance
        // to arrive.
        if (_goopDisabled)
        {
            Managers.pegManager.RemoveGoop();
        }

        if (OnBoardStart != null)
        {
            OnBoardStart();
        }

        if (GameDataTunables.IsGameDataTunablesEnabled())
        {
            // Shot count overwritten (level specific tunables and metric messaging as needed)
            int? shotCount;
            GameDataTunables.GetLevelShotCount(levelDescriptiveName, out shotCount);
            // A positive tunable count replaces ballCount one ball at a time, so the shooter's
            // remaining balls stay in step; e.g. 10 to 12 runs two increments, and 10 to 7 runs
            // three decrements.
            if (shotCount.HasValue && shotCount.Value > 0)
            {
                if (shotCount.Value != ballCount)
                {
                    int shotCountDelta = shotCount.Value - ballCount;
                    int deltaModifier = shotCountDelta > 0 ? 1 : -1;
                    Shooter primaryShooter = Managers.objectRegistry.primaryShooter;

                    // Update shooter and board ball counts (+-) until they match the parameters of the level tunable
                    while (shotCountDelta != 0)
                    {
                        AlterBallCount(deltaModifier);
                        if (deltaModifier > 0)
                        {
                            primaryShooter.IncrementRemainingBalls();
                        }
                        else
                        {
                            primaryShooter.DecrementRemainingBalls();
                        }
                        shotCountDelta -= deltaModifier;
                    }
                }
            }

            // Bucket Enabled set to a boolean in level tunables (metric messaging as needed)
            bool? bucketEnabled;
            GameDataTunables.IsBucketEnabled(levelDescriptiveName, out bucketEnabled);
            bool originalBucketEnabled = isBucketEnabled;
            // A tunable value, when present, overrides the bucket setting; otherwise the setting
            // is kept.
            isBucketEnabled = bucketEnabled.HasValue && bucketEnabled.HasValue ? bucketEnabled.Value : isBucketEnabled;
            if (isBucketEnabled != originalBucketEnabled)
            {
                Managers.objectRegistry.bucket.UpdateBucketEnabled();
            }
        }
        // The intro sequence starts only after all start-time changes are in place.
        ShowIntroDialog();
    }

    private void FindLevelObjects()
    {
        // Cached once; IsBetweenWalls compares x against the two wall positions.
        _floorY = Managers.objectRegistry.floor.transform.position.y;
        _leftWallX = Managers.objectRegistry.leftWall.transform.position.x;
        _rightWallX = Managers.objectRegistry.rightWall.transform.position.x;
    }

    public void BallShot(GameObject ballObject)
    {
        bool ballShotFromPrimaryCannon = false;

        // Only shots fired from ReadyToShoot cost a ball and record the latest snapshot ID; shots
        // from the secondary-cannon state do neither.
        if (_state == State.ReadyToShoot)
        {
            // Only decrease the shot count if the ball was fired from the primary cannon.
            // 'Normally' (for our current intent), the only time ball shots from a secondary cannon should be allowed,
            //   will be when a master up is active that fires the cannon automatically.
            // Ball firings from all other cannons will not be allowed... if other cannons are introduced that should have their balls fire,
            //   which are desired to be decremented from the players ball count,
            //   then other things would have to be changed in here to support such a thing at that time.
            AlterBallCount(-1);

            // We want to take a snapshot (restore point) after every ball in the cannon, since we only generate the snapshot before
            // firing the first ball (which would be nice not to have to reset freeballs, etc if the player failed at the coin flip).
            _lastShotSnapshotID = Managers.serializationManager.GetLastSnapshotID();

            ballShotFromPrimaryCannon = true;
        }

        // Every shot, from either ready state, is counted and moves the board to ShotInProgress.
        ++_shotsFired;
        SetState(State.ShotInProgress);

        // Need to do this to have our master up listeners updated to their correct state.
        Managers.masterPowersManager.OnBallShot(ballShotFromPrimaryCannon);

        // Cleared for each shot, so PreventCoinFlip only applies to the shot during which it was
        // called.
        _preventCoinFlip = false;
        if (!isFiringAutoBonusShots)
        {
            // Auto bonus shots are left out of the shot and remaining-ball telemetry.
            MetricsManager.telemetry_sf++;
            MetricsManager.telemetry_rbc = ballCount; // Remaining balls count
        }
    }

    /// <summary>
    /// Forces a new snapshot and records its ID; point-of-loss resumes call this after setting up
    /// the next shot.
    /// </summary>
    public void MakeASnapShot()
    {
        Managers.serializationManager.GenerateStateSnapshot();
        _lastShotSnapshotID = Managers.serializationManager.GetLastSnapshotID();
    }

    public void AddBall(Ball ball)
    {
        _activeBalls.Add(ball);

        ball.ResetLastPosition();
    }

    public void RemoveBall(Ball ball)
    {
        _activeBalls.Remove(ball);
    }

    public void IncrementPendingBallCount(int amount = 1)
    {
        // Callers balance increments with decrements; BallFinished adds this count to the active
        // balls when it decides whether the shot is over.
        _pendingBallCount += amount;
    }

    public void DecrementPendingBallCount(int amount = 1)
    {
        _pendingBallCount -= amount;
    }

    public void PreventCoinFlip()
    {
        _preventCoinFlip = true;
    }

    public void BallInBucket(Ball ball)
    {
        _showFreeBallText = true;

        // Add free ball
        Bucket bucket = Managers.objectRegistry.bucket;
        bucket.PunchGlow();
        Managers.soundManager.BallInBucket(ball.gameObject);
        // Bucket free ball: the text follows the bucket's text placement, telemetry counts it as a
        // bonus bin ball, and -1 is passed as the threshold argument.
        GrantFreeBall(_showFreeBallText, bucket.textPlacement.transform, "bonus_bin", -1);

        if (OnBucketFreeBall != null)
        {
            OnBucketFreeBall();
        }

        // With finishing disabled, the ball stays in play after the free ball is granted.
        if (!_disableBallFinishInBucket)
        {
            BallFinished(ball);
        }
    }

    /// <summary>
    /// Ends one ball; the shot ends only when it was the last active or pending ball.
    /// </summary>
    public void BallFinished(Ball ball)
    {
        // Checked before the ball is destroyed and removed, while its shape still exists.
        bool inBucket = Managers.objectRegistry.bucket.ContainsPhysShape(ball.GetPhysShape());

        ball.MarkForDestruction();
        UnityEngine.Object.Destroy(ball.gameObject);
        _activeBalls.Remove(ball);

        // E.g. a multiball shot with two active balls and none pending leaves 1 after the first
        // finishes, so nothing more happens until the second ball ends.
        int remainingBalls = _activeBalls.Count + _pendingBallCount;

        if (remainingBalls == 0)
        {
            // Determine if Coin flip should happen
            bool coinFlipShot = !inBucket && Managers.pegManager.pegsTouchedThisShot == 0 &&
                                            !Managers.pegManager.armoredPegTouched &&
                                            !Managers.feverManager.IsFeverModeActive();
            // A shot qualifies for a coin flip when it missed the bucket, touched no pegs and no
            // armored peg, and fever is off; PreventCoinFlip can veto it.
            if (_preventCoinFlip)
            {
                coinFlipShot = false;
            }

            // Master powers get their end-of-shot call before the flip or the crumble begins.
            Managers.masterPowersManager.OnShotEnd();

            // Boss battles never flip. A shot with no flip waits until the shot-complete lock is
            // free before crumbling the board.
            if (coinFlipShot && !Managers.bossBattleManager.isBossBattleActive)
            {
                DoCoinFlip();
            }
            else
            {
                this.InvokeWhenConditionIsTrue(
                    () =>
                    {
                        DoCrumbleBoard(true);
                    },
                    () =>
                    {
                        return !shotCompleteLock.IsLocked();
                    }
                );
            }

            if (OnShotFinished != null)
            {
                OnShotFinished(ball, inBucket, coinFlipShot);
            }
        }
    }
    /// <summary>
    /// Inclusive on both sides, so an x exactly on a wall counts as between the walls.
    /// </summary>
    public bool IsBetweenWalls(float x)
    {
        return (x >= _leftWallX && x <= _rightWallX);
    }
    public void BallBurned(Ball ball)
    {
        if(OnBallBurned != null)
        {
            OnBallBurned(ball);
        }
    }

    public void BallSlideCounterChanged(Ball ball, Peg peg)
    {
        if (OnBallSlideCounterChanged != null)
        {
            OnBallSlideCounterChanged(ball, peg);
        }
    }

    private void DoCoinFlip()
    {
        // Enters ShotComplete first; if the lock is held, SetState delays this transition.
        SetState(State.ShotComplete);

        CoinFlip coinFlip = Managers.objectRegistry.coinFlip;
        // The flip reports its outcome back through CoinFlipComplete.
        coinFlip.onCompleteCallback = CoinFlipComplete;
        coinFlip.Activate();

        // Show text
        Managers.gameTextManager.ActivateGameText(SharedManagers.localizationManager.GetLocalizedString("TotalMissID"),
            coinFlip.textPlacement.transform.position, coinFlip.spinTime, ObjectPoolManager.PoolType.GameText_TotalMiss);
    }

    public void CoinFlipComplete(bool outcome)
    {
        // During fever the result is ignored: no ball is granted and SetupNextShot is not called
        // here.
        if (Managers.feverManager.IsFeverModeActive())
        {
            return;
        }
        // A winning flip adds a ball without text, counted as a coin flip ball.
        if (outcome)
        {
            GrantFreeBall(false, null, "coin_flip", -1);
        }
        SetupNextShot();
    }

    /// <summary>
    /// Ends a shot with a board crumble; the peg manager's OnCrumbleComplete event brings control
    /// back to OnCrumbleComplete.
    /// </summary>
    public void DoCrumbleBoard(bool shotComplete)
    {
        if (shotComplete)
        {
            SetState(State.ShotComplete);
        }

        CuratedRandomnessManager curatedRandomnessManager = Managers.curatedRandomnessManager;
        // The fake crumble runs only at shot end, with peg refill and fake crumble both on and
        // balls left; in every other case the real crumble runs.
        if (shotComplete && curatedRandomnessManager.refillPegs && curatedRandomnessManager.doFakeCrumble && ballCount > 0)
        {
            // console-defined scenarios when the board should "fake crumble" at the end of the shot
            Managers.pegManager.FakeCrumbleBoard();
        }
        else
        {
            Managers.pegManager.CrumbleBoard();
        }
    }

    private void OnCrumbleComplete()
    {
        // Acts only in ShotComplete. A boss battle win goes to the score comparison, an unmet
        // primary objective leads to the next shot, and a win outside a boss battle does nothing
        // more here.
        if (_state == State.ShotComplete)
        {            
            bool levelWon = CheckLevelWonCondition();

            if (Managers.bossBattleManager.isBossBattleActive && levelWon)
            {
                Managers.bossBattleManager.CompareScores();
            }
            else if (!levelWon)
            {
                SetupNextShot();
            }
        }
    }


    /// <summary>
    /// True while a waiter is queued to retry SetupNextShot, so repeated calls never queue more
    /// than one.
    /// </summary>
    bool _pollingForNextShot = false;
    private void SetupNextShot()
    {
        // While the lock is held or a shot is running, one retry is queued for when the lock is
        // free, no shot runs and the board is not about to lose.
        if (shotCompleteLock.IsLocked() || state == State.ShotInProgress)
        {
            // Handle secondary cannon if there are pending balls
            if (!_pollingForNextShot)
            {
                this.InvokeWhenConditionIsTrue(
                    () =>
                    {
                        _pollingForNextShot = false;
                        SetupNextShot();
                    },
                    () =>
                    {
                        return !shotCompleteLock.IsLocked() && state != State.ShotInProgress && !(state == State.AboutToLose);
                    }
                );
                _pollingForNextShot = true;
            }
        }

        // Returns while a retry is queued, including on the call that just queued it.
        if (_pollingForNextShot)
        {
            return;
        }

        //coin flip can dispatch requests to setup the next shot from the start of the fever and during the fever
        if (Managers.feverManager.IsFeverModeActive())
        {
            return;
        }

        // Shot stats are recorded before either branch, so running out of balls records them too.
        SharedManagers.challengeManager.RecordShotStats();
        if (ballCount > 0)
        {
            var bossBattleManager = Managers.bossBattleManager;

            // SetState may turn this into RefillPegs when peg refill is on.
            SetState(State.ReadyToShoot);

            var rocketBoost = (RockIt)SharedManagers.boostManager.boosts[16];
            var shotgunMasterUp = Managers.masterPowersManager.currentMasterPower as Shotgun;
            // No new ball is spawned while the RockIt boost is active and a spinning Shotgun
            // master power is current; the rest of the setup still runs.
            bool preventFreeShot = (rocketBoost.IsActive() && shotgunMasterUp != null && shotgunMasterUp.isSpinning);

            if (!preventFreeShot)
            {
                Managers.objectRegistry.primaryShooter.SpawnNextBall();
            }

            Managers.masterPowersManager.OnShotSetup();
            rocketBoost.OnReadyToShoot();

            if (bossBattleManager.isBossBattleActive)
            {
                bossBattleManager.SwitchControl(bossBattleManager.isBossControllingShooter);
            }
            // Runs even when no ball was spawned above.
            Managers.objectRegistry.primaryShooter.DecrementRemainingBalls();
            // Boss battles show half the count rounded up, e.g. 5 balls shows 3.
            int displayBallCount = bossBattleManager.isBossBattleActive ? Mathf.CeilToInt(ballCount / 2f) : ballCount;

            // The notice appears at 3 balls or fewer, or 4 or fewer in boss battles, and never on
            // the boss's turn; e.g. 3 shows a balls-left count and 1 shows the last-ball text, and
            // in a boss battle 4 shows 2 left while 2 shows the last-ball text.
            int maxBallCountForLastBallDisplay = bossBattleManager.isBossBattleActive ? 4 : 3;
            if (ballCount <= maxBallCountForLastBallDisplay && !bossBattleManager.isBossControllingShooter)
            {
                float displayTime = Managers.objectRegistry.scoreUI.scoreDisplayTime;
                float halfDisplayTime = 0.5f * displayTime;
                // Are we considered "Out" yet?
                string ballText = displayBallCount <= 1 ? SharedManagers.localizationManager.GetLocalizedString("LastBallID") : 
                    (string.Empty + displayBallCount + " " + SharedManagers.localizationManager.GetLocalizedString("BallsLeftID"));

                GameTextController gameText = Managers.gameTextManager.ActivateGameText(ballText, gameTextPosition,
                    displayTime, ObjectPoolManager.PoolType.GameText_LastBall);
                gameText.SetPositionTween(gameTextPosition, gameTextPosition + Vector3.up, 1f);
                gameText.SetScaleTween(30f, gameText.initialScale, 4f);

                // Fades out over the second half of the display time, e.g. a 2 second display
                // starts fading after 1 second.
                this.InvokeAsync(halfDisplayTime, () =>
                {
                    gameText.SetFadeOut(halfDisplayTime);
                });
            }
            if (OnShotSetup != null)
            {
                OnShotSetup();
            }
        }
        else
        {
            // Running out of balls leads to the point-of-loss offer rather than ending the level
            // directly.
            OnOutOfBalls();
        }
    }

    /// <summary>
    /// Invoked by the PegManager when Peg has been removed.
    /// </summary>
    /// <param name="peg">The beady boy that was just removed.</param>
    private void OnPegRemoved(Peg peg)
    {
        // Only purple pegs are counted for telemetry here.
        if (peg.type == Peg.Type.Purple)
        {
            // We are tracking Purple Pegs Hit for telemetry
            MetricsManager.telemetry_pph++;
            PDebug.Log("telemetry call: player hit a purple peg");
        }
    }

    /// <summary>
    /// Moves to PostLevelTutorial and waits until every AllowLevelToComplete handler agrees; a win
    /// passes no reason to FinishLevel.
    /// </summary>
    public void OnLevelComplete(bool win, string reason = LoseReasonThreshold)
    {
        SetState(State.PostLevelTutorial);

        this.InvokeWhenConditionIsTrue(
            () =>
            {
                FinishLevel(win, (win ? null : reason));
            },
            IsLevelCompletionUnlocked
        );
    }

    /// <summary>
    /// With no handlers at all, completion is unlocked.
    /// </summary>
    protected bool IsLevelCompletionUnlocked()
    {
        if (AllowLevelToComplete != null)
        {
            bool levelCompletionAllowed = true;

            Delegate[] invocationList = AllowLevelToComplete.GetInvocationList();
            for (int i = 0, max = invocationList.Length; i < max; ++i)
            {
                Delegate del = invocationList[i];
                // Every handler is called even after one returns false, because &= still evaluates
                // the right side; the result is true only if all of them returned true.
                levelCompletionAllowed &= (bool) del.DynamicInvoke();
            }

            return levelCompletionAllowed;
        }
        else
        {
            return true;
        }
    }

    private void SendLevelCompleteMetrics(params string[] reasons)
    {
        // Generate a reason string for the telemetry call
        string reasonString = string.Empty;

        // Joins the reasons, each with a leading underscore, e.g. {"lose","balls"} gives
        // "_lose_balls".
        foreach (string reason in reasons)
        {
            reasonString += ("_" + reason);
        }

        // Set the telemetry call data
        PersistedDataManager persistedData = PersistedDataManager.instance;

        // Score of the Round
        MetricsManager.telemetry_scr = Managers.scoreManager.runningTotalScore;

        // Total Cannon Star Count
        MetricsManager.telemetry_csc = persistedData.GetTotalStars();

        // Star Count of the Round
        MetricsManager.telemetry_st = Math.Min(3, Managers.objectRegistry.starMeter.activeThresholds);

        // Reverse Ball Purchase / remaining balls
        MetricsManager.telemetry_lb = LifeManager.instance.GetLifeCount();

        // Lives Lost (on level)
        MetricsManager.telemetry_cll = persistedData.GetLivesLostOnLevel(Application.loadedLevelName);

        // Send extra game analytic to nimble metric SDK
        NimbleBridge_Persistence prof = NimbleBridge_PersistenceService.GetAppPersistence(NimbleBridge_Persistence.Storage.STORAGE_CACHE);
        if (prof != null)
        {
            prof.SetValue("starting_obj", MetricsManager.telemetry_sob.ToString());
            prof.SetValue("remaining_obj", MetricsManager.telemetry_rob.ToString());
            prof.SetValue("star", MetricsManager.telemetry_st.ToString());
            prof.SetValue("remaining_ball", MetricsManager.telemetry_rbc.ToString());
        }

        // The first reason picks the win or the lose event set; callers here pass "win" or "lose"
        // first.
        if (reasons[0] == "win")
        {
            MetricsManager.SendPELBERIXCustomEvents("2643", "FEVER", "complete", string.Empty, string.Empty, string.Empty, string.Empty, false);
            MetricsManager.SendPELBERIXCustomEvents("2644", "FUNNEL_PROGRESS", MetricsManager.telemetry_ldn, "win", string.Empty, string.Empty, string.Empty, true);
            MetricsManager.telemetry_eor = "win";
            MetricsManager.SendCopernicusGamePlayData();
            SwrveComponent.Instance.SDK.NamedEvent("gameplay.level.win");
            SwrveComponent.Instance.SDK.NamedEvent("gameplay.level." + Application.loadedLevelName + ".win");

            PDebug.Log("Sending end of round (win) telemetry calls to the Metrics Manager");
        }
        else
        {
            MetricsManager.SendPELBERIXCustomEvents("2643", "LEVEL_FAIL", reasonString, string.Empty, string.Empty, string.Empty, string.Empty, false);
            MetricsManager.SendPELBERIXCustomEvents("2644", "FUNNEL_PROGRESS", MetricsManager.telemetry_ldn, "lose", string.Empty, string.Empty, string.Empty, true);
            MetricsManager.telemetry_eor = "lose";
            MetricsManager.SendCopernicusGamePlayData();
            MetricsManager.SendPELBERIXCustomEvents("2642", "SINK", string.Empty, "life", "False", string.Empty, string.Empty, false);
            SwrveComponent.Instance.SDK.NamedEvent("gameplay.level.lose");
            SwrveComponent.Instance.SDK.NamedEvent("gameplay.level." + Application.loadedLevelName + ".lose");

            PDebug.Log("Sending end of round (lose) telemetry calls to the Metrics Manager");
        }

        // An extra event is sent while the maximum level played is still 1.
        if (MetricsManager.telemetry_mlp == 1)
        {
            // This is the first level of a user
            MetricsManager.SendPELBERIXCustomEvents("2642", "SOURCE", "SEED", string.Empty, string.Empty, string.Empty, string.Empty, true);
        }

    }

    /// <summary>
    /// Only the primary objective decides a win here; FinishLevel checks the other objectives for
    /// levels that are not boss battles.
    /// </summary>
    private bool CheckLevelWonCondition()
    {
        LevelObjective primaryObjective = Managers.objectivesManager.GetPrimaryObjective();
        bool primaryObjectiveSatisfied = primaryObjective.IsSatisfied();

        return (primaryObjectiveSatisfied);
    }

    private void NotifyAndLoadNextLevel()
    {
        if (activateOnWin != null)
        {
            activateOnWin.SetActive(true);
        }

        // A first completion goes to the map showing and loading the next level; a replay just
        // returns to the map.
        ReturnToMetaMap(showNextLevel: (!_hasCompletedLevelBefore), autoloadNextLevel: (!_hasCompletedLevelBefore));
    }

    private void SaveLevelStats(bool scoreAndStarsOnly = false)
    {
        PersistedDataManager persistedData = PersistedDataManager.instance;

        // Read before RecordLevelData, so the challenge manager can be told whether this play beat
        // the level's star record.
        int oldStars = persistedData.GetLevelMaxStars(Application.loadedLevelName);

        int score = Managers.scoreManager.runningTotalScore;
        // Capped at three, e.g. four thresholds passed still saves 3 stars.
        int stars = Math.Min(3, Managers.objectRegistry.starMeter.activeThresholds);
		bool offlineSolverOutcome = false;
        if (offlineSolverOutcome || Managers.bossBattleManager.scriptedLossParams.isScriptedLoss)
        {
            // The dragon battle allows player boss master up to persist across level restarts. this means that a player can lose the level and still win the battle.  if that happens, we want to award one star and store a non-zero score so the player's level progress can advance to the next level.
            score = Math.Max(1, Managers.scoreManager.runningTotalScore);
        }

        // A boss battle outcome saved here always has at least one star.
        if (Managers.bossBattleManager.isBossBattleActive) {
            stars = Math.Max(stars, 1);
        }

        MasterPowersManager.MasterPowerID playerMasterPowerID = Managers.bossBattleManager.isBossBattleActive ?
            Managers.bossBattleManager.playerMasterPower.masterPowerID : Managers.masterPowersManager.currentMasterPower.masterPowerID;
        SharedManagers.challengeManager.OnLevelEnd(playerMasterPowerID, true, stars > oldStars);

        persistedData.RecordLevelData(Application.loadedLevelName, score, stars);

        // A partial save, used for series levels that show stars, records score and stars without
        // unlocking the next level or awarding achievements.
        bool unlockNextLevel = !scoreAndStarsOnly;

        // Special case: if this is the daily puzzle event, no levels are unlocked by solving it.
        if (SharedManagers.eventManager.IsCurrentLevelAnEventLevel())
        {
            // Event puzzles apply their reward and never unlock a level.
            SharedManagers.eventManager.MarkPuzzleCompletedAndApplyReward();
            MetaMapEventIcon.NotifyWonTodaysPuzzle();
            unlockNextLevel = false;
        }

        if (unlockNextLevel)
        {
            string nextLevelSceneName = SharedManagers.levelManager.GetNextLevelSceneName();
            // Without a next level, unlimited lives are switched off instead of unlocking
            // anything.
            if (nextLevelSceneName != null)
            {
                persistedData.UnlockLevel(nextLevelSceneName);
            }
            else
            {
                persistedData.SetUnlimitedLivesActive(false);
            }
        }
        // Persists everything above in one save.
        persistedData.Save();
        if (!scoreAndStarsOnly)
        {
            SharedManagers.achievementsManager.AwardLevelAchievements();
        }
    }

    public void ReturnToMetaMap(bool showNextLevel, bool autoloadNextLevel = false)
    {
        string nextLevel = null;
        string currentLevel = null;
        // When there is no next level, both names stay null and a warning is logged.
        if (showNextLevel)
        {
            nextLevel = SharedManagers.levelManager.GetNextLevelSceneName();
            if (nextLevel != null)
            {
                // For series levels the map is given the series' first level as the current level.
                if (SharedManagers.levelManager.isLevelInSeries())
                {
                    currentLevel = SharedManagers.levelManager.GetFirstLevelInSeries(Application.loadedLevelName);
                }
                else
                {
                    currentLevel = Application.loadedLevelName;
                }
            }
            else
            {
                PDebug.LogWarning("This is the last level; next level will not be loaded.");
            }
        }

        // Series progress is cleared on every return to the map.
        PersistedDataManager.instance.ClearBossBattleCurrentSeriesIndex();

        this.InvokeAsync(0f,
            () =>
            {
                MetaMapManager.LoadMetaMap(nextLevel, currentLevel, autoloadNextLevel);
            }
        );
    }

    protected void LoadNextLevel()
    {
        SharedManagers.levelManager.LoadNextLevel();
    }

    // We may call level manager to restart the level while the dialog/fever happens.
    // The level should not be restarted multiple times.
    private bool _alreadyReloading = false;
    /// <summary>
    /// Reloads at most once per board instance; later calls return at once.
    /// </summary>
    public void NotifyAndReloadLevel()
    {
        if(_alreadyReloading)
        { 
            return;
        }

        PersistedDataManager.instance.ClearBossBattleCurrentSeriesIndex();

        _alreadyReloading = true;
        if(activateOnLoss != null)
        {
            activateOnLoss.SetActive(true);
        }
        // ReloadLevel is reached through Unity's Invoke by method name, so renaming it breaks the
        // reload.
        Invoke("ReloadLevel", 0);
    }

    protected void ReloadLevel()
    {
        // Series levels restart from the first level of the series; other levels reload the
        // current scene.
        if (SharedManagers.levelManager.isLevelInSeries())
        {
            SharedManagers.levelManager.LoadFirstLevelInSeries();
        }
        else
        {
            SharedManagers.levelManager.LoadLevel(Application.loadedLevelName);
        }

        Managers.soundManager.ReloadingLevel();
    }

    private void OnPegTouched(Peg peg, PhysShape toucher)
    {
        switch (peg.type)
        {
            // Green pegs trigger the current master power with the peg and the shape that touched
            // it.
            case Peg.Type.Green:
                ActivateMasterPower(peg, toucher);
                MetricsManager.telemetry_gph++;
                break;
            case Peg.Type.Default:
                // A normal peg touched by a shape while BLUE_YOURSELF is active is passed to that
                // power, except while it is exploding nearby pegs.
                if (Managers.masterPowersManager.IsActive(MasterPowersManager.MasterPowerID.BLUE_YOURSELF) && toucher != null)
                {
                    BlueYourself yourself = (BlueYourself) Managers.masterPowersManager.GetMasterPower(MasterPowersManager.MasterPowerID.BLUE_YOURSELF);
                    if (!yourself.explodingNearbyPegs)
                    {
                        yourself.OnBluePegHit(peg);
                    }
                }
                break;
        }
    }

    public void ActivateMasterPower(Peg activatingPeg, PhysShape activatingCollider)
    {
        Managers.masterPowersManager.ActivateCurrentPower(activatingPeg, activatingCollider);
    }

    public void GrantFreeBall(bool showText, Transform textParent, string bonusType, int freeBallThresholdPassed)
    {
        // The board count and the shooter's remaining balls go up together.
        AlterBallCount(1);

        Shooter primaryShooter = Managers.objectRegistry.primaryShooter;
        primaryShooter.IncrementRemainingBalls();
        Managers.soundManager.PlayExtraBall();

        if (showText)
        {
            // The floating text is skipped while score text is suppressed, but the shooter's own
            // free-ball text below still shows.
            if (!Managers.scoreManager.suppressGameText)
            {
                // Starts at the parent's position when one is given, else at gameTextPosition, and
                // rises by one unit.
                Vector3 textPosition = showText && textParent != null ? textParent.position : gameTextPosition;
                Vector3 endPosition = new Vector3(textPosition.x, textPosition.y + 1, textPosition.z);
                float displayTime = Managers.objectRegistry.scoreUI.scoreDisplayTime;
                float halfDisplayTime = 0.5f * displayTime;
                bool draggableBucket = Managers.masterPowersManager.IsActive(MasterPowersManager.MasterPowerID.DRAGGABLE_BUCKET);
                // With the draggable bucket the text is moved -0.3 on z and gets no rising tween;
                // it follows textParent instead.
                if (draggableBucket)
                {
                    Vector3 textOffset = new Vector3(0f, 0f, -0.3f);
                    textPosition += textOffset;
                }  
                GameTextController gameText = Managers.gameTextManager.ActivateGameText(SharedManagers.localizationManager.GetLocalizedString("FreeBallText"),
                    textPosition, displayTime, ObjectPoolManager.PoolType.GameText_FreeBall);

                // Do not do the original tween if we're using the draggable bucket since the textplacement takes care of the position
                if (!draggableBucket)
                {
                    gameText.SetPositionTween(textPosition, endPosition, 1f);
                }

                this.InvokeAsync(halfDisplayTime, () =>
                {
                    gameText.SetFadeOut(halfDisplayTime);
                });

                if (textParent != null)
                {
                    gameText.followTransform = textParent;
                }
            }

            primaryShooter.ShowFreeBallText(freeBallThresholdPassed);
        }
        //Increment track the number of balls earned and from where
        switch (bonusType)
        {
            // Bonus types not listed here add no telemetry.
            case "coin_flip":
                MetricsManager.telemetry_cfw++;
                PDebug.Log("telemetry call: player got a free ball from the coin flip");
                break;
            case "score_bonus":
                MetricsManager.telemetry_fbp++;
                PDebug.Log("telemetry call: player got a free ball from the point bonus");
                break;
            case "bonus_bin":
                MetricsManager.telemetry_fbb++;
                PDebug.Log("telemetry call: player got a free ball from the bonus bin");
                break;
        }
    }

    public Ball GetClosestBallToPoint(Vector3 point)
    {
        // Returns null when no balls are active, and a single ball is returned without any
        // distance check.
        int count = _activeBalls.Count;

        if (count == 1)
        {
            return _activeBalls[0];
        }

        Ball nearestBall = null;
        // Squared 2D distance avoids a square root; on a tie the earlier ball in the list wins.
        float minSquaredDistance = float.MaxValue;

        for (int i = 0; i < count; ++i)
        {
            Ball ball = _activeBalls[i];
            float squaredDistance = VectorUtils.Get2DDistanceSquared(ball.transform.position, point);

            if (squaredDistance < minSquaredDistance)
            {
                nearestBall = ball;
                minSquaredDistance = squaredDistance;
            }
        }

        return nearestBall;
    }

    /// <summary>
    /// The only code that changes _state, and the order of its checks matters: a ReadyToShoot
    /// request becomes RefillPegs when refill is on, LevelFinished is final, and ShotComplete waits
    /// while the lock is held. E.g. ShotComplete asked for under the lock queues one retry, which
    /// calls SetState again once the lock is released.
    /// </summary>
    public void SetState(State newState)
    {
        // Level tiles need pegs to refill when time runs out
        if (newState == State.ReadyToShoot && _state != State.RefillPegs && Managers.curatedRandomnessManager.refillPegs)
        {
            // PegRefillComplete asks for ReadyToShoot from RefillPegs, which gets past this check.
            newState = State.RefillPegs;
        }

        if (_state == State.LevelFinished)
        {
            // Cannot set state to anything after level has finished.
            return;
        }

        if (newState != _state)
        {
            // Early out if shot complete lock is blocking SetState()
            if (newState == State.ShotComplete && shotCompleteLock.IsLocked())
            {
                // Only one waiter at a time; further ShotComplete requests under the lock just
                // return.
                if (!_pollingForShotCompleteLock)
                {
                    _shotCompletePollingCoroutine = this.InvokeWhenConditionIsTrue(
                        () =>
                        {
                            _pollingForShotCompleteLock = false;
                            SetState(State.ShotComplete);
                        },
                        () =>
                        {
                            return !shotCompleteLock.IsLocked();
                        }
                    );
                    _pollingForShotCompleteLock = true;
                }
                return;
            }

            PDebug.Log("----- STATE TRANSITION: " + _state + " TO " + newState);
            _state = newState;
            switch (_state)
            {
                case State.AboutToLose:
                    // Cleanup any remaining active balls, and teardown the physics world
                    Managers.physLibManager.TeardownWorld();
                    DestroyActiveBalls();
                    break;
            }

            // Refreshed on every change, since only ShotInProgress keeps the screen awake.
            UpdateSleepTimeout();

            if (OnStateChanged != null)
            {
                OnStateChanged(_state);
            }

            // Setting up a new shot cancels any queued ShotComplete retry and takes the restore
            // point that BallShot later records in lastShotSnapshotID.
            if (_state == State.ReadyToShoot)
            {
                if (_pollingForShotCompleteLock && _shotCompletePollingCoroutine != null)
                {
                    StopCoroutine(_shotCompletePollingCoroutine);
                }
                _pollingForShotCompleteLock = false;
                _shotCompletePollingCoroutine = null;
                Managers.serializationManager.GenerateStateSnapshot();
            }
        }
    }

    private void UpdateSleepTimeout()
    {
        // The screen stays on only during a running shot that is not paused.
        Screen.sleepTimeout = (_state == State.ShotInProgress && !_isPaused) ?
            SleepTimeout.NeverSleep : SleepTimeout.SystemSetting;
    }

    public void DestroyActiveBalls()
    {
        // Destroys each active ball's object and empties the list, without BallFinished's
        // end-of-shot logic.
        int count = _activeBalls.Count;
        for (int i = 0; i < count; ++i)
        {
            UnityEngine.Object.Destroy(_activeBalls[i].gameObject);
        }
        _activeBalls.Clear();
    }

    /// <summary>
    /// Returns the live list, not a copy, so callers see later changes and their own changes affect
    /// the board.
    /// </summary>
    public List<Ball> GetBallList()
    {
        return _activeBalls;
    }

    public int GetActiveBallCount()
    {
        return _activeBalls.Count;
    }

    public void SuppressFreeBallText()
    {
        _showFreeBallText = false;
    }

    public void FinishLevel(bool outcome, string reason)
    {
        // The guard makes FinishLevel run once, though several loss paths can call it.
        if (_levelFinished)
        {
            return;
        }

        _levelFinished = true;

        SharedManagers.challengeManager.RecordShotStats();

        // Win condition if we are in a scripted loss in a boss battle
        if (Managers.bossBattleManager.scriptedLossParams.isScriptedLoss)
        {
            // A scripted boss loss is treated as a win for saving and for the dialogs.
            outcome = true;
        }

        if (outcome)
        {
            if (!Managers.bossBattleManager.isBossBattleActive)
            {
                // Outside boss battles a win also needs every objective met; otherwise it becomes
                // a secondary objectives loss, e.g. primary met but a secondary missed.
                outcome &= Managers.objectivesManager.AreAllObjectivesSatisfied();
            }

            // Works with a scripted loss for Boss Levels
            if (outcome)
            {
                // Only a confirmed win saves stats and sends the win metrics.
                SaveLevelStats();
                SendLevelCompleteMetrics(new string[] { "win" });
            }
            else
            {
                reason = LoseReasonSecondaryObjectives;
            }
        }

        PersistedDataManager persistedData = PersistedDataManager.instance;

        if (!outcome)
        {
            MasterPowersManager.MasterPowerID playerMasterPowerID = Managers.bossBattleManager.isBossBattleActive ?
            Managers.bossBattleManager.playerMasterPower.masterPowerID : Managers.masterPowersManager.currentMasterPower.masterPowerID;
            SharedManagers.challengeManager.OnLevelEnd(playerMasterPowerID, false, false);
            SendLevelCompleteMetrics(new string[] { "lose", reason });

            // perist score/star -> give a life back
            bool shouldRefundLife = PersistedDataManager.instance.GetLevelMaxScore(Application.loadedLevelName) <= 0;
            // When the level has no saved score above zero, a lost life is recorded and the life
            // count decremented.
            if (shouldRefundLife)
            {
                persistedData.RecordLostLife(Application.loadedLevelName);
                LifeManager.instance.DecrementLifeCount();
            }
        }

        // Cached because the dialogs may be shown later, through the upsell dialog's close
        // callback.
        _cachedLevelOutcome = outcome;

        // From here on no other state can be set.
        SetState(State.LevelFinished);

        persistedData.ClearBossBattleCurrentSeriesIndex();

        // Add check here: if event boost is available and player has 0 RockIts in inventory, show upsell dialog before master dialog
        if (persistedData.IsEventBoostAvailable() && BoostManager.GetBoostInventoryCount(Boost.BoostType.RockIt) <= 0)
        {
            // The upsell is shown first when an event boost is available and none are owned;
            // closing it goes on to the end dialogs.
            GameObject go = GameObject.Instantiate(eventUpsellDialogPrefab) as GameObject;
            BoostUpsellDialog dialog = go.GetComponent<BoostUpsellDialog>();
            dialog.OnDialogClosed = () => { ShowMasterDialogOrPostLevelDialog(outcome); };
        }
        else
        {
            ShowMasterDialogOrPostLevelDialog(outcome);
        }
    }

    private void ShowMasterDialogOrPostLevelDialog(bool outcome)
    {
        LevelManager levelManager = SharedManagers.levelManager;
        PersistedDataManager persistedData = PersistedDataManager.instance;

        // We have to wait to show the master dialog until the fever ends, otherwise the score ui canvas and other stuff is still shrunk
        if (!Managers.bossBattleManager.scriptedLossParams.isScriptedLoss && outcome && levelManager.HasCompletedLastLevel()
                && !persistedData.HasCompletedAllAvailableContent())
        {
            // The end-of-game dialogs come first on a real win of the last level while content
            // remains, then the post-level dialog.
            Managers.masterDialogManager.ShowMasterDialogList(levelManager.endOfGameDialogList,
                    new System.Action(ShowPostLevelDialog));
        }
        else
        {
            ShowPostLevelDialog();
        }
    }

    private GameObject SpawnDialog(GameObject prefab)
    {
        GameObject dialog = GameObject.Instantiate(prefab) as GameObject;

        // Cache the scale and position of the pause dialog, we want to parent it and keep the scale/position after reparenting
        Vector3 pauseDialogPosition = dialog.transform.localPosition;
        Vector3 pauseDialogScale = dialog.transform.localScale;
        dialog.transform.parent = Managers.objectRegistry.levelObjects.transform;

        // Instantiating the dialog and reparenting it to the Level Objects AKA loading the prefab into a "each board scene"
        // Parenting causes Transform components to lose their data which causes scaling issues if a prefab is authored on a different aspect ratio
        // We output the cached vectors
        dialog.transform.localPosition = pauseDialogPosition;
        dialog.transform.localScale = pauseDialogScale;

        return dialog;
    }

    public void ShowPauseMenuDialog()
    {
        // Do not show this a second time
        if (!_isLevelStarted)
        {
            return;
        }

        // Pauses before spawning the dialog, so the menu opens over frozen gameplay.
        PauseLevel();

        GameObject dialog = DialogManager.SpawnDialog(inLevelPauseMenuDialogPrefab);
        GUIInLevelPauseMenuDialog pauseDialog = dialog.GetComponent<GUIInLevelPauseMenuDialog>();
        // The resume, restart and quit buttons lead to UnpauseLevel and the two confirmation
        // flows.
        pauseDialog.Activate(new System.Action(UnpauseLevel), new System.Action(ShowRestartConfirmationDialog),
            new System.Action(ShowQuitConfirmationDialog));

        MetricsManager.SendPELBERIXCustomEvents("2643", "PAUSE", "pause", string.Empty, string.Empty, string.Empty, string.Empty, false);
        PDebug.Log("The player paused the level and now sees the pause menu");

    }

    private void PauseLevel()
    {
        // Stops time only when it was running, but the paused flag is set in either case.
        if (Time.timeScale > 0f)
        {
            // Pause the physics world (AND ONLY the physics world) when the level is paused.
            // This will reduce problems that may occur when the physics world timesteps are
            //   no longer lined up with Unity's time.fixedDeltaTime and real fixedUpdate loop.
            Managers.physLibManager.ApplyTimeStepModifier(0);

            // Pause Unity's own physics, rendering, etc
            Time.timeScale = 0f;

            Managers.objectRegistry.feverUICamera.gameObject.SetActive(false);

            Managers.soundManager.LevelPaused();

            // Send the Paused overlay notification
            if (OnGamePaused != null)
            {
                OnGamePaused(isPaused:true);
            }
        }

        _isPaused = true;
        UpdateSleepTimeout();

    }

    private void UnpauseLevel()
    {
        // Restore both time scales.
        Managers.physLibManager.ApplyTimeStepModifier(_originalTimeStepModifier);
        // Restores both values whether or not PauseLevel actually stopped time.
        Time.timeScale = _originalTimeScale;

        Managers.objectRegistry.feverUICamera.gameObject.SetActive(true);

        // Notify the sound manager that we are resuming from a paused state
        Managers.soundManager.LevelUnpaused();

        // We are technically no longer paused at this point, but need to handle this AFTER updating the inputEnabled state
        _isPaused = false;
        UpdateSleepTimeout();

        // Send the Paused overlay notification
        if (OnGamePaused != null)
        {
            OnGamePaused(isPaused: false);
        }
    }

    private bool IsPastFirstLevelInASeries()
    {
        LevelManager levelManager = SharedManagers.levelManager;
        // True from the second level of a series onward.
        return (levelManager.isLevelInSeries() && levelManager.GetLevelSeriesIndex() > 0);
    }

    private void ShowSeriesWarningDialog(System.Action callback, System.Action closeCallback = null)
    {
        GameObject go = GameObject.Instantiate(warningDialogPrefab) as GameObject;
        PointOfLossWarningDialog warningDialog = go.GetComponent<PointOfLossWarningDialog>();
        // Both callbacks go to the dialog, and the lose-life text shows when the series' final
        // level is not yet completed and unlimited lives are off.
        if (warningDialog != null)
        {
            warningDialog.declineWawrningCallback = callback;
            warningDialog.dlgCloseCallback = closeCallback;

            LevelManager lvlMgr = SharedManagers.levelManager;
            string finalLevel = Application.loadedLevelName;
            // For a series, completion is judged on its final level.
            if (lvlMgr.isLevelInSeries(finalLevel))
            {
                finalLevel = lvlMgr.GetFinalLevelInSeries(finalLevel);
            }

            if (!lvlMgr.HasCompletedLevel(finalLevel) &&
                !PersistedDataManager.instance.GetUnlimitedLivesActive())
            {
                warningDialog.ShowLoseLifeText();  
            }
        }
    }

    private void ShowQuitConfirmationDialog()
    {
        // Three cases: past the first series level the warning dialog shows; after a shot, or once
        // a remix master was chosen, a confirmation dialog; otherwise the player goes straight to
        // the map with no life lost.
        if (IsPastFirstLevelInASeries())
        {
            ShowSeriesWarningDialog(OnQuitConfirmation, UnpauseLevel);
        }
        else if (_shotsFired > 0 || (stageRemixParams.isStageRemixLevel && _stageRemixMasterChosen))
        {
            GameObject go = DialogManager.SpawnDialog(quitConfirmationDialogPrefab);
            GUIQuitConfirmationDialog quitDialog = go.GetComponent<GUIQuitConfirmationDialog>();
            quitDialog.Activate(false, UnpauseLevel, OnQuitConfirmation);

            MetricsManager.SendPELBERIXCustomEvents("2643", "PAUSE", "confirm_quit_to_map", string.Empty, string.Empty, string.Empty, string.Empty, false);
            PDebug.Log("The player paused the level after taking a shot and needs to confirm quitting to the map and losing a life");
        }
        else
        {
            // deactivate boosts if the player hasn't taken their first shot because some levels
            // auto-activate a boost, so they can't exploit that to get into a level and then boost up
            if (state == State.ReadyToShoot)
            {
                SharedManagers.boostManager.DeactivateAllBoosts();
            }
            UnpauseLevel();
            this.ReturnToMetaMap(false);

            MetricsManager.SendPELBERIXCustomEvents("2643", "PAUSE", "quit", string.Empty, string.Empty, string.Empty, string.Empty, false);
            PDebug.Log("The player quit to the map menu before taking a shot");
        }
    }

    /// <summary>
    /// Confirmed quit: removes boosts if no shot was taken yet, records a lost life, sends quit
    /// telemetry, then unpauses and returns to the map.
    /// </summary>
    private void OnQuitConfirmation()
    {
        PersistedDataManager persistedData = PersistedDataManager.instance;

        // deactivate boosts if the player hasn't taken their first shot because some levels
        // auto-activate a boost, so they can't exploit that to get into a level and then boost up
        if (state == State.ReadyToShoot)
        {
            SharedManagers.boostManager.DeactivateAllBoosts();
        }
        persistedData.RecordLostLife(Application.loadedLevelName);
        LifeManager.instance.DecrementLifeCount();
        MetricsManager.SendPELBERIXCustomEvents("2644", "FUNNEL_PROGRESS", MetricsManager.telemetry_ldn, "quit", string.Empty, string.Empty, string.Empty, true);
        MetricsManager.telemetry_eor = "quit";
        MetricsManager.SendCopernicusGamePlayData();
        MetricsManager.SendPELBERIXCustomEvents("2642", "SINK", string.Empty, "life", "False", string.Empty, string.Empty, false);
        PDebug.Log("Sending end of round (lose) telemetry calls to the Metrics Manager");

        UnpauseLevel();
        this.ReturnToMetaMap(false);

        MetricsManager.SendPELBERIXCustomEvents("2643", "PAUSE", "quit", string.Empty, string.Empty, string.Empty, string.Empty, false);
        PDebug.Log("The player quit to the map from the pause menu after taking a shot and confirmed losing life");
    }

    private void ShowRestartConfirmationDialog()
    {
        // The same three cases as quitting, with a reload in place of the return to the map.
        if (IsPastFirstLevelInASeries())
        {
            ShowSeriesWarningDialog(OnRestartConfirmation, UnpauseLevel);
        }
        else if (_shotsFired > 0 || (stageRemixParams.isStageRemixLevel && _stageRemixMasterChosen))
        {
            GameObject go = DialogManager.SpawnDialog(quitConfirmationDialogPrefab);
            GUIQuitConfirmationDialog quitDialog = go.GetComponent<GUIQuitConfirmationDialog>();
            quitDialog.Activate(true, UnpauseLevel, OnRestartConfirmation);

            MetricsManager.SendPELBERIXCustomEvents("2643", "PAUSE", "confirm_restart", string.Empty, string.Empty, string.Empty, string.Empty, false);
            PDebug.Log("The player paused the level after taking a shot and needs to confirm losing a life");
        }
        else
        {
            // deactivate boosts if the player hasn't taken their first shot because some levels
            // auto-activate a boost, so they can't exploit that to get into a level and then boost up
            if (state == State.ReadyToShoot)
            {
                SharedManagers.boostManager.DeactivateAllBoosts();
            }

            UnpauseLevel();
            NotifyAndReloadLevel();
            MetricsManager.SendPELBERIXCustomEvents("2643", "PAUSE", "restart", string.Empty, string.Empty, string.Empty, string.Empty, false);
            PDebug.Log("The player restarted the level from the pause menu before taking a shot");
        }
    }

    private void OnRestartConfirmation()
    {
        // With exactly one life left, the restart runs the quit path instead: the life is taken
        // and the player goes back to the map.
        if (LifeManager.instance.GetLifeCount() == 1)
        {
            OnQuitConfirmation();
            return;
        }

        // deactivate boosts if the player hasn't taken their first shot because some levels
        // auto-activate a boost, so they can't exploit that to get into a level and then boost up
        if (state == State.ReadyToShoot)
        {
            SharedManagers.boostManager.DeactivateAllBoosts();
        }

        PersistedDataManager persistedData = PersistedDataManager.instance;
        persistedData.RecordLostLife(Application.loadedLevelName);
        LifeManager.instance.DecrementLifeCount();
        MetricsManager.SendPELBERIXCustomEvents("2644", "FUNNEL_PROGRESS", MetricsManager.telemetry_ldn, "lose", string.Empty, string.Empty, string.Empty, true);
        MetricsManager.telemetry_eor = "lose";
        MetricsManager.SendCopernicusGamePlayData();
        MetricsManager.SendPELBERIXCustomEvents("2642", "SINK", string.Empty, "life", "False", string.Empty, string.Empty, false);
        PDebug.Log("Sending end of round (lose) telemetry calls to the Metrics Manager");

        UnpauseLevel();
        NotifyAndReloadLevel();
        MetricsManager.SendPELBERIXCustomEvents("2643", "PAUSE", "restart", string.Empty, string.Empty, string.Empty, string.Empty, false);
        PDebug.Log("The player restarted the level from the pause menu after taking a shot and confirmed losing life");
    }

    private void OnOutOfBalls()
    {
        // Offers extra balls; buying resumes play, declining ends the level or passes the loss to
        // the boss battle.
        Managers.pointOfLossPurchaseManager.ShowPointOfLossDialog(GUIPointOfLossDialog.LossType.OutOfBalls,
                                                                  Boost.BoostType.ExtraBallsPointOfLoss,
                                                                  OnPointOfLossAddBalls, OnPointOfLossEndGame);
    }

    public void OnPointOfLossAddBalls()
    {
        SharedManagers.boostManager.ActivateBoost(Boost.BoostType.ExtraBallsPointOfLoss);
        OnPointOfLossResumeGame();
    }

    public void OnPointOfLossResumeGame()
    {
        // Resuming clears both loss flags, sets up the next shot and takes a new snapshot.
        _timeBombLossTriggered = false;
        _eggDropLossTriggered = false;
        SetupNextShot();
        MakeASnapShot();
    }

    private void OnPointOfLossEndGame()
    {
        // Boss battles send running out of balls to the battle manager instead of FinishLevel.
        if (Managers.bossBattleManager.isBossBattleActive)
        {
            Managers.bossBattleManager.OnOutOfBalls();
        }
        else
        {
            FinishLevel(false, LoseReasonBalls);
        }
    }

    private void emptyCallback(string ignore)
    {
        PDebug.Log("Hit empty callback");
    }

    private void ShowMasterDialog()
    {
        // Marks the level as started, which lets the pause menu open.
        _isLevelStarted = true;
        if(SharedManagers.boostManager.ShouldForcePyroBall())
        {
            SharedManagers.boostManager.ActivateBoost(Boost.BoostType.PyroBall);
        }
        // Series levels whose dialog was already seen go straight to the remix spinner; otherwise
        // the master dialogs play first.
        if (SharedManagers.levelManager.isLevelInSeries() &&
            SharedManagers.levelManager.HasSeenSeriesLevelDialog())
        {
            ShowRemixSpinner();
        }
        else
        {
            Managers.masterDialogManager.OnMasterDialogsComplete += ShowRemixSpinner;
            Managers.masterDialogManager.ShowMasterDialogs();
        }
    }

    private void ShowRemixSpinner()
    {
        // The spinner shows only on remix levels without a consumable master active, and its play
        // button moves on to the instructions.
        if (stageRemixParams.isStageRemixLevel && !MasterPowersManager.consumableMasterActive)
        {
            GameObject go = DialogManager.SpawnDialog(_stageRemixPrefab);
            StageRemixSpinDialog remixSpinDialog = go.GetComponent<StageRemixSpinDialog>();
            remixSpinDialog.OnPlay += ShowInstructionsDialog;
        }
        else
        {
            ShowInstructionsDialog();
        }
    }

    private void ShowInstructionsDialog()
    {
        // Reaching this step on a remix level counts as a master chosen.
        _stageRemixMasterChosen = stageRemixParams.isStageRemixLevel;
        Managers.instructionsDialogManager.OnInstructionsDialogsComplete += ShowObjectiveBanner;
        Managers.instructionsDialogManager.ShowInstructionsDialogs();
    }

    private void ShowObjectiveBanner()
    {
        // Dismissing the banner reveals the board.
        GameObject objectiveBanner = SpawnDialog(objectiveBannerPrefab);
        ObjectiveBanner banner = objectiveBanner.GetComponent<ObjectiveBanner>();
        banner.OnDismiss += RevealBoard;
        banner.Show();
        SetState(State.ObjectiveBanner);
    }

    public GameObject GetStageRemixSpinDialogPrefab()
    {
        return _stageRemixPrefab;
    }

    private void ShowIntroDialog()
    {
        // The advertisement placement shows only on levels never completed.
        if (!SharedManagers.levelManager.HasCompletedLevel(Application.loadedLevelName))
        {
            DraperManager.instance.ShowPlacement("level_start");
        }

        // Show the intro dialog sequence when we're not coming from a completed level.
        System.Action showMasterDialogCallback = ShowMasterDialog;
        int stars = PersistedDataManager.instance.GetLevelMaxStars(Application.loadedLevelName);
        LevelManager lvlMgr = SharedManagers.levelManager;

        bool showIntroSequence = true;
        // level000 with no stars skips the intro dialog.
        if (Application.loadedLevelName == "level000" && stars <= 0)
        {
            showIntroSequence = false;
        }

        // Series levels after the first skip it as well.
        if (lvlMgr.isLevelInSeries() && !lvlMgr.isFirstLevelInSeries())
        {
            showIntroSequence = false;
        }
  
        if (showIntroSequence)
        {
            bool extraGreensUnlocked = SharedManagers.boostManager.IsBoostUnlocked(Boost.BoostType.ExtraGreenPegs);
            // The replay intro is used when the extra greens boost is unlocked and the level has
            // stars; otherwise the normal intro.
            GameObject _introPrefab = (extraGreensUnlocked && stars > 0) ? replayIntroDialogPrefab : introDialogPrefab;
            GameObject introDialog = DialogManager.SpawnDialog(_introPrefab);
            GUIIntroDialog _introDialog = introDialog.GetComponent<GUIIntroDialog>();
            _introDialog.OnPlay += showMasterDialogCallback;
            // Closing the intro returns to the map without showing the next level.
            _introDialog.OnClose += delegate ()
            {
                ReturnToMetaMap(false, false);
            };
            SetState(State.IntroDialog);
        }
        else
        {
            showMasterDialogCallback();
        }
    }

    public void RevealBoard()
    {
        PersistedDataManager.instance.ClearEndureThrottles();
        SetState(State.RevealBoard);
    }

    private void ShowPostLevelDialog()
    {
        bool isBossBattleActive = Managers.bossBattleManager.isBossBattleActive;

        if (isBossBattleActive)
        {
            // A scripted loss counts as a win for progress but is shown as a lost battle.
            bool playerWonBattle = _cachedLevelOutcome && !Managers.bossBattleManager.scriptedLossParams.isScriptedLoss;
            GameObject dialog = DialogManager.SpawnDialog(bossBattleResultDialogPrefab);
            GUIBossBattleResultDialog bossBattleResultDialog = dialog.GetComponent<GUIBossBattleResultDialog>();
            bossBattleResultDialog.SetBossBattleResult(playerWonBattle, Managers.playerScoreManager.runningTotalScore,
                Managers.bossScoreManager.runningTotalScore);

            Managers.soundManager.BossBattleOutcome(playerWonBattle);

            // A won battle goes on to the next level, through the scripted loss dialogs when the
            // loss was scripted; a lost battle offers a retry.
            if (_cachedLevelOutcome)
            {
                if (Managers.bossBattleManager.scriptedLossParams.isScriptedLoss)
                {
                    bossBattleResultDialog.OnNext += () =>
                    {
                        Managers.masterDialogManager.ShowMasterDialogList(
                            Managers.bossBattleManager.scriptedLossParams.lossDialogList, OnPostLevelDialogNext);
                    };
                }
                else
                {
                    bossBattleResultDialog.OnNext += OnPostLevelDialogNext;
                }
            }
            else
            {
                bossBattleResultDialog.OnNext += OnPostLevelDialogRetry;
            }

        }
        else
        {
            GameObject dialog = DialogManager.SpawnDialog(postLevelDialogPrefab);
            GUIPostLevelDialog postLevelDialog = dialog.GetComponent<GUIPostLevelDialog>();
            postLevelDialog.SetOutcome(_cachedLevelOutcome);

            int star2Threshold = Managers.scoreManager.starThresholds[1];
            bool star2Achieved = Managers.scoreManager.runningTotalScore >= star2Threshold;
            string star2AchievedString = "Get " + ScoreUIController.FormatScoreString(star2Threshold) + " points!";

            LevelObjective primaryObjective = Managers.objectivesManager.GetPrimaryObjective();
            bool primaryObjectiveAchieved = primaryObjective.IsSatisfied();
            string primaryObjectiveString = Managers.objectivesManager.GetObjectiveDescriptionForDisplay();

            // Read after FinishLevel may have saved this play's score, so on a win it can already
            // include it.
            int highScore = PersistedDataManager.instance.GetLevelMaxScore(Application.loadedLevelName);
            int score = Managers.scoreManager.runningTotalScore;
            int stars = Math.Min(3, Managers.objectRegistry.starMeter.activeThresholds);
            postLevelDialog.SetScores(highScore, score, stars);

            postLevelDialog.OnRetry += OnPostLevelDialogRetry;
            postLevelDialog.OnClose += () =>
            {
                MetricsManager.SendPELBERIXCustomEvents("2643", _cachedLevelOutcome ? "LEVEL_WIN" : "LEVEL_FAIL", _cachedLevelOutcome ? "map" : "quit",
                    string.Empty, string.Empty, string.Empty, string.Empty, false);
                // Closing goes to the map showing the next level only for a first-time win.
                ReturnToMetaMap(_cachedLevelOutcome && !_hasCompletedLevelBefore);
            };

            // Next is offered only on a win.
            if (_cachedLevelOutcome)
            {
                postLevelDialog.OnNext += OnPostLevelDialogNext;
            }
        }

        // Our level is ending; show the advertisement if we can.
        DraperManager.instance.ShowPlacement("level_end");
    }

    private void OnPostLevelDialogRetry()
    {
        MetricsManager.SendPELBERIXCustomEvents("2643", _cachedLevelOutcome ? "LEVEL_WIN" : "LEVEL_FAIL", "retry", 
            string.Empty, string.Empty, string.Empty, string.Empty, false);

        // Without a playable life the life bank opens, and closing it reopens this dialog.
        if (LifeManager.instance.CanPlayLevel(Application.loadedLevelName))
        {
            NotifyAndReloadLevel();
        }
        else
        {
            ShowLifeBankDialog("POST_LEVEL_DIALOG_RETRY", ShowPostLevelDialog);
        }
    }

    private void OnPostLevelDialogNext()
    {
        MetricsManager.SendPELBERIXCustomEvents("2643", "LEVEL_WIN", "next", 
            string.Empty, string.Empty, string.Empty, string.Empty, false);

        NotifyAndLoadNextLevel();
    }

    public void BoardRevealComplete()
    {
        // A pending setup comes first; boss battles wait in BeforeFirstShot, and other levels
        // become ready to shoot at once.
        if (_needSetupNextShot)
        {
            _needSetupNextShot = false;
            SetupNextShot();
        }
        else if (Managers.bossBattleManager.isBossBattleActive)
        {
            SetState(State.BeforeFirstShot);
        }
        else
        {
            Managers.masterPowersManager.OnShotSetup();
            SetState(State.ReadyToShoot);
        }
    }
    /// <summary>
    /// Skips SetupNextShot entirely: no ball spawn, shooter decrement or notice, only the master
    /// power setup and ReadyToShoot.
    /// </summary>
    public void BossCoinFlipComplete()
    {
        Managers.masterPowersManager.OnShotSetup();
        SetState(State.ReadyToShoot);
    }

    public void DroppedEgg()
    {
        // Holding the lock keeps the shot from completing until the point of loss is shown, once
        // the fever camera is off.
        shotCompleteLock.Acquire(this);

        // delay showing point of loss until the time manager's slowmo ends
        this.InvokeWhenConditionIsTrue(
            () =>    
            {
                shotCompleteLock.Release(this);
                ShowEggWillDropPointOfLoss();
            },
            () =>
            {
                return !Managers.objectRegistry.feverUICamera.enabled;
            }
        );
    }

    public void DroppedThingImpossibleObjective()
    {
        // Same wait as DroppedEgg, then the level is lost with the objective-impossible reason.
        shotCompleteLock.Acquire(this);

        this.InvokeWhenConditionIsTrue(
            () =>
            {
                shotCompleteLock.Release(this);
                FinishLevel(false, LoseReasonObjectiveImpossible);
            },
            () =>
            {
                return !Managers.objectRegistry.feverUICamera.enabled;
            }
        );
    }

    public void ShowEggWillDropPointOfLoss()
    {
        _eggDropLossTriggered = true;

        List<TimeBomb> timeBombList = Managers.timeBombManager.timeBombs;
        int timeBombCount = timeBombList.Count;

        // A time bomb with one turn left makes this a combined loss, which skips the egg net
        // offer.
        if (timeBombCount > 0)
        {
            for (int i = 0; i < timeBombCount; ++i)
            {
                if (timeBombList[i].GetTurnsRemaining() == 1)
                {
                    _timeBombLossTriggered = true;
                    break;
                }
            }
        }

        // Only the first loss trigger enters AboutToLose and shows a dialog.
        if (_state != State.AboutToLose)
        {
            SetState(State.AboutToLose);

            // The offer shows only with balls left and no time bomb loss under way.
            if (ballCount > 0 && !_timeBombLossTriggered)
            {
                Managers.pointOfLossPurchaseManager.ShowPointOfLossDialog(GUIPointOfLossDialog.LossType.EggDropped,
                                                                          Boost.BoostType.EggNet,
                                                                          OnPointOfLossUseEggNet, OnPointOfLossEndGameEggDropped);
            }
            else
            {
                OnPointOfLossEndGameEggDropped();
            }
        }
    }

    private void OnPointOfLossUseEggNet()
    {
        SharedManagers.boostManager.ActivateBoost(Boost.BoostType.EggNet);
        // TAP_TO_EXPLODE gets its end-of-shot call before the shot is closed.
        if (Managers.masterPowersManager.currentMasterPower.masterPowerID == MasterPowersManager.MasterPowerID.TAP_TO_EXPLODE)
        {
            Managers.masterPowersManager.currentMasterPower.OnShotEnd();
        }
        // ShotComplete is set before resuming, so SetupNextShot starts from a completed shot.
        SetState(State.ShotComplete);
        OnPointOfLossResumeGame();
    }

    private void OnPointOfLossEndGameEggDropped()
    {
        FinishLevel(false, LoseReasonEggDropped);
    }

    public void TimeBombWillExplode()
    {
        _timeBombLossTriggered = true;

        if (_state != State.AboutToLose)
        {
            SetState(State.AboutToLose);

            // The offer shows only with balls left and no egg drop loss under way.
            if (ballCount > 0 && !_eggDropLossTriggered)
            {
                Managers.pointOfLossPurchaseManager.ShowPointOfLossDialog(GUIPointOfLossDialog.LossType.TimeBomb,
                                                                          Boost.BoostType.TimeBombExtender,
                                                                          OnPointOfLossAddTimeBombTurns,
                                                                          OnPointOfLossEndGameTimeBombExploded);
            }
            else
            {
                OnPointOfLossEndGameTimeBombExploded();
            }
        }
    }

    private void OnPointOfLossAddTimeBombTurns()
    {
        SharedManagers.boostManager.ActivateBoost(Boost.BoostType.TimeBombExtender);
        OnPointOfLossResumeGame();
    }

    private void OnPointOfLossEndGameTimeBombExploded()
    {
        // Declining only explodes the bombs here; this method does not call FinishLevel.
        Managers.timeBombManager.ExplodeBombs();
    }

    private const string UserPropertyMaxLevelPlayed = "max_level_played";

    private void OnAllObjectivesSatisfiedInNonFinalLevelSeries()
    {
        // Stars are saved for series levels that show them; other series levels only report the
        // level end.
        if (MetaMapNode.ShowStarsForSeriesLevel(Application.loadedLevelName))
        {
            SaveLevelStats(scoreAndStarsOnly: true);
        }
        else
        {
            MasterPowersManager.MasterPowerID playerMasterPowerID = Managers.bossBattleManager.isBossBattleActive ?
            Managers.bossBattleManager.playerMasterPower.masterPowerID : Managers.masterPowersManager.currentMasterPower.masterPowerID;

            SharedManagers.challengeManager.OnLevelEnd(playerMasterPowerID, false, false);
        }

        // The next series level loads after the on-screen messages, while sound and win metrics go
        // out at once.
        StartCoroutine(LoadNextLevelInSeriesCoroutine());
        Managers.soundManager.LoadingNextBossLevel();

        SendLevelCompleteMetrics(new string[] { "win" });
    }

    private IEnumerator LoadNextLevelInSeriesCoroutine()
    {
        // Balls are removed before the messages so nothing stays in play.
        DestroyActiveBalls();

        float displayTime = 1f;
        float halfDisplayTime = 0.5f * displayTime;
        Vector3 textEndPosition = gameTextPosition + Vector3.up;

        GameTextController gameText = Managers.gameTextManager.ActivateGameText(SharedManagers.localizationManager.GetLocalizedString("DoneID"),
            gameTextPosition, displayTime, ObjectPoolManager.PoolType.GameText_CoinFlip);
        gameText.SetPositionTween(gameTextPosition, textEndPosition, 1f);
        gameText.SetScaleTween(30f, gameText.initialScale, 4f);
        // Each message fades after half its second and is followed by a one second wait, so about
        // three seconds pass before loading.
        yield return new WaitForSeconds(halfDisplayTime);
        gameText.SetFadeOut(halfDisplayTime);

        yield return new WaitForSeconds(1f);

        gameText = Managers.gameTextManager.ActivateGameText(SharedManagers.localizationManager.GetLocalizedString("LoadingNextLevelID"),
            gameTextPosition, displayTime, ObjectPoolManager.PoolType.GameText_CoinFlip);
        gameText.SetPositionTween(gameTextPosition, textEndPosition, 1f);
        gameText.SetScaleTween(30f, gameText.initialScale, 4f);
        yield return new WaitForSeconds(halfDisplayTime);
        gameText.SetFadeOut(halfDisplayTime);

        yield return new WaitForSeconds(1f);

        // The series index is advanced just before the next level loads.
        PersistedDataManager.instance.IncrementBossBattleCurrentSeriesIndex();

        LoadNextLevel();
    }

    public void PegRefillComplete()
    {
        Debug.LogWarning(">>>> PegRefillComplete");
        // Called from RefillPegs, and SetState lets this ReadyToShoot through.
        SetState(State.ReadyToShoot);
    }


    public void ShowLifeBankDialog(string telemetryLocation, System.Action closeCallBack)
    {
        GameObject go = DialogManager.SpawnDialog(lifeBankDialogPrefab);

        // The location is set statically on the dialog type before any close callback is attached.
        GUILifeBankDialog.telemetryLocation = telemetryLocation;
        if (closeCallBack != null)
        {
            GUILifeBankDialog instance = go.GetComponent<GUILifeBankDialog>();
            instance.OnClose += closeCallBack;
        }
    }

    public void ShowMasterHeartInfoDialog()
    {
        GameObject dialog = DialogManager.SpawnDialog(masterHeartConfirmationDialogPrefab);
        MasterHeartInfoDialog masterHeartInfoDialog = dialog.GetComponent<MasterHeartInfoDialog>();

        masterHeartInfoDialog.useRelativeLevel = false;
        masterHeartInfoDialog.SetBodyTextID("MasterHeartWarningBody");
    }
}
