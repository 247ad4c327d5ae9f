/*
 * Drives the meta-map pause menu: it blocks map input while open, keeps the music and sound toggle
 * icons in line with the stored preferences, and lets the player manage the Facebook and Google
 * Play sign-ins, open help or legal pages, and resume. A static instance field makes it a single
 * live dialog, which the static audio callback reaches. Awake registers the instance, Start fills
 * in the labels, Activate pauses the map and syncs the icons, and OnResumeRelease unblocks input
 * and destroys the dialog. Most button handlers also send a metrics event.
 */
using UnityEngine;

public class GUIMetaMapPauseMenuDialog : MonoBehaviour 
{
	/// <summary>
	/// Static entry point for audio-source changes; it returns without effect when no dialog
	/// exists, so callers need not check.
	/// </summary>
	public static void OnAudioSourceChanged(bool othersPlaying)
	{
		if (s_Instance == null)
		{
			return;
		}

		// The music and sound buttons are enabled exactly when no other audio plays, so a button
		// is flipped only when it already breaks that rule, e.g. othersPlaying true with the
		// button enabled sets it to false.
		if (othersPlaying == s_Instance.musicBtn.isEnabled)
		{
			if (othersPlaying)
				s_Instance.musicBtn.isEnabled = false;
			else
				s_Instance.musicBtn.isEnabled = true;
		}

		if (othersPlaying == s_Instance.sfxBtn.isEnabled)
		{
			if (othersPlaying)
				s_Instance.sfxBtn.isEnabled = false;
			else
				s_Instance.sfxBtn.isEnabled = true;
		}
	}

	/// <summary>
	/// Applies the same rule every frame by polling the audio monitor, so the buttons are corrected
	/// even without a callback.
	/// </summary>
	public void Update()
	{
		bool otherAudioPlaying = SharedManagers.audioSourceMonitor.IsOtherAudioPlaying();
		if (!otherAudioPlaying != musicBtn.isEnabled)
		{
			if (otherAudioPlaying)
				musicBtn.isEnabled = false;
			else
				musicBtn.isEnabled = true;
		}

		if (!otherAudioPlaying != sfxBtn.isEnabled)
		{
			if (otherAudioPlaying)
				sfxBtn.isEnabled = false;
			else
				sfxBtn.isEnabled = true;
		}
	}

    /// <summary>
    /// A second dialog is destroyed at once, and the method returns before it touches the shared
    /// instance or subscribes to anything.
    /// </summary>
    public void Awake() 
	{
		if (s_Instance != null)
		{
            if (s_Instance != this)
            {
                DestroyImmediate(gameObject); // Immediate for iOS glitch
			}
			return;
		}

		s_Instance = this;
		// Only the surviving instance hooks the Google Play button's login and logout actions.
		googlePlayGamesButton.LoginAction += OnGooglePlayLoginButtonRelease;
		googlePlayGamesButton.LogoutAction += OnGooglePlayLogoutButtonRelease;
	}

	/// <summary>
	/// Caches both localized Facebook labels for reuse in OnFBLoginChanged, then fills the player
	/// ID, version text, Google button state and legal-notice visibility.
	/// </summary>
	public void Start()
	{
		_localizedConnextText = SharedManagers.localizationManager.GetLocalizedString(ConnectText);
		_localizedDisconnectText = SharedManagers.localizationManager.GetLocalizedString(DisconnectText);

		// When Facebook use is not allowed, both the Facebook and the usage-sharing buttons are
		// hidden, and the label is never set.
		if (!AgeGateTOSDialog.GetUserFBAllowed())
		{
			facebookButton.SetActive(false);
			usageSharingButton.SetActive(false);
		}
		else if (SharedManagers.facebookManager.IsFBLoggedIn())
		{
			facebookButtonText.text = _localizedDisconnectText;
		}
		else
		{
			facebookButtonText.text = _localizedConnextText;
		}

		SharedManagers.facebookManager.OnLoginChanged += OnFBLoginChanged;
		UpdatePlayerID();
		appVersionText.text = SharedManagers.localizationManager.GetLocalizedString("VersionTextID") + " " + Platform.GetPlatform().GetFullBundleVersion();

		// Music starts enabled; Update switches it off on the next frame if other audio is
		// playing.
		musicBtn.isEnabled = true;

		UpdateGoogleLogoutButton();

		UpdateImpressum();
	}

	private void UpdateGoogleLogoutButton()
	{
		googlePlayGamesButton.UpdateButton(SharedManagers.gameServiceCenter.IsAuthenticated());
	}

	/// <summary>
	/// The legal-notice label is shown only for the country code "DE" and hidden for every other
	/// code.
	/// </summary>
	private void UpdateImpressum()
	{
		string countryCode = SharedManagers.GetSelf().GetCountryShortCode();
		if (countryCode == "DE")
		{
			EndUserLicenseAgreementText.gameObject.SetActive(true);
		}
		else
		{
			EndUserLicenseAgreementText.gameObject.SetActive(false);
		}
	}

