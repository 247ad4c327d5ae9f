/*
 * Shows the upsell dialog a player sees on losing a level (out of balls, time bomb exploded, or
 * egg dropped), offering a boost for coins or money, an optional rewarded-video button, and a way
 * to end the game. Activate must run first: it picks which buy button is live, fills texts and
 * icons, subscribes to the rewarded-video and boost-inventory events, and registers for A/B
 * testing, all of which OnDestroy undoes. A buy click hands off to the accept callback, and the
 * outcome comes back through ResultSuccess, ResultError, ResultCancel or ResultDefer, which swap
 * the controls for a result message. A rewarded video opens a spinner dialog whose close result
 * OnAdsSpinnerDialogResult turns into balls, bomb turns, an egg net or boosts. _warningEnabled,
 * set from tunables in Start and from A/B variables, decides whether ending a series level first
 * shows a warning dialog.
 */
using UnityEngine;
using System.Collections.Generic;

public class GUIPointOfLossDialog : MonoBehaviour , ABTestable
{
	/// <summary>
	/// Key looked up in ApplyABTestVariables; when present its value overwrites _warningEnabled.
	/// </summary>
	private const string ABTestVariableBossBattlePOLWarning = "boss_battle_pol_warning";
	/// <summary>
	/// These IDs are keys passed to the localization manager, not text shown directly.
	/// </summary>
	private const string OutOfBallsStringID = "OutOfBallsStringID";
	private const string AddBallsStringFormatID = "AddBallsStringFormatID";
	private const string TimeBombExplodedString = "TimeBombExploded";
	private const string ResetTimeBombsString = "ResetTimeBombs";
	
	private const string EggDroppedString = "EggDropped";
	private const string UseEggNetString = "UseEggNet";

	/// <summary>
	/// Keys for the messages ShowResultText displays once a purchase starts or finishes.
	/// </summary>
	private const string PurchasingText = "PurchaseInProgress";
	private const string PurchaseSucceededText = "PurchaseSucceeded";
	private const string PurchaseFailedText = "PurchaseFailed";
	private const string PurchaseCanceledText = "PurchaseCanceled";
	private const string PurchaseDeferredText = "PurchaseDeferredText";
	private const string BallsAddedFromInventoryText = "BallsAddedStringID";

	/// <summary>
	/// Picks the header, body text, boost type and rewarded-video reward that Activate sets up.
	/// </summary>
	public enum LossType
	{
		OutOfBalls,
		TimeBomb,
		EggDropped
	}

	/// <summary>
	/// Set when a money purchase starts; while set, OnEndGameClicked ignores clicks unless
	/// _purchaseSucceeded is also true. Error, cancel and defer results clear it.
	/// </summary>
	private bool _blockingCloseDuringPurchase;
	/// <summary>
	/// Set only by ResultSuccess, so the end-game button can close the dialog while the purchase
	/// block is still on.
	/// </summary>
	private bool _purchaseSucceeded;
	/// <summary>
	/// Starts true and can be overridden by tunables in Start and by the A/B test variable.
	/// </summary>
	private bool _warningEnabled = true;

    public GameObject adsButtonPrefab;
    public GameObject adsConfirmationPrefab;

    /// <summary>
    /// Assigned only when Activate creates a rewarded-video button and otherwise stays null;
    /// OnAddBallsClicked uses that to choose its metrics event and OnDestroy to decide whether to
    /// hide it.
    /// </summary>
    private AdsPopUpButton adsButton;
    /// <summary>
    /// Chosen in Activate and read by OnRVRewarded to pick the spinner wheel.
    /// </summary>
    private AdsPopUpButton.RVRewardType adsRewardType;

    private string mediatorType = string.Empty;

	public UILabel headerText;
	public UILabel objectiveText;
	public GameObject endGameButton;

	public UISprite primaryBoostIcon;
	public UI2DSprite objectiveIconPlaceholder;

	public UILabel boostCounterText;
	public GameObject boostCounterBg;

	public UILabel resultText;
	public GameObject retryButton;

