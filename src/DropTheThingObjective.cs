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
		return GetCountDescription(DescriptionStringKey);
	}

	public override string GetProgressRemainingText() {
		return GetCountRemainingText(RemainingSingleStringKey, RemainingPluralStringKey);
	}

	#endregion LevelObjective Implementation
}
