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

	public virtual void HighlightObjective() {
		ShadeLevelForObjectiveHighlight();
	}

	public void ShadeLevelForObjectiveHighlight() {
		CameraFXManager cameraFX = Managers.cameraFXManager;
		cameraFX.ShadeLevel();
		this.InvokeAsync(highlightLength, () => cameraFX.UnshadeLevel());
	}
}
