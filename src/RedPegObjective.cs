/*
 * Tracks red pegs hit against a goal: Awake may cap the level's red peg count from tunables, Start
 * subscribes to peg touches and builds the description, and each Red peg touch adds one to the
 * current value. HighlightObjective pulses the pegs in pegManager.redPegsAndBricks from top to
 * bottom.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Destroy all the red pegs to complete the objective
/// </summary>
public class RedPegObjective : LevelObjective
{
	private const string DescriptionStringKey = "ObjectiveDescriptionOrangePegs";

	#region Public Serialized Fields
	public GameObject highlightEffectPrefab;
	#endregion Public Serialized Fields

	#region Private Data
	private string _localizedDesc;
	#endregion Private Data

	#region Unity Methods
	// Limit objective count based on design tunables, if enabled.
	private void Awake()
	{
		if (GameDataTunables.IsGameDataTunablesEnabled())
		{
			// The cap is looked up by the level's descriptive name and, when present, overwrites
			// pegManager.redPegsCount, which GetGoalValue falls back on.
			int? levelObjectiveCap;
			GameDataTunables.GetLevelRegPegObjective(Managers.boardManager.levelDescriptiveName, out levelObjectiveCap);

			if (levelObjectiveCap.HasValue)
			{
				if (levelObjectiveCap.HasValue)
				{
					Managers.pegManager.redPegsCount = levelObjectiveCap.Value;
				}
			}
		}
	}

	private void Start()
	{
		// Subscribe
		Managers.pegManager.OnPegTouched += OnPegTouched;

		// The goal count is baked into the description once here; a later change to the goal does
		// not update GetDescription.
		var localizedDescVars = new Dictionary<string, string> {
			{ "{COUNT}", GetGoalValue().ToString() }
		};
		_localizedDesc = SharedManagers.localizationManager.GetLocalizedString(DescriptionStringKey, localizedDescVars);
	}

	#endregion Unity Methods

	#region Public Methods

	override public void HighlightObjective()
	{
		ShadeLevelForObjectiveHighlight();

		float delay = 0;

		// Sorts the shared pegManager list in place, so it stays highest-first for any other
		// reader afterwards.
		Managers.pegManager.redPegsAndBricks.Sort(ComparePegsByHeight);

		for (int i = 0; i < Managers.pegManager.redPegsAndBricks.Count; ++i)
		{
			Peg peg = Managers.pegManager.redPegsAndBricks[i];
			// Start the objective completion sequence
			this.InvokeAsync(delay, () =>
			{
				// Create magic spell effect.
				if (highlightEffectPrefab != null)
				{
					Managers.effectManager.PlayParticleEffect(highlightEffectPrefab, peg.transform.position, null, peg.gameObject.transform, null, -1f);
				}

				// Spawn a pulse around the peg
				peg.SpawnPulse(false);
			});

			// Spreads the pegs evenly across highlightLength: with 2 seconds and 4 pegs they fire
			// at 0, 0.5, 1 and 1.5 seconds.
			delay += this.highlightLength / Managers.pegManager.redPegsAndBricks.Count;
		}
	}

	static private int ComparePegsByHeight(Peg p1, Peg p2)
	{
		return p2.transform.position.y.CompareTo(p1.transform.position.y);
	}

	#endregion Public Methods

	#region Private Methods

	private void OnPegTouched(Peg peg, PhysShape toucher)
	{
		if (peg.type == Peg.Type.Red)
		{
			ModifyCurrentValue(1);
		}
	}
	#endregion Private Methods

	#region LevelObjective Implementation

	public override bool IsActive()
	{
		return false;
	}

	public override int GetGoalValue()
	{
		// While the actual initial count is 0 the goal is redPegsCount, possibly capped in Awake.
		if (Managers.pegManager.actualInitialRedPegsCount == 0)
		{
			return Managers.pegManager.redPegsCount;
		}
		else
		{
			return Managers.pegManager.actualInitialRedPegsCount;
		}
	}

	public override string GetDescription()
	{
		return _localizedDesc;
	}

	public override string GetProgressRemainingText()
	{
		int remainingCount = GetGoalValue() - GetCurrentValue();
		// Exactly one left takes the singular text; any other count, zero included, uses the
		// plural text with {COUNT} filled in.
		if (remainingCount == 1)
		{
			return SharedManagers.localizationManager.GetLocalizedString("ObjectiveRemainingSingleOrangePegs", null);
		}
		else
		{
			var localizedVars = new Dictionary<string, string> {
				{ "{COUNT}", remainingCount.ToString() }
			};
			return SharedManagers.localizationManager.GetLocalizedString("ObjectiveRemainingPluralOrangePegs", localizedVars);
		}
	}

	#endregion LevelObjective Implementation
}
