/*
 * Runs a button-tapping minigame. At Start, each button's click is wired to a closure that holds
 * the button, its SpawnPoint child and its array index, and then the object slides up into place
 * with iTween. Each click spawns a bubble under the button and launches it along the spawn point's
 * up direction. The click also plays the sound picked by the button's index and adds points.
 */
using UnityEngine;

public class BubbleOrgan : MonoBehaviour
{
	private const string SpawnPointName = "SpawnPoint";

	public float slideInTime;

	public float velocityMin;

	public float velocityMax;

	public GameObject bubblePrefab;

	public tk2dUIItem[] buttons;

	public int pointsPerInteraction = 1000;

	private string gameanalytics_HumanReadableName;

	private int gameanalytics_LevelIndex;

	private string replayOrFirstAttempt;

	private bool isFirstKeyboardTap = true;

	private void Start()
	{
		int num = 0;
		tk2dUIItem[] array = buttons;
		foreach (tk2dUIItem tk2dUIItem in array)
		{
			// The index follows array order, so reordering the buttons changes which sound each
			// one plays.
			tk2dUIItem.OnClick += GenerateButtonClickCallback(tk2dUIItem, num);
			num++;
		}
		DoSlideIn();
	}

	private void DoSlideIn()
	{
		// The target height is the current y plus 0.25, divided by board scale, so y 1.75 with
		// boardScale 2 gives 1.0. The object first jumps to local y -20 and tweens up from there.
		float num = base.transform.position.y + 0.25f;
		base.transform.localPosition = new Vector3(0f, -20f, base.transform.localPosition.z);
		System.Collections.Hashtable hashtable = new System.Collections.Hashtable();
		hashtable.Add("y", num * (1f / Managers.boardManager.boardScale));
		hashtable.Add("time", slideInTime);
		iTween.MoveTo(base.gameObject, hashtable);
	}

	private System.Action GenerateButtonClickCallback(tk2dUIItem button, int index)
	{
		// The spawn point is looked up once per button at setup, not on every click.
		Transform spawnPoint = button.transform.Find("SpawnPoint");
		return delegate
		{
			this.OnButtonClick(button.gameObject, spawnPoint, index);
		};
	}

	private void OnButtonClick(GameObject button, Transform spawnPoint, int index)
	{
		GameObject gameObject = Object.Instantiate(bubblePrefab);
		gameObject.transform.parent = button.transform;
		// The spawn point is a child of the button, so its local position and scale carry straight
		// over into the bubble's new parent space.
		gameObject.transform.localPosition = spawnPoint.localPosition;
		gameObject.transform.localScale = spawnPoint.localScale;
		if (isFirstKeyboardTap)
		{
			PDebug.Log("is this the first tap? " + isFirstKeyboardTap);
			isFirstKeyboardTap = false;
		}
		else
		{
			PDebug.Log("is this the first tap? " + isFirstKeyboardTap);
		}
		// The direction comes from the spawn point's rotation, and the speed is random between
		// velocityMin and velocityMax.
		Vector3 velocity = spawnPoint.up * Random.Range(velocityMin, velocityMax);
		gameObject.GetComponent<BubbleOrganBubble>().Activate(velocity);
		Managers.soundManager.PlayFart(index);
		Managers.scoreManager.AddMinigamePoints(pointsPerInteraction);
	}
}