	/// <summary>
	/// Holds whichever of the coin or money buttons Activate made visible, so ShowResultText can
	/// hide the right one; it is unset until Activate runs.
	/// </summary>
	private GameObject buyButtonContainer;
	public GameObject coinBuyButton;
	public GameObject moneyBuyButton;
	public UILabel coinAmount;

	public GameObject okButton;
	public GameObject bonusArea;
	public GameObject closeButton;

	public GameObject singleBonusItemRoot;
	public UISprite singleBonusItemSprite;
	public UILabel singleBonusItemText;

	public GameObject multiBonusItemRoot;
	public UISprite[] multiBonusItemSprites;
	public UILabel[] multiBonusItemTexts;

	public GameObject lifeUIPrefab;
	public Vector3 lifeUIPosition;

	/// <summary>
	/// Stored by Activate; the accept callback runs on a buy click and the decline callback from
	/// EndTheGame.
	/// </summary>
	private System.Action _acceptUpsellCallback;
	private System.Action _declineUpsellCallback;
	
	public GameObject warningDialogPrefab;

	public BuyButtonTextWrangler buyButtonTextManager;

	public GameObject adsSpinnerDialog;
	
	/// <summary>
	/// When true, no coin price is shown, the egg case creates no video button, and a buy click
	/// calls the accept callback directly with no metrics or purchase-in-progress text.
	/// </summary>
	public bool freeBoostGrant = false;

	void Start()
	{
		// Tunables are consulted only when enabled, keyed by the level's descriptive name; a null
		// result keeps the current value.
		if (GameDataTunables.IsGameDataTunablesEnabled())
		{
			bool? value;
			GameDataTunables.IsBossBattleWarningEnabled(Managers.boardManager.levelDescriptiveName, out value);
			if (value.HasValue)
			{
				_warningEnabled = value.Value;
			}
		}
	}