    /// <summary>
    /// Unsubscribes from login changes and clears the static field only when it still points at
    /// this dialog.
    /// </summary>
    public void OnDestroy()
    {
		SharedManagers.facebookManager.OnLoginChanged -= OnFBLoginChanged;
		if (s_Instance == this)
		{
			s_Instance = null;
		}
    }

    /// <summary>
    /// Prefers the Facebook ID and falls back to the stored player ID when that is null or empty;
    /// the chosen value is also what the help link sends.
    /// </summary>
    void UpdatePlayerID()
    {
        _playerID = PersistedDataManager.instance.GetFBID();
        if (string.IsNullOrEmpty(_playerID))
            _playerID = PersistedDataManager.instance.GetPlayerID();
        userIdText.text = SharedManagers.localizationManager.GetLocalizedString("PlayerIDTextID") + " " + _playerID;
        return;
    }
    /// <summary>
    /// Respond to change of FB Login on GUIMetMapPauseDialog
    /// </summary>
    public void OnFBLoginChanged(bool loggedIn)
    {
		// Unlike Start, this handler hides only the Facebook button and leaves the usage-sharing
		// button as it is.
		if (!AgeGateTOSDialog.GetUserFBAllowed())
		{
			facebookButton.SetActive(false);
		}
		else if (SharedManagers.facebookManager.IsFBLoggedIn())
        {
            facebookButtonText.text = _localizedDisconnectText;
        }
        else
        {
            facebookButtonText.text = _localizedConnextText;
        }
        UpdatePlayerID();
        return;
    }

    /// <summary>
    /// Blocks map input first, then sets each toggle's icons from its saved preference.
    /// </summary>
    public void Activate()
    {
        pauseMetaMap();
        // Initialize toggle button state with preference setting
        syncMusicButtonStateToPreference();
        syncSoundButtonStateToPreference();
    }

	public void OnToggleMusicRelease()
	{
        // The icon sync runs 0.01 seconds later rather than at once, so it reads the preference as
        // it stands after that delay.
        this.InvokeAsync(0.01f, syncMusicButtonStateToPreference);
		MetricsManager.SendPELBERIXCustomEvents(
			"2646",
			"SETTINGS",
			"MUSIC_TOGGLE",
			string.Empty,
			string.Empty,
			string.Empty,
			string.Empty);
	}

    private void syncMusicButtonStateToPreference()
    {
        bool musicPref = Preferences.GetPreference("Enable music");
        musicOnIcon.SetActive(musicPref);
        musicOffIcon.SetActive(!musicPref);
    }

	public void OnToggleSoundFXRelease()
	{
        this.InvokeAsync(0.01f, syncSoundButtonStateToPreference);
		MetricsManager.SendPELBERIXCustomEvents(
			"2646",
			"SETTINGS",
			"SFX_TOGGLE",
			string.Empty,
			string.Empty,
			string.Empty,
			string.Empty);
	}

    private void syncSoundButtonStateToPreference()
    {
        bool soundPref = Preferences.GetPreference("Enable sound");
        soundFXOnIcon.SetActive(soundPref);
        soundFXOffIcon.SetActive(!soundPref);
    }

	/// <summary>
	/// Builds a help link by appending "?pcpid=" and the given ID to a base URL.
	/// </summary>
	public static string GetLocalizedHelpURL(string pcpid)
	{
		string PCPID = "?pcpid=";
		string kURLBase = HelpURL;
		// For English the plain base is used, so an ID of "42" gives the base followed by
		// "?pcpid=42"; any other language passes the placeholder form to the localization manager
		// first.
		if (Platform.GetCurrentLanguage() != "English")
		{
			kURLBase = SharedManagers.localizationManager.FormatHelpLinkForLocale(NonEnglishHelpURL);
		}
		string url = kURLBase + PCPID + pcpid;
		return url;
	}

    public void OnHelpButtonRelease()
    {
		if (GameDataTunables.IsTeslaEnabled())
		{
			TeslaActivate.OpenHelp();
		}
		else
		{
            // Used only when the alternate help path is off; the link carries the ID chosen by
            // UpdatePlayerID.
            string url = GetLocalizedHelpURL(_playerID);
            Application.OpenURL(url);
		}
		MetricsManager.SendPELBERIXCustomEvents(
			"2646",
			"SETTINGS",
			"HELP",
			string.Empty,
			string.Empty,
			string.Empty,
			string.Empty);
	}

	public void OnTermsOfServiceRelease()
    {
        Application.OpenURL(SharedManagers.localizationManager.FormatTOSLinkForLocale(TermsOfServiceURL));
		MetricsManager.SendPELBERIXCustomEvents(
			"2646",
			"SETTINGS",
			"TOS",
			string.Empty,
			string.Empty,
			string.Empty,
			string.Empty);
	}

    public void OnPrivacyPolicyRelease()
    {
        Application.OpenURL(SharedManagers.localizationManager.FormatTOSLinkForLocale(PrivacyPolicyURL));
		MetricsManager.SendPELBERIXCustomEvents(
			"2646",
			"SETTINGS",
			"PRIVACY_POLICY",
			string.Empty,
			string.Empty,
			string.Empty,
			string.Empty);
	}

