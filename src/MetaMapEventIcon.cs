/*
 * Shows the HUD icon for a timed event and runs its dialogs from EventManager notifications. Awake
 * subscribes and then activates or deactivates the icon by availability; Activate starts a
 * coroutine that updates the labels and the open dialog's timer each second until the event ends
 * or is completed. Clicks open a play or wait dialog. Reward, max-reward and summary dialogs are
 * chained through _showingRewards and _waitingToShowSummary, so a summary asked for while a reward
 * is showing waits until a reward dialog reports done. The static _wonTodaysPuzzle is set
 * elsewhere and used up on the next activation to show the reward dialog.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class MetaMapEventIcon : MonoBehaviour
{
	/// <summary>
	/// Localization key for the start title.
	/// </summary>
	private const String TitleTextStartID = "EventTimerHUDTitleStart";

	public UILabel titleTextStart;
	public UILabel timeText;
	public GameObject playButton;
	public GameObject playDialogPrefab;
	public GameObject waitDialogPrefab;
	public GameObject rewardDialogPrefab;
	public GameObject maxRewardDialogPrefab;
	public GameObject summaryDialogPrefab;
	public GameObject inputBlocker;
	
	/// <summary>
	/// Saved so that OnTutorial can restore it.
	/// </summary>
	private int _originalPanelDepth;
	private UIPanel _panel;
	/// <summary>
	/// Makes the coroutine and the pending reward start only once per activation; Deactivate clears
	/// it.
	/// </summary>
	private bool _activated;
	/// <summary>
	/// At most one play or wait dialog at a time; NotifyEventDialogDone clears it and Deactivate
	/// destroys it.
	/// </summary>
	private EventIntroDialog _introDialog;
	/// <summary>
	/// Static, so NotifyWonTodaysPuzzle can set it without an instance.
	/// </summary>
	private static bool _wonTodaysPuzzle = false;

	/// <summary>
	/// True while a reward dialog is open; it blocks a second reward dialog and defers the summary.
	/// </summary>
	private bool _showingRewards = false;
	private bool _waitingToShowSummary = false;
	private int _waitingToShowSummaryWinCount = 0;
	/// <summary>
	/// Kept so that NotifyRewardDialogDone can still chain the max reward once there is no current
	/// event.
	/// </summary>
	private EventData _completedEvent;

	public int tutorialPanelDepth = 10;

	private void Awake()
	{
		EventManager eventManager = SharedManagers.eventManager;
		eventManager.OnEventAvailable += OnEventAvailable;
		eventManager.OnEventComplete += OnEventComplete;
		MetaMapManager.instance.uiController.OnUIBlockUpdated += OnUIBlockUpdated;

		_panel = GetComponent<UIPanel>();
		_originalPanelDepth = _panel.depth;

		if (eventManager.IsEventAvailable())
		{
			Activate();
		}
		else
		{
			Deactivate();
		}
	}

	private void OnUIBlockUpdated(bool blockActive)
	{
		inputBlocker.SetActive(blockActive);
	}
	
	private void OnDestroy()
	{
		EventManager eventManager = SharedManagers.eventManager;
		eventManager.OnEventAvailable -= OnEventAvailable;
		eventManager.OnEventComplete -= OnEventComplete;
		// Unsubscribes only if the manager and its controller still exist.
		if (MetaMapManager.instance != null && MetaMapManager.instance.uiController != null)
			MetaMapManager.instance.uiController.OnUIBlockUpdated -= OnUIBlockUpdated;
	}

	private void OnEventAvailable(EventData eventData)
	{
		Activate();
	}

	/// <summary>
	/// Counts the completed puzzles for the summary, e.g. 3 of 5 gives a win count of 3.
	/// </summary>
	private void OnEventComplete(EventData eventData)
	{
		_completedEvent = eventData;
		
		// The event just completed, disable the HUD icon.
		Deactivate();

		// Spawn the EventSummaryDialog
		int puzzleCount = eventData.puzzles.Count;
		int winCount = 0;
		for (int i = 0; i < puzzleCount; i++)
		{
			if (eventData.puzzles[i].IsCompleted())
			{
				winCount++;
			}
		}

		SpawnSummaryDialog(winCount);
	}

	private void Activate()
	{
		EventData eventData = SharedManagers.eventManager.GetCurrentEvent();
		if (eventData == null)
		{
			return;
		}

		// Activated before StartCoroutine, which cannot run on an inactive object.
		gameObject.SetActive(true);

		if (!_activated)
		{
			_activated = true;
			
			if (_wonTodaysPuzzle)
			{
				_wonTodaysPuzzle = false;
				// Passing null makes SpawnRewardDialog look up the current event.
				SpawnRewardDialog(rewardDialogPrefab, null);
			}

			StartCoroutine(UpdateCoroutine());
		}
	}
	
	private void Deactivate()
	{
		_activated = false;
		// A pending win flag is dropped here, so it will not show on a later activation.
		_wonTodaysPuzzle = false;
		StopAllCoroutines();
		gameObject.SetActive(false);
		
		if (_introDialog != null)
		{
			Destroy(_introDialog.gameObject);
			_introDialog = null;
		}
	}

	private IEnumerator UpdateCoroutine()
	{
		EventManager eventManager = SharedManagers.eventManager;
		
		while (true)
		{
			// Deactivate stops all coroutines, and break ends this loop as well.
			if (!eventManager.IsEventAvailable() || eventManager.GetCurrentEvent().IsCompleted())
			{
				Deactivate();
				break;
			}

			if (eventManager.IsEventActive())
			{
				// The event play period is active.

				string timeUntilNextEvent = GetTimeUntilNextEventString();

				if (eventManager.HasCompletedTodaysPuzzle())
				{
					// We won the event today
					playButton.SetActive(false);
					timeText.gameObject.SetActive(true);
					timeText.text = timeUntilNextEvent;
					titleTextStart.gameObject.SetActive(false);
				}
				else
				{
					// The event is active but we haven't won today
					playButton.SetActive(true);
					timeText.gameObject.SetActive(false);
					titleTextStart.gameObject.SetActive(true);
					titleTextStart.text = SharedManagers.localizationManager.GetLocalizedString(TitleTextStartID);
				}

				if (_introDialog != null)
				{
					_introDialog.OnTimerUpdate(timeUntilNextEvent);
				}
			}
			else
			{
				// The event is not active, show the start time
				timeText.gameObject.SetActive(false);
				titleTextStart.gameObject.SetActive(true);
				titleTextStart.text = SharedManagers.localizationManager.GetLocalizedString(TitleTextStartID);
				playButton.SetActive(true);
			}

			// Ticks once a second, the timer label's resolution.
			yield return new WaitForSeconds(1f);
		}
	}

	/// <summary>
	/// Gives the time left until the next local midnight. The TimeSpan is rebuilt from hours,
	/// minutes and seconds only, which drops the fraction: at 21:30:15.400 the difference
	/// 2:29:44.600 becomes "02:29:44".
	/// </summary>
	public string GetTimeUntilNextEventString()
	{
		DateTime tomorrow = DateTime.Now.AddDays(1d);
		DateTime tomorrowMidnight = new DateTime(tomorrow.Year, tomorrow.Month, tomorrow.Day);
		TimeSpan timeDifference = tomorrowMidnight - DateTime.Now;
		TimeSpan realTimeDifference = new TimeSpan(timeDifference.Hours, timeDifference.Minutes, timeDifference.Seconds);
		
		return realTimeDifference.ToString();
	}

	public void OnClick()
	{
		EventManager eventManager = SharedManagers.eventManager;
		if (!eventManager.IsEventAvailable())
		{
			// The event is no longer active, disable the icon.
			Deactivate();
			return;
		}

		// Records participation on every click while the event is available.
		PersistedDataManager.instance.ParticipatedEvents(true);
		// Before the event is active, or until today's puzzle is won, this activates the event and
		// opens the play dialog; otherwise it opens the wait dialog as non-intro.
		if (!eventManager.IsEventActive() || !eventManager.HasCompletedTodaysPuzzle())
		{
			eventManager.ActivateEvent();
			SpawnEventDialog(playDialogPrefab);
		}
		else
		{
			SpawnEventDialog(waitDialogPrefab, false);
		}

		MetaMapManager.instance.DeleteTutorialDlg(true);
	}
	
	/// <summary>
	/// Does nothing if a dialog is already open; the new dialog's timer starts from timeText's
	/// current text.
	/// </summary>
	private void SpawnEventDialog(GameObject prefab, bool intro = true)
	{
		if (_introDialog != null)
		{
			return;
		}
		GameObject dialog = Instantiate(prefab) as GameObject;
		_introDialog = dialog.GetComponent<EventIntroDialog>();
		_introDialog.OnTimerUpdate(timeText.text);
        _introDialog.isIntro = intro;
    }
	
	public void NotifyEventDialogDone()
	{
		_introDialog = null;
	}

	public static void NotifyWonTodaysPuzzle()
	{
		_wonTodaysPuzzle = true;
	}
	
	/// <summary>
	/// The prefab may carry a max-reward or a reward component, and each takes the boost of the
	/// first content item. With no event, it acts as if the max reward had finished, so a deferred
	/// summary can still appear.
	/// </summary>
	private void SpawnRewardDialog(GameObject prefab, EventData currentEvent)
	{
		if (_showingRewards)
		{
			return;
		}
		_showingRewards = true;

		if (currentEvent == null)
		{
			currentEvent = SharedManagers.eventManager.GetCurrentEvent();
		}

		if (currentEvent == null)
		{
			// The event has already ended.
			NotifyMaxRewardDialogDone();
			return;
		}

		GameObject dialog = Instantiate(prefab) as GameObject;

		EventMaxRewardDialog maxRewardDialog = dialog.GetComponent<EventMaxRewardDialog>();
		if (maxRewardDialog != null)
		{
			maxRewardDialog.SetBoostType(currentEvent.maxRewardContents[0].GetItemAsBoost());
		}

		EventRewardDialog rewardDialog = dialog.GetComponent<EventRewardDialog>();
		if (rewardDialog != null)
		{
			EventPuzzleData puzzle = currentEvent.GetTodaysPuzzle();
			rewardDialog.SetBoostType(puzzle.rewardContents[0].GetItemAsBoost());
		}
	}

	/// <summary>
	/// Chains the next step: the max reward if it applies, then any deferred summary, and otherwise
	/// the wait dialog. _completedEvent is used once as a fallback and then cleared.
	/// </summary>
	public void NotifyRewardDialogDone()
	{
		_showingRewards = false;

		EventManager eventManager = SharedManagers.eventManager;
		EventData eventData = eventManager.GetCurrentEvent();
		if (eventData == null)
		{
			eventData = _completedEvent;
			_completedEvent = null;
		}
		if (eventData != null)
		{
			if (eventData.ShouldApplyMaxReward())
			{
				// Give the player the boost if they don't have 3 stars
				SpawnRewardDialog(maxRewardDialogPrefab, eventData);
			}
			else if (_waitingToShowSummary)
			{
				SpawnSummaryDialog(_waitingToShowSummaryWinCount);
			}
			else
			{
				// They've already received the boost or they got all 3 stars.
				// Just spawn the wait dialog in case they weren't showing it.
				SpawnEventDialog(waitDialogPrefab, false);
			}
		}
	}

	public void NotifyMaxRewardDialogDone()
	{
		_showingRewards = false;

		if (_waitingToShowSummary)
		{
			SpawnSummaryDialog(_waitingToShowSummaryWinCount);
		}
	}

	private void SpawnSummaryDialog(int winCount)
	{
		// Only the latest win count is kept while waiting.
		if (_showingRewards)
		{
			_waitingToShowSummary = true;
			_waitingToShowSummaryWinCount = winCount;
			return;
		}
		_waitingToShowSummary = false;

		GameObject dialog = Instantiate(summaryDialogPrefab) as GameObject;
		EventSummaryDialog summaryDialog = dialog.GetComponent<EventSummaryDialog>();
		summaryDialog.SetWinCount(winCount);
	}

	public void OnTutorial(bool tutorialActive)
    {
        // tutorialPanelDepth (10 by default) raises the icon during a tutorial; the depth saved in
        // Awake is restored afterwards.
        _panel.depth = tutorialActive ? tutorialPanelDepth : _originalPanelDepth;
    }
}
