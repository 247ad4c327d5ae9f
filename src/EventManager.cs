/*
 * Loads the event schedule from server tunables and decides, once a second while the metamap scene
 * is loaded, which event is current. CheckEvent reconciles that choice with the active event
 * stored by PersistedDataManager. It marks the stored event completed when it ends or is replaced,
 * and raises OnEventAvailable and OnEventComplete, deferring the latter while dialogs cannot be
 * shown. Loading waits up to three seconds for A/B test data, then reloads at most hourly, and
 * each load rebuilds local notifications. The static TryGet helpers parse tunables values for
 * EventData and EventPuzzleData.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class EventManager : MonoBehaviour, ABTestable
{
	public event Action<EventData> OnEventAvailable;
	public event Action<EventData> OnEventComplete;

	private const float ServerDataLoadIntervalSeconds = 3600;
	private const float CheckEventIntervalSeconds = 1f;
	private const float WaitForABTestsTimeout = 3;

	private const string ABTestResourceID = "events_test";
	private const string ABTestVariableEventsEnabled = "events_enabled";

	public string minRequiredUnlockedLevel;
	public EventIconPrefabMapping[] eventIconPrefabMap;

	private Dictionary<string, EventData> _events = new Dictionary<string, EventData>();
	private EventData _currentEvent;
	private EventData _pendingEventComplete;
	
	/// <summary>
	/// Real time of the last reload triggered by tunables; -1 until the first one.
	/// </summary>
	private float _lastServerDataLoaded = -1;
	private bool _dataInitialized;
	/// <summary>
	/// Defaults to true, so without an events_enabled A/B variable the feature depends on the
	/// tunables alone.
	/// </summary>
	private bool _memberOfABTest = true;
	private bool _waitingForABTests = true;
	/// <summary>
	/// Whether the previous CheckEvent was allowed; a change from false to true marks the first
	/// check after events unlock.
	/// </summary>
	private bool _lastCheckAllowed = true;

	private const int EVENTBOOST_AVAILABILITY = 1;

	private bool IsFeatureAllowed()
	{
		return GameDataTunables.IsGameDataTunablesEnabled() && GameDataTunables.GetEventsEnabled() && _memberOfABTest;
	}

	private void Awake()
	{
		SharedManagers.serverTunablesManager.OnTunablesLoaded += OnTunablesLoaded;
		SharedManagers.abTestManager.RegisterTestable(this);

		StartCoroutine(WaitForABTestsThenLoadDataCoroutine());
	}

	
	private IEnumerator WaitForABTestsThenLoadDataCoroutine()
	{
		float startTime = Time.realtimeSinceStartup;
		// Polls every frame until A/B data arrives or 3 real seconds pass. _waitingForABTests is
		// cleared before LoadData so OnTunablesLoaded can load afterwards. _dataInitialized is set
		// before the loop starts so UpdateCheckEventLoop does not return early.
		while (!SharedManagers.abTestManager.HasReceivedData() &&
			Time.realtimeSinceStartup - startTime < WaitForABTestsTimeout)
		{
			// Hack to get around issue where initial test data
			// was loaded by boot already and the data never changes.
			yield return null;
		}
		_waitingForABTests = false;
		LoadData();
		_dataInitialized = true;
		
		UpdateCheckEventLoop();
	}

	private void OnLevelWasLoaded(int unityLevelIndex)
	{
		UpdateCheckEventLoop();
	}

	private void UpdateCheckEventLoop()
	{
		if (!_dataInitialized)
		{
			return;
		}
		// Stops every coroutine on this component, so repeated scene loads keep a single check
		// loop. The _dataInitialized guard above keeps the A/B wait coroutine from being stopped
		// before it loads data.
		StopAllCoroutines();
		// Only need to periodically check events while in metamap
		if (Application.loadedLevelName == "metamap")
		{
			StartCoroutine(CheckEventCoroutine());
		}
	}

	private IEnumerator CheckEventCoroutine()
	{
		// New events may have started, and need CheckEvent to spawn any
		// missing dialogs and update the Metamap icons.
		while (true)
		{
			// The first check runs one second after the loop starts.
			yield return new WaitForSeconds(CheckEventIntervalSeconds);
			CheckEvent();
		}
	}

	private void OnTunablesLoaded(ServerTunablesManager.TunablesSource source)
	{
		// Query for new data after a certain amount of time
		if (_lastServerDataLoaded < 0 ||
			Time.realtimeSinceStartup - _lastServerDataLoaded >= ServerDataLoadIntervalSeconds)
		{
			// If we are currently waiting for ABTests, the OnTunablesLoaded will get triggered again
			// and we will load then.
			if (!_waitingForABTests)
			{
				_lastServerDataLoaded = Time.realtimeSinceStartup;
				LoadData();
			}
		}
	}

	private void LoadData()
	{
		// When the feature is off, the events already loaded are kept and no check runs.
		if (!IsFeatureAllowed())
		{
			return;
		}

		_events.Clear();

		try
		{
			Dictionary<string, object> events = GameDataTunables.GetEventsData();
			if (events != null)
			{
				foreach (string eventName in events.Keys)
				{
					EventData data = new EventData();
					Dictionary<string, object> eventData = events[eventName] as Dictionary<string, object>;
					if (eventData != null && data.LoadData(eventName, eventData))
					{
						_events.Add(eventName, data);
					}
					else
					{
						Debug.LogError("Invalid event: " + eventName);
					}
				}
			}
		}
		catch (Exception e)
		{
			// Events that fail validation are only skipped, but an exception discards every event
			// parsed in this pass.
			Debug.LogError("Unable to parse events data");
			Debug.LogException(e);
			_events.Clear();
		}

		if (CanCheckEvents())
		{
			UpdateNotifications();
		}

		CheckEvent();
	}

	private void UpdateNotifications()
	{
		LocalNotificationManager lnm = LocalNotificationManager.GetInstance();
		if (lnm != null)
		{
			// All three event categories are cancelled before each event reschedules its own, so
			// the set is rebuilt from the current events on every call.
			lnm.CancelLocalNotficationCategory((int)LocalNotificationManager.NotificationCategory.EventAvailable);
			lnm.CancelLocalNotficationCategory((int)LocalNotificationManager.NotificationCategory.EventExpiring);
			lnm.CancelLocalNotficationCategory((int)LocalNotificationManager.NotificationCategory.EventPuzzleUnlocked);
			foreach (EventData ev in _events.Values)
			{
				ev.UpdateNotifications();
			}
		}
	}
	public static bool CanShowEventDialogs()
	{
		// Dialogs can show unless the metamap is initialized and has a node waiting to be
		// auto-clicked.
		return !MetaMapManager.IsInitialized() ||
			!MetaMapManager.instance.HasAutoClickNode();
	}

	private bool CanCheckEvents()
	{
		return IsFeatureAllowed() && !PersistedDataManager.instance.IsLevelLocked(minRequiredUnlockedLevel);
	}

	private void CheckEvent()
	{
		// Cancel any currently available event when we can't check the events
		// Ex. active event has completed, cancel the available event so we don't
		//		spawn an incorrect dialog.
		if (!CanCheckEvents())
		{
			_lastCheckAllowed = false;
			return;
		}
		// True only on the first allowed check after one or more disallowed ones. It is never true
		// on the very first check, since _lastCheckAllowed starts true.
		bool isFirstUnlockAttempt = !_lastCheckAllowed;
		_lastCheckAllowed = true;

		// Check to see if we need to show the complete dialog for a previous event
		// This case happens when the event completed in a scene without dialogs
		if (_pendingEventComplete != null &&
			CanShowEventDialogs() &&
			OnEventComplete != null)
		{
			EventData completedEvent = _pendingEventComplete;
			_pendingEventComplete = null;
			OnEventComplete(completedEvent);
		}

		// Remember the event the user was in or moving to (e.g. they clicked on the Metamap event icon)
		EventData requestedEvent = _currentEvent;

		_currentEvent = null;

		PersistedDataManager persistedData = PersistedDataManager.instance;

		foreach (EventData ev in _events.Values)
		{
			// If several events are open and not completed, the last one enumerated becomes
			// current.
			if (ev.InTimeWindow() && !ev.IsCompleted())
			{
				_currentEvent = ev;
			}
		}
			

		// Get the current active event from the user's persisted data
		string activeEvent = persistedData.GetActiveEvent();

        // If there's some event available...
		if (_currentEvent != null)
		{
			// If the user has opted into a different event or the event has expired, reset it
			if ( 
                 ((!string.IsNullOrEmpty(activeEvent)) && (activeEvent != _currentEvent.name))
                 || ((activeEvent == _currentEvent.name) && (_currentEvent.IsCompleted()))
            )
			{
				EventData completedEvent;
				// activeEvent is non-empty here; completedEvent stays null if that name is no
				// longer among the loaded events, but the persisted state is still reset.
				_events.TryGetValue(activeEvent, out completedEvent);
				persistedData.MarkActiveEventCompleted();
                activeEvent = string.Empty;
				
				if (completedEvent != null && OnEventComplete != null && CanShowEventDialogs())
				{
					// Also trigger UI notifications for a completed event
					OnEventComplete(completedEvent);
				}
				else if (completedEvent != null)
				{
					// Delivered at the start of a later CheckEvent once dialogs can be shown.
					_pendingEventComplete = completedEvent;
				}
			}

            // If the user has just changed the event
			if (requestedEvent == null || requestedEvent.name != _currentEvent.name)
			{
				if (OnEventAvailable != null)
				{
					OnEventAvailable(_currentEvent);
				}
			}
		}
		else
		{
			// Cancel the active event since it's no longer available
			if (!String.IsNullOrEmpty(activeEvent))
			{
				// Completion is reported for the previous check's current event, or, if there was
				// none, for the stored active event.
				if (requestedEvent == null)
				{
					// If we haven't requested any event, we still want to reset the persistent data
					_events.TryGetValue(activeEvent, out requestedEvent);
				}
                persistedData.MarkActiveEventCompleted();
                activeEvent = string.Empty;
                UpdateNotifications();
			}

			// Also trigger UI notifications for a completed event
			if (requestedEvent != null)
			{
				if (OnEventComplete != null && CanShowEventDialogs())
				{
					OnEventComplete(requestedEvent);
				}
				else
				{
					_pendingEventComplete = requestedEvent;
				}
			}
		}

		// Only update notifications if we are checking from a disabled state back into an enabled state
		if (isFirstUnlockAttempt)
		{
			UpdateNotifications();
		}
	}

	public EventData GetCurrentEvent()
	{
		return _currentEvent;
	}

	public bool IsEventAvailable()
	{
		return _currentEvent != null;
	}

	public bool IsEventActive()
	{
		string activeEvent = PersistedDataManager.instance.GetActiveEvent();
		return _currentEvent != null &&
				_currentEvent.name == activeEvent &&
				_currentEvent.InTimeWindow();
	}

	/// <summary>
	/// Expects IsEventAvailable() to be true; an already active event is left as is.
	/// </summary>
	public void ActivateEvent()
	{
		if (IsEventActive())
		{
			return;
		}

		_currentEvent.Activate();
		UpdateNotifications();
	}

	public bool HasCompletedTodaysPuzzle()
	{
		bool hasCompletedTodaysPuzzle = false;
		if (IsEventActive())
		{
			hasCompletedTodaysPuzzle = _currentEvent.HasCompletedTodaysPuzzle();
		}
		return hasCompletedTodaysPuzzle;
	}

	public void LoadTodaysPuzzle()
	{
		// Expects an active event with a puzzle for today; a puzzle already won is not reloaded.
		if (HasCompletedTodaysPuzzle())
		{
			return;
		}
		EventPuzzleData todaysPuzzle = _currentEvent.GetTodaysPuzzle();
		SharedManagers.levelManager.DoSceneLoad(todaysPuzzle.scene);
	}

	public void MarkPuzzleCompletedAndApplyReward()
	{
		// Runs only once today's puzzle has a positive best score; the max reward is added when
		// the completed count equals the requirement exactly.
		if (!HasCompletedTodaysPuzzle())
		{
			return;
		}

		EventPuzzleData todaysPuzzle = _currentEvent.GetTodaysPuzzle();
		ApplyReward(todaysPuzzle.rewardContents);

		if (_currentEvent.ShouldApplyMaxReward())
		{
			ApplyReward(_currentEvent.maxRewardContents);
		}

		UpdateNotifications();
	}

	private void ApplyReward(MTXBundleItem[] rewardContents)
	{
		for (int idx = 0, count = rewardContents.Length; idx < count; ++idx)
		{
			SharedManagers.boostManager.GrantRewardBundleItem(rewardContents[idx]);

			// A RockIt reward sets the event boost availability that
			// BoostUpsellDialog.OnCloseClicked later decreases.
			if (rewardContents[idx].GetItemAsBoost() == Boost.BoostType.RockIt)
			{
				PersistedDataManager.instance.SetEventBoostAvailability(EVENTBOOST_AVAILABILITY);
			}
		}
	}

	/// <summary>
	/// A missing key, a non-string value or an empty string all fail; failable only suppresses the
	/// error log.
	/// </summary>
	public static bool TryGetString(string key, Dictionary<string, object> data, out string value, bool failable = false)
	{
		bool result = false;
		value = null;
		object obj = null;
		if (data.TryGetValue(key, out obj))
		{
			value = obj as string;
			if (!String.IsNullOrEmpty(value))
			{
				result = true;
			}
		}
		if (!failable && !result)
		{
			Debug.LogError("TryGetString: " + key);
		}
		return result;
	}

	public static bool TryGetInt(string key, Dictionary<string, object> data, out int value)
	{
		bool result = false;
		value = 0;
		object obj = null;
		if (data.TryGetValue(key, out obj))
		{
			// Convert.ToInt32 turns a null value into 0 and throws on text that is not a number;
			// LoadData's try/catch then drops every event.
			value = Convert.ToInt32(obj);
			result = true;
		}
		if (!result)
		{
			Debug.LogError("TryGetInt: " + key);
		}
		return result;
	}

	// A local date (and time), e.g. "2018-10-01" or "2018-10-01 09:00".
	public static bool TryGetDayTime(string key, Dictionary<string, object> data, out DateTime value)
	{
		string text = null;
		value = DateTime.MinValue;
		// The text is parsed with the invariant culture and read as local time; a date without a
		// time means midnight.
		bool result = TryGetString(key, data, out text) &&
			DateTime.TryParse(text, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AssumeLocal, out value);
		if (!result)
		{
			Debug.LogError("TryGetDayTime: " + key);
		}
		return result;
	}

	/// <summary>
	/// Expects comma-separated ItemID:quantity pairs: "LightningStrike:2" gives one item of
	/// StoreItemID.LightningStrike with quantity 2. Any malformed pair or unknown item fails the
	/// whole array and leaves value null.
	/// </summary>
	public static bool TryGetBundleItemArray(string key, Dictionary<string, object> data, out MTXBundleItem[] value)
	{
		bool result = false;
		value = null;
		string itemList = null;
		if (TryGetString(key, data, out itemList, false) && !String.IsNullOrEmpty(itemList))
		{
			string[] items = itemList.Split(new[] { ',' });
			int numItems = items != null ? items.Length : 0;
			if (numItems > 0)
			{
				result = true;
				MTXBundleItem[] itemArray = new MTXBundleItem[numItems];
				for (int j = 0; j < numItems; j++)
				{
					string itemData = items[j];
					string[] iAndQ = itemData.Split(new[] {':'});
					if (iAndQ == null || iAndQ.Length != 2)
					{
						Debug.LogError("Invalid item: " + itemData);
						result = false;
						break;
					}
					MTXBundleItem bundleItem = new MTXBundleItem();
					try
					{
						bundleItem.itemID = (StoreItemID) Enum.Parse(typeof (StoreItemID), iAndQ[0]);
						bundleItem.quantity = int.Parse(iAndQ[1]);
						itemArray[j] = bundleItem;
					}
					catch(Exception e)
					{
						Debug.LogError("Invalid item: " + itemData);
						Debug.LogException(e);
						result = false;
						break;
					}
				}

				if (result)
				{
					value = itemArray;
				}
			}
			else
			{
				Debug.LogError("Invalid item array: " + itemList);
			}
		}
		else
		{
			Debug.LogError("Missing item array: " + key);
		}
		if (!result)
		{
			Debug.LogError("TryGetBundleItemArray: " + key);
		}
		return result;
	}

	public bool IsCurrentLevelAnEventLevel()
	{
		foreach (EventData ev in _events.Values)
		{
			// Checks the puzzle scenes of every loaded event, not only the current one.
			for( int puzzleIdx = 0, puzzleCount = ev.puzzles.Count; puzzleIdx < puzzleCount; puzzleIdx++ )
			{
				if( Application.loadedLevelName == ev.puzzles[puzzleIdx].scene )
					return true;
			}
		}
		return false;
	}

	public GameObject GetCurrentEventIconPrefab()
	{
		GameObject prefab = null;
		EventIconPrefabMapping mapping = GetCurrentEventIconPrefabMapping();
		if (mapping != null)
		{
			prefab = mapping.eventIconPrefab;
		}
		return prefab;
	}

	public GameObject GetCurrentEventTutorialPrefab()
	{
		GameObject prefab = null;
		EventIconPrefabMapping mapping = GetCurrentEventIconPrefabMapping();
		if (mapping != null)
		{
			prefab = mapping.eventTutorialPrefab;
		}
		return prefab;
	}

	private EventIconPrefabMapping GetCurrentEventIconPrefabMapping()
	{
		// Falls back to the event awaiting its completion dialog, so the icon can stay after the
		// event ends. The result is null when neither event exists or when no mapping has a
		// matching iconName.
		EventData currentEvent = _currentEvent;
		if (currentEvent == null)
		{
			currentEvent = _pendingEventComplete;
		}

		if (currentEvent == null)
		{
			return null;
		}

		EventIconPrefabMapping mapping = null;
		for (int i = 0, count = eventIconPrefabMap.Length; i < count; i++)
		{
			EventIconPrefabMapping tMap = eventIconPrefabMap[i];
			if (tMap.iconName == currentEvent.iconName)
			{
				mapping = tMap;
				break;
			}
		}
		return mapping;
	}

	#region ABTestable

	public string GetABTestResourceID()
	{
		return ABTestResourceID;
	}

	public void ApplyABTestVariables(Dictionary<string, string> variables)
	{
		string memberOfABTestString;
		// A missing variable leaves the previous membership value in place.
		if (variables.TryGetValue(ABTestVariableEventsEnabled, out memberOfABTestString))
		{
			ABTestManager.TryConvertValueAbsolute(memberOfABTestString, ref _memberOfABTest);
		}
	}

	#endregion
}

/// <summary>
/// Links an event's iconName to its metamap icon and tutorial prefabs.
/// </summary>
[Serializable]
public class EventIconPrefabMapping
{
	public string iconName;
	public GameObject eventIconPrefab;
	public GameObject eventTutorialPrefab;
}