	public void Activate(LossType lossType, System.Action acceptUpsellCallback, System.Action declineUpsellCallback, string productIdentifier)
	{
		// Coins are shown only when this is not a free grant, the transaction decider prefers
		// coins and the catalog allows coin prices on buttons.
		bool showCoinPrice = (!freeBoostGrant && SharedManagers.transactionDecider.PreferCoins() && SharedManagers.catalogManager.showCoinPriceOnButtons);

		// Both buttons are hidden first so only the chosen one ends up visible; the coin button is
		// null-checked here.
		if(coinBuyButton != null)
		{
			coinBuyButton.SetActive(false);
		}

		moneyBuyButton.SetActive(false);
		
		if (showCoinPrice)
		{
			buyButtonContainer = coinBuyButton;
			coinBuyButton.SetActive(true);

			// The price comes from the product, passing whether it is on sale, and is cut to an
			// int for the label; an unknown product leaves the label unchanged.
			var product = SharedManagers.catalogManager.GetProduct(productIdentifier);
			if(product != null)
			{
				coinAmount.text = ((int)product.GetPrice(true, product.IsOnSale())).ToString();
			}
		}
		else
		{
			buyButtonContainer = moneyBuyButton;
			moneyBuyButton.SetActive(true);
		}

        // Rewarded-video completions arrive through OnRVRewarded until OnDestroy removes this
        // handler.
        IronSourceEvents.onRewardedVideoAdRewardedEvent += OnRVRewarded;

		ABTestManager abTestManager = SharedManagers.abTestManager;
		abTestManager.RegisterTestable(this);

		// figure out what the objective is and show its progress and icon
		ObjectivesManager objectivesManager = Managers.objectivesManager;
		objectiveText.text = objectivesManager.GetObjectiveProgressRemainingText();
		Sprite objectiveSprite = objectivesManager.GetObjectiveIconForDisplay();
		if (objectiveSprite != null)
		{
			objectiveIconPlaceholder.sprite2D = objectiveSprite;
			// The icon widget is refitted to the sprite's aspect ratio: a 200x100 sprite gives
			// ratio 2, so as it is wider than tall the width is kept and a widget width of 120
			// gets height 60; a taller sprite keeps the height and scales the width instead.
			Rect rect = objectiveSprite.textureRect;
			objectiveIconPlaceholder.aspectRatio = rect.width / rect.height;

			if (rect.width > rect.height)
			{
				objectiveIconPlaceholder.SetDimensions(objectiveIconPlaceholder.width, (int) (objectiveIconPlaceholder.width/objectiveIconPlaceholder.aspectRatio));
			}
			else
			{
				objectiveIconPlaceholder.SetDimensions((int) (objectiveIconPlaceholder.height*objectiveIconPlaceholder.aspectRatio), objectiveIconPlaceholder.height);
			}
		}

		_acceptUpsellCallback = acceptUpsellCallback;
		_declineUpsellCallback = declineUpsellCallback;

		// Removed again in OnDestroy.
		SharedManagers.boostManager.OnBoostInventoryChanged += UpdateBoostCounter;

		string headerTextString = null;
		string bodyTextString = null;
		Boost.BoostType boostType = Boost.BoostType.Unknown;
		AdsMissionControl adsMissionControl = SharedManagers.adsMissionControl;

		// Each case sets the texts and boost type. A video button is created only when a rewarded
		// video is available, the network is up and ads may show at this location; the metrics
		// event is sent only when the video or network check fails, not when ads are merely
		// disallowed.
		switch (lossType)
		{
		case LossType.OutOfBalls:
			headerTextString = SharedManagers.localizationManager.GetLocalizedString(OutOfBallsStringID);
			string addBallsFormatting = SharedManagers.localizationManager.GetLocalizedString(AddBallsStringFormatID);
			// The board's pointOfLossAddBalls is the single argument to the localized format
			// string.
			bodyTextString = string.Format(addBallsFormatting, Managers.boardManager.pointOfLossAddBalls);

			// Enables the extra-ball boost in persisted data before the boost type is chosen.
			PersistedDataManager.instance.EnableExtraBallBoost();
			boostType = Boost.BoostType.ExtraBallsPointOfLoss;
				
			if (SharedManagers.adsMediatorManager.IsRVAvailable() && NetworkHelper.CheckForActiveNetworkConnection(this.gameObject))
			{
				if (adsMissionControl.ShouldShowAds(AdsMissionControl.AdsServingLocation.PointOfLose))
				{
                    GameObject extraBallsObject = Instantiate(adsButtonPrefab) as GameObject;
                    adsButton = extraBallsObject.GetComponent<AdsPopUpButton>();
                    adsRewardType = AdsPopUpButton.RVRewardType.ExtraBalls;
                    adsButton.Show(adsRewardType,"ADS_EXTRA_BALLS");
                    adsButton.Enable(true);
                }
			} else {
				MetricsManager.SendPELBERIXCustomEvents("2654",
            		"point_of_loss", "no_video_available", string.Empty, string.Empty, string.Empty, string.Empty);
			}
			break;

		case LossType.TimeBomb:
			headerTextString = SharedManagers.localizationManager.GetLocalizedString(TimeBombExplodedString);
			bodyTextString = SharedManagers.localizationManager.GetLocalizedString(ResetTimeBombsString);
			boostType = Boost.BoostType.TimeBombExtender;
				
			if (SharedManagers.adsMediatorManager.IsRVAvailable() && NetworkHelper.CheckForActiveNetworkConnection(this.gameObject))
			{
				if (adsMissionControl.ShouldShowAds(AdsMissionControl.AdsServingLocation.PointOfLose))
				{
                    GameObject extraBombObject = Instantiate(adsButtonPrefab) as GameObject;
                    adsButton = extraBombObject.GetComponent<AdsPopUpButton>();
                    adsRewardType = AdsPopUpButton.RVRewardType.TimeBombExtender;
                    adsButton.Show(adsRewardType,"ADS_TIME_BOMB_EXTENDER");
                    adsButton.Enable(true);
                }
			} else {
				MetricsManager.SendPELBERIXCustomEvents("2654",
            		"point_of_loss", "no_video_available", string.Empty, string.Empty, string.Empty, string.Empty);
			}

			break;

		case LossType.EggDropped:
			headerTextString = SharedManagers.localizationManager.GetLocalizedString(EggDroppedString);
			bodyTextString = SharedManagers.localizationManager.GetLocalizedString(UseEggNetString);
			boostType = Boost.BoostType.EggNet;

			// A free grant skips both the video button and the no-video metrics event for the egg
			// case.
			if (!freeBoostGrant) {
				if (SharedManagers.adsMediatorManager.IsRVAvailable() && NetworkHelper.CheckForActiveNetworkConnection(this.gameObject))
				{
					if (adsMissionControl.ShouldShowAds(AdsMissionControl.AdsServingLocation.PointOfLose))
					{

                        GameObject adsButtonObject = Instantiate(adsButtonPrefab) as GameObject;
                        adsButton = adsButtonObject.GetComponent<AdsPopUpButton>();
                        adsRewardType = AdsPopUpButton.RVRewardType.EggNet;
                        adsButton.Show(adsRewardType,"ADS_TIME_BOMB_EXTENDER");
                        adsButton.Enable(true);
					}
				} else {
					MetricsManager.SendPELBERIXCustomEvents("2654",
            			"point_of_loss", "no_video_available", string.Empty, string.Empty, string.Empty, string.Empty);
				}
			}
			break;
		}

		UpdateBoostCounter(boostType);

		headerText.text = headerTextString;

		// Boosts are indexed by the enum's integer value; the large icon of the chosen boost is
		// shown.
		Boost boost = SharedManagers.boostManager.boosts[(int)boostType];
		primaryBoostIcon.atlas = boost.iconSpriteAtlas;
		primaryBoostIcon.spriteName = boost.largeIconSpriteName;

		// create lives ui 
		GameObject livesUIObject = Instantiate(lifeUIPrefab) as GameObject;
		// Parenting to the dialog means the lives UI is destroyed with it; it is placed at
		// lifeUIPosition at unit scale and left inactive.
		livesUIObject.transform.parent = this.gameObject.transform;
		livesUIObject.transform.localPosition = lifeUIPosition;
		livesUIObject.transform.localScale = new Vector3(1, 1, 1);
		livesUIObject.SetActive(false);

		// Bonus items stay hidden until ShowBundleBonusContents fills them.
		if (bonusArea != null)
		{
			singleBonusItemRoot.SetActive(false);
			multiBonusItemRoot.SetActive(false);
		}
	}

