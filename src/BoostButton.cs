/*
 * Drives one boost button in the play UI. Start hides buttons whose boss-battle flag doesn't match
 * the current game and shows a lock on locked boosts. For unlocked, available boosts, it registers
 * click handlers and subscribes to boost-manager and board events. A click while ready to shoot
 * either switches the boost on or off or, with an empty inventory, opens an upsell or info dialog
 * or asks the manager for more boosts. Tutorials are queued on board state changes once objectives
 * initialize, and the counter, buy and info panels follow the inventory count.
 */
using UnityEngine;
using System;

public class BoostButton : MonoBehaviour {
  public bool available;
  public bool isBossBattleBoost;
  public Boost.BoostType boostType;

  public tk2dTextMesh	counterText;
  public GameObject icon;
  public GameObject counterContainer;
  public GameObject buyContainer;
  public GameObject infoContainer;

  public GameObject lockImage;
  public GameObject activateImage;

  public GameObject purchaseUpsellPrefab;
  public GameObject informationDialogPrefab;

  public bool useInfoIcon = false;
  private bool _boostActive = false;
  private bool _inTutorial = false;
  private bool _isLocked = false;
  private BoostManager _boostManager;
  private TutorialHandler _tutorialHandler;

  private Boost _boost;
  private bool availableForPurchase;

  public bool unlocked() {
    return SharedManagers.boostManager.IsBoostUnlocked(boostType);
  }

  void Start() {
    _boostManager = SharedManagers.boostManager;

    // A button stays visible only when isBossBattleBoost matches whether a boss battle is active.
    // Otherwise it is deactivated before any subscription is made.
    if (!Managers.bossBattleManager.isBossBattleActive && isBossBattleBoost || 
      (Managers.bossBattleManager.isBossBattleActive && !isBossBattleBoost)) {
        gameObject.SetActive(false);
        return;
    }

    // Locked boosts register no click handlers or events, so they never respond to taps.
    if (!_boostManager.IsBoostUnlocked(boostType)) {
      counterContainer.SetActive(false);
      if (lockImage != null) {
        lockImage.SetActive(true);
      }
    } else {
      if (Managers.bossBattleManager.isBossBattleActive != isBossBattleBoost) {
        gameObject.SetActive(false);
      } else if (available) {
        // Clicks on the buy and info containers run the same OnClick as the button itself. Null
        // objects or objects without a tk2dUIItem are skipped.
        RegisterClickHandler(gameObject);
        RegisterClickHandler(buyContainer);
        RegisterClickHandler(infoContainer);

        UpdateCounterText ();
        _boostManager.OnBoostActivated += OnBoostModified;
        _boostManager.OnBoostDeactivated += OnBoostDeactivated;
        _boostManager.OnBoostInventoryChanged += OnBoostModified;
        Managers.objectivesManager.OnObjectivesInitialized += CheckForBoostTutorial;
        Managers.boardManager.OnShotSetup += ResetFlags;
        // The boost data comes from the manager's boosts array, indexed by the enum value cast to
        // int.
        _boost = _boostManager.boosts[(int) boostType];

        _tutorialHandler = GetComponent<TutorialHandler>();
      } else {
        icon.SetActive (false);
        counterText.gameObject.SetActive (false);
      }
    }
  }

  private void RegisterClickHandler(GameObject obj) {
    if (obj != null) {
      var uiItem = obj.GetComponent<tk2dUIItem>();
      if (uiItem != null) {
        uiItem.OnClick += OnClick;
      }
    }
  }

