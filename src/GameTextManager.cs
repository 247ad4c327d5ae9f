using UnityEngine;

/// <summary>
/// Shows floating texts on the board, each from the object pool of its kind.
/// </summary>
public class GameTextManager : MonoBehaviour {
	public GameTextController ActivateGameText(string text, Vector3 position, float displayTime, ObjectPoolManager.PoolType poolType) {
		GameObject textObject = Managers.objectPoolManager.GetObject(poolType, position, Quaternion.identity);
		GameTextController gameText = GetController(textObject);
		gameText.Activate(text, displayTime, poolType);
		return gameText;
	}

	/// <summary>
	/// Hands back the text at once, hidden, and shows it after the delay.
	/// </summary>
	public GameTextController ActivateGameTextAsync(float delay, string text, Vector3 position, float displayTime, ObjectPoolManager.PoolType poolType) {
		if (delay <= 0f) {
			return ActivateGameText(text, position, displayTime, poolType);
		}
		GameObject textObject = Managers.objectPoolManager.GetObject(poolType, position, Quaternion.identity);
		textObject.SetActive(false);
		GameTextController gameText = GetController(textObject);
		this.InvokeAsync(delay, () => {
			textObject.SetActive(true);
			gameText.Activate(text, displayTime, poolType);
		});
		return gameText;
	}

	private static GameTextController GetController(GameObject textObject) {
		GameTextController gameText = textObject.GetComponent<GameTextController>();
		if (gameText == null) {
			gameText = textObject.AddComponent<GameTextController>();
		}
		return gameText;
	}
}
