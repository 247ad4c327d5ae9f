/*
 * Runs the pre-level intro dialog. It shows the level's stars, name and objectives, lets the
 * player cycle through playable masters and toggle pre-session boosts, and may offer a rewarded
 * video ad. Start fills every section from the shared managers, and each IntroDialogBoost wraps
 * one boost slot's widgets and tracks whether that boost is switched on. While the dialog is open,
 * the shooter character is reparented under a placeholder with its render queue raised, and Update
 * reapplies this until RestoreCharacterToCannon puts it back. Play restores the character, spends
 * a chosen master credit, activates enabled boosts, destroys the dialog and raises OnPlay.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One boost slot in the dialog, serializable so its widget references can be set in the inspector.
/// GUIIntroDialog calls SetupBoostButton once per slot from Start, UpdateBoostButton whenever that
/// boost's inventory changes, and ToggleBoostEnabled from the slot's button handler.
/// </summary>
[Serializable]
public class IntroDialogBoost
{
    public UIButton unlockedButton; // show if boost unlocked and we have enough
    public UIButton lockedButton; // show if boost not unlocked or not enough
    public UILabel counterText;
    public GameObject counter;
    public GameObject check;
    public GameObject buyIcon;
    public UISprite iconSprite;

    /// <summary>
    /// Stays Unknown until SetupBoostButton runs, and GUIIntroDialog matches slots to inventory
    /// events and tutorials by this value.
    /// </summary>
    private Boost.BoostType _boostType;
    /// <summary>
    /// Starts false and changes only in ToggleBoostEnabled and its purchase success callback.
    /// GUIIntroDialog reads it on play to decide which boosts to activate.
    /// </summary>
    private bool _isBoostEnabled;

    public Boost.BoostType boostType { get { return _boostType; } }
    public bool IsBoostEnabled() { return _isBoostEnabled; }

    /// <summary>
    /// Passing Unknown hides the unlocked button and shows the locked one, and the Unknown test
    /// short-circuits before the manager is asked anything. The icon and counter are filled in only
    /// when the slot shows as unlocked.
    /// </summary>
    public void SetupBoostButton(Boost.BoostType newBoostType)
    {
        _boostType = newBoostType;

        BoostManager boostManager = SharedManagers.boostManager;

        bool bShowAsUnlocked = _boostType != Boost.BoostType.Unknown && boostManager.IsBoostUnlocked(_boostType) && boostManager.CanActivateBoost(_boostType);
        unlockedButton.gameObject.SetActive(bShowAsUnlocked);
        counter.SetActive(bShowAsUnlocked);
        buyIcon.SetActive(bShowAsUnlocked);

        lockedButton.gameObject.SetActive(!bShowAsUnlocked);
        // The locked button is made non-interactive whether or not it is visible, so it can only
        // be looked at.
        lockedButton.isEnabled = false;

        if (bShowAsUnlocked)
        {
            // The boosts array is indexed by the enum's integer value, so its order must follow
            // the enum.
            Boost boost = boostManager.boosts[(int) _boostType];
            iconSprite.spriteName = boost.iconSpriteName;
            iconSprite.atlas = boost.iconSpriteAtlas;
            UpdateBoostButton();
        }
    }

    public void UpdateBoostButton()
    {
        int boostIventoryCount = BoostManager.GetBoostInventoryCount(_boostType);
        counterText.text = boostIventoryCount.ToString();
        // True only for a count of one or more. With 0 the counter hides and the buy icon shows;
        // with 3 the label reads "3", the counter shows and the buy icon hides.
        bool inventoryCountIsZeroOrMore = boostIventoryCount > 0;
        counter.SetActive(inventoryCountIsZeroOrMore);
        buyIcon.SetActive(!inventoryCountIsZeroOrMore);
        check.SetActive(_isBoostEnabled);
    }

    public void ToggleBoostEnabled()
    {
        // The flag is flipped first, so turning a boost off never consults the manager, while
        // turning it on can be reverted below.
        _isBoostEnabled = !_isBoostEnabled;

        if (_isBoostEnabled)
        {
            BoostManager boostManager = SharedManagers.boostManager;

            // Double check to make sure the level didn't become locked while the dialog was up
            if (!boostManager.CanActivateBoost(_boostType))
            {
                _isBoostEnabled = false;
            }
            else
            { 
                // If need be, buy more
                if (BoostManager.GetBoostInventoryCount(_boostType) <= 0)
                {
                    // The boost stays off while more are being bought. Only the first callback
                    // sets it back on; the other callbacks just refresh the widgets so the check
                    // mark and counter match the outcome.
                    _isBoostEnabled = false;
                    boostManager.GetMoreBoosts(_boostType, "PRE_SESSION", () =>
                    { // cc success
                        _isBoostEnabled = true;
                        UpdateBoostButton();
                    },
                    () =>
                    {
                        UpdateBoostButton();
                    }, // failure
                    () =>
                    { // iap success
                        UpdateBoostButton();
                    }, // iap failure
                    () =>
                    { // cancel
                        UpdateBoostButton();
                    }, false, false);
                }
            }
        }

        // Refreshes the counter, buy icon and check mark on every path, including when the toggle
        // was reverted above.
        UpdateBoostButton();
    }
}

/// <summary>
/// Expects a UIPanel on the same object, read in Awake, and optionally a TutorialHandler. The
/// hasMaster and hasBoosts flags gate which sections Start, play and close handle.
/// </summary>
public class GUIIntroDialog : MonoBehaviour
{
    public CharacterAnimation.State characterState = CharacterAnimation.State.ShooterIdleVariation;
    public GameObject characterPlaceholder;
    public GameObject nextMasterButton;
    public GameObject previousMasterButton;
    public GameObject stageRemixMasterIcon;
    public GameObject[] filledStars;

    public UILabel levelNameText;

    public UI2DSprite objectiveIconPlaceholder;
    public UILabel[] objectivesText;

    public Boost.BoostType[] selectableBoostTypes;
    public List<IntroDialogBoost> introDialogBoosts;

    public GameObject pyroBallBadge;

	// Ads
	public GameObject adsButtonPrefab;
    public GameObject adsConfirmationPrefab;

    public UIWidget targetWidget;
    public UISprite leftBorder;
    public UISprite rightBorder;

	public GameObject adsSpinnerDialog;

    public ConsumableMasterDescription masterDescription;
    public GameObject masterBannerPrefab;
    public GameObject masterSelectedFX;
    public GameObject[] celebrationModeItems;

    /// <summary>
    /// Together with the scale and parent below, this saves where the character sat before being
    /// pulled into the dialog. _originalCharacterParent stays null until the first capture, and
    /// that null doubles as the "nothing saved yet" marker.
    /// </summary>
    private Vector3 _originalCharacterPos = Vector3.zero;
    private Vector3 _originalCharacterScale;
	private AdsPopUpButton adsButton;
	private AdsPopUpButton.RVRewardType adsRewardType;
	private Transform _originalCharacterParent;
    /// <summary>
    /// The cycle of masters the arrow buttons step through. It may gain NONE or the default master
    /// in Start so those can be selected too.
    /// </summary>
    private List<MasterPowersManager.MasterPowerID> _availableMasterPowerIDs;
    /// <summary>
    /// Index into _availableMasterPowerIDs of the master now shown. It can be -1 if the selected
    /// master is not in the list, which the play handler checks.
    /// </summary>
    private int _currentMasterPowerIndex;
    /// <summary>
    /// Index of the last master shown without the credit description, restored when a credit choice
    /// is backed out of. It is -1 until SetupMaster records one.
    /// </summary>
    private int _lastSelectableMasterPowerIndex = -1;
    /// <summary>
    /// Set only when the credit description's confirm callback runs, and cleared on revert. The
    /// play handler spends a credit only while this is set.
    /// </summary>
    private bool _usingConsumableMasterCredit = false;
    private bool _showStageRemixDialog;
    private StageRemixParameters _stageRemixParams;
    /// <summary>
    /// While false, Update keeps pulling the character to the front of the dialog.
    /// RestoreCharacterToCannon sets it and MoveCharacterToFront clears it.
    /// </summary>
    private bool _restoredCharacter;
    private GameObject _masterBanner;
    private UIPanel _panel;

    public bool hasMaster = true;
    public bool hasBoosts = true;

    public event Action OnPlay;
    public event Action OnClose;

    private const string consumableMasterTutorial = "ConsumableMasterTutorial";
    /// <summary>
    /// Once the credit tutorial has been shown, the reminder banner appears only when Random.value
    /// is at most 0.5, roughly every other opening.
    /// </summary>
    private const float consumableMasterReminderFrequency = 0.5f;

    private string mediatorType = string.Empty;
    private const MasterPowersManager.MasterPowerID WarrenMasterID = MasterPowersManager.MasterPowerID.NONE;

    void Awake()
    {
        // Cached so render-queue comparisons can fall back to the panel's starting queue.
        _panel = GetComponent<UIPanel>();
    }

    void Start ()
    {
        // Rewarded Video Event
        IronSourceEvents.onRewardedVideoAdRewardedEvent += OnRVRewarded;

        // Stars
        int filledStarCount = PersistedDataManager.instance.GetLevelMaxStars(Application.loadedLevelName);
        // filledStars needs at least as many entries as the maximum star count. With 2 stars,
        // entries 0 and 1 are switched on and the rest are left as set in the scene.
        for (int i = 0; i < filledStarCount; i++)
        {
            filledStars[i].SetActive(true);
        }

        // Level Name
        int levelNumber = SharedManagers.levelManager.GetCurrentLevelNumber();
        LocalizationManager lm = SharedManagers.localizationManager;
        string levelName = lm.GetLocalizedString(Managers.boardManager.GetLevelNameStringID());
        // A negative level number means the level is not numbered, so only the localized level
        // name is shown.
        if (levelNumber >= 0)
        {
            Dictionary<string, string> replacements = new Dictionary<string, string>();
            replacements["{LEVEL_NAME}"] = levelName;
            replacements["{LEVEL_NUMBER}"] = (levelNumber + 1).ToString(); // convert from 0-based index to 1-based level number
            levelNameText.text = lm.GetLocalizedString("UIIntroLevelName", replacements);
        }
        else
        {
            levelNameText.text = levelName;
        }

        // Objectives
        SetupObjectives(objectivesText);
        Sprite objectiveIcon = Managers.objectivesManager.GetObjectiveIconForDisplay();
        if (objectiveIcon != null)
        {
            objectiveIconPlaceholder.sprite2D = objectiveIcon;
            Rect rect = objectiveIcon.textureRect;
            // The sprite's aspect ratio is applied while keeping the placeholder's current size
            // along the longer side. A 200x100 sprite in an 80-wide widget gives ratio 2 and
            // height 40; a 50x100 sprite in an 80-high widget gives ratio 0.5 and width 40.
            objectiveIconPlaceholder.aspectRatio = rect.width / rect.height;
            if (rect.width > rect.height)
            {
                objectiveIconPlaceholder.SetDimensions(objectiveIconPlaceholder.width, (int)(objectiveIconPlaceholder.width / objectiveIconPlaceholder.aspectRatio));
            }
            else
            {
                objectiveIconPlaceholder.SetDimensions((int)(objectiveIconPlaceholder.height * objectiveIconPlaceholder.aspectRatio), objectiveIconPlaceholder.height);
            }
        }

        if ( hasMaster )
        { 
            // master abilities
            LevelManager lmManager = SharedManagers.levelManager;
            bool bLastLevelCompleted = lmManager.HasCompletedLevel(Application.loadedLevelName);

            MasterPowersManager masterPowersManager = Managers.masterPowersManager;
            _availableMasterPowerIDs = masterPowersManager.GetPlayableMasterPowerIDs();
            MasterPowersManager.MasterPowerID selectedPower = masterPowersManager.defaultMasterPowerID;
            stageRemixMasterIcon.SetActive(false);
            _stageRemixParams = Managers.boardManager.stageRemixParams;
            // Remix levels start with no master selected, show the remix icon, and append NONE so
            // the no-master option stays reachable while cycling.
            if (_stageRemixParams.isStageRemixLevel)
            {
                selectedPower = MasterPowersManager.MasterPowerID.NONE;
                stageRemixMasterIcon.SetActive(true);
                _showStageRemixDialog = true;
                _availableMasterPowerIDs.Add(MasterPowersManager.MasterPowerID.NONE);
            }
            // With consumable masters, the selected master is appended if it is not already
            // playable. That keeps it in the cycle and makes the IndexOf below non-negative.
            if (GameDataTunables.IsConsumableMastersEnabled() && !_availableMasterPowerIDs.Contains(selectedPower))
            {
                _availableMasterPowerIDs.Add(selectedPower);
            }
            _currentMasterPowerIndex = _availableMasterPowerIDs.IndexOf(selectedPower);
            SetupMaster(selectedPower);

            // Both arrows are shown or hidden together, depending on whether the player can switch
            // masters.
            bool bCanChooseMaster = CanChooseMaster();

            if (nextMasterButton != null)
                nextMasterButton.SetActive(bCanChooseMaster);
            if (previousMasterButton != null)
                previousMasterButton.SetActive(bCanChooseMaster);
        }

        if ( hasBoosts)
        { 
            // boosts
            BoostManager boostManager = SharedManagers.boostManager;
            int boostsLength = selectableBoostTypes.Length;
            int dialogBoostsLength = introDialogBoosts.Count;
            int buttonIndex = 0;
            // Fills slots in order with the boosts that can be activated. For example, with four
            // selectable types, three slots and only the 2nd and 4th activatable, slots 0 and 1
            // get those types. The loop stops as soon as every slot is filled.
            for (int i = 0; i < boostsLength && buttonIndex < dialogBoostsLength; ++i)
            {
                Boost.BoostType boostType = selectableBoostTypes[i];
                // Only show boosts the player has unlocked
                if (boostManager.CanActivateBoost(boostType))
                {
                    introDialogBoosts[buttonIndex++].SetupBoostButton(boostType);
                }
            }

            // Leftover slots are set up as Unknown, which shows them as locked.
            while (buttonIndex < dialogBoostsLength)
            {
                introDialogBoosts[buttonIndex++].SetupBoostButton(Boost.BoostType.Unknown);
            }

            // This handler is removed again in OnDestroy.
            boostManager.OnBoostInventoryChanged += OnBoostInventoryChanged;
        }

        Managers.soundManager.IntroDialogOpen();

        if (hasBoosts)
        {
            // Runs after the slots are configured, because it matches the tutorial boost against
            // the slots' boost types.
            CheckForBoostTutorial();
        }

        if (hasMaster)
        {
            StartCoroutine(LoadAvailableMasterAnimationsCoroutine());
            // Must follow the arrow setup above, since the reminder requires the previous-master
            // button to be active in the hierarchy.
            TryShowMasterCreditReminder();
        }

        // Ads
        AdsMissionControl adsMissionControl = SharedManagers.adsMissionControl;
        // The ad button needs the prefab, an available rewarded video and a network connection. If
        // those pass but ShouldShowAds refuses, neither the button nor the metrics event is
        // produced.
        if (adsButtonPrefab != null && SharedManagers.adsMediatorManager.IsRVAvailable() && NetworkHelper.CheckForActiveNetworkConnection(gameObject, false))
        {
            // Ads - Initialize ad for the Intro Dialog
            if (adsMissionControl.ShouldShowAds(AdsMissionControl.AdsServingLocation.PreLevelStart))
            {
                GameObject adButton = Instantiate(adsButtonPrefab);

                adsButton = adButton.GetComponent<AdsPopUpButton>();

                AdsMissionControl.AdsRewardType adType = adsMissionControl.GetRandomRewardType();

                // convert from the ad's reward type to the ad popup button's Rv Reward type enum
                switch (adType)
                {
                    case AdsMissionControl.AdsRewardType.ExtraBalls:
                        adsRewardType = AdsPopUpButton.RVRewardType.ExtraBalls;
                        break;
                    case AdsMissionControl.AdsRewardType.ExtraGreenPegs:
                        adsRewardType = AdsPopUpButton.RVRewardType.ExtraGreenPegs;
                        break;
                    case AdsMissionControl.AdsRewardType.RingOfFire:
                        adsRewardType = AdsPopUpButton.RVRewardType.RingOfFire;
                        break;
                    case AdsMissionControl.AdsRewardType.SuperGuide:
                        adsRewardType = AdsPopUpButton.RVRewardType.SuperGuide;
                        break;
                }

                adsButton.Show(adsRewardType, "ADS_PLAY_FOR_REWARD_DE");
                adsButton.Enable(true);
            }
        }
        else
        {
            MetricsManager.SendPELBERIXCustomEvents("2654", "pre_game", "no_video_available", string.Empty, string.Empty, string.Empty, string.Empty, false);
        }
        // Celebration mode
        bool show = SharedManagers.levelManager.HasCompletedLastLevel();
        int count = celebrationModeItems.Length;
        for ( int i = 0; i < count; ++i )
        {
            celebrationModeItems[i].SetActive(show);
        }
    }

    /// <summary>
    /// Switching needs at least two options. While forceDefaultMaster is set, the default is locked
    /// in until this level is completed. Otherwise switching is allowed if the level is completed
    /// or consumable masters are on; an uncompleted, unforced level with consumables off returns
    /// false.
    /// </summary>
    private bool CanChooseMaster()
    {
        if (_availableMasterPowerIDs.Count < 2)
            return false;
        LevelManager lmManager = SharedManagers.levelManager;
        bool bLastLevelCompleted = lmManager.HasCompletedLevel(Application.loadedLevelName);
        if (!bLastLevelCompleted && Managers.masterPowersManager.forceDefaultMaster)
            return false;
        return bLastLevelCompleted|| GameDataTunables.IsConsumableMastersEnabled();
    }

    /// <summary>
    /// Runs when the spinner dialog closes. It re-enables the ad button and grants the spun reward,
    /// then hides the button if another ad could not be offered right now.
    /// </summary>
    void OnAdsSpinnerDialogResult(AdsMissionControl.AdsRewardType type, int amount)
    {
        adsButton.Enable(true);
        AdsMissionControl adsMissionControl = SharedManagers.adsMissionControl;

        // give rewards
        adsMissionControl.GrantReward(type, amount);

        MetricsManager.SendPELBERIXCustomEvents("2654", "pre_game", "video_available", "click_watch", mediatorType, "complete", type.ToString(), false);

        if (!SharedManagers.adsMediatorManager.IsRVAvailable() || !NetworkHelper.CheckForActiveNetworkConnection(gameObject, false) || !adsMissionControl.ShouldShowAds(AdsMissionControl.AdsServingLocation.PreLevelStart))
        {
            adsButton.Hide(string.Empty);
        }
    }

    /// <summary>
    /// Disables the ad button while the spinner dialog is open so it cannot be pressed again. The
    /// spinner's close result is routed to OnAdsSpinnerDialogResult.
    /// </summary>
    public void OnRVRewarded(IronSourcePlacement placement)
    {
        PDebug.Log("RVRewarded!");
        adsButton.Enable(false);

        // Generate the Ad Result Dialog
        GameObject adResultObj = DialogManager.SpawnDialog(adsSpinnerDialog, true);

        AdsSpinnerDialog adsResultDlg = adResultObj.GetComponent<AdsSpinnerDialog>();

        adsResultDlg.OnClose += OnAdsSpinnerDialogResult;
        adsResultDlg.SetWheelId(AdsSpinnerDialog.WheelId.PreGame);
    }

    /// <summary>
    /// Builds each available master's cached character one at a time, 0.2 seconds apart. NONE is
    /// skipped because it has no character, and the returned animation is not needed because only
    /// the caching matters.
    /// </summary>
    IEnumerator LoadAvailableMasterAnimationsCoroutine()
    {
        int count = _availableMasterPowerIDs.Count;
        ShooterCharacter shooterChar = Managers.objectRegistry.primaryShooter.character;
        for ( int i = 0; i < count; ++i )
        {
            MasterPowersManager.MasterPowerID masterPowerID = _availableMasterPowerIDs[i];
            if (masterPowerID == MasterPowersManager.MasterPowerID.NONE)
                continue;
            yield return new WaitForSeconds(0.2f);
            CharacterAnimation anim = shooterChar.GetOrCreateCachedCharacter(Managers.masterPowersManager.GetMasterPower(masterPowerID));
        }

    }

    /// <summary>
    /// Runs only on the first attempt at a level. The first boost unlocked at this level that has a
    /// tutorial name starts its tutorial. If that boost occupies a slot, the other slots' unlocked
    /// buttons are hidden so only it can be chosen.
    /// </summary>
    private void CheckForBoostTutorial()
    {
        // Find the boost that goes with the current level, start the tutorial
        if (!SharedManagers.levelManager.IsFirstAttemptAtCurrentLevel())
            return;

        TutorialHandler tutorialHandler = GetComponent<TutorialHandler>();
        if (tutorialHandler == null)
            return;

        string levelName = Application.loadedLevelName;
        Boost[] boosts = SharedManagers.boostManager.boosts;
        int boostsLength = boosts.Length;
        Boost.BoostType boostType = Boost.BoostType.Unknown;
        for (int i = 0; i < boostsLength; ++i)
        {
            Boost boost = boosts[i];
            if (boost == null)
                continue;

            if (boost.unlockedAtLevel == levelName && !String.IsNullOrEmpty(boost.tutorialName))
            {
                boostType = boost.boostType;
                tutorialHandler.StartTutorial(boost.tutorialName);
                break;
            }
        }

        // If this boost is enabled for the next level block out the functionality of the other boosts
        bool boostIsEnabled = false;
        int dialogBoostsLength = introDialogBoosts.Count;
        for (int i = 0; i < dialogBoostsLength; ++i)
        {
            IntroDialogBoost introBoost = introDialogBoosts[i];
            // Accumulates across all slots, so it ends true if any slot holds the tutorial boost.
            boostIsEnabled |= introBoost.boostType == boostType;
        }

        if (boostType != Boost.BoostType.Unknown && boostIsEnabled)
        { 
            for (int i = 0; i < dialogBoostsLength; ++i)
            {
                IntroDialogBoost introBoost = introDialogBoosts[i];
                if (introBoost.boostType != boostType)
                {
                    introDialogBoosts[i].unlockedButton.gameObject.SetActive(false);
                }
            }
        }
    }

    /// <summary>
    /// Offers a banner for a random master the player holds credits for. Pressing the banner acts
    /// like the previous-master arrow, and the index is pre-set so that one step lands on the
    /// offered master. Credits are seeded before any counts are read.
    /// </summary>
    private void TryShowMasterCreditReminder()
    {
        if (!GameDataTunables.IsConsumableMastersEnabled() || previousMasterButton == null || !previousMasterButton.activeInHierarchy)
            return;
        if (Managers.masterPowersManager.defaultMasterPowerID == MasterPowersManager.MasterPowerID.NONE)
            return; // Warren doesn't get Credits
        PersistedDataManager pdataMgr = PersistedDataManager.instance;
        MasterPowersManager masterPowersManager = Managers.masterPowersManager;
        masterPowersManager.SeedCredits();
        if (pdataMgr.HasShownMasterCreditTutorial() && UnityEngine.Random.value > consumableMasterReminderFrequency)
            return;
        
        // Check if we own credits
        List<int> availableCreditsIndices = new List<int>();
        int count = _availableMasterPowerIDs.Count;
        string masterPowerStoreID = null;
        for (int i = 0; i < count; ++i)
        {
            MasterPowersManager.MasterPowerID masterPowerID = _availableMasterPowerIDs[i];
            // Skips the no-master entry and any master whose credits are not usable at this level,
            // so only masters with at least one usable credit are collected.
            if (masterPowerID == MasterPowersManager.MasterPowerID.NONE)
                continue;
            if (!IsMasterPlayableWithCredits(masterPowerID))
                continue;
            MasterPower masterPower = masterPowersManager.GetMasterPower(masterPowerID);
            masterPowerStoreID = masterPower.creditsStoreItemID.ToString();
            int creditCount = pdataMgr.GetInventoryItemCount("Credits", masterPowerStoreID);
            if (creditCount > 0)
            {
                availableCreditsIndices.Add(i);
            }
        }

        count = availableCreditsIndices.Count;
        if (count == 0)
        {
            return;
        }
        // Picks one collected index at random. For example, with masters A, B, C and credits for A
        // and C, the candidates are 0 and 2.
        int randomIndex = UnityEngine.Random.Range(0, count);
        int masterPowerIndex = availableCreditsIndices[randomIndex];
        MasterPower masterPowerToUse = masterPowersManager.GetMasterPower(_availableMasterPowerIDs[masterPowerIndex]);
        
        // Banner
        _masterBanner = Instantiate(masterBannerPrefab);
        ConsumableMasterBanner banner = _masterBanner.GetComponent<ConsumableMasterBanner>();
        banner.Setup(masterPowerToUse, OnPrevMasterButtonClick);
        NGUITools.BringForward(_masterBanner);
        // One past the target, so the banner's previous-master click lands on it. A target at
        // index 2 of 4 stores 3 and steps back to 2; a target at index 3 stores 0, which wraps
        // back to 3.
        _currentMasterPowerIndex = (masterPowerIndex + 1) % _availableMasterPowerIDs.Count;
        
        // Tutorial
        TutorialHandler tutorialHandler = GetComponent<TutorialHandler>();
        if(tutorialHandler != null && !tutorialHandler.IsTutorialActive() && !pdataMgr.HasShownMasterCreditTutorial())
        {
            // The banner is added to the tutorial's first state as a whitelisted object, and the
            // tutorial text gets the master's localized name. The shown flag is saved at once, so
            // later openings use the random reminder rule.
            tutorialHandler.GetTutorial(consumableMasterTutorial).states[0].whitelistedObjects.Add(_masterBanner);
            Dictionary<string, string> replacements = new Dictionary<string, string> {{"{MASTER}", masterPowerToUse.GetLocalizedName()}};
            tutorialHandler.replacements = replacements;
            tutorialHandler.StartTutorial(consumableMasterTutorial);
            pdataMgr.SetHasShownMasterCreditTutorial(true);
            pdataMgr.Save();
        }
    }

    public void OnNextMasterButtonClick()
    {
        // Wraps forward. With 3 masters, index 2 moves to 0.
        _currentMasterPowerIndex = (_currentMasterPowerIndex + 1) % _availableMasterPowerIDs.Count;
        SetupMaster(_availableMasterPowerIDs[_currentMasterPowerIndex]);
    }

    public void OnPrevMasterButtonClick()
    {
        // Wraps backward. Index 0 moves to the last entry.
        _currentMasterPowerIndex--;
        if (_currentMasterPowerIndex < 0)
            _currentMasterPowerIndex = _availableMasterPowerIDs.Count - 1;
        SetupMaster(_availableMasterPowerIDs[_currentMasterPowerIndex]);
    }

    /// <summary>
    /// Removing a handler that was never added has no effect in C#, so both events are unsubscribed
    /// whether or not Start set them up.
    /// </summary>
    void OnDestroy()
    {
        SharedManagers.boostManager.OnBoostInventoryChanged -= OnBoostInventoryChanged;

        IronSourceEvents.onRewardedVideoAdRewardedEvent -= OnRVRewarded;

        if (adsButton != null)
            adsButton.Hide(string.Empty);
        if (_masterBanner != null)
            Destroy(_masterBanner);
    }

    /// <summary>
    /// Only the first slot holding the changed boost is refreshed. The pyro ball badge is
    /// re-evaluated on every inventory change.
    /// </summary>
    private void OnBoostInventoryChanged(Boost.BoostType boostType)
    {
        int intrDialogBoostsCount = introDialogBoosts.Count;
        for (int i = 0; i < intrDialogBoostsCount; ++i)
        {
            IntroDialogBoost introBoost = introDialogBoosts[i];
            if (introBoost.boostType == boostType)
            {
                introBoost.UpdateBoostButton();
                break;
            }
        }

        if (pyroBallBadge != null)
        {
            pyroBallBadge.SetActive(SharedManagers.boostManager.ShouldForcePyroBall());
        }
    }

    /// <summary>
    /// Slots are addressed by fixed index, so introDialogBoosts needs at least three entries for
    /// these three handlers.
    /// </summary>
    public void OnBoostButton1Toggle()
    {
        introDialogBoosts[0].ToggleBoostEnabled();
    }

    public void OnBoostButton2Toggle()
    {
        introDialogBoosts[1].ToggleBoostEnabled();
    }

    public void OnBoostButton3Toggle()
    {
        introDialogBoosts[2].ToggleBoostEnabled();
    }

    /// <summary>
    /// The character is restored before anything else. A credit is spent only if the player
    /// confirmed it in the description and the master is still credit-eligible. Choosing any real
    /// master turns the level into a normal one. Enabled boosts are then activated. Unity's Destroy
    /// takes effect at the end of the frame, so OnPlay subscribers still run with the dialog
    /// present, and at least one subscriber is required because OnPlay is invoked without a null
    /// check.
    /// </summary>
    public void OnPlayButtonRelease()
    {
        // Master
        if (hasMaster)
        {
            RestoreCharacterToCannon();
            if (_currentMasterPowerIndex > -1)
            {
                MasterPowersManager.MasterPowerID currentMasterPowerID = _availableMasterPowerIDs[_currentMasterPowerIndex];
                if (_usingConsumableMasterCredit && IsMasterPlayableWithCredits(currentMasterPowerID))
                {
                    Managers.masterPowersManager.UseCredit(currentMasterPowerID);
                }
                // else master level behaves as normal even with a selected credit
                if (currentMasterPowerID != MasterPowersManager.MasterPowerID.NONE)
                    Managers.boardManager.stageRemixParams.isStageRemixLevel = false;
            }
            // If the level is still a remix and no master is current, the remix choice is recorded
            // for later.
            if (Managers.boardManager.stageRemixParams.isStageRemixLevel)
            {
                // restore Warren for stage remix levels
                if (Managers.masterPowersManager.currentMasterPower.masterPowerID == MasterPowersManager.MasterPowerID.NONE)
                    MasterPowersManager.choseRemix = true;
            }
        }
        // Boosts
        if (hasBoosts)
        {
            int boostsCount = introDialogBoosts.Count;
            for (int i = 0; i < boostsCount; ++i)
            {
                IntroDialogBoost boost = introDialogBoosts[i];
                if (boost.IsBoostEnabled())
                {
                    SharedManagers.boostManager.ActivateBoost(boost.boostType);
                }
            }
        }
        Destroy(gameObject);
        OnPlay();
    }

    public void OnCloseButtonRelease()
    {
        // Master
        if (hasMaster)
        { 
            RestoreCharacterToCannon();
        }

        Destroy(gameObject);
        if (OnClose != null) OnClose();
    }

    /// <summary>
    /// Static so other screens can reuse it. The points objective goes to the first label and the
    /// display objective to the second.
    /// </summary>
    static public void SetupObjectives(UILabel[] objectivesText)
    {
        ObjectivesManager objectivesManager = Managers.objectivesManager;
        string[] objectiveDescriptions = {
            objectivesManager.GetPointsObjectiveDescription(),
            objectivesManager.GetObjectiveDescriptionForDisplay()
        };

        SetObjectiveText(objectiveDescriptions, objectivesText);
    }

    static public void SetObjectiveText(string[] text, UILabel[] objectivesText)
    {
        // Writes only as many entries as both arrays share. Extra labels keep their old text and
        // extra strings are dropped.
        int objectivesCount = Math.Min(text.Length, objectivesText.Length);
        for (int i = 0; i < objectivesCount; ++i)
        {
            objectivesText[i].text = text[i];
        }
    }

    /// <summary>
    /// The character is restored first so the new master's character starts from the cannon. With
    /// consumable masters, a credit-eligible master shows its description with confirm and cancel
    /// callbacks and removes the reminder banner. Any other master is recorded as the last
    /// selectable one. The selection FX stays hidden until the player confirms.
    /// </summary>
    private void SetupMaster(MasterPowersManager.MasterPowerID masterPowerID )
    {
        RestoreCharacterToCannon();
        MasterPower masterPower = Managers.masterPowersManager.SetCurrentMaster(masterPowerID, false);
        if (masterDescription != null && GameDataTunables.IsConsumableMastersEnabled())
        {
            if (IsMasterPlayableWithCredits(masterPowerID))
            {
                masterDescription.Show(masterPower, PlayMasterSelectedFX, ResetToLastSelectableMaster);
                // destroy banner if chosen
                if (_masterBanner != null)
                    Destroy(_masterBanner);
            }
            else
            {
                _lastSelectableMasterPowerIndex = _currentMasterPowerIndex;
                masterDescription.Hide();
            }
            masterSelectedFX.SetActive(false);
        }
        
        // On remix levels the no-master entry shows the remix icon and hides the character. Any
        // other choice shows the character and defers MoveCharacterToFront, with CanMoveCharacter
        // as the condition.
        if (_showStageRemixDialog && masterPowerID == MasterPowersManager.MasterPowerID.NONE)
        {
            // show the stage remix master
            stageRemixMasterIcon.SetActive(true);

            CharacterAnimation character = Managers.objectRegistry.primaryShooter.character.GetCharacterAnimation();
            if (character != null && character.gameObject != null)
                character.gameObject.SetActive(false);
        } 
        else 
        {
            // no stage remix master
            stageRemixMasterIcon.SetActive(false);

            // bring main character forward
            CharacterAnimation character = Managers.objectRegistry.primaryShooter.character.GetCharacterAnimation();
            if (character != null && character.gameObject != null)
                character.gameObject.SetActive(true);

            this.InvokeWhenConditionIsTrue(MoveCharacterToFront, CanMoveCharacter);
        }
    }

    void PlayMasterSelectedFX()
    {
        _usingConsumableMasterCredit = true;
        masterSelectedFX.SetActive(true);
    }

    /// <summary>
    /// Backs out of a credit choice by returning to the last master shown without the description.
    /// </summary>
    void ResetToLastSelectableMaster()
    {
        _usingConsumableMasterCredit = false;
        _currentMasterPowerIndex = _lastSelectableMasterPowerIndex;
        SetupMaster(_availableMasterPowerIDs[_currentMasterPowerIndex]);
    }

    /// <summary>
    /// The default master never uses credits. A master not yet unlocked can use credits once its
    /// credits-unlock level is unlocked. An unlocked master can use them only while the current
    /// level is uncompleted; for a non-final level in a series, completing the series' final level
    /// also counts. So an unlocked master on a completed level returns false.
    /// </summary>
    private bool IsMasterPlayableWithCredits(MasterPowersManager.MasterPowerID masterPowerID)
    {
        MasterPowersManager masterPowersManager = Managers.masterPowersManager;
        if (masterPowerID == masterPowersManager.defaultMasterPowerID)
            return false;
        PersistedDataManager pDataManager = PersistedDataManager.instance;
        MasterPower masterPower = masterPowersManager.GetMasterPower(masterPowerID);
        if (pDataManager.IsLevelLocked(masterPower.unlockedAtLevel))
        {
            return !pDataManager.IsLevelLocked(masterPower.creditsUnlockedAtLevel);
        }
        else
        {
            LevelManager levelManager = SharedManagers.levelManager;
            string currentLevel = Application.loadedLevelName;
            bool bLevelCompleted = levelManager.HasCompletedLevel(currentLevel);
            if (!bLevelCompleted && levelManager.isNonFinalLevelInSeries())
            {
                string finalLevelInSeries = levelManager.GetFinalLevelInSeries(currentLevel);
                bLevelCompleted = levelManager.HasCompletedLevel(finalLevelInSeries);
            }
            return !bLevelCompleted;
        }
    }

    /// <summary>
    /// GetRenderQueue falls back to the panel's starting queue, so this stays false until the
    /// target widget has a draw call above that queue.
    /// </summary>
    bool CanMoveCharacter()
    {
        return GetRenderQueue(targetWidget) > _panel.startingRenderQueue;
    }

    /// <summary>
    /// Reparents the parent of the animation object under the placeholder and gives it the target
    /// widget's render queue and border fill. The original position, scale and parent are captured
    /// only on the first call, so later calls never save the placeholder values. Clearing
    /// _restoredCharacter lets Update keep watching.
    /// </summary>
    void MoveCharacterToFront()
    {
        // Move the character to the front of the level intro panel
        if (hasMaster)
        {
            int renderQueue = GetRenderQueue(targetWidget);
            CharacterAnimation character = Managers.objectRegistry.primaryShooter.character.GetCharacterAnimation();
            if (character != null)
            {
                character.SetRenderQueue(renderQueue);
                UpdateBorders(character.GetBordersValue());
                Transform characterTransform = character.transform.parent.transform;
                if (_originalCharacterParent == null)
                {
                    _originalCharacterPos = characterTransform.localPosition;
                    _originalCharacterScale = characterTransform.localScale;
                    _originalCharacterParent = characterTransform.parent;
                }
               
                characterTransform.parent = characterPlaceholder.transform;
                characterTransform.localPosition = Vector3.zero;
                characterTransform.localScale = _originalCharacterScale;
            }
        }
        _restoredCharacter = false;
    }

    /// <summary>
    /// Puts the saved transform back and passes -1 as the render queue, but only if a transform was
    /// saved. _restoredCharacter is set either way, which stops Update from pulling the character
    /// forward again.
    /// </summary>
    void RestoreCharacterToCannon()
    {
        ShooterCharacter playerChar = Managers.objectRegistry.primaryShooter.character;
        CharacterAnimation character = playerChar.GetCharacterAnimation();

        if (character != null && _originalCharacterParent != null)
        {
            character.SetRenderQueue(-1);
            Transform characterTransform = character.transform.parent.transform;
            characterTransform.parent = _originalCharacterParent;
            characterTransform.localScale = _originalCharacterScale;
            characterTransform.localPosition = _originalCharacterPos;
        }

        _restoredCharacter = true;
    }

    /// <summary>
    /// Returns the widget's draw-call queue, or the panel's starting queue when the widget or its
    /// draw call is missing.
    /// </summary>
    private int GetRenderQueue(UIWidget widget)
    {
        int renderQueue = _panel.startingRenderQueue;

        if (widget != null && widget.drawCall != null)
        {
            renderQueue = widget.drawCall.renderQueue;
        }

        return renderQueue;
    }

    void UpdateBorders(Vector2 borders)
    { 
        // x fills the left border and y fills the right one.
        leftBorder.fillAmount = borders.x;
        rightBorder.fillAmount = borders.y;
    }

    /// <summary>
    /// While the character has not been restored, it is re-pulled to the front whenever its
    /// positive render queue differs from the target widget's. A queue of zero or below, such as -1
    /// after restoring, is ignored.
    /// </summary>
    void Update()
    {
        // Let the character go back to the cannon once the game starts
        if (!_restoredCharacter)
        {
            CharacterAnimation character = Managers.objectRegistry.primaryShooter.character.GetCharacterAnimation();
            if (character != null)
            {
                int characterRenderQueue = character.GetRenderQueue();
                if (characterRenderQueue > 0)
                {
                    int goalRenderQueue = GetRenderQueue(targetWidget);
                    if (characterRenderQueue != goalRenderQueue)
                        MoveCharacterToFront();
                }
            }
        }
    }
}