    /// <summary>
    /// Close handler of the spinner dialog: re-enables the ad button and applies the reward. Ball,
    /// time-bomb and egg-net rewards resolve the loss by snapshotting the board, destroying the
    /// dialog through the purchase manager and resuming play; the other types only grant boosts or
    /// lives and leave the dialog open.
    /// </summary>
    private void OnAdsSpinnerDialogResult(AdsMissionControl.AdsRewardType type,int amount){
    	
		adsButton.Enable(true);

        BoardManager board = Managers.boardManager;

        switch (type)
		{
            case AdsMissionControl.AdsRewardType.ExtraBalls:
                // Balls go both to the board count and to the shooter one at a time, so an amount
                // of 3 gives AlterBallCount(3) plus three increments.
                board.AlterBallCount(amount);
                Shooter primaryShooter = Managers.objectRegistry.primaryShooter;
                for (int ballIndex = 0; ballIndex < amount; ++ballIndex)
                {
                    primaryShooter.IncrementRemainingBalls();
                }
                board.MakeASnapShot();
                Managers.pointOfLossPurchaseManager.DestroyPointOfLossDialog();
                board.OnPointOfLossResumeGame();
                break;

            case AdsMissionControl.AdsRewardType.ExtraGreenPegs:
                SharedManagers.boostManager.GrantBoosts(Boost.BoostType.ExtraGreenPegs, amount);
                break;

            case AdsMissionControl.AdsRewardType.SuperGuide:
                SharedManagers.boostManager.GrantBoosts(Boost.BoostType.SuperGuide, amount);
                break;

            case AdsMissionControl.AdsRewardType.RingOfFire:
                SharedManagers.boostManager.GrantBoosts(Boost.BoostType.RingOfFire, amount);
                break;

            case AdsMissionControl.AdsRewardType.ExtraPurplePegs:
                SharedManagers.boostManager.GrantBoosts(Boost.BoostType.ExtraPurplePegs, amount);
                break;

            case AdsMissionControl.AdsRewardType.RainbowBall:
                SharedManagers.boostManager.GrantBoosts(Boost.BoostType.RainbowBall, amount);
                break;

            case AdsMissionControl.AdsRewardType.ExtraLives:
                LifeManager.instance.AddLives(amount);
                break;

            case AdsMissionControl.AdsRewardType.TimeBombExtender:
                Managers.timeBombManager.AddTurnsToBombs(amount);
                board.MakeASnapShot();
                Managers.pointOfLossPurchaseManager.DestroyPointOfLossDialog();
                board.OnPointOfLossResumeGame();
                break;

            case AdsMissionControl.AdsRewardType.RockIt:
                SharedManagers.boostManager.GrantBoosts(Boost.BoostType.RockIt, amount);
                break;

            case AdsMissionControl.AdsRewardType.EggNet:
				// One egg net is granted and activated with its turn count briefly set to the
				// reward amount, then restored: with 3 normal turns and an amount of 5 it runs for
				// 5, and later activations use 3 again.
				SharedManagers.boostManager.GrantBoosts(Boost.BoostType.EggNet, 1);
				EggNet eggNetBoost = (EggNet) SharedManagers.boostManager.boosts[(int)Boost.BoostType.EggNet];
				int prevEggNetTurns = eggNetBoost.numberOfTurns;
				eggNetBoost.numberOfTurns = amount;
				SharedManagers.boostManager.ActivateBoost(Boost.BoostType.EggNet);
				eggNetBoost.numberOfTurns = prevEggNetTurns;
				board.MakeASnapShot();
				Managers.pointOfLossPurchaseManager.DestroyPointOfLossDialog();
				// The tap-to-explode power gets its shot-end call, and the board is forced to
				// ShotComplete if needed before play resumes.
				if (Managers.masterPowersManager.currentMasterPower.masterPowerID == MasterPowersManager.MasterPowerID.TAP_TO_EXPLODE)
				{
					Managers.masterPowersManager.currentMasterPower.OnShotEnd();
				}
				if (board.state != BoardManager.State.ShotComplete)
				{
					board.SetState(BoardManager.State.ShotComplete);
				}
				board.OnPointOfLossResumeGame();
                break;

            case AdsMissionControl.AdsRewardType.ExtraBallsBoost:
                SharedManagers.boostManager.GrantBoosts(Boost.BoostType.ExtraBalls, amount);
                break;
		}

		// Completion metrics are sent for every reward type, tagged with the type name.
		MetricsManager.SendPELBERIXCustomEvents("2654",
                        "point_of_loss", "video_available", "click_watch", mediatorType, "complete", type.ToString());
	}

