/*
 * Counts style shots of the listed types toward numberOfShotsRequired and fails the level once the
 * goal can no longer be reached. Awake applies any tunable cap and turns shotTypes into check
 * flags, Start subscribes to style shots and crumble completion, and OnCrumbleComplete runs the
 * feasibility checks. shotTypes needs at least one entry, since the description and progress text
 * name shotTypes[0].
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class StyleShotObjective : LevelObjective
{
	private const string DescriptionStringKey = "ObjectiveDescriptionStyleShot";

	#region Serialized Fields

	public StyleShotsManager.StyleShot[] shotTypes;
	public int numberOfShotsRequired;
	public bool failWhenNoColoredPegs;

	#endregion Serialized Fields

	#region Private Data

	bool _failWhenLongShotNotPossible = false;
	bool _failWhenNotEnoughExtremeSlidesPossible = false;
	bool _failWhenNotEnoughMegaExtremeSlidesPossible = false;
	private string _localizedDesc;

	#endregion Private Data

	#region Unity Methods

	// Limit objective count based on design tunables, if enabled.
	private void Awake()
	{
		if (GameDataTunables.IsGameDataTunablesEnabled())
		{
			// A tunable cap replaces the required count only when the inspector value is positive,
			// so an objective set to 0 stays at 0.
			if (this.numberOfShotsRequired > 0)
			{
				int? levelObjectiveCap;
				GameDataTunables.GetLevelStyleShotObjective(Managers.boardManager.levelDescriptiveName, out levelObjectiveCap);

				if (levelObjectiveCap.HasValue)
				{
					if (levelObjectiveCap.HasValue)
					{
						this.numberOfShotsRequired = levelObjectiveCap.Value;
					}
				}
			}
		}

		// Each flag enables one impossibility check in OnCrumbleComplete; a type listed twice just
		// sets its flag again.
		for (int i = 0; i < shotTypes.Length; ++i)
		{
			if (shotTypes[i] == StyleShotsManager.StyleShot.LongShot)
			{
				_failWhenLongShotNotPossible = true;
			}
			else if (shotTypes[i] == StyleShotsManager.StyleShot.ExtremeSlide)
			{
				_failWhenNotEnoughExtremeSlidesPossible = true;
			}
			else if (shotTypes[i] == StyleShotsManager.StyleShot.MegaExtremeSlide)
			{
				_failWhenNotEnoughMegaExtremeSlidesPossible = true;
			}
		}
	}

	private void Start()
	{
		// Check for StyleShots in flight.
		Managers.styleShotsManager.OnStyleShot += OnStyleShot;

		var localizedDescVars = new Dictionary<string, string> {
			{ "{COUNT}", GetGoalValue().ToString() }
		};
		// Wording here follows the required count, while GetProgressRemainingText follows the
		// count still remaining.
		bool plural = numberOfShotsRequired > 1;
		string styleShotName = Managers.styleShotsManager.GetStyleShotName(shotTypes[0], plural);
		localizedDescVars.Add("{SHOT_NAME}", styleShotName);
		_localizedDesc = SharedManagers.localizationManager.GetLocalizedString(DescriptionStringKey, localizedDescVars);

		Managers.pegManager.OnCrumbleComplete += OnCrumbleComplete;
	}

	private void OnCrumbleComplete()
	{
		if (!IsSatisfied())
		{
			PegManager pm = Managers.pegManager;
			StyleShotsManager ssm = Managers.styleShotsManager;

			// With failWhenNoColoredPegs, the level fails once no red or green pegs or bricks
			// remain.
			if (failWhenNoColoredPegs && pm.redPegsAndBricks.Count < 1 && pm.greenPegsAndBricks.Count < 1)
			{
				Managers.boardManager.FinishLevel(false, "objective_impossible");
				return;
			}
			else if (_failWhenLongShotNotPossible)
			{
				// Calculate how many shots remaining could be long shots.
				// Subtract everything except grey pegs from total count.
				int remainingTotalInactivePegsCount = Math.Max(0, pm.allPegsAndBricks.Count - pm.redPegsAndBricks.Count - pm.greenPegsAndBricks.Count - pm.purplePegsCount);
				// Active pegs are the red, green and purple ones: with 50 pegs, 10 red, 2 green
				// and 1 purple, inactive is 37 and active 13, so needing 13 or more further shots
				// fails the level.
				int activePegsCount = pm.allPegsAndBricks.Count - remainingTotalInactivePegsCount;

				int remainingShotsCount = numberOfShotsRequired - GetCurrentValue();
				if (activePegsCount <= remainingShotsCount)
				{
					Managers.boardManager.FinishLevel(false, "objective_impossible");
					return;
				}
			}

			// These slide checks run even after the long shot check passes; through else if, only
			// the extreme check runs when both slide flags are set.
			if (pm.HasSlideGroups())	// Remaining checks require slide group boards.
			{
				if (_failWhenNotEnoughExtremeSlidesPossible)
				{
					// Fails when fewer slides of extremeSlidePegCount pegs are still possible than
					// shots still needed.
					int numSlidesPossible = pm.GetNumSlidesPossible(ssm.extremeSlidePegCount);
					int remainingShotsCount = numberOfShotsRequired - GetCurrentValue();
					if (numSlidesPossible < remainingShotsCount)
					{
						Managers.boardManager.FinishLevel(false, "objective_impossible");
					}
				}
				else if (_failWhenNotEnoughMegaExtremeSlidesPossible)
				{
					int numSlidesPossible = pm.GetNumSlidesPossible(ssm.megaExtremeSlidePegCount);
					int remainingShotsCount = numberOfShotsRequired - GetCurrentValue();
					if (numSlidesPossible < remainingShotsCount)
					{
						Managers.boardManager.FinishLevel(false, "objective_impossible");
					}
				}
			}
		}
	}

	#endregion Unity Methods

	#region Public Methods

	/// <summary>
	/// Linear scan; true when shotType appears anywhere in shotTypes.
	/// </summary>
	public bool IsTrackingStyleShot(StyleShotsManager.StyleShot shotType)
	{
		bool isTracking = false;
		for (int i = 0; i < shotTypes.Length; ++i)
		{
			if (shotType == shotTypes[i])
			{
				isTracking = true;
				break;
			}
		}

		return isTracking;
	}

	void OnStyleShot(StyleShotsManager.StyleShot shotType)
	{
		if (IsTrackingStyleShot(shotType))
		{
			// Any tracked type adds one, so several listed types are met by any mix of them.
			ModifyCurrentValue(1);
		}
	}
	#endregion Public Methods

	#region LevelObjective Implementation

	public override int GetGoalValue()
	{
		return numberOfShotsRequired;
	}

	public override string GetDescription()
	{
		return _localizedDesc;
	}

	public override string GetProgressRemainingText()
	{
		// The shot name is singular unless more than one shot remains, so 1, 0 or a negative count
		// all use the singular form.
		int remainingCount = numberOfShotsRequired - GetCurrentValue();
		var localizedVars = new Dictionary<string, string> {
			{ "{SHOT_NAME}", Managers.styleShotsManager.GetStyleShotName(shotTypes[0], (remainingCount > 1))},
			{ "{COUNT}", remainingCount.ToString() }
		};
		return SharedManagers.localizationManager.GetLocalizedString("ObjectiveRemainingStyleShot", localizedVars);
	}

	#endregion LevelObjective Implementation
}
