/*
 * Shows a master character with a speech bubble and one button. Both initializers place the master
 * prefab where the placeholder sits and localize the bubble and button text, and a button release
 * runs the dismiss action set through SetDismissAction.
 */
using System;
using UnityEngine;

public class MasterDialog : MonoBehaviour
{
	public GameObject masterSpritePlaceholder;
	public UILabel speechBubbleTextMesh;
	public UILabel buttonTextMesh;

	private Action _dismissAction;

	public void InitializeFrom(MasterDialogData data, int index)
	{
		string levelDescriptiveName = Managers.boardManager.levelDescriptiveName;
		// Keys are built from the level name and index, e.g. level "forest" and index 2 give
		// "master_dialog_forest_2_text" and "master_dialog_forest_2_btn".
		string textID = string.Format("master_dialog_{0}_{1}_text", levelDescriptiveName, index);
		string btnID = string.Format("master_dialog_{0}_{1}_btn", levelDescriptiveName, index);
		InitializeSpriteAndText(data.masterSpritePrefab, textID, btnID);
	}

	public void InitializeFromData(MasterDialogData data)
	{
		// Here the data's strings are used directly as localization IDs.
		InitializeSpriteAndText(data.masterSpritePrefab, data.speechBubbleText, data.buttonText);
	}

	private void InitializeSpriteAndText(GameObject masterSpritePrefab, string textID, string btnID)
	{
		GameObject masterSprite = Instantiate(masterSpritePrefab) as GameObject;
		masterSprite.transform.parent = masterSpritePlaceholder.transform.parent;
		masterSprite.transform.localPosition = masterSpritePlaceholder.transform.localPosition;
		masterSprite.transform.localScale = masterSpritePlaceholder.transform.localScale;
		masterSpritePlaceholder.SetActive(false);

		LocalizationManager localizer = SharedManagers.localizationManager;
		speechBubbleTextMesh.text = localizer.GetLocalizedString(textID);
		buttonTextMesh.text = localizer.GetLocalizedString(btnID);
	}

	public void SetDismissAction(Action action)
	{
		_dismissAction = action;
	}

	public void OnButtonRelease()
	{
		if(_dismissAction != null)
		{
			_dismissAction();
		}
	}

	public void OnBackButtonClicked()
	{
		Managers.boardManager.ReturnToMetaMap(false, false);
	}
}
