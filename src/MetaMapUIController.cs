/*
 * Owns the meta map's screen-space UI. Start creates the HUD, hides its overscroll indicators and
 * sets up the event icon, which appears either at once or when the event manager later reports an
 * event. When MetaMapManager raises OnMetaMapStart, a coroutine raises OnUpdateUI every half
 * second and creates the daily challenge icon once challenges are available. The other methods
 * spawn dialogs through DialogManager, toggle input blocking and fade the overscroll indicators,
 * and they rely on Start having set the HUD fields first.
 */
using System.Collections;
using UnityEngine;

public class MetaMapUIController : MonoBehaviour
{
	/// <summary>
	/// Seconds between passes of the UpdateUI coroutine.
	/// </summary>
	private const float UpdateDelay = 0.5f;
	public delegate void OnUIBlockUpdatedEvent(bool blockActive);
	public event System.Action OnUpdateUI;
	/// <summary>
	/// Raised by BlockInput after both blockers change, carrying the new block state.
	/// </summary>
	public event OnUIBlockUpdatedEvent OnUIBlockUpdated;

	// parameters used to fill out prefab values
	public tk2dTextMesh notificationTextMesh;

	public GameObject lifeBankDialogPrefab;
	public GameObject inputBlocker;
	public GameObject crewGateDialogPrefab; //The alerting dialog that pops up when you initially encounter a crew gate level
	public GameObject crewGateTimerDialogPrefab; //The dialog that pops up after you've already encountered a crew gate level
	public GameObject crewGateConfirmationDialogPrefab; //The dialog that pops up when you attempt to play a level that you don't have all crew gate hearts for
	public GameObject crewGateMasterHeartDialogPrefab;
	public GameObject pauseDialogPrefab;
	public GameObject masterHeartExpireDialogPrefab;
	public GameObject masterHeartConfirmationDialogPrefab;
	public GameObject endOfGameDialogPrefab;
	public GameObject returningPlayerDialog;
	public GameObject hudPrefabWithCoins;

	private MetaMapHUD _hud;
	private UISprite _overscrollIndicatorTop;
	private UISprite _overscrollIndicatorBottom;
	private bool _currencyPreference;
	public Vector3 hudPosition;
	/// <summary>
	/// Together with the caller's visibility flag, makes ShowCrewGateDialog choose a timer-style
	/// dialog.
	/// </summary>
	private bool _forceCrewGateTimerVisible;

	void Start()
	{
		Camera.main.orthographicSize = CameraFXManager.CurrentCameraOrthographicSize;

		MetaMapManager mmm = MetaMapManager.instance;
		mmm.OnMetaMapStart += OnMetaMapStart;
		
		GameObject hudGO = (GameObject)Instantiate(hudPrefabWithCoins);
		hudGO.transform.position = hudPosition;
		_hud = hudGO.GetComponent<MetaMapHUD>();

		SelectOverscrollIndicatorSprites();
		SetOverscrollIndicatorAlpha(0.0f, 0.0f);
		_currencyPreference = false;

		SetupEventIcon();
	}

	void OnDestroy()
	{
		// Removes the handler added in SetupEventIcon, so the event manager stops calling into
		// this destroyed controller.
		SharedManagers.eventManager.OnEventAvailable -= OnEventAvailable;
	}

	
	public void SetupChallengeIconIfNeeded() {
		// Creates the icon at most once, and only after the challenge manager reports challenges;
		// the UpdateUI loop retries on every pass until then.
		if (_challengeIcon == null) {
			if (SharedManagers.challengeManager.AreChallengesAvailable()) {
				GameObject challenge = (GameObject)Instantiate(challengeIconPrefab);
				_challengeIcon = challenge.GetComponent<DailyChallengeButton>();
			}
		}
	}

	
	public MetaMapEventIcon eventIcon {
		get {
			return _eventIcon;
		}
	}
	public DailyChallengeButton challengeIcon {
		get {
			return _challengeIcon;
		}
	}

	private MetaMapEventIcon _eventIcon;
	public GameObject challengeIconPrefab;
	private DailyChallengeButton _challengeIcon;

	private void SetupEventIcon()
	{
		EventManager eventManager = SharedManagers.eventManager;

		//Subscribe to the event availability event so that we can instantiate the event icon if it later becomes available
		eventManager.OnEventAvailable += OnEventAvailable;

		//If an event is active when we load the meta map, instantiate the event icon
		if (eventManager.IsEventAvailable())
		{
			// Subscription happens before this check, so both a current event and a later one
			// reach InstantiateEventIcon, which ignores repeat calls.
			InstantiateEventIcon();
		}
	}

	private void OnEventAvailable(EventData eventData)
	{
		InstantiateEventIcon();
	}

