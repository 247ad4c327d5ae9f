/*
 * Displays today's challenges, a countdown to the daily reset and the prize progress, and keeps
 * them current. Start builds the view and subscribes UpdateChallenges to challenge progress and
 * spin events, OnDestroy removes both subscriptions, and Update rewrites the countdown text every
 * frame. Rows are bound to challenges by position, and the spin button is enabled only while spins
 * remain. A spin click disables the button, and it stays off until an update event or
 * UpdateSpinButtonState re-reads the spin count.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class DailyChallengeDialog : MonoBehaviour
{
	[System.NonSerialized]
	public string telemetryLocation;
	
	public UILabel timeRemaining;
	public UILabel prizeProgressDescription;
	public UILabel prizeProgressCounter;
	public UIButton spinButton;
	public UIProgressBar prizeProgressBar;

	public List<ChallengeRow> rows;

	private int _rowCount;
	private Dictionary<string, string> _timeReplacements;
	
	#region Unity
	private void Start()
	{
		_timeReplacements = new Dictionary<string, string>();
		UpdateChallenges();

		SharedManagers.challengeManager.OnChallengeProgressUpdated += UpdateChallenges;
		SharedManagers.challengeManager.OnChallengeSpin += UpdateChallenges;
	}

	private void OnDestroy()
	{
		SharedManagers.challengeManager.OnChallengeProgressUpdated -= UpdateChallenges;
		SharedManagers.challengeManager.OnChallengeSpin -= UpdateChallenges;
	}
	
	private void Update()
	{
		TimeSpan tillMidnight = SharedManagers.challengeManager.GetTimeUntilReset();
		
		// Only the hours, minutes and seconds components are shown, zero padded, e.g. 1 h 5 min 9
		// s gives "01:05:09"; a day component would not appear.
		_timeReplacements["{TIME}"] = string.Format("{0:D2}:{1:D2}:{2:D2}", tillMidnight.Hours, tillMidnight.Minutes, tillMidnight.Seconds);
		timeRemaining.text = SharedManagers.localizationManager.GetLocalizedString("ChallengeDialogTime", _timeReplacements);
	}
	#endregion

	#region Public
	public void OnSpinButtonClicked()
	{
		int spinsRemaining = SharedManagers.challengeManager.GetSpinsRemaining();
		if (spinsRemaining > 0)
		{
			spinButton.isEnabled = false;	// Disable until we have a new state.
			SharedManagers.challengeManager.ShowLootSpinner();
		}
	}

	public void OnCloseButtonClicked()
	{
		PDebug.LogColor("red", "click");
		MetricsManager.SendPELBERIXCustomEvents(
			"2657", 
			telemetryLocation, 
			"close", 
			string.Empty, 
			SharedManagers.challengeManager.GetSpinsRemaining().ToString(), 
			string.Empty, 
			string.Empty, 
			false);
		
		Destroy(gameObject);
	}
	#endregion
	
	#region Private
	private void UpdateChallenges()
	{
		_rowCount = rows.Count;
		List<ChallengeDefinition> todaysChallenges = SharedManagers.challengeManager.todaysChallenges;
		int challengeCount = todaysChallenges.Count;

		int completedChallenges = 0;
		// Rows beyond today's challenge count are hidden; challenges beyond the row count get no
		// row but still count toward challengeCount.
		for (int i = 0; i < _rowCount; ++i)
		{
			if (i < challengeCount)
			{
				ChallengeDefinition challengeDefinition = todaysChallenges[i];
				rows[i].Configure(challengeDefinition, this);

				int progress = ChallengeManager.GetProgressForChallenge(challengeDefinition);
				// A challenge counts as completed once its progress reaches the required amount.
				if (progress >= challengeDefinition.amount)
				{
					++completedChallenges;
				}
			}
			else
			{
				rows[i].gameObject.SetActive(false);
			}
		}

		prizeProgressBar.numberOfSteps = challengeCount;
		// e.g. 3 of 6 challenges completed gives a value of 0.5 and the counter "3/6".
		prizeProgressBar.value = (float)completedChallenges / (float)challengeCount; // Set value after steps.
		prizeProgressCounter.text = completedChallenges + "/" + challengeCount;

		LocalizationManager localizationManager = SharedManagers.localizationManager;
		int spinsRemaining = SharedManagers.challengeManager.GetSpinsRemaining();

		spinButton.isEnabled = spinsRemaining > 0;
		// With no spin left the text counts toward the next threshold of 4, then 6 completions: 2
		// done gives {COUNT} = 2, 3 or 5 done gives the single message, 6 or more gives the
		// finished text; with spins left it reports the prize as ready.
		if (spinsRemaining == 0)
		{
			if (completedChallenges < 6)
			{
				int numberLeft = 0;
				if (completedChallenges < 4)
				{
					numberLeft = 4 - completedChallenges;
				}
				else
				{
					numberLeft = 6 - completedChallenges;
				}

				if (numberLeft == 1)
				{
					prizeProgressDescription.text = localizationManager.GetLocalizedString("ChallengeDialogPrizeProgressSingle");	
				}
				else
				{
					Dictionary<string, string> replacements = new Dictionary<string, string>();
					replacements["{COUNT}"] = numberLeft.ToString();
					prizeProgressDescription.text = localizationManager.GetLocalizedString("ChallengeDialogPrizeProgress", replacements);
				}
			}
			else
			{
				prizeProgressDescription.text = localizationManager.GetLocalizedString("ChallengeDialogPrizeFinished");					
			}
		}
		else
		{
			prizeProgressDescription.text = localizationManager.GetLocalizedString("ChallengeDialogPrizeReady");	
		}
	}
	#endregion

	#region Public
	public void UpdateSpinButtonState()
	{
		spinButton.isEnabled = true;
		int spinsRemaining = SharedManagers.challengeManager.GetSpinsRemaining();
		spinButton.isEnabled = spinsRemaining > 0;
	}

	public void Close()
	{
		Destroy(gameObject);
	}
	#endregion
}
