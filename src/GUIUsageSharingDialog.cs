/*
 * Asks the player to toggle usage sharing. Start reads whether tracking is enabled and shows the
 * text for the opposite setting. Yes flips the setting, saves the new value and closes; close only
 * dismisses.
 */
using UnityEngine;

public class GUIUsageSharingDialog : MonoBehaviour
{
	#region Structs
	private const string SharingEnabledTitleID = "UsageSharingTitleEnabled";
	private const string SharingDisabledTitleID = "UsageSharingTitleDisabled";
	private const string SharingEnabledMessageID = "UsageSharingBodyEnabled";
	private const string SharingDisabledMessageID = "UsageSharingBodyDisabled";
	#endregion

	#region Variables
	public UILabel title;
	public UILabel message;
	public UILabel yesButton;
	public UILabel noButton;
	#endregion

	#region MonoBehaviour Functions
	void Start()
	{
		bool sharingEnabled = NimbleBridge_Tracking.GetComponent().IsEnabled();

		var localizationManager = SharedManagers.localizationManager;

		// The wording describes the change Yes will make, so enabled sharing shows the disabling
		// title and message.
		title.text = localizationManager.GetLocalizedString(sharingEnabled ? SharingDisabledTitleID : SharingEnabledTitleID);
		message.text = localizationManager.GetLocalizedString(sharingEnabled ? SharingDisabledMessageID : SharingEnabledMessageID);
	}

	void Awake()
	{
	}

	void Update()
	{
	}
	#endregion
	
	#region GUI Callback
	public void OnCloseRelease()
	{
		Destroy(gameObject);
	}

	public void OnYesButtonRelease()
	{
		bool sharingEnabled = NimbleBridge_Tracking.GetComponent().IsEnabled();
		// The new value is stored as "True" or "False" under NimbleTracking before tracking is
		// switched.
		Platform.WriteDataToRegistry("NimbleTracking", (!sharingEnabled).ToString());
		NimbleBridge_Tracking.GetComponent().SetEnabled(!sharingEnabled);
		OnCloseRelease();
	}
	#endregion
}