    /// <summary>
    /// Rewarded-video callback: disables the ad button while the spinner dialog is open, picks the
    /// wheel from adsRewardType, and receives the outcome through OnClose.
    /// </summary>
    public void OnRVRewarded(IronSourcePlacement placement) {

    	PDebug.Log("RVRewarded!");

		adsButton.Enable(false);

        GameObject spinnerObject = Instantiate(adsSpinnerDialog) as GameObject;
        AdsSpinnerDialog adsSpinnerDialogPrefab = spinnerObject.GetComponent<AdsSpinnerDialog>();
        adsSpinnerDialogPrefab.OnClose += OnAdsSpinnerDialogResult;

        switch (adsRewardType)
        {
            case AdsPopUpButton.RVRewardType.ExtraBalls:
                adsSpinnerDialogPrefab.SetWheelId(AdsSpinnerDialog.WheelId.MoreBalls);
                break;
            case AdsPopUpButton.RVRewardType.TimeBombExtender:
                adsSpinnerDialogPrefab.SetWheelId(AdsSpinnerDialog.WheelId.MoreBomb);
                break;
            case AdsPopUpButton.RVRewardType.EggNet:
                adsSpinnerDialogPrefab.SetWheelId(AdsSpinnerDialog.WheelId.MoreEggNet);
                break;
        }
    }

