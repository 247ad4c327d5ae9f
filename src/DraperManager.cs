/*
 * Requests and shows full-screen promotional ads through Lanronix.Draper. Awake configures the
 * library once and records session and ad timestamps. ShowPlacement gathers segmentation
 * parameters and starts an asynchronous load. Its callback, OnPlacementLoaded, shows the ad only
 * if the response arrived within the tunable timeout. While an ad is up, the input blocker and the
 * BackButton component are active, and OnDraperClosed turns them off again. The session start,
 * pause and last-ad times are shared fields that feed the SessionTime and TimeSinceAd parameters.
 */
using System;
using System.Collections.Generic;
using Lanronix;
using UnityEngine;

/** 
 * Helper class handling Draper ad requests. 
 * */
public class DraperManager : MonoBehaviour {
	
	/** Draper protocol to use, should match the *AndroidManifest.xml 
	 * */
	public string protocol;
	
	/** Draper product ID */
	public string productID;
	
	/** Input block object during interstitial ad playback */
	public GameObject nativeAdInputBlocker;

	/** Draper test parameter, set to true to get health check ads */
	public static bool testDeviceFlag = false;
	
	/// <summary>
	/// Every request uses this one placement; callers vary only the GameLocation parameter.
	/// </summary>
	private const string placementName = "main";
	private const int SessionTimeoutMinutes = 10;
	private BackButton _backButton;
	private DateTime _timeSessionStarted;
	private DateTime _timeSessionPaused;
	private DateTime _timeLastAdShown;
	private DateTime _timeAdRequested;
	/// <summary>
	/// ShowPlacement overwrites this from server tunables on every request; 2 is only the value
	/// before the first request.
	/// </summary>
	private int _adRequestTimeoutSeconds = 2;

	/// <summary>
	/// Awake sets this, so the most recent DraperManager to wake replaces any earlier one; it is
	/// null until then.
	/// </summary>
	private static DraperManager _instance = null;
	public static DraperManager instance {
		get {	 return _instance; }
	}

	/// <summary>
	/// Needs nativeAdInputBlocker assigned and a BackButton on the same GameObject, otherwise the
	/// calls below throw. Both start disabled so that no input is blocked before an ad is shown.
	/// </summary>
	void Awake () {
		_instance = this;
		_timeSessionStarted = DateTime.UtcNow;
		_timeLastAdShown = DateTime.UtcNow;

		_timeSessionPaused = DateTime.MinValue;
		nativeAdInputBlocker.SetActive(false);

		string twoLetterLocale = SharedManagers.localizationManager.GetTwoLetterLocale();

		string android = "android";
		string serverHostEnv = "https://draper-staging.example";
		// Only the live environment uses the second host; every other environment uses the first.
		if (Platform.GetServerEnv() == EPlatform_Server_Environment.Server_Environment_Live) {
			serverHostEnv = "draper.example";
		}

		_backButton = GetComponent<BackButton>();
		_backButton.enabled = false;
		
		Lanronix.Draper.Configure (protocol, serverHostEnv, productID, android, twoLetterLocale);

	}

	/// <summary>
	/// A pause of SessionTimeoutMinutes or more starts a new session. For example, a 12 minute
	/// pause resets SessionTime to 0, while after a 9 minute pause it keeps counting from the old
	/// start.
	/// </summary>
	private void OnApplicationPause(bool paused) {
		if (paused) { //App pause
			_timeSessionPaused = DateTime.UtcNow;
		} else {	//App unpause
			TimeSpan elapsed = DateTime.UtcNow - _timeSessionPaused;
			if (elapsed.TotalMinutes >= SessionTimeoutMinutes) {
				_timeSessionStarted = DateTime.UtcNow;
			}
		}
	}

	//------ ad request -------

	/*
	 * The location parameter corresponds to the ?location_parameter column in the Display Location Library
	 */
	public void ShowPlacement(string location) {
		_adRequestTimeoutSeconds = ServerTunablesManager.QueryInt("draperTimeoutSeconds", 2);
		PDebug.LogColor("red", "Draper timeout is " + _adRequestTimeoutSeconds + " seconds");

		Dictionary<string,string> paramDict = new Dictionary<string,string>();
		paramDict["GameLocation"] = location;
		AddSegmentationParams(ref paramDict);

		// Stamped just before Load so that OnPlacementLoaded measures the full round trip.
		_timeAdRequested = DateTime.UtcNow;

		Lanronix.Draper.Base.Load(placementName, paramDict, OnPlacementLoaded );
	}