  /// <summary>
  /// On the level where the boost unlocks, the intro tutorial is queued on a first attempt. The
  /// post-level tutorial is queued if the level hasn't been completed. On other levels a reminder
  /// may be queued, first granting reminderSeedAmount boosts if the inventory is empty.
  /// </summary>
  private void CheckForBoostTutorial() {
    if (ScreenshotUtility.IsWaitingToTakeScreenshot()) {
      // don't interrupt screenshot taking with a tutorial
      return;
    }

    if (_boost == null || _tutorialHandler == null) {
      return;
    }

    var currentLevelName = Application.loadedLevelName;
    if (_boost.unlockedAtLevel == currentLevelName) {
      if (!String.IsNullOrEmpty(_boost.tutorialName) && SharedManagers.levelManager.IsFirstAttemptAtCurrentLevel()) {
        Managers.boardManager.OnStateChanged += StartBoostTutorial;
      }

      if (!String.IsNullOrEmpty(_boost.postLevelTutorialName) && !SharedManagers.levelManager.HasCompletedLevel(currentLevelName)) {
        Managers.boardManager.OnStateChanged += StartPostLevelBoostTutorial;
        // The board asks IsPostLevelTutorialDone before finishing the level, so completion waits
        // while the tutorial handler is active.
        Managers.boardManager.AllowLevelToComplete += IsPostLevelTutorialDone;
      }
    } else {
      if (_boost.ShouldShowBoostReminder() && !String.IsNullOrEmpty(_boost.reminderTutorialName)) {
        int inventoryCount = BoostManager.GetBoostInventoryCount(boostType);
        if (inventoryCount == 0 && _boost.reminderSeedAmount > 0) {
          _boostManager.GrantBoosts (boostType, _boost.reminderSeedAmount, null, true, false);
        }

        Managers.boardManager.OnStateChanged += StartBoostReminder;
      }
    }
  }

  private bool IsPostLevelTutorialDone() {
    return !_tutorialHandler.IsTutorialActive();
  }

  void StartPostLevelBoostTutorial(BoardManager.State state) {
    if (state == BoardManager.State.PostLevelTutorial) {
      // The handler unsubscribes on the first PostLevelTutorial state, whatever the outcome, so a
      // loss means it never shows the tutorial.
      Managers.boardManager.OnStateChanged -= StartPostLevelBoostTutorial;

      var hasWon = false;
      var bossBattleManager = Managers.bossBattleManager;
      if (bossBattleManager.isBossBattleActive) {
        hasWon = bossBattleManager.IsPlayersScoreHigher();
      } else {
        hasWon = Managers.objectivesManager.AreAllObjectivesSatisfied();
      }

      // Only show tutorial if we won
      if (!hasWon) {
        return;
      }

      // The tutorial starts only if SeedBoostPostLevel returns true.
      if (_boost.SeedBoostPostLevel()) {
        _tutorialHandler.StartTutorial(_boost.postLevelTutorialName);
        _inTutorial = true;
      }
    }
  }

  void OnDestroy() {
    _boostManager.OnBoostActivated -= OnBoostModified;
    _boostManager.OnBoostDeactivated -= OnBoostDeactivated;
    _boostManager.OnBoostInventoryChanged -= OnBoostModified;
    Managers.boardManager.OnShotSetup -= ResetFlags;
  }

  private void OnBoostDeactivated(Boost.BoostType deactivatedBoostType) {
    if (deactivatedBoostType == boostType) {
      _boostActive = false;
      UpdateCounterText();
    }
  }

  private void OnBoostModified(Boost.BoostType modifiedBoostType) {
    if (modifiedBoostType == boostType) {
      UpdateCounterText();
    }
  }

  void Update () {
    // This is a workaround for putting a frame between activation and turning off the "Activated" image
    // This is necessary to make the TutorialHandler successfully trigger a tutorial
    if (activateImage.activeSelf && BoardManager.State.ShotComplete == Managers.boardManager.state) {
      activateImage.SetActive (false);
      UpdateCounterText();
    }
  }