	public void ShowBundleBonusContents(MTXBundle bundle)
	{
		// Needs both bonus offers and a bonus area; one offer uses the single layout and any other
		// count the multi layout, so an empty array shows the multi root with nothing filled in.
		if(bundle.bonusOffers != null && bonusArea != null)
		{
			int numBonusOffers = bundle.bonusOffers.Length;
			if(numBonusOffers == 1)
			{
				SetupSingleBonusItem(bundle);
			}
			else
			{
				SetupMultipleBonusItems(bundle, numBonusOffers);
			}			
		}
	}

	private void SetupSingleBonusItem(MTXBundle bundle)
	{
		MTXBundleItem bonusItem = bundle.bonusOffers[0];
		singleBonusItemRoot.SetActive(true);
		singleBonusItemSprite.atlas = GetAtlasNameForBoost(bonusItem.GetItemAsBoost());
		singleBonusItemSprite.spriteName = GetSpriteNameForBoost(bonusItem.GetItemAsBoost());
		singleBonusItemText.text = "x" + bonusItem.quantity.ToString();
	}

	/// <summary>
	/// multiBonusItemSprites and multiBonusItemTexts must have at least count entries; they are
	/// filled in parallel with the bundle's offers.
	/// </summary>
	private void SetupMultipleBonusItems(MTXBundle bundle, int count)
	{
		multiBonusItemRoot.SetActive(true);
		for(int i = 0; i < count; i++)
		{
			MTXBundleItem bonusItem = bundle.bonusOffers[i];
			multiBonusItemSprites[i].atlas = GetAtlasNameForBoost(bonusItem.GetItemAsBoost());
			multiBonusItemSprites[i].spriteName = GetSpriteNameForBoost(bonusItem.GetItemAsBoost());
			multiBonusItemTexts[i].text = "x" + bonusItem.quantity.ToString();
		}
	}

	/// <summary>
	/// Looks up the boost by the enum's integer value, as in Activate.
	/// </summary>
	private string GetSpriteNameForBoost(Boost.BoostType boostType)
	{
		Boost boost = SharedManagers.boostManager.boosts[(int)boostType];
		return boost.iconSpriteName;
	}

	private UIAtlas GetAtlasNameForBoost(Boost.BoostType boostType)
	{
		Boost boost = SharedManagers.boostManager.boosts[(int)boostType];
		return boost.iconSpriteAtlas;
	}

	/// <summary>
	/// Destroys the dialog and also tells the purchase manager to drop it.
	/// </summary>
	public void DoDestroy()
	{
		Destroy (gameObject);
		Managers.pointOfLossPurchaseManager.DestroyPointOfLossDialog ();
	}

	public void OnAddBallsClicked()
	{
		if (freeBoostGrant) {
			_acceptUpsellCallback();
		} else {

			if (adsButton != null) {
				MetricsManager.SendPELBERIXCustomEvents("2654",
            		"out_of_lives", "video_available", "buy", string.Empty, string.Empty, string.Empty);
			} else {
				MetricsManager.SendPELBERIXCustomEvents("2654",
            		"out_of_lives", "no_video_available", "buy", string.Empty, string.Empty, string.Empty);
			}

			// A money purchase blocks closing and shows the in-progress text; the coin path does
			// not, since ResultSuccess destroys the dialog at once when coins are preferred.
			if (!SharedManagers.transactionDecider.PreferCoins ())
			{
				_blockingCloseDuringPurchase = true;
				ShowResultText(PurchasingText);
			}
			if (_acceptUpsellCallback != null) {
				_acceptUpsellCallback ();
			}
		}
	}

	public void OnEndGameClicked()
	{
		
		// During a money purchase the click does nothing until the purchase succeeds, after which
		// it only destroys the dialog without calling the decline callback.
		if (_blockingCloseDuringPurchase)
		{
			if (_purchaseSucceeded)
			{
				Destroy (gameObject);
			}
			return;
		}
		
		// In a series level with a warning prefab and warnings enabled, a warning dialog appears
		// and its decline callback ends the game; if the prefab has no warning script the game is
		// not ended here.
		if (SharedManagers.levelManager.isLevelInSeries() && warningDialogPrefab != null && _warningEnabled)
		{
			GameObject warningDialog = Instantiate(warningDialogPrefab) as GameObject;
			PointOfLossWarningDialog script = warningDialog.GetComponent<PointOfLossWarningDialog>();
			if (script != null)
			{
				script.declineWawrningCallback = EndTheGame;
			}
		}
		else
		{
			EndTheGame();
		}
	}