	private void InstantiateEventIcon()
	{
		//Bail if we've already instantiated the event icon
		if (_eventIcon != null)
		{
			return;
		}

		EventManager eventManager = SharedManagers.eventManager;

		//Instantiate the event icon and get a reference to the script on that icon
		GameObject eventIconPrefab = eventManager.GetCurrentEventIconPrefab();
		GameObject eventIconGO = (GameObject)Instantiate(eventIconPrefab);
		_eventIcon = eventIconGO.GetComponent<MetaMapEventIcon>();

		//Position the event icon
		Transform eventIconTransform = _eventIcon.transform;
		// Keeps the prefab's x and y and moves the icon to the HUD's depth.
		Vector3 position = eventIconTransform.position;
		position.z = hudPosition.z;
		eventIconTransform.position = position;
	}

	private void SelectOverscrollIndicatorSprites()
	{
		_overscrollIndicatorTop = _hud.overscrollIndicatorTop;
		_overscrollIndicatorBottom = _hud.overscrollIndicatorBottom;
	}

	private void OnMetaMapStart()
	{
		StartCoroutine(UpdateUI());
	}

	private IEnumerator UpdateUI()
	{
		// Runs until the coroutine is stopped along with this object. Each pass raises OnUpdateUI
		// if anyone is listening, then waits UpdateDelay seconds.
		while (true)
		{
			if (OnUpdateUI != null) OnUpdateUI();
			SetupChallengeIconIfNeeded();
			yield return new WaitForSeconds(UpdateDelay);
		}
	}

	public void SetNotification(string text)
	{
		notificationTextMesh.text = text;
		notificationTextMesh.Commit();
	}

	public void ShowLifeBankDialog(string telemetryLocation)
	{
		GameObject dialogBoxGO = DialogManager.SpawnDialog(lifeBankDialogPrefab, true);
		GUILifeBankDialog.telemetryLocation = telemetryLocation;
	}

	public void BlockInput(bool block)
	{
		// The scene blocker and the HUD's own blocker are toggled together before listeners are
		// told.
		inputBlocker.SetActive(block);
		_hud.inputBlocker.SetActive(block);

		if (OnUIBlockUpdated != null)
		{
			OnUIBlockUpdated(block);
		}
	}

	public void ShowCrewGateDialog(string titleString, string flavorTextUpperString, string flavorTextLowerString, bool isFree, bool useCrewGateTimer, bool isCrewGateTimerVisible, MTXBundle crewGateBundle, CrewGateDefinition crewGateData)
	{
		GameObject dialogBoxGO;

		bool isMasterHeartDialog = false;
		// With no timer, or a timer that is not yet visible, the plain crew gate dialog is used.
		// With a visible timer, a bundle that includes unlimited lives gets the master heart
		// dialog, and any other bundle gets the timer dialog.
		if (useCrewGateTimer)
		{
			if (isCrewGateTimerVisible || _forceCrewGateTimerVisible)
			{
				if (DoesBundleIncludeUnlimitedLives(crewGateBundle))
				{
					// With alternate SKUs on, the bundle is swapped for the alternate unlimited
					// lives bundle before it reaches the dialog.
					if (MTXBundleManager.useAlternateSKUs)
					{
						crewGateBundle = SharedManagers.mtxBundleManager.GetMTXBundle("UnlimitedLivesWithCrewGateAlternate");
					}
					dialogBoxGO = DialogManager.SpawnDialog(crewGateMasterHeartDialogPrefab, true);
					isMasterHeartDialog = true;
				}
				else
				{
					dialogBoxGO = DialogManager.SpawnDialog(crewGateTimerDialogPrefab, true);
				}
			}
			else
			{
				dialogBoxGO = DialogManager.SpawnDialog(crewGateDialogPrefab, true);
			}
		}
		else
		{
			dialogBoxGO = DialogManager.SpawnDialog(crewGateDialogPrefab, true);
		}

		// Every branch ends here, and isMasterHeartDialog tells the dialog which variant it is.
		GUICrewGateDialog crewGateDialog = dialogBoxGO.GetComponent<GUICrewGateDialog>();
		crewGateDialog.Show(titleString, flavorTextUpperString, isFree, useCrewGateTimer, crewGateBundle, isMasterHeartDialog, crewGateData);
	}

	private bool DoesBundleIncludeUnlimitedLives(MTXBundle bundle)
	{
		// True if the primary offer or any bonus offer is unlimited lives; with a null bonus list,
		// only the primary is checked.
		if (bundle.primaryOffer.itemID == StoreItemID.UnlimitedLives)
		{
			return true;
		}

		if (bundle.bonusOffers != null)
		{
			for (int i = 0, count = bundle.bonusOffers.Length; i < count; i++)
			{
				if (bundle.bonusOffers[i].itemID == StoreItemID.UnlimitedLives)
				{
					return true;
				}
			}
		}

		return false;
	}

