/*
 * Confirmation popup for unlocking a crew gate: Show picks the description by whether friends
 * helped, stores the unlock callback and blocks map input, and the button press runs the callback,
 * sends a "close" funnel event, then Hide restores input and destroys the dialog.
 */
using UnityEngine;

public class CrewGateConfirmationDialog : MonoBehaviour
{
	public string bjornDescriptionLocalizationID;
	public string friendsDescriptionLocalizationID;
	public UILabel descriptionLabel;
	private System.Action _unlockCallback;
	private bool _friendsHelped; // send to funnel telemetry
	private bool _timerCompleted; // send to funnel telemetry

	public void Show(bool friendsHelped, bool timerCompleted, System.Action unlockCallback)
	{
		LocalizationManager localizationManager = SharedManagers.localizationManager;
		_friendsHelped = friendsHelped;
		_timerCompleted = timerCompleted;

		if (friendsHelped)
		{
			SetText(localizationManager, descriptionLabel, friendsDescriptionLocalizationID);
		}
		else
		{
			SetText(localizationManager, descriptionLabel, bjornDescriptionLocalizationID);
		}

		_unlockCallback = unlockCallback;
		MetaMapManager.instance.uiController.BlockInput(true);
	}

	private void Hide()
	{
		MetaMapManager.instance.uiController.BlockInput(false);
		Destroy(gameObject);
	}

	private void SetText(LocalizationManager localizationManager, UILabel label, string localizationID)
	{
		// A null or empty ID leaves the label's existing text untouched.
		if (!string.IsNullOrEmpty(localizationID))
		{
			label.text = localizationManager.GetLocalizedString(localizationID);
		}
	}

	public void OnClickButton()
	{
		if (_unlockCallback != null)
		{
			_unlockCallback();
		}
		
		string phase = "close";
		// A completed timer outranks friend help: timerCompleted true gives "wait" whatever
		// friendsHelped is, otherwise friendsHelped true gives "beg", and both false give
		// "purchase".
		string gateCTA = _timerCompleted ? "wait" : _friendsHelped ? "beg" : "purchase";
			
		CrewGateManager.instance.SendCrewGateFunnelEvent(PersistedDataManager.instance.GetCrewGateName(), string.Empty ,phase, gateCTA);
		Hide();
	}
}
