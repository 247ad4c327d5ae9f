using UnityEngine;

/// <summary>
/// Class to adjust GUI and details for logging facebook pop up
/// </summary>
public class GUIFacebookLogOutPopUpDialog : MonoBehaviour
{
	public GameObject warningDialogPrefab;
	
	// Use this for initialization
	void Start()
	{
	}
	
	// Update is called once per frame
	void Update()
	{
	}

	public void OnCloseButtonRelease()
	{
		Destroy(gameObject);
	}

	public void OnYesButtonRelease()
	{
		if (warningDialogPrefab != null)
		{
			GameObject.Instantiate(warningDialogPrefab);
			MetricsManager.SendPELBERIXCustomEvents("2646", "SETTINGS", "FB_LOGOUT", "CONTINUE", string.Empty, string.Empty, string.Empty, false);
		}

		// Close modal dialog menus
		Destroy(gameObject);
	}

	public void OnNoButtonRelease()
	{
		// Close modal dialog menus
		Destroy(gameObject);
		MetricsManager.SendPELBERIXCustomEvents("2646", "SETTINGS", "FB_LOGOUT", "CANCEL", string.Empty, string.Empty, string.Empty, false);
	}
}
