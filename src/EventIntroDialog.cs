/*
 * Builds the event progress dialog from the current event. It shows the grand-prize boost icon,
 * one state marker per puzzle slot, and a grand-prize progress icon and text driven by the number
 * of won puzzles. Either a play button or a wait text is shown, chosen by isIntro. Start reads
 * everything once, OnTimerUpdate refreshes the countdown, and OnClose undoes the forced lives
 * display and notifies the metamap event icon.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class EventIntroDialog : MonoBehaviour
{
	private const string GrandPrizeDescriptionID = "EventIntroDialogGrandPrizeDescription";
	private const string WinsReplacement = "{WINS}";
	private const string RequiredReplacement = "{REQUIRED}";

	public UILabel timeText;
	public EventIntroProgressIcon[] progressIcons;
	public UISprite grandPrizeIcon;
	public UILabel grandPrizeText;
	public GrandPriceProgressIcons[] grandPrizeIcons;
	public GameObject playButton;
	public GameObject waitText;
	[HideInInspector]
	public bool isIntro = true;

	private void Start()
	{
		// Expects an available event with at least one max-reward item; the first item picks the
		// boost whose icon and grand-prize set are shown.
		EventData currentEvent = SharedManagers.eventManager.GetCurrentEvent();
		Boost.BoostType boostType = currentEvent.maxRewardContents[0].GetItemAsBoost();
		Boost boost = SharedManagers.boostManager.boosts[(int) boostType];
		if (grandPrizeIcon != null)
		{
			grandPrizeIcon.atlas = boost.iconSpriteAtlas;
			if (!String.IsNullOrEmpty(boost.largeIconSpriteName))
			{
				grandPrizeIcon.spriteName = boost.largeIconSpriteName;
			}
			else
			{
				grandPrizeIcon.spriteName = boost.iconSpriteName;
			}
		}

		PersistedDataManager persistedData = PersistedDataManager.instance;
		int numIcons = progressIcons.Length;
		int numPuzzles = currentEvent.puzzles.Count;
		int todaysPuzzleIndex = currentEvent.GetTodaysPuzzleIndex();
		int numWins = 0;
		// A slot counts as won when its scene has a positive best score, whatever day it was
		// played. Otherwise it shows as lost before today, as today, or incomplete after today.
		// With today's index at -1, no slot is lost or today. Slots beyond the puzzle count show
		// no state.
		for (int i = 0; i < numIcons; ++i)
		{
			EventIntroProgressIcon icon = progressIcons[i];
			bool showIncomplete = false;
			bool showWin = false;
			bool showLoss = false;
			bool showToday = false;
			if (i < numPuzzles)
			{
				EventPuzzleData puzzle = currentEvent.puzzles[i];

				if (persistedData.GetLevelMaxScore(puzzle.scene) > 0)
				{
					showWin = true;
					++numWins;
				}
				else if (i < todaysPuzzleIndex)
				{
					showLoss = true;
				}
				else if (i == todaysPuzzleIndex)
				{
					showToday = true;
				}
				else
				{
					showIncomplete = true;
				}
			}
			icon.incomplete.SetActive(showIncomplete);
			icon.win.SetActive(showWin);
			icon.loss.SetActive(showLoss);
			if (icon.today != null)
			{
				icon.today.SetActive(showToday);
			}
		}

		if (grandPrizeIcons != null && grandPrizeIcons.Length > 0)
		{
			int activeTypeIndex = -1;
			for (int typeIndex = 0; typeIndex < grandPrizeIcons.Length; typeIndex++)
			{
				// Only the first entry matching the boost type is shown; all others, including
				// later duplicates, are hidden.
				if (grandPrizeIcons[typeIndex].type == boostType && activeTypeIndex < 0)
				{
					activeTypeIndex = typeIndex;
					grandPrizeIcons[typeIndex].container.SetActive(true);
				}
				else
				{
					grandPrizeIcons[typeIndex].container.SetActive(false);
				}
			}

			if (activeTypeIndex < 0)
			{
				Debug.LogError("Grand Prize Icon is missing!!!");
			}
			else
			{
				GameObject[] activeIcons = grandPrizeIcons[activeTypeIndex].icons;
				if (activeIcons != null && activeIcons.Length > 0)
				{
					int length = activeIcons.Length;
					for (int idx = 0; idx < length; idx++)
					{
						activeIcons[idx].SetActive(false);
					}

					// The icon at index numWins is shown, clamped to the last one: with 4 icons
					// and 6 wins, index 3 appears.
					if (numWins < length)
					{
						activeIcons[numWins].SetActive(true);
					}
					else
					{
						activeIcons[length - 1].SetActive(true);
					}
				}
			}
		}

		if (grandPrizeText != null)
		{
			Dictionary<string, string> subs = new Dictionary<string, string>();
			string neededPuzzlesString;
			// Wins are capped at the requirement, so 5 wins with 3 required reads as 3 of 3.
			if (numWins < currentEvent.puzzlesNeededForMaxReward)
			{
				neededPuzzlesString = numWins.ToString();
			}
			else
			{
				neededPuzzlesString = currentEvent.puzzlesNeededForMaxReward.ToString();
			}
			subs.Add(WinsReplacement, neededPuzzlesString);
			subs.Add(RequiredReplacement, currentEvent.puzzlesNeededForMaxReward.ToString());
			grandPrizeText.text = SharedManagers.localizationManager.GetLocalizedString(GrandPrizeDescriptionID, subs);
		}

		timeText.text = MetaMapManager.instance.uiController.eventIcon.GetTimeUntilNextEventString();

		if (playButton != null)
		{
			if (isIntro)
			{
				playButton.SetActive(true);
			}
			else
			{
				playButton.SetActive(false);
			}
		}
		if (waitText != null)
		{
			if (isIntro)
			{
				waitText.SetActive(false);
			}
			else
			{
				waitText.SetActive(true);
			}
		}

		// This is undone by ForceShowLives(false) in OnClose.
		MetaMapManager.instance.uiController.ForceShowLives(true);
	}

	public void OnClose()
	{
		MetaMapManager.instance.uiController.eventIcon.NotifyEventDialogDone();
		MetaMapManager.instance.uiController.ForceShowLives(false);
		Destroy(gameObject);
	}

	public void OnPlayButtonClick()
	{
		// Starting the puzzle needs a life; without one, the life bank dialog opens with this
		// dialog named as the source.
		if (PersistedDataManager.instance.GetLifeCount() > 0)
		{
			SharedManagers.eventManager.LoadTodaysPuzzle();
		}
		else
		{
			MetaMapManager.instance.uiController.ShowLifeBankDialog("EVENT_INTRO_DIALOG");
		}
		
	}

	public void OnTimerUpdate(string timerText)
	{
		timeText.text = timerText;
	}
}

/// <summary>
/// One set of grand-prize visuals per boost type; the icons are indexed by win count.
/// </summary>
[Serializable]
public class GrandPriceProgressIcons
{
	public Boost.BoostType type;
	public GameObject container;
	public GameObject[] icons;
}

/// <summary>
/// The four state objects of one puzzle slot; today may be left unassigned.
/// </summary>
[Serializable]
public class EventIntroProgressIcon
{
	public GameObject incomplete;
	public GameObject win;
	public GameObject loss;
	public GameObject today;
}
