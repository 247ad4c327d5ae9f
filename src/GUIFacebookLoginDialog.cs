using UnityEngine;

using System;

/// <summary>
/// Class for facebook login script - pertinent methods that GUI prefab will use
/// creates GUI facebookdialog or shuts down the dialog
/// </summary>
public class GUIFacebookLoginDialog : MonoBehaviour
{
	/// <summary>
	/// Name of AB test variables used for this dialog box.
	/// </summary>
	private const string ABTestVariableIncentivisedLogin = "fb_incentivised_login";

	/// <summary>
	/// UILabel which is the title of our prefab
	/// </summary>
	public UILabel dialogTitle;

	/// <summary>
	/// Lines to add body content. Currently accepts 1 line or 2 lines.
	/// </summary>
	public UILabel[] contentLines;

	/// <summary>
	/// The label on the login button. This can change depending on where the dialog is launched from.
	/// </summary>
	public UILabel buttonText;

	/// <summary>
	/// Facebook connect button for login
	/// </summary>
	public UIButton fbButton;

	/// <summary>
	/// Close button for the dialog.
	/// </summary>
	public UIButton closeButton;

	/// <summary>
	/// This will close the dialog if the login attempt failed, otherwise it 
	/// will keep the facebook login dialog open and allow the player to click the close button.
	/// </summary>
	public bool closeOnFailure;

	/// <summary>
	/// Telemetry information should be set by the caller. This is the location where the player launched the dialog.
	/// </summary>
	[System.NonSerialized]
	public string telemetryLocation = "MAP";

	#region Startup/teardown
	/// <summary>
	/// Start method that is invoked when scene is started up, adds login listeners
	/// </summary>
	void Start()
	{
		// Setup text
		SetDialogTitle("FBLoginTitleID");

		// Need to setup our facebook listeners
		SharedManagers.facebookManager.OnLoggedSuccess += OnFBLoginChanged;
		SharedManagers.facebookManager.OnLoginFailed += OnFBLoginFailed;
	}

	/// <summary>
	/// Remove FB listeners on killing of game object
	/// </summary>
	void OnDestroy()
	{
		SharedManagers.facebookManager.OnLoggedSuccess -= OnFBLoginChanged;
		SharedManagers.facebookManager.OnLoginFailed -= OnFBLoginFailed;
	}

	/// <summary>
	/// Applies the default incentivised login setting and clears the incentive line when it is disabled.
	/// </summary>
	void Awake()
	{
		if (Application.isPlaying)
		{
			bool incentivisedEnabled = SharedManagers.GetSelf().defaultIncentivisedLoginEnabled;
			FacebookManager.GetInstance().incentivisedLoginEnabled = incentivisedEnabled;
			if (!incentivisedEnabled)
			{
				contentLines[0].text = string.Empty;
			}
		}
	}
	#endregion
	/// <summary>
	/// Update method to be used if GUI has Update function
	/// </summary>
	void Update()
	{
	}
	
	#region GUI adjusting methods
	/// <summary>
	/// Set the text of a content line
	/// </summary>
	/// <param name="content"> desired text of the line</param>
	/// <param name="index"> index of the content line</param>
	public void SetDialogContent(string content, int index)
	{
		if (index < 0 || index >= contentLines.Length)
		{
			return;
		}
		contentLines[index].text = content;
	}

	/// <summary>
	/// Set title of the dialog
	/// </summary>
	/// <param name="contentID"></param>
	public void SetDialogTitle(string contentID) 
	{
		LocalizationManager mgr = SharedManagers.localizationManager;
		dialogTitle.text = mgr.GetLocalizedString(contentID);
	}

	/// <summary>
	/// Set text of fb button
	/// </summary>
	/// <param name="text"></param>
	public void SetFacebookButtonText(string text)
	{
		buttonText.text = text;
	}
	#endregion

	#region Button pressed methods
	/// <summary>
	/// Respond to press of fb button - logging telemetry event and initiate the login process 
	/// </summary>
	public void OnFacebookButtonRelease()
	{
		FacebookManager instance = SharedManagers.facebookManager;

		MetricsManager.SendPELBERIXCustomEvents("2645", telemetryLocation, "CONNECT", string.Empty, string.Empty, string.Empty, string.Empty, false);

		// Copernicus - telemetry logging for facebook login/cancel
		MetricsManager.telemetry_rloc = telemetryLocation;
		MetricsManager.telemetry_revt = "FBCONNECT";
		MetricsManager.telemetry_rsvt = "CONNECT";
		MetricsManager.telemetry_rslt = "COMPLETE";
		MetricsManager.telemetry_fbcr = "+1 Life";
		MetricsManager.telemetry_rtyp = string.Empty;
		MetricsManager.telemetry_rqid = string.Empty;
		MetricsManager.telemetry_rqrid = string.Empty;
		MetricsManager.SendCopernicusSocialData();

		if (!instance.IsFBLoggedIn())
		{
			// Login to facebook - assign callback to it later
			// First update text to &connecting
			SetDialogTitle("FBConnectMessageTitleID");
			closeButton.isEnabled = false;
			instance.FBLogin(telemetryLocation);
		}
	}

	/// <summary>
	/// Respond to press of the close button, much like the above
	/// </summary>
	public void OnCloseButtonRelease()
	{
		// Clear fb listeners
		SharedManagers.facebookManager.OnLoggedSuccess -= OnFBLoginChanged;

		MetricsManager.SendPELBERIXCustomEvents("2645", telemetryLocation, "CANCEL", string.Empty, string.Empty, string.Empty, string.Empty, false);

		// Copernicus - telemetry logging for facebook login/cancel
		MetricsManager.telemetry_rloc = telemetryLocation;
		MetricsManager.telemetry_revt = "FBCONNECT";
		MetricsManager.telemetry_rsvt = "CANCEL";
		MetricsManager.telemetry_rslt = "CANCEL";
		MetricsManager.telemetry_fbcr = "+1 Life";
		MetricsManager.telemetry_rtyp = string.Empty;
		MetricsManager.telemetry_rqid = string.Empty;
		MetricsManager.telemetry_rqrid = string.Empty;
		MetricsManager.SendCopernicusSocialData();

		// Close this dialog.
		Destroy(gameObject);
	}

	private void OnFBLoginFailed()
	{
		if (closeOnFailure)
		{
			Destroy(gameObject);
		}
		else
		{
			OnFBLoginChanged(false);
		}
	}

	/// <summary>
	/// Whether login in success or had to cancelled, will tear down the dialog
	/// </summary>
	/// <param name="loggedIn"> whether login was success or not</param>
	public void OnFBLoginChanged(bool loggedIn)
	{
		closeButton.isEnabled = true;
		if (loggedIn)
		{
			// Close the dialog
			Destroy(gameObject);
		}
		else
		{
			// Error message about being logged out Need to prompt user again
			SetDialogTitle("FBLoginTitleID");
		}
	}
	#endregion
}
