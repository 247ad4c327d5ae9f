using UnityEngine;

/// <summary>
/// The objectives display of the level: it shows what is left of the primary objective.
/// </summary>
public class ObjectivesUIController : MonoBehaviour {
	public tk2dTextMesh progressText;

	private void Update() {
		if (progressText == null) {
			return;
		}
		string text = Managers.objectivesManager.GetObjectiveProgressRemainingText();
		if (progressText.text != text) {
			progressText.text = text;
			progressText.Commit();
		}
	}
}