	void OnPlacementLoaded(bool loadSuccessful) {
		PDebug.LogColor("red", "ShowDraper response: " + loadSuccessful);
		TimeSpan delta = DateTime.UtcNow - _timeAdRequested;
		// A late response is dropped even when the ad loaded. With a 2 second timeout, a reply
		// after 2.5 s shows nothing, while one at exactly 2.0 s still passes because the test is
		// strictly greater.
		if (delta.TotalSeconds > _adRequestTimeoutSeconds) {
			PDebug.LogColor("red", "ShowDraper response exceeded timeout, dismissing ad");
		} else if (loadSuccessful) {
			// Input is blocked and the back button enabled before Show. OnDraperClosed undoes
			// both, so every shown ad must reach that callback or input stays blocked.
			nativeAdInputBlocker.SetActive(true);
			_backButton.enabled = true;
			Lanronix.Draper.Base.Show(OnDraperClosed);
			// TimeSinceAd counts from when Show is called, not from when the ad closes.
			_timeLastAdShown = DateTime.UtcNow;
		}
	}

	/// <summary>
	/// Only sets the library flag; the BackButton component is enabled only between Show and
	/// OnDraperClosed.
	/// </summary>
	public void HandleBackButton() {
		Lanronix.Draper.Base.backButtonPressed = true;
	}

	void OnDraperClosed(bool clicked) {
		_backButton.enabled = false;
		nativeAdInputBlocker.SetActive(false);
		PDebug.LogColor("red", "OnDraperClosed clicked: " + clicked);
	}

