/*
 * Starts a minigame when a bound board event fires during fever mode, choosing Blueberry Pop or
 * the Bubble Organ from the current master power. It holds back level completion until a minimum
 * play time has passed. ActivateMinigame shows the prompt, clears the timer flag, schedules
 * MinimumPlayTimeMet and hooks CanLevelComplete into the board manager's completion check. When
 * set, that flag both unblocks completion and raises OnMinigameComplete.
 */
using System;
using UnityEngine;

public class MinigameManager : MonoBehaviour
{
	public enum Minigame
	{
		BlueberryPop,
		BubbleOrgan
	}

	public Minigame activeMinigame;

	public GameObject bubbleOrganPrefab;

	public bool shouldActivateMinigame = true;

	public float minimumPlayTime;

	private bool _minimumPlayTimeMet;

	public event Action OnMinigameComplete;

	private void Awake()
	{
		if (shouldActivateMinigame)
		{
			Managers.objectRegistry.feverStarUI.OnMaxStarPop += ActivateMinigame;
		}
	}

	public void SetShouldActivateMinigame(bool enable)
	{
		// Acts only when the state changes. Enabling binds the peg crumble event, while disabling
		// unbinds both that event and the fever star event bound in Awake.
		if (enable && !shouldActivateMinigame)
		{
			shouldActivateMinigame = true;
			Managers.pegManager.OnCrumbleComplete += ActivateMinigame;
		}
		else if (!enable && shouldActivateMinigame)
		{
			shouldActivateMinigame = false;
			Managers.pegManager.OnCrumbleComplete -= ActivateMinigame;
			Managers.objectRegistry.feverStarUI.OnMaxStarPop -= ActivateMinigame;
		}
	}

	private void ActivateMinigame()
	{
		// A visible prompt blocks a second start.
		if (Managers.objectRegistry.minigamePrompt.gameObject.activeSelf)
		{
			return;
		}
		if (Managers.feverManager.feverMode == FeverManager.Mode.None)
		{
			return;
		}
		activeMinigame = ((Managers.masterPowersManager.currentMasterPower.masterPowerID == MasterPowersManager.MasterPowerID.BLUE_YOURSELF) ? Minigame.BlueberryPop : Minigame.BubbleOrgan);
		switch (activeMinigame)
		{
		case Minigame.BlueberryPop:
			StartCoroutine(LoadBlueberryPopAsync());
			break;
		case Minigame.BubbleOrgan:
			LoadBubbleOrgan();
			break;
		}
		Managers.objectRegistry.minigamePrompt.Activate();
		_minimumPlayTimeMet = false;
		// With a minimumPlayTime of zero or less, the callback runs inside this call, so
		// completion is allowed at once.
		this.InvokeAsync(minimumPlayTime, MinimumPlayTimeMet);
		// Removing before adding keeps a single subscription across repeated activations.
		Managers.boardManager.AllowLevelToComplete -= CanLevelComplete;
		Managers.boardManager.AllowLevelToComplete += CanLevelComplete;
		MetricsManager.SendPELBERIXCustomEvents("2643", "FEVER", "mini_game", string.Empty, string.Empty, string.Empty, string.Empty, false);
	}

	private void MinimumPlayTimeMet()
	{
		_minimumPlayTimeMet = true;
		if (this.OnMinigameComplete != null)
		{
			this.OnMinigameComplete();
		}
	}

	private bool CanLevelComplete()
	{
		return _minimumPlayTimeMet;
	}

	private void OnDestroy()
	{
		if (Managers.boardManager != null)
		{
			Managers.boardManager.AllowLevelToComplete -= CanLevelComplete;
		}
	}

	private System.Collections.IEnumerator LoadBlueberryPopAsync()
	{
		AsyncOperation async = Application.LoadLevelAdditiveAsync("blueberry_pop");
		yield return async;
		// Runs only after the additive scene load finishes, and removes that scene's objects
		// tagged minigameDebug.
		GameObject[] objectsToRemove = GameObject.FindGameObjectsWithTag("minigameDebug");
		GameObject[] array = objectsToRemove;
		foreach (GameObject objectToRemove in array)
		{
			UnityEngine.Object.Destroy(objectToRemove);
		}
	}

	private void LoadBubbleOrgan()
	{
		GameObject gameObject = UnityEngine.Object.Instantiate(bubbleOrganPrefab);
		gameObject.transform.parent = Managers.objectRegistry.levelObjects.transform;
		gameObject.transform.localScale = Vector3.one;
	}
}
