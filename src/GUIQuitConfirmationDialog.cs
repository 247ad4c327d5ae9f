/*
 * Confirms quitting or restarting a level. Activate must be called first: it stores both callbacks
 * and sets the labels for either mode. Each button runs its callback, if one was given, and then
 * destroys the dialog.
 */
using UnityEngine;
using System;

public class GUIQuitConfirmationDialog:MonoBehaviour
{
	public UILabel headerText;
	public UILabel subHeaderText;
	public UILabel playText;
	public UILabel quitText;

	const string QuitHeaderString = "QuitDlgTitleID";
	const string RestartHeaderString = "RestartDlgTitleID";
	const string SubHeaderString = "QuitDlgTextID";
	const string PlayString = "PlayOnBtnID";
	const string QuitString = "EndGameBtnID";
	const string RestartString = "RestartBtnID";

	Action _resumeCallback;
	Action _quitCallback;

	public void Activate( bool isRestart, Action resumeCallback, Action quitCallback)
	{
		_resumeCallback = resumeCallback;
		_quitCallback = quitCallback;

		LocalizationManager localizationManager = SharedManagers.localizationManager;

		// isRestart picks the restart title and button text; otherwise the quit wording is used.
		headerText.text = localizationManager.GetLocalizedString( isRestart ? RestartHeaderString : QuitHeaderString);
		subHeaderText.text = localizationManager.GetLocalizedString(SubHeaderString);
		playText.text = localizationManager.GetLocalizedString(PlayString);
		quitText.text = localizationManager.GetLocalizedString(isRestart ? RestartString : QuitString);

		// Check if level has been passed
		LevelManager levelManager = SharedManagers.levelManager;
		string levelName = Application.loadedLevelName;
		// For a level that belongs to a series, completion is checked on the series' final level.
		if (levelManager.isLevelInSeries(levelName))
		{
			levelName = levelManager.GetFinalLevelInSeries(levelName);
		}
		if (levelManager.HasCompletedLevel(levelName) ||
		    PersistedDataManager.instance.GetUnlimitedLivesActive() == true)
		{
			// The sub-header is hidden when that level is completed or unlimited lives are active.
			subHeaderText.gameObject.SetActive(false);
		}
	}

	void CloseDialog()
	{
		Destroy(gameObject);
	}

	public void OnQuitButtonRelease()
	{
		if (_quitCallback != null) _quitCallback();
		CloseDialog();
	}
	
	public void OnPlayButtonRelease()
	{
		if (_resumeCallback != null) _resumeCallback();
		CloseDialog();
	}
}