	/// <summary>
	/// Fills paramDict with string values: booleans become "True" or "False" and counts become
	/// decimal text. A later assignment to the same key overwrites an earlier one.
	/// </summary>
	private void AddSegmentationParams(ref Dictionary<string,string> paramDict) {
		PersistedDataManager pdMgr = PersistedDataManager.instance;
		LevelManager levelMgr = SharedManagers.levelManager;
		paramDict["monetized"] = pdMgr.GetIsMonetizer().ToString();
		paramDict["FailLstGame"] = (MetricsManager.telemetry_eor != "win").ToString();
		int maxLevelPlayed = pdMgr.GetMaxLevelPlayed();
		// maxLevelPlayed is treated as one past the last played index, so 5 gives index 4, and 0
		// is clamped to index 0 rather than -1.
		int lastPlayedLevelIdx = Mathf.Max(0, maxLevelPlayed - 1);
		string lastPlayedSceneName = levelMgr.GetLevelSceneName(lastPlayedLevelIdx);
		paramDict["ConsecutiveLosses"] = pdMgr.GetLivesLostOnLevel(lastPlayedSceneName).ToString();
		paramDict["TotPrch"] = pdMgr.GetLifetimePurchaseCount().ToString();
		paramDict["CrewGate"] = levelMgr.GetCrewGateIndexForLevel(pdMgr.GetCrewGateName()).ToString();
		paramDict["LstPlayLvl"] = maxLevelPlayed.ToString();
		paramDict["FBConn"] = SharedManagers.facebookManager.IsFBLoggedIn().ToString();
		//If in a level, objective = Current, if in Metamap, Node = next node
		if (Managers.InstanceInitialized()) {
			LevelObjective obj = Managers.objectivesManager.GetPrimaryObjective();
			string levelPromoStr = "OrangePeg";
			if (obj is StyleShotObjective) {
				levelPromoStr = "StyleShot";
			} else if (obj is EggHatcherObjective) {
				levelPromoStr = "EggHatcher";
			} else if (obj is DropTheThingObjective) {
				levelPromoStr = "GemDrop";
			}
			paramDict["LevelPromo"] = levelPromoStr;
		} else if (MetaMapManager.instance) {
			// Falls back to the last played scene when GetFirstLevelInSeries returns nothing.
			string lasLevelInSeries = levelMgr.GetFirstLevelInSeries(lastPlayedSceneName);
			if (string.IsNullOrEmpty(lasLevelInSeries)) {
				lasLevelInSeries = lastPlayedSceneName;
			}
			MetaMapNode node = MetaMapManager.instance.GetNodeForLevel(lasLevelInSeries);
			// A missing node or a boss battle node reports OrangePeg, the same default used inside
			// a level.
			paramDict["LevelPromo"] = node == null || node.nodeType == MetaMapNodeType.BossBattle 
				? "OrangePeg" : node.nodeType.ToString();
		}

		paramDict["RingOfFire"] = BoostManager.GetBoostInventoryCount(Boost.BoostType.RingOfFire).ToString();
		paramDict["GreenPegs"] = BoostManager.GetBoostInventoryCount(Boost.BoostType.ExtraGreenPegs).ToString();
		paramDict["PurplePegs"] = BoostManager.GetBoostInventoryCount(Boost.BoostType.ExtraPurplePegs).ToString();
		paramDict["SuperGuide"] = BoostManager.GetBoostInventoryCount(Boost.BoostType.SuperGuide).ToString();
		paramDict["MoreBalls"] = BoostManager.GetBoostInventoryCount(Boost.BoostType.ExtraBalls).ToString();
		paramDict["RingOfFireUsed"] = pdMgr.GetItemUsedCount("Boosts", Boost.BoostType.RingOfFire.ToString()).ToString();
		paramDict["GreenPegsUsed"] = pdMgr.GetItemUsedCount("Boosts", Boost.BoostType.ExtraGreenPegs.ToString()).ToString();
		paramDict["PurplePegsUsed"] = pdMgr.GetItemUsedCount("Boosts", Boost.BoostType.ExtraPurplePegs.ToString()).ToString();
		paramDict["SuperGuideUsed"] = pdMgr.GetItemUsedCount("Boosts", Boost.BoostType.SuperGuide.ToString()).ToString();
		paramDict["MoreBallsUsed"] = pdMgr.GetItemUsedCount("Boosts", Boost.BoostType.ExtraBalls.ToString()).ToString();
		paramDict["MoreBallsPOLUsed"] = pdMgr.GetItemUsedCount("Boosts", Boost.BoostType.ExtraBalls.ToString()).ToString();
		paramDict["BombsPOLUsed"] = pdMgr.GetItemUsedCount("Boosts", Boost.BoostType.TimeBombExtender.ToString()).ToString();
		paramDict["EggNetsPOLUsed"] = pdMgr.GetItemUsedCount("Boosts", Boost.BoostType.EggNet.ToString()).ToString();
		paramDict["BossRetryUsed"] = pdMgr.GetItemUsedCount("Boosts", Boost.BoostType.BossBattleRetry.ToString()).ToString();
		paramDict["EventActive"] = SharedManagers.eventManager.IsEventAvailable().ToString();
		bool eventOptIn = !string.IsNullOrEmpty(pdMgr.GetActiveEvent());
		paramDict["EventOptIn"] = eventOptIn.ToString();
		paramDict["LstPrchDays"] = pdMgr.GetDaysSinceLastPurchase().ToString();
		paramDict["DaysSinceInstall"] = pdMgr.GetDaysSinceInstall().ToString();
		bool ageVerified = AgeGateTOSDialog.IsUserAgeVerified(SharedManagers.GetSelf().GetMinAge());
		paramDict["AgeVerified"] = ageVerified.ToString();
		paramDict["TestDeviceParameter"] = testDeviceFlag.ToString();
		paramDict["build"] = Platform.GetPlatform().GetFullBundleVersion();

		// Only age-verified players send the encrypted player id together with an idtype. Others
		// send an Md5Sum of the device identifier with a fixed suffix and no idtype.
		if (ageVerified) {
			paramDict["uuid"] = PeggleUtil.Instance.EncryptedPlayerId;
			paramDict["idtype"] = "idfv";
		} else {
			paramDict["uuid"] = PeggleUtil.Instance.Md5Sum(SystemInfo.deviceUniqueIdentifier, "-pegglex-draper");
		}
		paramDict["FormFactor"] = SystemInfo.deviceModel;
		paramDict["OSVersion"] = SystemInfo.operatingSystem;
		// The int cast truncates, so 9.8 minutes is reported as 9.
		paramDict["SessionTime"] = ((int)(DateTime.UtcNow - _timeSessionStarted).TotalMinutes).ToString();
		paramDict["TimeSinceAd"] = ((int)(DateTime.UtcNow - _timeLastAdShown).TotalMinutes).ToString();
		paramDict["Country"] = Platform.GetCurrentLocale();
	}
}
