/*
 * Tracks the player's progress through crew gates, which are ordered checkpoints. A gate's state
 * comes from comparing its index with the index of the persisted current gate and with that gate's
 * completion flag. Start reads per-gate tunables into a dictionary keyed by unlocked level name
 * and registers with the A/B test manager. It then makes the last gate the persisted, completed
 * gate, and after that polls UpdateCrewGateState every five seconds. Static A/B values, once
 * applied, take precedence over the per-gate tunables in the duration, bundle and timer getters.
 * Changes are written through PersistedDataManager and shown through the map's UI controller,
 * whose dialogs call back to refresh map nodes.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

public class CrewGateManager : MonoBehaviour, ABTestable
{
	// The AB tunable variable names
    private const string ABTestVariableCrewGateTimerVisibility = "crew_gate_timer_visibility";
    private const string ABTestVariableCrewGateTimerDuration = "crew_gate_timer_duration";
    private const string ABTestVariableCrewGateBundleID = "crew_gate_bundle_id";

	// Internal state values
	private static MTXBundle _abTestCrewGateBundle = null;
    private PersistedDataManager _pdm;
	private MetaMapManager _map;
	private LevelManager _levels;
	private int _crewGateCount;
	/// <summary>
	/// Keyed by CrewGateDefinition.unlockedLevelName and filled once in Start. A lookup with a name
	/// that is not among crewGateLevels throws KeyNotFoundException.
	/// </summary>
	private Dictionary<string, CrewGateTunableData> _crewGateTunables;

	// AB test values
	private static int? _abTestCrewGateDuration = null;
	private static bool? _abTestUseCrewGateTimer = null;	// false: no timer, gates are free. true: use crew gate timer
	private static bool? _abTestCrewGateTimerVisible = null;	// false: timer is not visible (but all calculations still work)
	private static bool _forceMasterHeartCrewGates = false;

	// Static accessor
	private static CrewGateManager _instance = null;
	public static CrewGateManager instance { get { return _instance; } }

	private void Awake() 
	{
		// The most recent Awake wins, and the accessor stays null until some Awake has run.
		_instance = this;
	}

	// One-time initialization here
	private void Start() 
	{
		_pdm = PersistedDataManager.instance;
		_map = MetaMapManager.instance;
		_levels = SharedManagers.levelManager;

		// This count must be set before GetCrewGateTunables, because its loop is bounded by it;
		// the dictionary in turn must be filled before the first UpdateCrewGateState.
		_crewGateCount = _levels.crewGateLevels.Length;
		_crewGateTunables = new Dictionary<string, CrewGateTunableData>();
		GetCrewGateTunables();

		SharedManagers.abTestManager.RegisterTestable(this);	// Hook up to AB testing.

		// The last gate is persisted as complete before the first state update, so that update
		// already sees it.
		CompleteLastCrewGate();
		UpdateCrewGateState();
		StartCoroutine(UpdateLoopCoroutine());
	}

	private void OnDestroy() 
	{
		SharedManagers.abTestManager.UnregisterTestable(this);
	}

	// Tunables
	private void GetCrewGateTunables() {
		// This is every gate's bundle by default. It is kept when game data tunables are off or
		// supply no bundle ID.
		MTXBundle singleGateFreeBundle = SharedManagers.mtxBundleManager.GetSingleItemMTXBundle(StoreItemID.CrewGateA);

		for (int i=0; i < _crewGateCount; i++) {
			string unlockedLevelName = _levels.crewGateLevels[i].unlockedLevelName;
			CrewGateTunableData tunableData = new CrewGateTunableData();

			// Default settings
			tunableData.crewGateBundle = singleGateFreeBundle;

			if (GameDataTunables.IsGameDataTunablesEnabled()) {
				bool? isCrewGateEnabled = null;
				int? minRequiredFriends = null;
				bool? showTimer = null;
				string crewGateBundleID = null;
				int? durationInHours = null;

				MTXBundle bundle = singleGateFreeBundle;

				//get crew gate settings
				GameDataTunables.IsCrewGateEnabled(unlockedLevelName, out isCrewGateEnabled);
				GameDataTunables.IsCrewGateTimerShown (unlockedLevelName, out showTimer);
				GameDataTunables.GetCrewGateRequiredFriendsNumber (unlockedLevelName, out minRequiredFriends);
				GameDataTunables.GetCrewGateBundleID (unlockedLevelName, out crewGateBundleID);
				GameDataTunables.GetCrewGateTimerDurationInHours (unlockedLevelName, out durationInHours);
				
				// A non-empty ID replaces the default bundle with whatever the lookup returns.
				if (!string.IsNullOrEmpty(crewGateBundleID)) {
					bundle = SharedManagers.mtxBundleManager.GetMTXBundle(crewGateBundleID);
				} 
				
				tunableData.isEnabled = false;
				// Each nullable value overrides the CrewGateTunableData default only when a value
				// came back. For example, a missing duration leaves 6 hours.
				tunableData.showTimer = showTimer.HasValue && showTimer.HasValue ? showTimer.Value : tunableData.showTimer;
				tunableData.minRequiredFriends = minRequiredFriends.HasValue && minRequiredFriends.HasValue ? minRequiredFriends.Value : tunableData.minRequiredFriends;
				tunableData.durationInHours = durationInHours.HasValue && durationInHours.HasValue ? durationInHours.Value : tunableData.durationInHours;
				tunableData.crewGateBundle = bundle;
			}

			// Save everything
			_crewGateTunables[unlockedLevelName] = tunableData;
		}
	}

	// Every 5 seconds, update the state of the various crew gate timers and determine if any crew gate conditions are met
	private IEnumerator UpdateLoopCoroutine() {
		// The loop runs until Unity stops the coroutine, which happens when the component is
		// destroyed or its GameObject is deactivated. Each pass waits first, so the first check
		// from here comes five seconds after Start's direct call.
		while (true) {
			yield return new WaitForSeconds(5.0f);
			UpdateCrewGateState();
		}
	}

	// Called every 5 seconds. Checks the current crew gate, advances toward the next one or
	// detects that all available content has been completed, then refreshes notifications and nodes.
	public void UpdateCrewGateState()
	{
		string crewGateLevelName = _pdm.GetCrewGateName();
		int crewGateLevelIndex = _levels.GetCrewGateIndexForLevel(crewGateLevelName);
		bool isActiveCrewGate = false;
		PDebug.Log("UpdateCrewGateState: gate " + crewGateLevelName + " index " + crewGateLevelIndex + " active " + isActiveCrewGate);

		if (isActiveCrewGate) {
			CrewGateDefinition activeCrewGateDef = _levels.crewGateLevels[crewGateLevelIndex];
			if (!activeCrewGateDef.isCrewGateFree && ShouldUseCrewGateTimers ()) {
				// Check for timer elapsed state here, and call CompleteCrewGate once its state is met
				string timerEndTime = _pdm.GetCrewGateTimerEndTime();
				TimeSpan delta = DateTime.Parse(timerEndTime) - DateTime.UtcNow;
				PDebug.Log("UpdateCrewGateState: end time " + timerEndTime + " remaining " + delta.ToString());
				if (delta.CompareTo(TimeSpan.Zero) < 0) {
					PDebug.Log("UpdateCrewGateState: timer elapsed, completing");
					CompleteCrewGate(false, true);
				}
			}

			CrewGateTunableData tunables = _crewGateTunables[activeCrewGateDef.unlockedLevelName];
			if (_pdm.GetCrewGateFacebookIDs().Count >= tunables.minRequiredFriends) {
				PDebug.Log("UpdateCrewGateState: friend slots full, completing");
				CompleteCrewGate(true, false);
			}
		}
		else {
			// With no active gate, the candidate is the gate after the persisted one; for example,
			// persisted index 2 makes index 3 next. Past the final index, the end-of-content check
			// below runs instead.
			int nextCrewGateIndex = crewGateLevelIndex + 1;

			// Crew gate not currently active, advance to next crew gate if needed
			if (nextCrewGateIndex < _crewGateCount) {
				CrewGateDefinition crewGateDef = _levels.crewGateLevels[nextCrewGateIndex];
				CrewGateTunableData tunables = _crewGateTunables[crewGateDef.unlockedLevelName];
				// Activate the next crew gate if specified requirements have been met.
				if (SharedManagers.levelManager.HasCompletedLevel(crewGateDef.requiredLevelName)) {
					PDebug.Log("UpdateCrewGateState: activating gate after completing level " + crewGateDef.requiredLevelName);
					_pdm.SetUnlimitedLivesActive(false);
					
					// If the player was already flagged as having finished all content, the gate
					// is completed and its level unlocked at once. The flag is cleared so the
					// end-of-game dialog can show again later. Save runs in either case.
					if (_pdm.HasCompletedAllAvailableContent()) {
						PDebug.Log("UpdateCrewGateState: previously completed all available content, completing crew gate for free");
						
						_pdm.SetHasCompletedAllAvailableContent(false);
						_pdm.MarkCrewGateComplete();
						_pdm.UnlockLevel(crewGateDef.unlockedLevelName);
						
						_map.uiController.ShowReturningPlayerDialog(OnCrewGateConfirmationClose);					
					}
					_pdm.Save();
				}
			}
			else if (SharedManagers.levelManager.HasCompletedLastLevel() && !_pdm.HasCompletedAllAvailableContent()) {
				PDebug.Log("UpdateCrewGateState: completed all available content, show ShowEndOfGameDialog");
				_pdm.SetHasCompletedAllAvailableContent(true);
				_pdm.Save();
				_map.uiController.ShowEndOfGameDialog();
			}
		}

		// Both of these run on every call, whichever branch was taken.
		UpdateLocalNotification();
		UpdateCrewGateNodes();
	}
	
	public void UpdateLocalNotification() {
		PersistedDataManager pdm = PersistedDataManager.instance;
		LocalNotificationManager notifications = LocalNotificationManager.GetInstance();
		
		if (notifications != null) {
			// A notification is scheduled only while the persisted gate is incomplete and timers
			// are in use. Otherwise any pending category-2 notification is cancelled.
			if (Preferences.GetPreference("Get full lives notifications") && !pdm.IsCrewGateCompleted() && ShouldUseCrewGateTimers()) {
				// 2 = crew gate category id
                DateTime dt = DateTime.Parse(pdm.GetCrewGateTimerEndTime());
				TimeSpan ts = dt - DateTime.UtcNow;
				// The delay is in whole seconds until the persisted end time: an end time 90.7
				// seconds away gives 90, and an end time already passed gives zero or a negative
				// number.
				int totalSeconds = (int)ts.TotalSeconds;
				LocalNotificationManager.LocalNotificationData cgData = null;
				// Cancelling before scheduling leaves a single pending crew gate notification
				// after each call.
				notifications.CancelLocalNotficationCategory(2);
				cgData  = new LocalNotificationManager.AndroidNotificationData (
					notifications.GetLocalizedNotificationText (LocalNotificationManager.NotificationCategory.CrewGateReady),
					notifications.GetLocalizedNotificationText (LocalNotificationManager.NotificationCategory.CrewGateReady),
					notifications.GetLocalizedNotificationText (LocalNotificationManager.NotificationCategory.CrewGateReady),
					2,
					totalSeconds);
				notifications.ScheduleLocalNotification(cgData, 0);
			}
			else {
				notifications.CancelLocalNotficationCategory(2);
			}
		}
	}

    public void ShowCrewGateDialog(string unlockedLevelName, string crewGateTitle, string crewGateFlavorTextUpper, string crewGateFlavorTextLower)
    {
		if (IsCrewGateActive(unlockedLevelName)) {
			CrewGateDefinition activeCrewGateDef = _levels.GetCrewGateDefinitionForLevel(unlockedLevelName);
			// This uses the same default as ShouldUseCrewGateTimers: an unset value counts as
			// timers on.
			bool shouldUseTimers = _abTestUseCrewGateTimer.HasValue ? _abTestUseCrewGateTimer.Value : true;
			bool shouldShowTimer = ShouldShowTimerForCrewGate(unlockedLevelName);

			MTXBundle crewGateBundle = GetBundleForCrewGate(unlockedLevelName);

			// The timer flag is true only for paid gates while timers are on, so free gates never
			// get a timer.
			_map.uiController.ShowCrewGateDialog(crewGateTitle, crewGateFlavorTextUpper, crewGateFlavorTextLower,
				activeCrewGateDef.isCrewGateFree, (!activeCrewGateDef.isCrewGateFree && shouldUseTimers), shouldShowTimer,
				crewGateBundle, activeCrewGateDef);
		}
    }

	public void CompleteCrewGate(bool friendsHelped, bool timerElapsed)
	{
		// The definition is looked up from the persisted gate name before the gate is marked
		// complete. The save comes before the dialog, so completion is stored whether or not the
		// dialog is ever closed.
		CrewGateDefinition completedGateDefinition = _levels.GetCrewGateDefinitionForLevel(_pdm.GetCrewGateName());

		_pdm.MarkCrewGateComplete();
		_pdm.Save();

		_map.uiController.ShowCrewGateConfirmationDialog(friendsHelped, timerElapsed, OnCrewGateConfirmationClose, completedGateDefinition.masterNameID);
	}
	
	private void OnCrewGateConfirmationClose()
	{
		UpdateCrewGateNodes();
		// The map node for the persisted gate is unlocked only after the player dismisses the
		// confirmation dialog.
		MetaMapNode currentNode = MetaMapManager.instance.GetNodeForLevel (_pdm.GetCrewGateName());
		currentNode.SetLocked (false);
		MetaMapManager.allowAutoload = true;
		MetaMapManager.instance.DoPlayerIndicatorUpdate (true);
	}
		
    public void UpdateCrewGateNodes()
    {
        _map.UpdateAllCrewGates();
    }

	public bool IsCrewGateEnabled(string unlockedLevelName) 
	{
		bool? result = null;
		if (GameDataTunables.IsGameDataTunablesEnabled()) {
			GameDataTunables.IsCrewGateEnabled(unlockedLevelName, out result);
		}
		// Returns true when tunables are disabled or supply no value.
		return result.HasValue && result.HasValue ? result.Value : true;
	}

	public bool IsCrewGateActive(string unlockedLevelName) 
	{
		return GetCrewGateState(unlockedLevelName) == MetaMapCrewGate.CrewGateState.Ready;
	}

	public MetaMapCrewGate.CrewGateState GetCrewGateState(string unlockedLevelName) 
	{
		int myIndex = _levels.GetCrewGateIndexForLevel(unlockedLevelName);
		// A negative index from the lookup yields Invalid before any persisted state is read.
		if (myIndex < 0) {
			return MetaMapCrewGate.CrewGateState.Invalid;
		}

		string currentCrewGateName = _pdm.GetCrewGateName();
		int currentCrewGateIndex = _levels.GetCrewGateIndexForLevel(currentCrewGateName);

		// An empty persisted name counts as complete. For example, with four gates and the
		// persisted gate at index 1: if it is complete, gates 0 and 1 are Complete, 2 is Locked
		// and 3 is Hidden; if not, gate 0 is Complete, 1 is Ready, and 2 and 3 are Hidden.
		bool isCrewGateComplete = string.IsNullOrEmpty(currentCrewGateName) || _pdm.IsCrewGateCompleted();

		if (myIndex < currentCrewGateIndex) {
			return MetaMapCrewGate.CrewGateState.Complete;
		}
		else if (isCrewGateComplete) {
			if (myIndex == currentCrewGateIndex) {
				return MetaMapCrewGate.CrewGateState.Complete;
			}
			else if (myIndex == currentCrewGateIndex + 1) {
				return MetaMapCrewGate.CrewGateState.Locked;
			}
			else {
				return MetaMapCrewGate.CrewGateState.Hidden;
			}
		}
		else {
			if (myIndex == currentCrewGateIndex) {
				return MetaMapCrewGate.CrewGateState.Ready;
			}
			else {
				return MetaMapCrewGate.CrewGateState.Hidden;
			}
		}
	}

	public void SendCrewGateFunnelEvent(string unlockedLevelName, string blocked_action = "", string open_action = "", string open_source = "")
	{
		CrewGateDefinition activeCrewGateDef = _levels.GetCrewGateDefinitionForLevel(unlockedLevelName);

		string location_path = "map";
		string timer_feature = "none";
		string timer_duration = "0";
		
		// Free gates, or any gate while timers are off, report "none" and "0"; otherwise the event
		// reports the timer's visibility and its hour count.
		if (!activeCrewGateDef.isCrewGateFree && ShouldUseCrewGateTimers ()) {
			timer_feature = ShouldShowTimerForCrewGate(unlockedLevelName) ? "visible" : "invisible";
			timer_duration = GetDurationForCrewGate(unlockedLevelName).ToString ();
		}

		MetricsManager.SendPELBERIXCustomEvents("2650", location_path, blocked_action, open_action, open_source, timer_feature, timer_duration, false);
	}

	public int GetDurationForCrewGate(string unlockedLevelName)
	{
		// The A/B duration, in hours, overrides every gate's tunable.
		if (_abTestCrewGateDuration.HasValue) {
			return _abTestCrewGateDuration.Value;
		}
		return _crewGateTunables[unlockedLevelName].durationInHours;
	}

	public MTXBundle GetBundleForCrewGate(string unlockedLevelName)
	{
		if (_abTestCrewGateBundle != null) {
			return _abTestCrewGateBundle;
		}
		return _crewGateTunables[unlockedLevelName].crewGateBundle;
	}

	public bool ShouldUseCrewGateTimers () {
		// An unset value counts as timers on; only A/B state 2 turns timers off.
		return !_abTestUseCrewGateTimer.HasValue || _abTestUseCrewGateTimer.Value;
	}
	
	public bool ShouldShowTimerForCrewGate(string unlockedLevelName)
	{
		if (!ShouldUseCrewGateTimers()) return false;

		// The A/B visibility takes precedence over the per-gate showTimer, but only while timers
		// are in use.
		if (_abTestCrewGateTimerVisible.HasValue) {
			return _abTestCrewGateTimerVisible.Value;
		}
		return _crewGateTunables[unlockedLevelName].showTimer;
	}

	// Resource ID for AB test
	public string GetABTestResourceID() {
		return null;
	}

	
	// Apply any AB test variables. Variables that are not included in the AB test will
	// retain their existing value.
	public void ApplyABTestVariables(Dictionary<string, string> variables) {
        string rawVariableValue = string.Empty;

        // CrewGateTimerVisibility
        if (variables.TryGetValue(ABTestVariableCrewGateTimerVisibility, out rawVariableValue)) {
			int stateValue = 0;
			// State 0 uses a hidden timer, 1 a visible timer, and 2 no timer. Any other number
			// leaves both fields unchanged.
			if (ABTestManager.TryConvertValueAbsolute(rawVariableValue, ref stateValue, 0)) {
				switch (stateValue) {
				case 0:
					_abTestUseCrewGateTimer = true;
					_abTestCrewGateTimerVisible = false;
					break;
				case 1:
					_abTestUseCrewGateTimer = true;
					_abTestCrewGateTimerVisible = true;
					break;
				case 2:
					_abTestUseCrewGateTimer = false;
					_abTestCrewGateTimerVisible = false;
					break;
				default:
					break;
				}
			}
        }

        // CrewGateTimerDuration
        if (variables.TryGetValue(ABTestVariableCrewGateTimerDuration, out rawVariableValue)) {
            int hours = 0;
            // The converted hours apply to all gates through GetDurationForCrewGate.
            if (ABTestManager.TryConvertValueAbsolute(rawVariableValue, ref hours, 0)) {
                // Update duration
                _abTestCrewGateDuration = hours;
            }
        }

	// Crew Gate Bundle
        if (variables.TryGetValue(ABTestVariableCrewGateBundleID, out rawVariableValue)) {
            // If the lookup yields null, the per-gate bundles stay in effect.
            _abTestCrewGateBundle = SharedManagers.mtxBundleManager.GetMTXBundle(rawVariableValue);
        }
    }

	// This complete crew gate levels
    public void CompleteAllCrewGates()
	{
		// The order is: persist the last gate as complete, record each required level as unlocked,
		// then redraw the map gates.
		CompleteLastCrewGate();
		CompleteCrewGateLevels();
		UpdateCrewGateNodes();
	}

	private void CompleteLastCrewGate()
	{
		PersistedDataManager pdm = PersistedDataManager.instance;
		// This requires at least one crew gate level; with none, index -1 throws.
		CrewGateDefinition lastCrewGate = _levels.crewGateLevels[_crewGateCount - 1];

		// The step is skipped when the last gate is already persisted and complete, so repeated
		// calls do not re-activate it.
		if (pdm.GetCrewGateName() != lastCrewGate.unlockedLevelName || !pdm.IsCrewGateCompleted()) {
			pdm.ActivateCrewGate(lastCrewGate.unlockedLevelName, 0);
			pdm.MarkCrewGateComplete();
		}
	}

	private void CompleteCrewGateLevels()
	{
		PersistedDataManager pdm = PersistedDataManager.instance;

		for (int i=0; i<_crewGateCount; i++) {
			CrewGateDefinition crewGateDef = _levels.crewGateLevels[i];
			// This records each gate's required level, not its unlocked level, as Unlocked with
			// the value 1.
			pdm.RecordLevelData(crewGateDef.requiredLevelName, PersistedDataManager.LevelData.Unlocked, 1);
		}
	}
}

/// <summary>
/// These defaults stand whenever game data tunables give no value: 6 hours, 3 friends and a visible
/// timer.
/// </summary>
public class CrewGateTunableData
{
	public MTXBundle crewGateBundle;
	public int durationInHours = 6;
	public int minRequiredFriends = 3;
	public bool isEnabled = true;
	public bool showTimer = true;
}
