/*
 * Acts as a scene-wide registry: Awake stores the instance in a static field and gathers the other
 * managers, mostly from its own children, which static properties hand out through that instance.
 * It relays application pause, focus, activation and destroy callbacks to the platform layer and
 * sound engine. It also applies a stored tracking setting on Start, starts push registration once
 * an identifier is available, and derives age-gate thresholds from the locale's country code.
 * Every static accessor reads through _instance, so none works before this Awake has run.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using MiniJSON;

public class SharedManagers : MonoBehaviour
{
	/// <summary>
	/// Static, so subscriptions outlive any single instance; raised by BoardManagerStart.
	/// </summary>
	public static event Action OnBoardManagerStart;

	/// <summary>
	/// Holds whichever instance ran Awake last; a second instance would replace the first for every
	/// accessor.
	/// </summary>
	private static SharedManagers _instance = null;

	private LevelManager _levelManager = null;
	public static LevelManager levelManager
	{
		// Throws a NullReferenceException if read before Awake sets _instance; every accessor
		// below behaves the same way.
		get { return _instance._levelManager; }
	}

	private ServerTunablesManager _serverTunablesManager = null;
	public static ServerTunablesManager serverTunablesManager
	{
		get { return _instance._serverTunablesManager; }
	}

	private ABTestManager _abTestManager = null;
	public static ABTestManager abTestManager
	{
		get { return _instance._abTestManager; }
	}

	private AppInfoManager _appInfoManager = null;
	public static AppInfoManager appInfoManager
	{
		get { return _instance._appInfoManager; }
	}

	private TransactionManager _transactionManager = null;
	public static TransactionManager transactionManager
	{
		get { return _instance._transactionManager; }
	}

	private LocalizationManager _localizationManager = null;
    public static LocalizationManager localizationManager
    {
        get { return _instance._localizationManager; }
    }

    private FacebookManager _facebookManager = null;
    public static FacebookManager facebookManager
    {
        get { return _instance._facebookManager; }
    }

    private BundleManager _bundleManager = null;
    public static BundleManager bundleManager
    {
        get { return _instance._bundleManager; }
    }

	private iMFSManager _iMFSManager = null;
	public static iMFSManager iMFSManager
	{
		get { return _instance._iMFSManager; }
	}

	private Copernicus _copernicus = null;
	public static Copernicus copernicus
	{
		get { return _instance._copernicus; }
	}

	private MTXBundleManager _mtxBundleManager = null;
	public static MTXBundleManager mtxBundleManager
	{
		get { return _instance._mtxBundleManager; }
	}

	private AudioSourceMonitor _audioSourceMonitor = null;
	public static AudioSourceMonitor audioSourceMonitor
	{
		get { return _instance._audioSourceMonitor; }
	}

    private BoostManager _boostManager = null;
    public static BoostManager boostManager
    {
        get { return _instance._boostManager; }
    }

    private AdsMediatorManager _adsMediatorManager = null;
    public static AdsMediatorManager adsMediatorManager
    {
        get { return _instance._adsMediatorManager; }
    }

    private AdsMissionControl _adsMissionControl = null;
    public static AdsMissionControl adsMissionControl
    {
        get { return _instance._adsMissionControl; }
    }

    private IACCatalogManager _catalogManager = null;
    public static IACCatalogManager catalogManager
    {
        get { return _instance._catalogManager; }
    }

    private TransactionDecider _transactionDecider = null;
    public static TransactionDecider transactionDecider
    {
        get { return _instance._transactionDecider; }
    }

	private UIHelper _uiHelper = null;
	public static UIHelper uiHelper
	{
		get { return _instance._uiHelper; }
	}

	private EventManager _eventManager = null;
	public static EventManager eventManager
	{
		get { return _instance._eventManager; }
	}

	private GameServiceCenter _gameServiceCenter = null;
	public static GameServiceCenter gameServiceCenter
	{
		get { return _instance._gameServiceCenter; }
	}

	private AchievementsManager _achievementsManager = null;
	public static AchievementsManager achievementsManager
	{
		get { return _instance._achievementsManager; }
	}

    private ChallengeManager _challengeManager = null;
    public static ChallengeManager challengeManager
    {
        get { return _instance._challengeManager; }
    }

    [HideInInspector]
    public TextAsset[] csvFiles;
    public bool defaultIncentivisedLoginEnabled = false;

	private LogManager _logManager = null;
	public static LogManager logManager
	{
		get { return _instance._logManager; }
	}

	/// <summary>
	/// Raises OnBoardManagerStart for all subscribers and does nothing when none are registered.
	/// </summary>
	public static void BoardManagerStart()
	{
		if (OnBoardManagerStart != null)
		{
			OnBoardManagerStart();
		}
	}

	/// <summary>
	/// Returns null before Awake has run.
	/// </summary>
	public static SharedManagers GetSelf()
	{
		return _instance;
	}

	void Start()
	{
        // The stored value defaults to "true", but bool.TryParse sets its out value to false when
        // parsing fails, so stored text other than true/false in some letter case turns tracking
        // off.
        string trackingEnabledString = Platform.ReadDataFromRegistry("NimbleTracking", "true");
        bool trackingEnabled = true;
        bool.TryParse(trackingEnabledString, out trackingEnabled);
        NimbleBridge_Tracking.GetComponent().SetEnabled(trackingEnabled);

		// The age map is filled here, so GetMinAge called before Start sees an empty map and
		// returns 16 for every country.
		InitializeInternationalComplianceAges();
	}

	private bool _registeredNimblePushToken = false;

	/// <summary>
	/// Runs at most once per instance; the flag is set before the deferred start, so repeat calls
	/// made while waiting are ignored too.
	/// </summary>
	public void RegisterNimblePushTNG(int age)
	{
		if(_registeredNimblePushToken)
			return;
		
		_registeredNimblePushToken = true;

		// Approximates a birth date as the age in years before now and expresses it as seconds
		// since the Unix epoch; age 20 yields the current time's value minus about 20 years of
		// seconds.
		DateTime birthDate = DateTime.UtcNow.AddYears(-1 * age);
		DateTime epochDate = new DateTime(1970, 1, 1, 0, 0, 0, 0);
		TimeSpan utcDelta = (birthDate - epochDate);

		bool sandbox = false;

		// The start call is handed to InvokeWhenConditionIsTrue with IsSynergyReady as the
		// condition, so it depends on the identifier being non-empty.
		this.InvokeWhenConditionIsTrue(() =>
		{
			PDebug.Log("PUSH-TNG START");
			NimbleBridge_PushTNG.GetComponent().Start(NimbleBridge_SynergyEnvironment.GetComponent().GetSynergyId(), utcDelta.TotalSeconds, sandbox);
		}, IsSynergyReady);
	}

	private bool IsSynergyReady()
	{
		return NimbleBridge_SynergyEnvironment.GetComponent().GetSynergyId() != string.Empty;
	}
	
    void OnDestroy()
    {
        Platform.CleanUp();
    }

    /// <summary>
    /// Resumes the platform layer only when the app leaves pause; exceptions from Resume are logged
    /// and swallowed here, unlike in OnApplicationFocus.
    /// </summary>
    void OnApplicationPause(bool pauseStatus)
    {
        try
        {
            if (pauseStatus == false)
            {
                Platform.Resume();
            }
        }
        catch (Exception)
        {
            PDebug.LogError("Caught error in SharedManagers::OnApplicationPause");
        }
    }

    void OnApplicationFocus(bool pauseStatus)
    {
        if (pauseStatus == false)
        {
            Platform.Resume();
        }
    }

    /// <summary>
    /// bool.Parse throws on text other than true/false in some letter case. Sound resumes only when
    /// not resigning active and audioSourceMonitor reports no other audio playing.
    /// </summary>
    void OnApplicationActive(string resignActiveStr)
    {
        bool isOtherAudioPlaying = audioSourceMonitor.IsOtherAudioPlaying();
        bool resignActive = bool.Parse(resignActiveStr);

        if (!resignActive && !isOtherAudioPlaying)
        {
            // Resume Wwise sounds
            AkSoundEngine.WakeupFromSuspend();
        }
    }

    /// <summary>
    /// Components come from this object for the log manager and from this object or its children
    /// for most others, while three managers come from their own GetInstance methods. A component
    /// that isn't found leaves its accessor returning null.
    /// </summary>
    void Awake()
	{
		_instance = this;
		_logManager = GetComponent<LogManager>();
        _levelManager = GetComponentInChildren<LevelManager>();
		_serverTunablesManager = GetComponentInChildren<ServerTunablesManager>();
		_abTestManager = GetComponentInChildren<ABTestManager>();
		_appInfoManager = GetComponentInChildren<AppInfoManager>();
		_transactionManager = GetComponentInChildren<TransactionManager>();
		_localizationManager = LocalizationManager.GetInstance();
        _facebookManager = FacebookManager.GetInstance();
        _bundleManager = BundleManager.GetInstance();
		_iMFSManager = GetComponentInChildren<iMFSManager>();
		_copernicus = GetComponentInChildren<Copernicus>();
		_mtxBundleManager = GetComponentInChildren<MTXBundleManager>();
		_audioSourceMonitor = GetComponentInChildren<AudioSourceMonitor>();
        _boostManager = GetComponentInChildren<BoostManager>();
        _adsMediatorManager = GetComponentInChildren<AdsMediatorManager>();
        _adsMissionControl = GetComponentInChildren<AdsMissionControl>();
        _catalogManager = GetComponentInChildren<IACCatalogManager>();
        _transactionDecider = GetComponentInChildren<TransactionDecider>();
		_uiHelper = GetComponentInChildren<UIHelper>();
		_eventManager = GetComponentInChildren<EventManager>();
		_gameServiceCenter = GetComponentInChildren<GameServiceCenter>();
		_achievementsManager = GetComponentInChildren<AchievementsManager>();
        _challengeManager = GetComponentInChildren<ChallengeManager>();
    }

    // International Compliance: Taking country ISO code and returning the minimum age requirement
	Dictionary<string,int> compliantAgeMap = new Dictionary<string, int>();
    /// <summary>
    /// Fills the per-country minimum ages read by GetMinAge; countries not listed fall back there.
    /// </summary>
    private void InitializeInternationalComplianceAges()
    {
		compliantAgeMap["AU"] = 13; // Australia
		compliantAgeMap["BE"] = 16; // Belgium
		compliantAgeMap["CN"] = 16; // China
		compliantAgeMap["DK"] = 16; // Denmark
		compliantAgeMap["FI"] = 16; // Finland
		compliantAgeMap["FR"] = 16; // France
		compliantAgeMap["DE"] = 16; // Germany
		compliantAgeMap["HU"] = 16; // Hungary
		compliantAgeMap["IE"] = 16; // Ireland
		compliantAgeMap["IT"] = 16; // Italy
		compliantAgeMap["JP"] = 13; // Japan
		compliantAgeMap["KR"] = 18; // Korea
		compliantAgeMap["NO"] = 16; // Norway
		compliantAgeMap["PL"] = 16; // Poland
		compliantAgeMap["PT"] = 16; // Portugal
		compliantAgeMap["RU"] = 14; // Russia
		compliantAgeMap["ES"] = 14; // Spain
		compliantAgeMap["SE"] = 16; // Sweden
		compliantAgeMap["NL"] = 16; // Netherlands
		compliantAgeMap["US"] = 13; // USA
		compliantAgeMap["CA"] = 13; // Canada
    }

	// Taking the player's age and return a bool if they must be in an age-gate
	public bool IsChildDirectedTreatment()
	{
		// Uses 16 for any code in the IsEURegion list and 18 for all others, without consulting
		// compliantAgeMap; "FR" with age 15 gives true, "US" with 17 gives true, "US" with 18
		// gives false.
		int minAge;
		string countryShortCode = GetCountryShortCode();
		if(IsEURegion(countryShortCode))
		{
			minAge = 16;
		}
		else
		{
			minAge = 18;
		}

		return AgeGateTOSDialog.GetUserAge() < minAge;
	}

    // Returns the current map's required age
    public int GetMinAge()
    {
		int minAge = 16; // Default minimum age - Per GDPR law, the age must be at least 16
		string countryShortCode = GetCountryShortCode();

		// The map wins first, e.g. "KR" gives 18 and "US" 13; a listed region missing from the
		// map, such as "AT", gets 16, and so does any other code through the initial value, e.g.
		// "BR".
		if(compliantAgeMap.ContainsKey(countryShortCode))
		{
			minAge = compliantAgeMap[countryShortCode];
		}
		else if(IsEURegion(countryShortCode))
		{
			// Account for EU countries that are not in the map
			minAge = 16;
		}

        return minAge;
    }

	/// <summary>
	/// Exact, case-sensitive match against the 41 two-letter codes listed; "fr" or "FRA" return
	/// false.
	/// </summary>
	public bool IsEURegion(string countryCode)
	{
		return countryCode == "AT" ||
			   countryCode == "BE" ||
			   countryCode == "BG" ||
			   countryCode == "HR" ||
			   countryCode == "CY" ||
			   countryCode == "CZ" ||
			   countryCode == "DK" ||
			   countryCode == "EE" ||
			   countryCode == "FI" ||
			   countryCode == "FR" ||
			   countryCode == "DE" ||
			   countryCode == "GR" ||
			   countryCode == "HU" ||
			   countryCode == "IE" ||
			   countryCode == "LV" ||
			   countryCode == "LT" ||
			   countryCode == "LU" ||
			   countryCode == "MT" ||
			   countryCode == "NL" ||
			   countryCode == "PL" ||
			   countryCode == "PT" ||
			   countryCode == "RO" ||
			   countryCode == "SK" ||
			   countryCode == "SI" ||
			   countryCode == "GB" ||
			   countryCode == "AL" ||
			   countryCode == "AD" ||
			   countryCode == "BA" ||
			   countryCode == "GE" ||
			   countryCode == "XK" ||
			   countryCode == "MK" ||
			   countryCode == "MD" ||
			   countryCode == "MC" ||
			   countryCode == "ME" ||
			   countryCode == "SM" ||
			   countryCode == "RS" ||
			   countryCode == "TR" ||
			   countryCode == "VA" ||
			   countryCode == "IS" ||
			   countryCode == "LI" ||
			   countryCode == "CH";
	}

    // Parse the current country code from the locale.
    // Format is [language]_[locale] e.g. "EN_US"
    public string GetCountryShortCode()
    {
        // Takes the characters at index 3 and 4; a locale shorter than five characters makes
        // Substring throw ArgumentOutOfRangeException.
        return Platform.GetCurrentLocale().Substring(3,2);
    }
}
