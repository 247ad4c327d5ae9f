/*
 * Dialog shown before a Facebook logout. While logged in, the disconnect button logs out and turns
 * the labels into a reconnect prompt, so a later press, once logged out, starts a login and closes
 * the dialog. Closing records a cancel metric only while still logged in.
 */
using UnityEngine;


public class GUIFacbookWarningDialog : MonoBehaviour
{
	public UILabel title;
	public UILabel content;
	public UILabel buttonText;

	void Start()
	{
	}

	void Update()
	{
	}

	public void OnCloseRelease()
	{
		FacebookManager facebookManager = SharedManagers.facebookManager;
		if (facebookManager.IsFBLoggedIn())
		{
			MetricsManager.SendPELBERIXCustomEvents("2646", "SETTINGS", "FB_LOGOUT", "CONTINUE", "CANCEL", string.Empty, string.Empty, false);
		}

		Destroy(gameObject);
	}

	public void OnDisconnectRelease()
	{
		FacebookManager facebookManager = SharedManagers.facebookManager;
		if (facebookManager.IsFBLoggedIn())
		{
			// Make an fb logout request
			LocalizationManager mgr = SharedManagers.localizationManager;

			facebookManager.FBLogout();

			// The dialog stays open after logout so the same button can serve as reconnect.
			title.text = string.Empty;
			content.text = mgr.GetLocalizedString("FBConnectReconnectTitleID");
			buttonText.text = mgr.GetLocalizedString("FBConnectReconnectButtonID");

			MetricsManager.SendPELBERIXCustomEvents("2646", "SETTINGS", "FB_LOGOUT", "CONTINUE", "DISCONNECT", "+1_Life", string.Empty, false);
		}
		else
		{
			// Make an fb login request
			facebookManager.FBLogin("WARNING_DIALOG_RECONNECT");
			Destroy(gameObject);
		}
	}
}