	public void ShowCrewGateConfirmationDialog(bool friendsHelped, bool timerCompleted, System.Action onCloseCallback, string masterNameID)
	{
		// With unlimited lives already active, the master heart dialog gets the close callback;
		// otherwise the standard confirmation dialog does, and only it receives friendsHelped and
		// timerCompleted.
		if (PersistedDataManager.instance.GetUnlimitedLivesActive())
		{
			GameObject dialogBoxGO = DialogManager.SpawnDialog(masterHeartConfirmationDialogPrefab, true);
			MasterHeartInfoDialog masterHeartDialog = dialogBoxGO.GetComponent<MasterHeartInfoDialog>();
			masterHeartDialog.AdjustLevelString(masterNameID);
			masterHeartDialog.onCloseCallback += onCloseCallback;
		}
		else
		{
			ShowFinalCrewGateConfirmationDialog(friendsHelped, timerCompleted, onCloseCallback);
		}
	}

	private void ShowFinalCrewGateConfirmationDialog(bool friendsHelped, bool timerCompleted, System.Action onCloseCallback)
	{
		GameObject dialogBoxGO = DialogManager.SpawnDialog(crewGateConfirmationDialogPrefab, true);
		CrewGateConfirmationDialog crewGateConfirmationDialog = dialogBoxGO.GetComponent<CrewGateConfirmationDialog>();
		crewGateConfirmationDialog.Show(friendsHelped, timerCompleted, onCloseCallback);
	}

	public void ShowMasterHeartWarningDialog()
	{
		GameObject dialogBoxGO = DialogManager.SpawnDialog(masterHeartExpireDialogPrefab, true);
	}

	public void ShowMasterHeartInfoDialog()
	{
		GameObject dialogBoxGO = DialogManager.SpawnDialog(masterHeartConfirmationDialogPrefab, true);
		MasterHeartInfoDialog masterHeartDialog = dialogBoxGO.GetComponent<MasterHeartInfoDialog>();
		// Turns off relative level text and swaps in the warning body, unlike the confirmation
		// path, which calls AdjustLevelString.
		masterHeartDialog.useRelativeLevel = false;
		masterHeartDialog.SetBodyTextID("MasterHeartWarningBody");
	}

	public void ShowPauseMenuDialog()
	{
		GameObject pauseDialogBoxGO = DialogManager.SpawnDialog(pauseDialogPrefab, true);
		GUIMetaMapPauseMenuDialog pauseDialog = pauseDialogBoxGO.GetComponent<GUIMetaMapPauseMenuDialog>();
		pauseDialog.Activate();
		
		MetricsManager.SendPELBERIXCustomEvents("2646", "SETTINGS", string.Empty, string.Empty, string.Empty, string.Empty, string.Empty);
	}

	public void ShowEndOfGameDialog()
	{
		GameObject endOfGameDialogBoxGO = DialogManager.SpawnDialog(endOfGameDialogPrefab, true);
	}

	public void ShowReturningPlayerDialog(System.Action onCloseCallback)
	{
		GameObject returningPlayerDialogGO = DialogManager.SpawnDialog(returningPlayerDialog, true);
		ReturningPlayerDialog returningPlayerDialogComponent = returningPlayerDialogGO.GetComponent<ReturningPlayerDialog>();
		returningPlayerDialogComponent.SetOnCloseCallback(onCloseCallback);
	}
	
	public GameObject facebookLoginDialogPrefab;

	public void FacebookLogin()
	{
		FacebookManager facebookManager = SharedManagers.facebookManager;
		// Acts as a toggle: when logged out it opens the login dialog if a prefab is assigned, and
		// when logged in it logs out. The telemetry event is sent either way.
		if (!facebookManager.IsFBLoggedIn())
		{
			if (facebookLoginDialogPrefab != null)
			{
				DialogManager.SpawnDialog(facebookLoginDialogPrefab, true);
			}
		}
		else
		{
			facebookManager.FBLogout();
		}

		MetricsManager.SendPELBERIXCustomEvents("2646", "FB_BUTTON_TAP", string.Empty, string.Empty, string.Empty, string.Empty, string.Empty);
	}

	public void SetOverscrollIndicatorAlpha(float topAlpha, float bottomAlpha)
	{
		// Only alpha changes, and each indicator keeps its colour; Start calls this with zeros to
		// hide both.
		Color colorTop = _overscrollIndicatorTop.color;
		colorTop.a = topAlpha;
		_overscrollIndicatorTop.color = colorTop;

		Color colorBottom = _overscrollIndicatorBottom.color;
		colorBottom.a = bottomAlpha;
		_overscrollIndicatorBottom.color = colorBottom;
	}

	public void ForceShowLives(bool show) {
		_hud.heartUIHelper.ForceShowLives(show);
	}
}
