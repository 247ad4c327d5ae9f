/*
 * Runs the level-select map scene. Awake collects the tagged map nodes, crew gates and stage
 * backgrounds, starts the age and ToS gate, and subscribes to map bundle and saved-data events.
 * Start and the later data and bundle callbacks place the player indicator on a focus node, either
 * snapping it there or tweening it from a previous level and then optionally auto-clicking the
 * target. Static fields written by LoadMetaMap before the "metamap" scene loads carry the focus,
 * tween source and autoload choice into the new instance. SetFocusNodeAndPlayerIndicator reads
 * those fields and then clears them.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class MetaMapManager : MonoBehaviour, ABTestable
{
    public const int MinimumAge = 16;

    private const string ABTestToSSettingKey = "tos_only";
    private const string ABTestAgeGateSettingKey = "coppa_only";
    private const string ABTestBothSettingKey = "coppa_and_tos";

    /// <summary>
    /// Holds an AgeGateTOSDialog.AgeGateRequirement value as an int. ApplyABTestVariables can
    /// overwrite it while DisplayAgeGate waits. DisplayAgeGate picks the prefab for a value v from
    /// AgeGatePrefabs[v - 1], so the prefab array must follow the enum's order.
    /// </summary>
    private int ageGateSettings = (int)AgeGateTOSDialog.AgeGateRequirement.COPPAandToS; // default to both in case AB test doesn't work.
    public GameObject[] AgeGatePrefabs;

    private const float UpdateDelay = 0.5f;
    private const string MetaMapNodeTag = "meta_map_node";
    private const string MetaMapCrewGateTag = "meta_map_crew_gate";
    private const string MetaMapBackgroundTag = "meta_map_background";
    private const string NewUserLevel = "level000";

    // statics
    private static MetaMapManager _instance;
    /// <summary>
    /// Static so that it survives the scene load. LoadMetaMap writes it before "metamap" loads, and
    /// SetFocusNodeAndPlayerIndicator reads it and then resets it to null.
    /// </summary>
    private static string _focusOnLevel;
    /// <summary>
    /// Scene name of the level the indicator tweens away from. It is matched against node names
    /// whatever their lock state, and it is cleared after each successful focus pass.
    /// </summary>
    private static string _tweenFromLevel;
    /// <summary>
    /// Stays true until the first Start in the process, so the "meta_map" placement is shown only
    /// once per run rather than on every return to the map.
    /// </summary>
    private static bool _firstMapLoad = true;
    /// <summary>
    /// Set by LoadMetaMap only when no tutorial or challenge highlight is pending. It is cleared at
    /// the end of each focus pass, so it applies to a single map visit.
    /// </summary>
    public static bool allowAutoload = false;

    // prefabs
    public GameObject indicatorPrefab;
    public MetaMapUIController uiController;
    public MetaMapBackgroundController backgroundController;
    /// <summary>
    /// Duration in seconds passed as "time" to iTween.ValueTo for the indicator's move between
    /// nodes.
    /// </summary>
    public float levelTweenTime;

    public GameObject loadingDialogPrefab;

    public Vector3 nodeEffectOffset;
    public Vector3 bossNodeEffectOffset;

    /// <summary>
    /// effectStartDelay and tweenStartDelay are both passed to InvokeAsync from the same
    /// SetFocusNodeAndPlayerIndicator call. loadStartDelay is counted from DoTweenFromNodeComplete.
    /// </summary>
    public float effectStartDelay = 0.2f;
    public float tweenStartDelay = 1.5f;    // how long after effect start to start tweening icon
    public float loadStartDelay = 0.2f;     // how long after finishing tween to load selected node

    /// <summary>
    /// Replaced in Awake when the game data tunables supply a count. The warning shows when the
    /// remaining level count is less than or equal to this value; for example, with 2, a remaining
    /// count of 2 shows it.
    /// </summary>
    public int masterHeartWarningLevels = 2;    // how close to end of universe we are before we pop up the MASTER HEART WARNING

    public GameObject normalNodeEffectPrefab;
    public GameObject bossNodeEffectPrefab;
    public GameObject unlockNormalNodeEffectPrefab;
    public GameObject unlockBossNodeEffectPrefab;

    public GameObject eventTutorialPrefab;

    // challenges
    public GameObject challengeTutorialPrefab;
    private static bool _showEventTutorial = false;
    private EventTutorialDialog _eventTutorialDlg;
    public static bool highlightChallenges = false;
    private static bool _showChallengeTutorial = false;
    private ChallengeTutorialDialog _challengeTutorialDialog;

    /// <summary>
    /// Sorted by level scene index in SelectMapNodes. GetLastUnlockedNode, the focus loop and the
    /// stage index ranges depend on this order.
    /// </summary>
    private List<MetaMapNode> _mapNodes = new List<MetaMapNode>();
    private Dictionary<string, MetaMapNode> _mapNodesMap = new Dictionary<string, MetaMapNode>(); // the key is the node's associated level name
    private Dictionary<string, MetaMapCrewGate> _crewGatesMap = new Dictionary<string, MetaMapCrewGate>(); // the key is the unlocked level name
    private List<MetaMapCrewGate> _crewGatesOrdered = new List<MetaMapCrewGate>();
    /// <summary>
    /// Built lazily by GetStageNodeIndices and never rebuilt. Example: if the sorted gates unlock
    /// "a" (node 5) and "b" (node 12) and there are 20 nodes, the map holds "a" -&gt; [5, 12] and
    /// "b" -&gt; [12, 20].
    /// </summary>
    private Dictionary<string, int[]> _stageNodeIndicesMap;     // the key is stage's first node level name, value is `first` map node index & `last` map node index PLUS ONE for the stage.
    private Dictionary<string, MetaMapStageBackground> _stageBackgroundsMap = new Dictionary<string, MetaMapStageBackground>(); // the key is the first level's name in a stage.

    private GameObject _playerIndicator;
    private MetaMapIndicator _playerIndicatorScript;
    /// <summary>
    /// The node that DoTweenFromNodeComplete clicks once the tween ends. Null means no auto-click,
    /// and in that case input is unblocked instead.
    /// </summary>
    private MetaMapClickable _autoClickNode;

    /// <summary>
    /// True from DoTweenFromNode until DoTweenFromNodeComplete. While it is set,
    /// SetFocusNodeAndPlayerIndicator returns immediately, so an animation in progress is not
    /// restarted.
    /// </summary>
    private bool _tweeningPlayerIndicator;
    private GameObject _lastUnlockedNodeEffect;
    private GameObject _focusNodeEffect;

    // AB test prefab-related declarations
    private string metricsLegalDlg;
    /// <summary>
    /// Seconds of real time that DisplayAgeGate waits for AB test data before it falls back to the
    /// current ageGateSettings.
    /// </summary>
    private float WaitForABTestsTimeout = 3f;

    public static MetaMapManager instance {
        get { return _instance; }
    }

    public GameObject playerIndicator {
        get { return _playerIndicator; }
    }

    public static bool IsInitialized()
    {
        return _instance != null;
    }

    public event Action OnMetaMapStart;
    public event Action OnCrewGateUpdated;

    // events

    void Awake()
    {
        // Set first so that code running later in this Awake, and other objects' callbacks, can
        // reach the manager through instance.
        _instance = this;
        Application.targetFrameRate = 60;

        // Registered before the age gate coroutine starts, so AB test variables that arrive during
        // its wait can change ageGateSettings before a dialog is chosen.
        SharedManagers.abTestManager.RegisterTestable(this);
        StartCoroutine(DisplayAgeGate());

        MetricsManager.ResetGameplayFields();
        SharedManagers.levelManager.ClearLevelSeriesData();

        BundleManager bundleManager = SharedManagers.bundleManager;
        // The handlers are attached before LoadAllMetamapData so that downloads and loads it
        // triggers reach OnMetamapDownloaded and OnMetamapLoaded.
        bundleManager.OnMetamapDownloaded += OnMetamapDownloaded;
        bundleManager.OnMetamapLoaded += OnMetamapLoaded;
        bundleManager.LoadAllMetamapData();

        PersistedDataManager.instance.OnPrivateDataLoaded += OnPrivateDataLoaded;

        // Picks up the nodes already in the scene. OnMetamapLoaded runs this again when bundled
        // map content is attached.
        SelectMapNodes();

        if (GameDataTunables.IsGameDataTunablesEnabled())
        {
            int? levelCount;
            // Nullable out value; masterHeartWarningLevels keeps its Inspector value when no
            // tunable count is provided.
            GameDataTunables.GetMasterHeartWarningLevelCount(out levelCount);
            if (levelCount != null)
            {
                masterHeartWarningLevels = (int)levelCount;
            }
        }
    }

    /// <summary>
    /// Registers for push notifications only when the user's age is verified. If level index 0 is
    /// still locked, it loads NewUserLevel directly instead of staying on the map.
    /// </summary>
    private void LoadLevelForNewUsers()
    {
        if (AgeGateTOSDialog.IsUserAgeVerified(SharedManagers.GetSelf().GetMinAge()))
        {
            Platform.RegisterRemoteNotifications();
            SharedManagers.GetSelf().RegisterNimblePushTNG(AgeGateTOSDialog.GetUserAge());
        }
        string levelsSceneName = SharedManagers.levelManager.GetLevelInfo(0).sceneName;
        if (PersistedDataManager.instance.IsLevelLocked(levelsSceneName))
        {
            SharedManagers.levelManager.DoSceneLoad(MetaMapManager.NewUserLevel);
        }
    }

    private void AgeGateAccepted()
    {
        int userAge = AgeGateTOSDialog.GetUserAge();
        // Reports the dialog type and the user's age, or an empty string when the age is zero or
        // less, then records which requirement was shown before continuing on the new-user path.
        MetricsManager.SendPELBERIXCustomEvents("2652", "map", metricsLegalDlg, "Accept", userAge > 0 ? userAge.ToString() : string.Empty, string.Empty, string.Empty, false);
        AgeGateTOSDialog.RecordAgeGate(ageGateSettings);
        LoadLevelForNewUsers();
    }

    /// <summary>
    /// For an unverified user, this waits for AB data and then shows the age gate prefab chosen by
    /// ageGateSettings. Every branch that shows no dialog goes straight to LoadLevelForNewUsers;
    /// when a dialog is shown, that call happens later through AgeGateAccepted.
    /// </summary>
    private IEnumerator DisplayAgeGate()
    {
        if (!AgeGateTOSDialog.IsUserAgeVerified(SharedManagers.GetSelf().GetMinAge())) // TOS and COPPA check
        {
            // Wait for AB test
            var startTime = Time.realtimeSinceStartup;
            // Uses realtimeSinceStartup so that the timeout still runs when Time.timeScale is
            // zero, and it yields one frame per loop.
            while (!SharedManagers.abTestManager.HasReceivedData() && Time.realtimeSinceStartup - startTime < WaitForABTestsTimeout)
            {
                yield return null;
            }

            if (ageGateSettings == 0)
            {
                MetricsManager.SendPELBERIXCustomEvents("2652", "map", "None", "Accept", string.Empty, string.Empty, string.Empty, false);
            }

            // A value v spawns a dialog only when it is above None and v - 1 is a valid prefab
            // index. With two prefabs, only values 1 and 2 spawn one; anything else falls through
            // to LoadLevelForNewUsers.
            if (ageGateSettings > (int)AgeGateTOSDialog.AgeGateRequirement.None && AgeGatePrefabs.Length > 0 && ageGateSettings - 1 < AgeGatePrefabs.Length) 
            {
                if (AgeGateTOSDialog.ShouldShow(ageGateSettings))
                {
                    metricsLegalDlg = "Unknown";
                    switch (ageGateSettings)
                    {
                        case (int)AgeGateTOSDialog.AgeGateRequirement.COPPAOnly:
                            metricsLegalDlg = "COPPA";
                            break;
                        case (int)AgeGateTOSDialog.AgeGateRequirement.ToSOnly:
                            metricsLegalDlg = "ToS";
                            break;
                        case (int)AgeGateTOSDialog.AgeGateRequirement.COPPAandToS:
                            metricsLegalDlg = "COPPA_ToS";
                            break;
                    }
                    GameObject spawnedPopup = DialogManager.SpawnDialog(AgeGatePrefabs[ageGateSettings - 1], false);
                    AgeGateTOSDialog spawnedPopupScript = spawnedPopup.GetComponent<AgeGateTOSDialog>();
                    if (spawnedPopupScript != null)
                    {
                        // Acceptance continues through AgeGateAccepted. If the spawned prefab
                        // lacks an AgeGateTOSDialog, no callback is wired.
                        spawnedPopupScript.AcceptanceCallBack = AgeGateAccepted;
                    }
                    // Same event as on acceptance, but with an empty action field, marking that
                    // the dialog was displayed.
                    MetricsManager.SendPELBERIXCustomEvents("2652", "map", metricsLegalDlg, string.Empty, string.Empty, string.Empty, string.Empty, false);
                }
                else
                {
                    LoadLevelForNewUsers();
                }
            }
            else
            {
                LoadLevelForNewUsers();
            }
        }
        else
        {
            LoadLevelForNewUsers();
        }
    }

    /// <summary>
    /// Gates are refreshed before nodes. The indicator update then runs one frame later through the
    /// coroutine and tweens from the indicator's current position.
    /// </summary>
    void OnPrivateDataLoaded()
    {
        UpdateAllCrewGates();
        UpdateAllNodes();
        StartCoroutine(DelayThenSetFocusNodeAndPlayerIndicator());
    }

    public void DoPlayerIndicatorUpdate(bool autoClickIfAllowed)
    {
        StartCoroutine(DelayThenSetFocusNodeAndPlayerIndicator(autoClickIfAllowed));
    }

    /// <summary>
    /// Yields one frame before placing the indicator, with tweenFromCurrentPosition set to true.
    /// </summary>
    private IEnumerator DelayThenSetFocusNodeAndPlayerIndicator(bool autoClickIfAllowed = false)
    {
        yield return null;
        SetFocusNodeAndPlayerIndicator(true, autoClickIfAllowed);
    }

    void OnDestroy()
    {
        // Cleared so that IsInitialized reports false once the scene's manager is gone.
        _instance = null;

        BundleManager bundleManager = SharedManagers.bundleManager;
        bundleManager.OnMetamapDownloaded -= OnMetamapDownloaded;
        bundleManager.OnMetamapLoaded -= OnMetamapLoaded;

        // PersistedDataManager may no longer exist during teardown, so it is checked before
        // unsubscribing; the bundle manager and AB test manager are used without a check.
        if (PersistedDataManager.InstanceInitialized())
        {
            PersistedDataManager.instance.OnPrivateDataLoaded -= OnPrivateDataLoaded;
        }
        // unregister with the ABTestManager
        SharedManagers.abTestManager.UnregisterTestable(this);
    }

    void Start()
    {
        // First placement: no tween from the current position, and auto-click permitted, though it
        // still also needs allowAutoload.
        SetFocusNodeAndPlayerIndicator(false, true);
        // Polls the life timer every UpdateDelay seconds for as long as this object exists.
        StartCoroutine(CheckForNextLife());

        if (OnMetaMapStart != null)
            OnMetaMapStart();

        if (LifeManager.instance.GetLifeCount() <= 0) 
        {
            // With no lives left, the life bank dialog opens once the catalog manager reports it
            // is ready for sale.
            this.InvokeWhenConditionIsTrue(() => instance.uiController.ShowLifeBankDialog("AUTO_STARTUP"), SharedManagers.catalogManager.ReadyForSale);
        }

        MetricsManager.SendPELBERIXCustomEvents("2646", "LOAD", string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, false);

        if (_firstMapLoad)
        {
            DraperManager.instance.ShowPlacement("meta_map");
            _firstMapLoad = false;
        }
    }

    IEnumerator CheckForNextLife()
    {
        while (true)
        {
            LifeManager.instance.CheckForNextLife();
            yield return new WaitForSeconds(UpdateDelay);
        }
    }

    void SelectMapNodes()
    {
        // map nodes
        _mapNodes.Clear();
        _mapNodesMap.Clear();
		GameObject[] objArray = GameObject.FindGameObjectsWithTag(MetaMapNodeTag);
        foreach (GameObject obj in objArray)
        {
            MetaMapNode node = obj.GetComponent<MetaMapNode>();
            _mapNodes.Add(node);
            // Dictionary.Add throws if two nodes share a levelSceneName, and the same holds for
            // gate and background keys below.
            _mapNodesMap.Add(node.levelSceneName, node);
        }
        _mapNodes.Sort(SortMapNodeByLevelIndex);

		// crew gates
        _crewGatesMap.Clear();
        _crewGatesOrdered.Clear();
        GameObject[] crewGateArray = GameObject.FindGameObjectsWithTag(MetaMapCrewGateTag);
		foreach (GameObject crewGate in crewGateArray)
		{
			MetaMapCrewGate crewGateScript = crewGate.GetComponent<MetaMapCrewGate>();
			_crewGatesMap.Add(crewGateScript.unlockedLevelName, crewGateScript);
            _crewGatesOrdered.Add(crewGateScript);
		}
        _crewGatesOrdered.Sort(SortCrewGateByLevelIndex);

        // stage backgrounds
        _stageBackgroundsMap.Clear();
        GameObject[] stageBackgroundArray = GameObject.FindGameObjectsWithTag(MetaMapBackgroundTag);
        foreach (GameObject bg in stageBackgroundArray)
        {
            MetaMapStageBackground stageBg = bg.GetComponent<MetaMapStageBackground>();
            _stageBackgroundsMap.Add(stageBg.firstLevelSceneName, stageBg);
        }
    }

    private static int SortMapNodeByLevelIndex(MetaMapNode a, MetaMapNode b)
    {
        return a.GetLevelSceneIndex().CompareTo(b.GetLevelSceneIndex());
    }

    /// <summary>
    /// Orders gates by the level manager's index of the level each one unlocks.
    /// </summary>
    static int SortCrewGateByLevelIndex(MetaMapCrewGate a, MetaMapCrewGate b)
    {
        return SharedManagers.levelManager.GetLevelIndex(a.unlockedLevelName).CompareTo(SharedManagers.levelManager.GetLevelIndex(b.unlockedLevelName));
    }

    public MetaMapCrewGate GetCrewGateForLevel(string levelName)
    {
        // Returns null when no gate unlocks the given level.
        if (_crewGatesMap.ContainsKey(levelName)) return _crewGatesMap[levelName];
        return null;
    }

    /// <summary>
    /// Installed as the event tutorial's dialogClosed callback. With closeDialog true, it first
    /// closes the dialog itself; in either case, it drops the reference.
    /// </summary>
    public void DeleteTutorialDlg(bool closeDialog = false)
    {
        if (_eventTutorialDlg == null)
            return;

        if (closeDialog)
            _eventTutorialDlg.OnCloseButtonClicked();

        _eventTutorialDlg = null;
    }

    public void DeleteChallengeTutorialDialog(bool closeDialog = false)
    {
        if (_challengeTutorialDialog == null)
            return;

        if (closeDialog)
            _challengeTutorialDialog.OnCloseButtonClicked();

        _challengeTutorialDialog = null;
    }

    /// <summary>
    /// Chooses the focus node, optionally spawns a tutorial, then either tweens or snaps the
    /// indicator and plays node effects. The statics are cleared only when it runs to the end; the
    /// early returns keep them for the next call.
    /// </summary>
    void SetFocusNodeAndPlayerIndicator(bool tweenFromCurrentPosition = false, bool autoClickIfAllowed = true)
    {
        if (_tweeningPlayerIndicator)
        {
            return;
        }

        // When the map focuses the level where challenges become enabled, the gate state is
        // refreshed first, and the tutorial flag then follows whether challenges are actually
        // available.
        if (_showChallengeTutorial)
        {
            if (_focusOnLevel == SharedManagers.challengeManager.enabledAtLevel)
            {
                CrewGateManager.instance.UpdateCrewGateState();
                _showChallengeTutorial = SharedManagers.challengeManager.AreChallengesAvailable();
            }
        }

        // Only when not autoloading, and at most one per call, in this priority: event tutorial,
        // challenge tutorial, challenge icon highlight.
        if (!allowAutoload)
        {
            if (SharedManagers.eventManager.IsEventAvailable() && _showEventTutorial)
            {
                _showEventTutorial = false;
                GameObject tutPrefab = SharedManagers.eventManager.GetCurrentEventTutorialPrefab();
                if (tutPrefab == null)
                    tutPrefab = eventTutorialPrefab;

                if (tutPrefab != null)
                {
                    GameObject gob = GameObject.Instantiate(tutPrefab) as GameObject;
                    _eventTutorialDlg = gob.GetComponent<EventTutorialDialog>();
                    _eventTutorialDlg.dialogClosed = DeleteTutorialDlg;
                }
            }
            else if (_showChallengeTutorial)
            {
                // Marks the challenge tutorial as seen before the dialog is created.
                PersistedDataManager.instance.SetHasSeenChallengeTutorial(true);
                uiController.SetupChallengeIconIfNeeded();
                GameObject dlgObj = GameObject.Instantiate(challengeTutorialPrefab) as GameObject;
                _challengeTutorialDialog = dlgObj.GetComponent<ChallengeTutorialDialog>();
                _challengeTutorialDialog.OnClose += DeleteChallengeTutorialDialog;
            }
            else if (highlightChallenges)
            {
                highlightChallenges = false;
                uiController.SetupChallengeIconIfNeeded();
                uiController.challengeIcon.Highlight();
            }
        }

        LevelManager lvlManager = SharedManagers.levelManager;
        PersistedDataManager pdm = PersistedDataManager.instance;

        MetaMapClickable focusNode = null;
        MetaMapClickable lastUnlockedNode = null;
        MetaMapClickable tweenFromNode = null;
        // A single pass over the sorted nodes. lastUnlockedNode ends as the highest-index unlocked
        // node even if locked nodes come before it, whereas GetLastUnlockedNode stops at the first
        // locked node.
        foreach (MetaMapNode node in _mapNodes)
        {
            bool isLocked = pdm.IsLevelLocked(node.levelSceneName);
            if (node.levelSceneName == _focusOnLevel && !isLocked)
            {
                focusNode = node;
            }
            if (!isLocked)
            {
                lastUnlockedNode = node;
            }
            if (node.levelSceneName == _tweenFromLevel)
            {
                tweenFromNode = node;
            }
        }

        if (lastUnlockedNode == null)
        {
            // Returns before the statics are reset, so the requested focus is still present on a
            // later call.
            return; // a new player has no unlocked level yet
        }

        if (_focusOnLevel == null)
        {
            // get last level completed in the series
            string levelName = (lastUnlockedNode as MetaMapNode).levelSceneName;
            string finalLevelSceneName = lvlManager.GetFinalLevelInSeries(levelName);
            if (finalLevelSceneName != null && lvlManager.HasCompletedLevel(finalLevelSceneName)) // are there more levels in that series?
            {
                int finalLevelIndex = lvlManager.GetLevelIndex(finalLevelSceneName);
                int nextLevelIndex = finalLevelIndex + 1;
                if (nextLevelIndex < lvlManager.levelNames.Count)
                {
                    _focusOnLevel = lvlManager.GetLevelInfo(nextLevelIndex).sceneName;
                }
            }
        }

        // Falls back to the last unlocked node and makes its level the focus level for the crew
        // gate lookup below.
        if (focusNode == null)
        {
            focusNode = lastUnlockedNode;
            _focusOnLevel = (lastUnlockedNode as MetaMapNode).levelSceneName;
        }

        bool blockedByCrewGate = false;
        if (focusNode != null)
        {
            PDebug.Log(">>>>> _focusOnLevel = " + _focusOnLevel);
            // Gates are keyed by the level they unlock. An active gate replaces both the focus
            // node and the last unlocked node, so the tween, the effects and the snap all target
            // the gate.
            var crewGate = GetCrewGateForLevel(_focusOnLevel);
            if (crewGate != null)
            {
                CrewGateManager.instance.UpdateCrewGateState();
                blockedByCrewGate = CrewGateManager.instance.IsCrewGateActive(_focusOnLevel);
                PDebug.Log("Crew gate active: " + blockedByCrewGate);
                PDebug.Log(">>>>> blockedByCrewGate = " + blockedByCrewGate + ", crewGate = " + crewGate);
                if (blockedByCrewGate)
                {
                    focusNode = crewGate;
                    lastUnlockedNode = crewGate;
                }
            }
            else
            {
                PDebug.Log(">>>>> crewGate = null");
            }
            
            backgroundController.FocusOnNode(focusNode); // autoscroll
        }
        else
        {
            PDebug.Log(">>>>> _focusOnLevel = null");
        }

        PDebug.Log(">>>>> allowAutoClick = " + autoClickIfAllowed + ", _autoloadNextLevel = " + allowAutoload + " blockedByCrewGate = " + blockedByCrewGate);
        if (focusNode == null)
        {
            focusNode = lastUnlockedNode;
        }

        // cleanup prior effects
        if (_lastUnlockedNodeEffect != null)
        {
            Destroy(_lastUnlockedNodeEffect);
            _lastUnlockedNodeEffect = null;
        }

        // put the player indicator at the focus node's position


        // setup the icon if not already setup
        if (_playerIndicator == null)
        {
            // Created once per manager and reused. It is reparented under mapRoot on every call.
            _playerIndicator = Instantiate(indicatorPrefab) as GameObject;
            _playerIndicatorScript = _playerIndicator.GetComponent<MetaMapIndicator>();
        }
        Transform playerIndicatorTrans = _playerIndicator.transform;
        playerIndicatorTrans.parent = backgroundController.mapRoot.transform;

        if (_focusNodeEffect != null)
        {
            Destroy(_focusNodeEffect);
            _focusNodeEffect = null;
        }

        bool willShowMasterHeart = false;
        // A tween is considered only when there is a source level or a request to start from the
        // current position. In the return-user case it snaps to the focus node; in the warning
        // case the dialog shows and the snap below still runs.
        if (tweenFromNode != null || tweenFromCurrentPosition)
        {
            if (MessageManager.instance.WillShowReturnUserFlow())
            {
                Vector3 focusPosition = focusNode.transform.position;
                focusPosition.z = playerIndicatorTrans.position.z;
                playerIndicatorTrans.position = focusPosition;
            }
            else if (PersistedDataManager.instance.GetUnlimitedLivesActive()
                     && LifeManager.instance.GetMasterHeartRemainingLevelCount(true) <= masterHeartWarningLevels)
            {
                uiController.ShowMasterHeartWarningDialog();
            }
            else
            {
                // The z coordinate comes from the indicator prefab. willShowMasterHeart is set to
                // true only here, which skips the snap below, because the tween places the
                // indicator instead.
                Vector3 tweenFromPosition = GetNewIndicatorPosition(tweenFromCurrentPosition ? playerIndicatorTrans.position : tweenFromNode.transform.position);
                playerIndicatorTrans.position = tweenFromPosition;
                willShowMasterHeart = true;

                // show unlock effect if appropriate
                var focusLevelNode = focusNode as MetaMapNode;
                // A level node that is not yet completed gets the unlock effect. A crew gate gets
                // a punch scale to 1.3 times its size instead.
                if (focusLevelNode != null && !lvlManager.HasCompletedLevel(focusLevelNode.levelSceneName))
                {
                    this.InvokeAsync(effectStartDelay, () => PlayUnlockEffect(focusLevelNode));
                }
                else if (focusNode is MetaMapCrewGate)
                {
                    var highlightGrowthScale = 1.3f;
                    this.InvokeAsync(effectStartDelay, () => 
                        EffectManager.PunchScale(focusNode.gameObject, highlightGrowthScale, 0.2f, 0.2f, iTween.EaseType.linear, iTween.EaseType.linear));
                }

                // Input stays blocked until DoTweenFromNodeComplete, which unblocks it unless an
                // auto-click follows.
                uiController.BlockInput(true);
                var doAutoClick = autoClickIfAllowed && allowAutoload;
                this.InvokeAsync(tweenStartDelay, () => DoTweenFromNode(tweenFromPosition, focusNode, doAutoClick));
            }
        }
        // Snap path: the indicator goes straight to the last unlocked node or gate. The pulsing
        // marker is added only on a level node, and only while the last level is not completed,
        // with boss nodes using their own prefab and offset.
        if (!willShowMasterHeart)
        {
            Transform targetTrans = lastUnlockedNode.transform;
            var lastLevelNode = lastUnlockedNode as MetaMapNode;
            if ((lastLevelNode != null) && !SharedManagers.levelManager.HasCompletedLastLevel())
            {
                var isBossBattle = lastLevelNode.nodeType == MetaMapNodeType.BossBattle;
                var effectPrefab = isBossBattle ? bossNodeEffectPrefab : normalNodeEffectPrefab;
                var effectOffset = isBossBattle ? bossNodeEffectOffset : nodeEffectOffset;
                _lastUnlockedNodeEffect = EffectManager.PlayMetaMapParticleEffect(
                effectPrefab, targetTrans.position + effectOffset, null, targetTrans, this);
            }

            playerIndicatorTrans.position = GetNewIndicatorPosition(targetTrans.position);
        }
        // The cast yields null when the focus is a crew gate.
        _playerIndicatorScript.SetCurrentNode(focusNode as MetaMapNode);

        // Reset so that later calls, such as from OnPrivateDataLoaded, fall back to the last
        // unlocked node unless LoadMetaMap runs again.
        _focusOnLevel = null;
        _tweenFromLevel = null;
        allowAutoload = false;
    }

    /// <summary>
    /// Keeps x and y and takes z from the indicator prefab. For example, a target of (3, 4, 0) with
    /// a prefab z of -1 gives (3, 4, -1).
    /// </summary>
    Vector3 GetNewIndicatorPosition(Vector3 targetPos)
    {
        Vector3 newPos = targetPos;
        newPos.z = indicatorPrefab.transform.position.z;
        return newPos;
    }

    void PlayUnlockEffect(MetaMapNode focusNode)
    {
        UnityEngine.Transform t = focusNode.transform;
        GameObject unlockEffectPrefab = focusNode.nodeType == MetaMapNodeType.BossBattle ? unlockBossNodeEffectPrefab : unlockNormalNodeEffectPrefab;
        _focusNodeEffect = EffectManager.PlayMetaMapParticleEffect(
            unlockEffectPrefab, t.position + nodeEffectOffset, null, t, this);

        // Requires an Audio_MetaMapManager component on the same GameObject.
        gameObject.GetComponent<Audio_MetaMapManager>().UnlockMetaMapNode(focusNode.gameObject);
    }

    /// <summary>
    /// The flag is set before the tween starts, so focus passes made during the tween return early.
    /// </summary>
    void DoTweenFromNode(Vector3 fromPosition, MetaMapClickable toNode, bool allowAutoClick)
    {
        _tweeningPlayerIndicator = true;

        if (allowAutoClick)
        {
            _autoClickNode = toNode;
        }
        else
        {
            _autoClickNode = null;
        }

        Vector3 toPos = GetNewIndicatorPosition(toNode.transform.position);

        Hashtable args = new Hashtable();
        args["from"] = fromPosition;
        args["to"] = toPos;
        args["time"] = levelTweenTime;
        // iTween calls these methods by name on gameObject, so renaming DoTweenFromNodeUpdate or
        // DoTweenFromNodeComplete stops the updates or the completion without a compile error.
        args["onupdate"] = "DoTweenFromNodeUpdate";
        args["onupdatetarget"] = gameObject;
        args["oncomplete"] = "DoTweenFromNodeComplete";
        args["oncompletetarget"] = gameObject;
        iTween.ValueTo(gameObject, args);
    }

    void DoTweenFromNodeUpdate(Vector3 position)
    {
        _playerIndicator.transform.position = position;
    }

    void DoTweenFromNodeComplete() 
    {
        _tweeningPlayerIndicator = false;
        if (_autoClickNode != null)
        {
            // Input stays blocked, and ProcessClick runs after loadStartDelay seconds.
            this.InvokeAsync(loadStartDelay, _autoClickNode.ProcessClick); // delay the actual clicking slightly so the player can get a visual confirmation of where they're going
        }
        else
        {
            uiController.BlockInput(false);
        }
    }

    /// <summary>
    /// Stops at the first locked node in sorted order, so it returns the end of the leading
    /// unlocked run. It returns null when there are no nodes or the first node is locked.
    /// </summary>
    public MetaMapNode GetLastUnlockedNode()
    {
        PersistedDataManager pdm = PersistedDataManager.instance;
        int nodeCount = _mapNodes.Count;
        MetaMapNode lastUnlockedNode = null;
        for (int i = 0; i < nodeCount; i++)
        {
            MetaMapNode node = _mapNodes[i];
            if (pdm.IsLevelLocked(node.levelSceneName)) // found a locked node, return then since components are sorted.
            {
                break;
            }
            lastUnlockedNode = node;
        }
        return lastUnlockedNode;
    }

    public void UpdateAllNodes()
    {
        int nodeCount = _mapNodes.Count;
        for (int i = 0; i < nodeCount; i++)
        {
            _mapNodes[i].UpdateState();
        }
    }

    public void UpdateCurrentCrewGate()
    {
        // Looks up the gate for the level name stored in persisted data; it does nothing if there
        // is no such gate.
        MetaMapCrewGate currentCrewGate = GetCrewGateForLevel(PersistedDataManager.instance.GetCrewGateName());
        if (currentCrewGate != null)
        {
            currentCrewGate.UpdateCrewGate();
        }
    }

    public void UpdateAllCrewGates()
    {
        // The NewUserLevel stage background is always set as unlocked. The gates then update in
        // level order, and OnCrewGateUpdated is raised afterwards.
        UpdateStageBackground(NewUserLevel, true);
        int crewGateCount = _crewGatesOrdered.Count;
        for (int i = 0; i < crewGateCount; i++)
        {
            _crewGatesOrdered[i].UpdateCrewGate();
        }

        if (OnCrewGateUpdated != null) OnCrewGateUpdated();
    }

    /// <summary>
    /// Called from other scenes. It stores the statics that the next map instance will read, then
    /// loads "metamap". With no focus given, the focus defaults to the currently loaded scene's
    /// name.
    /// </summary>
    public static void LoadMetaMap(string focusOnLevel = null, string tweenFromLevel = null, bool autoloadNextLevel = false)
    {
        _focusOnLevel = (focusOnLevel != null) ? focusOnLevel : Application.loadedLevelName;
        _tweenFromLevel = tweenFromLevel;


        PersistedDataManager pdm = PersistedDataManager.instance;
        EventManager em = SharedManagers.eventManager;

        EventData eventData = em.GetCurrentEvent();

        _showEventTutorial = false;
        _showChallengeTutorial = false;

        if (eventData != null)
        {
            int count = pdm.DidSeeEvent(eventData.name);
            // The event tutorial shows only if the event is available, has been seen zero times,
            // and the player has never taken part in events.
            _showEventTutorial = em.IsEventAvailable() && (count <= 0) && !pdm.HasParticipatedEventsBefore();
        }

        _showChallengeTutorial = SharedManagers.challengeManager.AreChallengesAvailable() && !pdm.HasSeenChallengeTutorial();
        // A pending challenge tutorial cancels any requested challenge icon highlight.
        highlightChallenges = highlightChallenges && !_showChallengeTutorial;

        // Example: autoloadNextLevel is true, but the challenge tutorial is pending, so
        // allowAutoload becomes false and the map waits for the player.
        allowAutoload = autoloadNextLevel && !_showEventTutorial && !_showChallengeTutorial && !highlightChallenges; //don't autoload if there is a tutorial to done
        SharedManagers.levelManager.LoadLevel("metamap", false);
    }

    void OnMetamapDownloaded(string key)
    {
        // A finished download leads straight to loading that map data, which ends in
        // OnMetamapLoaded.
        SharedManagers.bundleManager.LoadMetamapData(key);
    }

    void OnMetamapLoaded(string key, string rootObjectName)
    {
        GameObject metaMapGO = GameObject.Find(rootObjectName);
        if (metaMapGO)
        {
            Transform trans = metaMapGO.transform;
            Transform parentTrans = backgroundController.mapRoot.transform;
            Vector3 pos = trans.localPosition;

            // Setting parent keeps the world position, so the saved localPosition is restored
            // afterwards to keep the object's layout relative to mapRoot.
            trans.parent = parentTrans;
            trans.localPosition = pos;
            trans.localScale = Vector3.one;
            backgroundController.ApplyNewMetamapBounds(metaMapGO);

            // Collects again, so that tagged nodes, gates and backgrounds from the new content are
            // included.
            SelectMapNodes();
        }
    }

    public void ShowLoadingDialog(string levelSceneName)
    {
        GameObject gob = GameObject.Instantiate(loadingDialogPrefab) as GameObject;
        GUIMetaMapLoadingDialog dialog = gob.GetComponent<GUIMetaMapLoadingDialog>();
        dialog.DownloadLevel(levelSceneName);
    }

    public MetaMapNode GetNodeForLevel(string levelSceneName)
    {
        MetaMapNode node = null;
        // Returns null when no node exists for the level.
        _mapNodesMap.TryGetValue(levelSceneName, out node);
        return node;
    }

    /// <summary>
    /// Returns the gate's position in level order, or -1 if no gate unlocks that level.
    /// </summary>
    public int GetCrewGateIndex(string levelSceneName)
    {
        // invar: _crewGatesOrdered is sorted.
        if (!_crewGatesMap.ContainsKey(levelSceneName)) return -1;

        int gateCount = _crewGatesOrdered.Count;
        for (int i = 0; i < gateCount; i++)
        {
            MetaMapCrewGate gate = _crewGatesOrdered[i];
            if (gate.unlockedLevelName == levelSceneName)
            {
                return i;
            }
        }
        PDebug.LogError("Missing crew gate info in GetCrewGateIndex for level " + levelSceneName);
        return -1;
    }

    private MetaMapCrewGate GetCrewGateForIndex(int index)
    {
        // invar: _crewGatesOrdered is sorted.
        if (index < 0 || index >= _crewGatesOrdered.Count) return null;
        return _crewGatesOrdered[index];
    }

    public void UpdateStageBackground(string firstLevelName, bool isUnlocked)
    {
        MetaMapStageBackground stageBg = null;
        // Does nothing when no background starts at that level.
        if (_stageBackgroundsMap.TryGetValue(firstLevelName, out stageBg))
        {
            stageBg.SetIsUnlocked(isUnlocked);
        }
    }

    public void UpdateNodeColors(Color nodeColor, string firstLevelName)
    {
        // If firstLevelName is not a stage key, both indices stay at -1, so the loop runs zero
        // times and no node is tinted.
        int firstNodeIdx = -1;
        int lastNodeIdxExclusive = -1;

        GetStageNodeIndices(firstLevelName, ref firstNodeIdx, ref lastNodeIdxExclusive); // initializes _stageNodeIndicesMap

        for (int i = firstNodeIdx; i < lastNodeIdxExclusive; i++)
        {
            _mapNodes[i].SetLockedButtonTint(nodeColor);
        }
    }

    // Initializes _stageNodeIndicesMap.
    private void GetStageNodeIndices(string firstLevelName, ref int firstNodeIndex, ref int nextStageFirstNodeIndex)
    {
        if (_stageNodeIndicesMap == null)
        {
            _stageNodeIndicesMap = new Dictionary<string, int[]>();
            MetaMapCrewGate firstCrewGate = _crewGatesOrdered[0];
            string key = firstCrewGate.unlockedLevelName;
            MetaMapNode firstNode = GetNodeForLevel(key);
            int firstNodeIdx = _mapNodes.IndexOf(firstNode);

            int crewGateCount = _crewGatesOrdered.Count;
            for (int i = 0; i < crewGateCount; i++)
            {
                string nextUnlockedLevelName = string.Empty;
                int nextFirstNodeIdx = -1;

                if (i < crewGateCount - 1)
                {
                    MetaMapCrewGate crewGate = _crewGatesOrdered[i + 1];
                    nextUnlockedLevelName = crewGate.unlockedLevelName;
                    MetaMapNode firstNodeAfterCrewGate = GetNodeForLevel(nextUnlockedLevelName);
                    nextFirstNodeIdx = _mapNodes.IndexOf(firstNodeAfterCrewGate);
                }
                else
                {
                    nextFirstNodeIdx = _mapNodes.Count;
                }

                _stageNodeIndicesMap[key] = new int[] { firstNodeIdx, nextFirstNodeIdx };
                firstNodeIdx = nextFirstNodeIdx;
                key = nextUnlockedLevelName;
            }
        }

        // The ref arguments are left unchanged for unknown keys.
        if (_stageNodeIndicesMap.ContainsKey(firstLevelName))
        {
            int[] nodeIndices = _stageNodeIndicesMap[firstLevelName];
            firstNodeIndex = nodeIndices[0];
            nextStageFirstNodeIndex = nodeIndices[1];    
        }       
    }

    #region AB Test related methods

    /// <summary>
    /// Names the AB test whose variables are passed to ApplyABTestVariables.
    /// </summary>
    public string GetABTestResourceID()
    {
        return "abtest_legalflows";
    }

    public void ApplyABTestVariables(Dictionary<string, string> variables)
    {
        // Resets to both requirements, then applies each recognized key. coppa_and_tos set to
        // false gives None; the other two keys apply only when true. When several keys are
        // present, the one enumerated last wins. Example: {tos_only: true} gives ToSOnly.
        ageGateSettings = (int)AgeGateTOSDialog.AgeGateRequirement.COPPAandToS; // default is to show both TOS and COPPA

        foreach (string key in variables.Keys)
        {
            string value = variables[key];

            switch (key)
            {
                case ABTestBothSettingKey:
                    bool isON = false;
                    if (ABTestManager.TryConvertValueAbsolute(value, ref isON))
                    {
                        ageGateSettings = isON ? (int) AgeGateTOSDialog.AgeGateRequirement.COPPAandToS : (int) AgeGateTOSDialog.AgeGateRequirement.None;
                    }
                    break;
                case ABTestToSSettingKey:
                    bool isToSOn = false;
                    if (ABTestManager.TryConvertValueAbsolute(value, ref isToSOn) && isToSOn)
                    {
                        ageGateSettings = (int) AgeGateTOSDialog.AgeGateRequirement.ToSOnly;
                    }
                    break;
                case ABTestAgeGateSettingKey:
                    bool isAgeGateOn = false;
                    if (ABTestManager.TryConvertValueAbsolute(value, ref isAgeGateOn) && isAgeGateOn)
                    {
                        ageGateSettings = (int) AgeGateTOSDialog.AgeGateRequirement.COPPAOnly;
                    }
                    break;
            }
        }
    }

    #endregion

    public bool HasAutoClickNode()
    {
        // Uses Unity's object-to-bool conversion, which is false when the node is null or
        // destroyed.
        return _autoClickNode;
    }
}