    /// <summary>
    /// Runs the decline callback if one was supplied, then destroys the dialog.
    /// </summary>
    public void EndTheGame()
    {
        if (_declineUpsellCallback != null) {
            _declineUpsellCallback();
        }
        Destroy (gameObject);
    }

	/// <summary>
	/// Hides every control, null-checking the optional ones, and shows only the localized result
	/// message.
	/// </summary>
	private void ShowResultText(string text)
	{
		buyButtonContainer.SetActive(false);
		if (boostCounterBg != null)
			boostCounterBg.SetActive(false);
		if (endGameButton != null)
			endGameButton.SetActive(false);
		retryButton.SetActive(false);
		okButton.SetActive(false);
		primaryBoostIcon.gameObject.SetActive(false);
		objectiveIconPlaceholder.gameObject.SetActive(false);
		if (closeButton != null)
			closeButton.SetActive(false);
		if (bonusArea != null)
			bonusArea.SetActive(false);
		objectiveText.gameObject.SetActive(false);

		resultText.gameObject.SetActive(true);
		resultText.text = SharedManagers.localizationManager.GetLocalizedString(text);
	}

	/// <summary>
	/// Undoes the subscriptions and registration made in Activate and hides the video button if one
	/// was created.
	/// </summary>
	void OnDestroy()
	{
		SharedManagers.boostManager.OnBoostInventoryChanged -= UpdateBoostCounter;
        IronSourceEvents.onRewardedVideoAdRewardedEvent -= OnRVRewarded;
		SharedManagers.abTestManager.UnregisterTestable(this);

		if (adsButton != null) {
            adsButton.Hide(string.Empty);
        }
	}

	/// <summary>
	/// Only hides the counter background, whatever the boost type.
	/// </summary>
	private void UpdateBoostCounter(Boost.BoostType boostType)
	{
			if (boostCounterBg != null)
				boostCounterBg.SetActive(false);
			
	}

	/// <summary>
	/// When coins are preferred the dialog closes at once; otherwise it shows the purchase or
	/// inventory message and the OK button, and marks success so the end-game button can close it.
	/// </summary>
	public void ResultSuccess(bool purchased = true)
	{
		if (SharedManagers.transactionDecider.PreferCoins ())
		{
			Destroy (gameObject);
			return;
		}
		string label = purchased ? PurchaseSucceededText : BallsAddedFromInventoryText;
		ShowResultText(label);
		okButton.SetActive(true);
		_purchaseSucceeded = true;
	}

	public void ResultError(string failureReason)
	{
		// Clears the purchase block, shows the failure message and brings back the retry and
		// end-game buttons.
		_blockingCloseDuringPurchase = false;
		ShowResultText(PurchaseFailedText);
		SetupRetryButton();
	}

	private void SetupRetryButton()
	{
		// Also clears the block so the end-game button works again.
		_blockingCloseDuringPurchase = false;
		retryButton.SetActive(true);
		if (endGameButton != null)
			endGameButton.SetActive(true);
	}

	public void ResultCancel (string cancelReason)
	{
		// Same flow as ResultError, with the canceled message.
		_blockingCloseDuringPurchase = false;
		ShowResultText(PurchaseCanceledText);
		SetupRetryButton();
	}

	public void ResultDefer (string deferReason)
	{
		// Same flow as ResultError, with the deferred message.
		_blockingCloseDuringPurchase = false;
		ShowResultText(PurchaseDeferredText);
		SetupRetryButton();
	}

	public string GetABTestResourceID()
	{
		return("abtest_boss_battle");
	}

	public void ApplyABTestVariables(Dictionary<string, string> variables)
	{
		// The variable is applied only when present; its string is converted into _warningEnabled
		// through the ref argument.
		if (variables.ContainsKey(ABTestVariableBossBattlePOLWarning))
		{
			string strValue = variables[ABTestVariableBossBattlePOLWarning];
			ABTestManager.TryConvertValueAbsolute(strValue, ref _warningEnabled);
		}
	}
}
