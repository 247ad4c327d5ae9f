/*
 * Runs the map HUD. It switches the message buttons by age-gate permission and Facebook login,
 * copies the UI block state onto its own input blocker, and shows the currency UI each frame as
 * the transaction decider chooses. Start subscribes to login, message count and block events and
 * syncs the current state; OnDestroy removes the same three handlers. The buttons open the message
 * center or start a login, and settings opens the pause menu.
 */
using UnityEngine;
using TouchScript.Gestures;


public class MetaMapHUD : MonoBehaviour
{
    public GameObject messagesFacebookButton;
    public GameObject messagesButton;
    public GameObject inputBlocker;
    public UILabel messageCountText;
	public HeartUIHelper heartUIHelper;
	public GameObject currencyUI;
	
	
	public UISprite overscrollIndicatorTop;
	public UISprite overscrollIndicatorBottom;
	
	private MetaMapUIController _metaMapUIController;

    private void Start()
    {
		_metaMapUIController = MetaMapManager.instance.uiController;
        FacebookManager facebookManager = SharedManagers.facebookManager;

        // Covers only two cases; UpdateMessageButtonUI at the end of Start sets all three anyway.
        if(!AgeGateTOSDialog.GetUserFBAllowed() )
        {
            messagesFacebookButton.SetActive(false);
            messagesButton.SetActive(false);
        }
        else if (facebookManager.IsFBLoggedIn())
        {
            messagesFacebookButton.SetActive(false);
            messagesButton.SetActive(true);
        }

        SharedManagers.facebookManager.OnLoginChanged += OnFBLoginChanged;
        MessageManager.instance.OnMessageCountUpdated += OnMessageCountUpdated;
		_metaMapUIController.OnUIBlockUpdated += OnUIBlockUpdated;

		// The block may already be on before this subscribes, so it is applied once here.
		if (_metaMapUIController.inputBlocker.activeSelf)
		{
			OnUIBlockUpdated(true);
		}

        UpdateMessageButtonUI();
    }

	/// <summary>
	/// Polled from Update each frame; a null currencyUI skips the work, and the UI shows only when
	/// coins are preferred.
	/// </summary>
	void UpdateCoinUI()
	{
		if (currencyUI == null)
		{
			return;
		}

		TransactionDecider td = SharedManagers.transactionDecider;
		if(!td.PreferCoins())
		{
			currencyUI.SetActive(false);
			return;
		}

		currencyUI.SetActive(true);
	}

	void Update()
	{
		UpdateCoinUI();
	}

	private void OnDestroy()
    {
        SharedManagers.facebookManager.OnLoginChanged -= OnFBLoginChanged;
        MessageManager.instance.OnMessageCountUpdated -= OnMessageCountUpdated;
        _metaMapUIController.OnUIBlockUpdated -= OnUIBlockUpdated;
    }

	private void OnUIBlockUpdated(bool blockActive)
	{
		inputBlocker.SetActive(blockActive);
	}
	
    public void OnFBLoginChanged(bool isLoggedIn)
    {
        UpdateMessageButtonUI();
    }

    public void OnMessageCountUpdated()
    {
        UpdateMessageButtonUI();
    }

    /// <summary>
    /// If the age gate disallows Facebook, both buttons hide; when logged in, the messages button
    /// shows the count; otherwise the login button shows and the count is cleared.
    /// </summary>
    private void UpdateMessageButtonUI()
    {
        if (!AgeGateTOSDialog.GetUserFBAllowed())
        {
            messagesFacebookButton.SetActive(false);
            messagesButton.SetActive(false);
        }
        else if (SharedManagers.facebookManager.IsFBLoggedIn())
        {
            messagesButton.SetActive(true);
            messageCountText.text = MessageManager.instance.GetMessageCountForDisplay();
            messagesFacebookButton.SetActive(false);
            messageCountText.gameObject.SetActive(true);
        }
        else
        {
            messagesFacebookButton.SetActive(true);
            messagesButton.SetActive(false);
            messageCountText.text = string.Empty;
        }
    }

    /// <summary>
    /// Disallowed users get nothing, not even the metric; otherwise the metric is sent after either
    /// action.
    /// </summary>
    public void OnMessageButtonRelease()
    {
        if (!AgeGateTOSDialog.GetUserFBAllowed())
        {
            return;
        }

        FacebookManager facebookManager = SharedManagers.facebookManager;
        if (facebookManager.IsFBLoggedIn())
        {
            MessageManager messageManager = MessageManager.instance;
			messageManager.ShowMessageCenter("MAP");
        }
        else
        {
			_metaMapUIController.FacebookLogin();
        }

		MetricsManager.SendPELBERIXCustomEvents("2646", "MESSAGE_CENTER");
    }

    public void OnSettingsButtonRelease()
    {
		_metaMapUIController.ShowPauseMenuDialog();
	}
}