  private void OnClick() {
    var primaryShooter = Managers.objectRegistry.primaryShooter;
    bool hasJustShot = primaryShooter != null && primaryShooter.justShotBall;

    var touchTarget = Managers.objectRegistry.touchTarget;
    bool isTouched = touchTarget != null && touchTarget.IsTouched();

    // Clicks are ignored unless the board is ReadyToShoot, the touch target isn't held and the
    // shooter hasn't just fired. A missing shooter or touch target counts as not shot and not
    // touched.
    if (BoardManager.State.ReadyToShoot == Managers.boardManager.state
      && !isTouched
      && !hasJustShot
    ) {
      bool canActivateBoost = _boost.CanActivate();
      // The empty-inventory path runs only when the boost is off and CanActivate allows it.
      // Otherwise the click falls through to the on/off toggle below.
      if (BoostManager.GetBoostInventoryCount (boostType) <= 0 
        && !_boostActive
        && canActivateBoost
      ) {
        if (useInfoIcon) {
          // The upsell dialog refreshes the counter when it closes. Without useInfoIcon,
          // activation happens only inside the callback given to GetMoreBoosts.
          if (PersistedDataManager.instance.IsEventBoostAvailable()) {
            if (purchaseUpsellPrefab != null) {
              var dialog = (GameObject)UnityEngine.Object.Instantiate(purchaseUpsellPrefab);
              var boostUpsellDialog = dialog.GetComponent<BoostUpsellDialog>();
              boostUpsellDialog.OnDialogClosed += UpdateCounterText;
            }
          } else if (informationDialogPrefab != null){
            var dialog = (GameObject)UnityEngine.Object.Instantiate(informationDialogPrefab);
          }
        } else {
          _boostManager.GetMoreBoosts(boostType, "IN_SESSION", () => {
            activateImage.SetActive(true);
            _boostManager.ActivateBoost (boostType);
            _boostActive = true;
          });
        }
      } else {
        // A boost that is off and can activate is switched on. Any other click tries to switch it
        // off, which is blocked during a tutorial or when CanDeactivate refuses.
        if (!_boostActive && canActivateBoost) {
          activateImage.SetActive (true);
          _boostManager.ActivateBoost (boostType);
          _boostActive = true;
        } else {


          //do not allow deactivating while flashing tutorial
          if (!_inTutorial && _boost.CanDeactivate())
          {
            activateImage.SetActive (false);
            _boostManager.DeactivateBoost (boostType);
            _boostActive = false;
          }
        }
      }
    }
  }

  /// <summary>
  /// Skips the shot-state, tutorial and CanDeactivate checks that OnClick applies.
  /// </summary>
  public void ForceDeactivate()
  {
    activateImage.SetActive (false);
    _boostManager.DeactivateBoost (boostType);
    _boostActive = false;
  }

  private void UpdateCounterText() {
    int count = BoostManager.GetBoostInventoryCount (boostType);
    // While the activated image shows, the counter stays visible even at zero. The info panel
    // replaces the buy panel only when useInfoIcon is set and no event boost is available,
    // matching OnClick's dialog choice.
    if (count <= 0 && !activateImage.activeSelf) {
      counterContainer.SetActive (false);

      if (useInfoIcon && !PersistedDataManager.instance.IsEventBoostAvailable()) {
        infoContainer.SetActive (true);
      } else {
        buyContainer.SetActive (true);
      }
    } else {
      buyContainer.SetActive (false);

      if (infoContainer != null) {
        infoContainer.SetActive (false);
      }

      counterContainer.SetActive (true);
      counterText.text = count.ToString ();
      counterText.Commit ();
    }
  }

  /// <summary>
  /// Fires on the first ReadyToShoot state and then unsubscribes. Setting _inTutorial blocks
  /// switching the boost off in OnClick until ResetFlags.
  /// </summary>
  private void StartBoostTutorial(BoardManager.State currentState) {
    if (currentState == BoardManager.State.ReadyToShoot) {
      _tutorialHandler.StartTutorial(_boost.tutorialName);
      Managers.boardManager.OnStateChanged -= StartBoostTutorial;
      _inTutorial = true;
    }
  }

  private void StartBoostReminder(BoardManager.State currentState) {
    if (currentState == BoardManager.State.ReadyToShoot) {
      _tutorialHandler.StartTutorial(_boost.reminderTutorialName);
      Managers.boardManager.OnStateChanged -= StartBoostReminder;
    }
  }

  /// <summary>
  /// Runs on every OnShotSetup, clearing the active flag and the tutorial lock before the next
  /// shot.
  /// </summary>
  private void ResetFlags() {
    _boostActive = false;
    _inTutorial = false;
  }
}
