using System.Collections.Generic;

/// <summary>
/// Drop the things into the bucket to complete the objective; inactive in levels without things to
/// drop (numberOfThingsRequired 0).
/// </summary>
public class DropTheThingObjective : LevelObjective {
	private const string DescriptionStringKey = "ObjectiveDescriptionDropTheThing";
	private const string RemainingSingleStringKey = "ObjectiveRemainingSingleDropTheThing";
	private const string RemainingPluralStringKey = "ObjectiveRemainingPluralDropTheThing";

	public int numberOfThingsRequired;

	#region LevelObjective Implementation

	public override int GetGoalValue() {
		return numberOfThingsRequired;
	}

	public override string GetDescription() {
		var localizedDescVars = new Dictionary<string, string> {
			{ "{COUNT}", GetGoalValue().ToString() }
		};
		return SharedManagers.localizationManager.GetLocalizedString(DescriptionStringKey, localizedDescVars);
	}

	public override string GetProgressRemainingText() {
		int remainingCount = GetGoalValue() - GetCurrentValue();
		if (remainingCount == 1) {
			return SharedManagers.localizationManager.GetLocalizedString(RemainingSingleStringKey, null);
		}
		var localizedVars = new Dictionary<string, string> {
			{ "{COUNT}", remainingCount.ToString() }
		};
		return SharedManagers.localizationManager.GetLocalizedString(RemainingPluralStringKey, localizedVars);
	}

	#endregion LevelObjective Implementation
}
