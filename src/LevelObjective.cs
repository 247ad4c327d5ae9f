using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One goal of a level. Objectives live under the Managers object and report their progress to
/// the ObjectivesManager through ModifyCurrentValue.
/// </summary>
public abstract class LevelObjective : MonoBehaviour {
	public float highlightLength = 2f;
	public Sprite icon;

	private int _currentValue;

	public abstract int GetGoalValue();

	public abstract string GetDescription();

	public abstract string GetProgressRemainingText();

	/// <summary>
	/// An active objective must be met besides the primary one; an objective without a goal is not.
	/// </summary>
	public virtual bool IsActive() {
		return GetGoalValue() > 0;
	}

	public virtual int GetCurrentValue() {
		return _currentValue;
	}

	public virtual bool IsSatisfied() {
		return GetCurrentValue() >= GetGoalValue();
	}

	public void ModifyCurrentValue(int delta) {
		_currentValue += delta;
		Managers.objectivesManager.NotifyObjectiveChanged();
	}

	/// <summary>
	/// The description string with the goal as its {COUNT}.
	/// </summary>
	protected string GetCountDescription(string descriptionKey) {
		var localizedDescVars = new Dictionary<string, string> {
			{ "{COUNT}", GetGoalValue().ToString() }
		};
		return SharedManagers.localizationManager.GetLocalizedString(descriptionKey, localizedDescVars);
	}

	/// <summary>
	/// What is left to do: the single string for one, else the plural one with the count as its {COUNT}.
	/// </summary>
	protected string GetCountRemainingText(string remainingSingleKey, string remainingPluralKey) {
		int remainingCount = GetGoalValue() - GetCurrentValue();
		if (remainingCount == 1) {
			return SharedManagers.localizationManager.GetLocalizedString(remainingSingleKey, null);
		}
		var localizedVars = new Dictionary<string, string> {
			{ "{COUNT}", remainingCount.ToString() }
		};
		return SharedManagers.localizationManager.GetLocalizedString(remainingPluralKey, localizedVars);
	}

	public virtual void HighlightObjective() {
		ShadeLevelForObjectiveHighlight();
	}

	public void ShadeLevelForObjectiveHighlight() {
		CameraFXManager cameraFX = Managers.cameraFXManager;
		cameraFX.ShadeLevel();
		this.InvokeAsync(highlightLength, () => cameraFX.UnshadeLevel());
	}
}
