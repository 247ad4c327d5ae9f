using System.Collections.Generic;

/// <summary>
/// Hatch the eggs to complete the objective. The eggs register themselves; an egg that drops off the
/// board is caught by an active egg net, or else kept aside and reported to the board as a loss
/// (the egg net bought at the point of loss puts the dropped eggs back).
/// </summary>
public class EggHatcherObjective : LevelObjective {
	private const string DescriptionStringKey = "ObjectiveDescriptionEggs";
	private const string RemainingSingleStringKey = "ObjectiveRemainingSingleEggs";
	private const string RemainingPluralStringKey = "ObjectiveRemainingPluralEggs";

	// Eggs to hatch; 0 means every egg on the board.
	public int numberOfEggsRequired;

	private List<EggHatcher> _eggs = new List<EggHatcher>();
	private List<EggHatcher> _droppedEggs = new List<EggHatcher>();

	public void RegisterEgg(EggHatcher egg) {
		if (!_eggs.Contains(egg)) {
			_eggs.Add(egg);
		}
	}

	public void EggHatched(EggHatcher egg) {
		ModifyCurrentValue(1);
	}

	public void EggDropped(EggHatcher egg) {
		EggNet eggNet = (EggNet)SharedManagers.boostManager.boosts[(int)Boost.BoostType.EggNet];
		if (eggNet.IsActivated()) {
			eggNet.RescueEgg(egg);
			return;
		}

		if (!_droppedEggs.Contains(egg)) {
			_droppedEggs.Add(egg);
			egg.Drop();
			Managers.boardManager.DroppedEgg();
		}
	}

	public List<EggHatcher> GetRemainingEggs() {
		List<EggHatcher> remaining = new List<EggHatcher>();
		for (int i = 0; i < _eggs.Count; i++) {
			EggHatcher egg = _eggs[i];
			if (egg != null && !egg.Hatched && !egg.Dropped) {
				remaining.Add(egg);
			}
		}
		return remaining;
	}

	/// <summary>
	/// Puts the dropped eggs back on the board through the egg net.
	/// </summary>
	public void RestoreDroppedEggs() {
		EggNet eggNet = (EggNet)SharedManagers.boostManager.boosts[(int)Boost.BoostType.EggNet];
		for (int i = 0; i < _droppedEggs.Count; i++) {
			eggNet.RescueEgg(_droppedEggs[i]);
		}
		_droppedEggs.Clear();
	}

	#region LevelObjective Implementation

	public override int GetGoalValue() {
		return numberOfEggsRequired > 0 ? numberOfEggsRequired : _eggs.Count;
	}

	public override string GetDescription() {
		return GetCountDescription(DescriptionStringKey);
	}

	public override string GetProgressRemainingText() {
		return GetCountRemainingText(RemainingSingleStringKey, RemainingPluralStringKey);
	}

	#endregion LevelObjective Implementation
}
