/*
 * Shows a chain of master dialogs one after another, then runs a completion callback.
 * ShowMasterDialogs plays the inspector list unless it was the last level shown, the level or its
 * series' final level already has stars, or a screenshot is pending; in those cases it finishes at
 * once. ShowMasterDialogList plays any list without those checks. Each dismissal destroys the
 * dialog and opens the next index, and the last one calls the callback captured at the start.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class MasterDialogManager : MonoBehaviour {
	public List<MasterDialogData> dialogList;
	public GameObject masterDialogPrefab;

	public event Action OnMasterDialogsComplete;

	private List<MasterDialogData> _currentDialogList;
	private Action _currentCompleteCallback;
	private bool _useTextIndex = true;
	/// <summary>
	/// Static, so it survives scene loads and stops the same level's dialogs from replaying on a
	/// restart.
	/// </summary>
	private static string _lastLevelShown = string.Empty;

	public void ShowMasterDialogs() {
		_currentDialogList = dialogList;
		// Copies the event's current subscribers, so handlers added after this call are not run
		// when this sequence ends.
		_currentCompleteCallback = OnMasterDialogsComplete;
		_useTextIndex = true;

		string levelName = Application.loadedLevelName;
		string finalLevelName = levelName;
		if (SharedManagers.levelManager.isLevelInSeries()) {
			finalLevelName = SharedManagers.levelManager.GetFinalLevelInSeries(levelName);
		}
		bool alreadyCompletedLevel = PersistedDataManager.instance.GetLevelMaxStars(finalLevelName) > 0;
		if (_currentDialogList.Count > 0 && _lastLevelShown != levelName && !alreadyCompletedLevel && !ScreenshotUtility.IsWaitingToTakeScreenshot()) {
			_lastLevelShown = levelName;
			ShowMasterDialog(0);
		} else {
			if (_currentCompleteCallback != null) {
				_currentCompleteCallback();
			}
		}
	}

	public void ShowMasterDialogList(List<MasterDialogData> customDialogList, Action completeCallback) {
		_currentDialogList = customDialogList;
		_currentCompleteCallback = completeCallback;
		_useTextIndex = false;
		ShowMasterDialog(0);
	}

	private void ShowMasterDialog(int index) {
		// Reports the step as 1-based: index 0 sends dialog_1.
		MetricsManager.SendPELBERIXCustomEvents("YOUR_GAME_ID", "FUNNEL_PROGRESS", MetricsManager.telemetry_ldn, "dialog_" + (index + 1), string.Empty, string.Empty, string.Empty, false);

		MasterDialogData data = _currentDialogList[index];
		if (data.overrideWithPrefab == null) {
			GameObject dialogObject = (GameObject)Instantiate(masterDialogPrefab);
			dialogObject.transform.parent = Managers.objectRegistry.levelObjects.transform;
			MasterDialog dialog = dialogObject.GetComponent<MasterDialog>();

			if (_useTextIndex) {
				dialog.InitializeFrom(data, index);
			} else {
				dialog.InitializeFromData(data);
			}

			dialog.SetDismissAction(delegate () {
				OnDialogComplete(index, dialogObject);
			});

			Managers.soundManager.MasterDialogBoxOpen(data);
		}
		else if (data.overrideWithPrefab != null) {
			GameObject dialogSprite = (GameObject)Instantiate(data.overrideWithPrefab);
			tk2dUIItem button = dialogSprite.GetComponentInChildren<tk2dUIItem>();
			if (button != null) {
				button.OnRelease += delegate () {
					OnDialogComplete(index, dialogSprite);
				};
			} else {
				GUIFUEDialogHandler dh = dialogSprite.GetComponentInChildren<GUIFUEDialogHandler>();
				dh.OnRelease += delegate () {
					OnDialogComplete(index, dialogSprite);
				};
			}

		}
	}

	private void OnDialogComplete(int index, GameObject dialogObject) {
		Destroy(dialogObject);
		// Example: with three dialogs, dismissing index 2 ends the chain and runs the callback.
		if (index < _currentDialogList.Count - 1) {
			ShowMasterDialog(index + 1);
		} else {
			if (_currentCompleteCallback != null) {
				_currentCompleteCallback();
			}
		}
	}
}