    public void OnEULARelease()
    {
        Application.OpenURL(Impressum);
		MetricsManager.SendPELBERIXCustomEvents(
			"2646",
			"SETTINGS",
			"Impressum",
			string.Empty,
			string.Empty,
			string.Empty,
			string.Empty);
    }

    private void pauseMetaMap()
    {
         MetaMapManager.instance.uiController.BlockInput(true);
    }

    /// <summary>
    /// Unblocking input here undoes the block set in Activate.
    /// </summary>
    public void OnResumeRelease()
    {
        MetaMapManager.instance.uiController.BlockInput(false);
		// Unsubscribing here as well as in OnDestroy is harmless, because removing a handler that
		// is not attached does nothing.
		SharedManagers.facebookManager.OnLoginChanged -= OnFBLoginChanged;
		MetricsManager.SendPELBERIXCustomEvents(
			"2646",
			"SETTINGS",
			"RESUME",
			string.Empty,
			string.Empty,
			string.Empty,
			string.Empty);
		Destroy(gameObject);
    }
    public void OnFBButtonRelease()
    {
        FacebookManager fbm = SharedManagers.facebookManager;

        if (fbm.IsFBLoggedIn())
        {
            // The logout dialog and its metrics event appear only if a prefab is assigned; a
            // logged-out player starts the login flow instead.
            if (fbLogOutDialogPrefab != null)
            {
                Instantiate(fbLogOutDialogPrefab);
				MetricsManager.SendPELBERIXCustomEvents(
					"2646",
					"SETTINGS",
					"FB_LOGOUT",
					string.Empty,
					string.Empty,
					string.Empty,
					string.Empty);
            }
        }
        else
        {
            fbm.FBLogin("MAP");
        }
    }

    public void OnUsageSharingButtonRelease()
    {
        Instantiate(usageSharingDialogPrefab);
    }

    public void OnNotificationsButtonRelease()
    {
        Instantiate(notificationsDialogPrefab);
    }

	public void OnGooglePlayLogoutButtonRelease()
	{
		GameServiceCenter gameCenter = SharedManagers.gameServiceCenter;
		gameCenter.SignOut();

		UpdateGoogleLogoutButton();
	}

	public void OnGooglePlayLoginButtonRelease()
	{
		GameServiceCenter gameCenter = SharedManagers.gameServiceCenter;
		// The callback is attached before Authenticate runs, so a result that arrives at once is
		// still seen.
		gameCenter.gameServiceCenterCallback += AuthenticationCallback;
		gameCenter.Authenticate();
	}

	private void AuthenticationCallback(GameServiceCenter.GameCenterCallBackCode result)
	{
		// Only these four results refresh the button and detach the handler; any other code leaves
		// it attached for a later result.
		if (result == GameServiceCenter.GameCenterCallBackCode.ERROR ||
			result == GameServiceCenter.GameCenterCallBackCode.AUTHENTICATION_SUCCESS ||
			result == GameServiceCenter.GameCenterCallBackCode.AUTHENTICATION_FAILED ||
			result == GameServiceCenter.GameCenterCallBackCode.AUTHENTICATION_AUTO_LOGIN)
		{
			UpdateGoogleLogoutButton();

			SharedManagers.gameServiceCenter.gameServiceCenterCallback -= AuthenticationCallback;
		}
	}

	public const string HelpURL = "http://support.example/mobile-faq/peggle-mobile";
	public const string NonEnglishHelpURL = "http://support.example/{0}/mobile-faq/peggle-mobile";
	public const string TermsOfServiceURL = "http://tos.example/legalapp/WEBTERMS/US/{0}/PC/";
	public const string PrivacyPolicyURL = "http://tos.example/legalapp/WEBPRIVACY/US/{0}/PC/";

	public const string Impressum = "https://www.publisher.example/de-de/legal/impressum-swiss";

	public UILabel headerText;
	public UIButton musicBtn;
	public UIButton sfxBtn;
    public GameObject musicOnIcon;
    public GameObject musicOffIcon;
    public GameObject soundFXOnIcon;
    public GameObject soundFXOffIcon;
	public UILabel termsOfServiceText;
	public UILabel privacyPolicyText;
	public UILabel EndUserLicenseAgreementText;
	public GameObject facebookButton;
	public UILabel facebookButtonText;
	public UILabel userIdText;
	public UILabel appVersionText;
	public GameObject fbLogOutDialogPrefab;
	public GameObject notificationsDialogPrefab;
	public GameObject usageSharingDialogPrefab;
	public GameObject usageSharingButton;
	public GooglePlayGamesButton googlePlayGamesButton;

	/// <summary>
	/// Shared with the static audio callback; it is set in Awake and cleared in OnDestroy.
	/// </summary>
	static GUIMetaMapPauseMenuDialog s_Instance = null;
	const string ConnectText = "FacebookConnectButton";
    const string DisconnectText = "FacebookDisconnectButton";
    /// <summary>
    /// Filled once in Start from the connect and disconnect keys.
    /// </summary>
    string _localizedConnextText;
    string _localizedDisconnectText;
    string _playerID;
}
