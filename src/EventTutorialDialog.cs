/*
 * Introduces the current event: Start puts the localized event title into the body text and
 * switches the map's event icon into tutorial mode, and closing notifies dialogClosed with false,
 * leaves tutorial mode and destroys the dialog.
 */
using System.Collections.Generic;
using UnityEngine;

public class EventTutorialDialog : MonoBehaviour
{
	public System.Action<bool> dialogClosed;
	public UILabel description;

	#region Unity
	private void Start()
	{
		Dictionary<string, string> replacements = new Dictionary<string, string>();
		string eventNameId = SharedManagers.eventManager.GetCurrentEvent().eventTitleTextId;
		// A missing title ID becomes an empty key before lookup.
		if (eventNameId == null)
		{
			eventNameId = string.Empty;
		}

		LocalizationManager localizationManager = LocalizationManager.GetInstance();
		replacements["{EVENT_NAME}"] = localizationManager.GetLocalizedString(eventNameId);

		description.text = localizationManager.GetLocalizedString("NEW_EVENT_BODY_ID", replacements);

		MetaMapManager.instance.uiController.eventIcon.OnTutorial(true);
	}
	
	private void Update()
	{
	}
	#endregion
	
	#region Public
	public void OnCloseButtonClicked()
	{
		if(dialogClosed != null)
		{
			dialogClosed(false);
		}
		MetaMapManager.instance.uiController.eventIcon.OnTutorial(false);
		Destroy(gameObject);
	}
	#endregion	
}
