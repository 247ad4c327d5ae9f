/*
 * Lets the player refill lives by redeeming a held deferred extra-lives boost, buying with coins
 * or money, watching a rewarded video that leads to a reward wheel, or asking friends. Awake runs
 * before Start and picks the coin or money buy button, storing it in moreLivesButton, which the
 * later refresh and result code toggle without knowing the currency. OnUpdateUI sets the layout
 * from the life count. It is driven by the map UI controller's event, or by Update every frame
 * when no map manager exists. Payment callbacks swap the layout to a localized result message and
 * set _waitingForResult and _haveResult, which gate closing and hide the countdown.
 */
using System;
using UnityEngine;

public class GUILifeBankDialog : MonoBehaviour
{
    /// <summary>
    /// Looked up once in Start and reused on every OnUpdateUI call, so the title is not localized
    /// again on each refresh.
    /// </summary>
    private string _localizedGetMoreLivesText;
    private string _localizedMaxLivesText;

    /// <summary>
    /// Raised only from the instance AddLives path, after LifeManager has been credited; the static
    /// recovery path never raises it.
    /// </summary>
    public event Action OnLivesAdded;

    /// <summary>
    /// Raised from OnDestroy, so listeners hear of every way the dialog goes away: close button,
    /// coin purchase, or reward wheel result.
    /// </summary>
    public event Action OnClose;

    /// <summary>
    /// These constants are localization keys handed to GetLocalizedString, not display text.
    /// </summary>
    private const string GetMoreLivesText = "LifeBankDialogTitleGetMoreLives";
    private const string MaxLivesText = "LifeBankDialogTitleMaxLives";

    private const string PurchasingText = "LifeBankDialogPurchasing";
    private const string PurchaseSucceededText = "LifeBankDialogPurchaseSucceeded";
    private const string PurchaseFailedText = "LifeBankDialogPurchaseFailed";
    private const string PurchaseCanceledText = "LifeBankDialogPurchaseCanceled";
    private const string PurchaseDeferredText = "LifeBankDialogPurchaseDeferred";

    private const string UnusedLivesText = "LifeBankUnusedLives";

    public UILabel titleText;
    public UILabel timeToNextLife;
    public UILabel nextLifeTime;

    /// <summary>
    /// Not assigned in the inspector; Awake points it at whichever of coinBuyButton or
    /// moneyBuyButton it activated.
    /// </summary>
    private GameObject moreLivesButton;
    public GameObject askButton;
    public UIButton closeButton;

    public UILabel resultText;
    public GameObject signInText;

    public GameObject moneyBuyButton;
    public GameObject coinBuyButton;
    public UILabel coinAmount;
    
    public UIToggle livesNotificationCheckbox;
    public BuyButtonTextWrangler buyButtonTextManager;

    /// <summary>
    /// Static, so it is shared by every instance and by the static recovery path; it is sent as the
    /// location field in the purchase and social telemetry.
    /// </summary>
    public static string telemetryLocation;

    /// <summary>
    /// Set when Start finds no MetaMapManager; Update then calls OnUpdateUI every frame in place of
    /// the controller event.
    /// </summary>
    private bool _manualUpdateUI;
    /// <summary>
    /// True from the start of a money purchase until a payment callback arrives; while set,
    /// OnCloseButtonRelease does nothing and OnUpdateUI hides the countdown.
    /// </summary>
    private bool _waitingForResult;
    /// <summary>
    /// Set once any result message is shown; it hides the countdown and stops a later close from
    /// sending cancel telemetry. Only ResetResult clears it.
    /// </summary>
    private bool _haveResult;

    public GameObject facebookDialogPrefab;

    public GameObject adsButtonPrefab;
    public GameObject adsConfirmationPrefab;
    public GameObject adsSpinnerDialog;
    /// <summary>
    /// Assigned only when Start creates the ad button; OnMoreLivesButtonRelease uses null here to
    /// pick the no-video telemetry variant.
    /// </summary>
    private AdsPopUpButton adsButton;

    /// <summary>
    /// Seconds the cancel message stays on screen before ResetResult restores the buy controls.
    /// </summary>
    public float resetAfterCancelWaitTime = 5f;

    /// <summary>
    /// Forwarded as one field of the reward-complete telemetry event.
    /// </summary>
    private string mediatorType = string.Empty;

    // Use this for initialization
    void Start()
    {
        if (MetaMapManager.instance != null)
        {
            // Matched by the unsubscribe in OnDestroy, so the controller does not call back into a
            // destroyed dialog.
            MetaMapManager.instance.uiController.OnUpdateUI += OnUpdateUI;
        }
        else
        {
            _manualUpdateUI = true;
        }

        // The checkbox starts from the stored preference; OnNotifcationCheckboxToggle writes
        // changes back.
        livesNotificationCheckbox.value = Preferences.GetPreference("Get full lives notifications");

        _localizedGetMoreLivesText = SharedManagers.localizationManager.GetLocalizedString(GetMoreLivesText, null);
        _localizedMaxLivesText = SharedManagers.localizationManager.GetLocalizedString(MaxLivesText, null);

        // A player with no lives who still holds a deferred extra-lives boost is alerted; pressing
        // buy then redeems that boost instead of charging.
        if (LifeManager.instance.GetLifeCount() <= 0 && BoostManager.GetBoostInventoryCount(Boost.BoostType.ExtraLivesDeferred) > 0)
        {
            string title = _localizedGetMoreLivesText;
            string message = SharedManagers.localizationManager.GetLocalizedString(UnusedLivesText, null);
            NativeAlertHelper.ShowNativeAlert(title, message, gameObject, string.Empty, string.Empty);
        }

        buyButtonTextManager.SetBundleForSale(SharedManagers.mtxBundleManager.GetSingleItemMTXBundle(StoreItemID.MoreLives));
        
        // Safe to refresh here because Awake has already chosen moreLivesButton and the localized
        // titles were just set.
        OnUpdateUI();

        int currencyCents = SharedManagers.transactionManager.TryGetCatalogItemPriceInCents(StoreItemID.MoreLives);
        MetricsManager.SendPELBERIXCustomEvents("2641", telemetryLocation, string.Empty, string.Empty, "more_lives_5", string.Empty, string.Empty, false);
        PDebug.Log("telemetry call: player was presented with the purchase dialog");

        // Subscribed before the availability checks, whether or not an ad button is made;
        // OnDestroy removes it.
        IronSourceEvents.onRewardedVideoAdRewardedEvent += OnRVRewarded;
        // The video offer needs all three: a ready rewarded video, an active connection and fewer
        // lives than the maximum. At full lives the else branch logs no video available even if
        // one is ready.
        if (SharedManagers.adsMediatorManager.IsRVAvailable() && NetworkHelper.CheckForActiveNetworkConnection(this.gameObject, false) && LifeManager.instance.GetLifeCount () < LifeManager.CalculateMaxLives())
        {
            // Mission control can still veto ads at this location; then no button is made and no
            // telemetry is sent.
            if (SharedManagers.adsMissionControl.ShouldShowAds(AdsMissionControl.AdsServingLocation.LifeBankDialog)) {
                // The local GameObject shadows the field; the field keeps only its AdsPopUpButton
                // component.
                GameObject adsButton = Instantiate(adsButtonPrefab) as GameObject;
                this.adsButton = adsButton.GetComponent<AdsPopUpButton>();
                this.adsButton.Show(AdsPopUpButton.RVRewardType.Lives, "ADS_PLAY_FOR_FREE");
                this.adsButton.Enable(true);
            }
        } else {
            MetricsManager.SendPELBERIXCustomEvents("2654", "out_of_lives", "no_video_available", string.Empty, string.Empty, string.Empty, string.Empty, false);
        }
    }

    /// <summary>
    /// Coins are used only when the transaction decider prefers them and the catalog allows coin
    /// prices on buttons; otherwise the money button is used.
    /// </summary>
    void Awake()
    {
        bool preferCoins = SharedManagers.transactionDecider.PreferCoins() && SharedManagers.catalogManager.showCoinPriceOnButtons;
            
        // Both are hidden first so exactly one buy button is active after the branch.
        coinBuyButton.SetActive(false);
        moneyBuyButton.SetActive(false);
        if (preferCoins)
        {
            moreLivesButton = coinBuyButton;
            coinBuyButton.SetActive(true);

            IACProduct product = SharedManagers.catalogManager.GetProduct("MoreLives_Single");
            if (product != null)
            {
                // The cast to int drops any fraction of the coin price; if the product is missing
                // the label keeps its authored text.
                coinAmount.text = ((int)product.GetPrice(true, product.IsOnSale())).ToString();
            }
        }
        else
        {
            moreLivesButton = moneyBuyButton;
            moneyBuyButton.SetActive(true);
        }
    }

    /// <summary>
    /// Reward wheel callback: re-enables the ad button, grants the reward by type, logs completion
    /// and closes the dialog. Unlisted types grant nothing but still log and close.
    /// </summary>
    private void OnAdsSpinnerDialogResult(AdsMissionControl.AdsRewardType type, int amount) {
        this.adsButton.Enable(true);

        switch (type) {
            case (AdsMissionControl.AdsRewardType.ExtraBalls) :
                // Extra balls go straight into play: amount 3 means AlterBallCount(3) plus three
                // IncrementRemainingBalls calls. ExtraBallsBoost, further down, grants a boost
                // instead.
                BoardManager boardManager = Managers.boardManager; 
                boardManager.AlterBallCount(amount);
                Shooter primaryShooter = Managers.objectRegistry.primaryShooter;
                for (int i = 0; i < amount; i++) {
                    primaryShooter.IncrementRemainingBalls();
                }
                break;
            case (AdsMissionControl.AdsRewardType.ExtraGreenPegs) :
                SharedManagers.boostManager.GrantBoosts(Boost.BoostType.ExtraGreenPegs, amount, null, false, true);
                break;
            case (AdsMissionControl.AdsRewardType.SuperGuide) :
                SharedManagers.boostManager.GrantBoosts(Boost.BoostType.SuperGuide, amount, null, false, true);
                break;
            case (AdsMissionControl.AdsRewardType.RingOfFire) :
                SharedManagers.boostManager.GrantBoosts(Boost.BoostType.RingOfFire, amount, null, false, true);
                break;
            case (AdsMissionControl.AdsRewardType.ExtraPurplePegs) :
                SharedManagers.boostManager.GrantBoosts(Boost.BoostType.ExtraPurplePegs, amount, null, false, true);
                break;
            case (AdsMissionControl.AdsRewardType.RainbowBall) :
                SharedManagers.boostManager.GrantBoosts(Boost.BoostType.RainbowBall, amount, null, false, true);
                break;
            case (AdsMissionControl.AdsRewardType.ExtraLives) :
                LifeManager.instance.AddLives(amount, float.NaN);
                break;
            case (AdsMissionControl.AdsRewardType.TimeBombExtender) :
                SharedManagers.boostManager.GrantBoosts(Boost.BoostType.TimeBombExtender, amount, null, false, true);
                break;
            case (AdsMissionControl.AdsRewardType.EggNet) :
                SharedManagers.boostManager.GrantBoosts(Boost.BoostType.EggNet, amount, null, false, true);
                break;
            case (AdsMissionControl.AdsRewardType.RockIt) :
                SharedManagers.boostManager.GrantBoosts(Boost.BoostType.RockIt, amount, null, false, true);
                break;
            case (AdsMissionControl.AdsRewardType.ExtraBallsBoost) :
                SharedManagers.boostManager.GrantBoosts(Boost.BoostType.ExtraBalls, amount, null, false, true);
                break;
            default:
                break;
        }
        MetricsManager.SendPELBERIXCustomEvents ("2654", "out_of_lives", "video_available", "click_watch", this.mediatorType, "complete", type.ToString (), false);
        // Destroying runs OnDestroy, which hides the ad button and raises OnClose.
        Destroy(gameObject);
    }

    /// <summary>
    /// Raised by the rewarded-video SDK when a video pays out. The button is disabled while the
    /// wheel is up; the wheel's OnClose leads to OnAdsSpinnerDialogResult, which enables it again.
    /// </summary>
    private void OnRVRewarded(IronSourcePlacement placement) {
        PDebug.Log("RVRewarded!");
        this.adsButton.Enable(false);

        GameObject spinnerGO = Instantiate(adsSpinnerDialog) as GameObject;
        AdsSpinnerDialog spinner = spinnerGO.GetComponent<AdsSpinnerDialog>();
        spinner.OnClose += OnAdsSpinnerDialogResult;
        spinner.SetWheelId(AdsSpinnerDialog.WheelId.MoreLives);
    }
    private void OnDestroy() {
        // The SDK event is static, so without this it would keep a reference to the destroyed
        // dialog.
        IronSourceEvents.onRewardedVideoAdRewardedEvent -= OnRVRewarded;
        if (adsButton != null) {
            adsButton.Hide(string.Empty);
        }
        if (OnClose != null)
        {
            OnClose();
        }

        if (MetaMapManager.instance != null)
        {
            MetaMapManager.instance.uiController.OnUpdateUI -= OnUpdateUI;
        }
    }

    public void Update()
    {
        // Polling is needed only when no map manager drives OnUpdateUI through its event.
        if (_manualUpdateUI)
        {
            OnUpdateUI();
        }
    }

    public void OnMoreLivesButtonRelease()
    {
        // A held deferred boost is redeemed first; a purchase of MoreLives_Single starts only when
        // none is held.
        if (BoostManager.GetBoostInventoryCount(Boost.BoostType.ExtraLivesDeferred) > 0)
        {
            SharedManagers.boostManager.ActivateBoost(Boost.BoostType.ExtraLivesDeferred);
            OnUsedDeferredPurchaseTokenComplete();
        }
        else
        {
            // Passed as PurchaseBundle's ad-played callback; it does nothing.
            System.Action<string> onAdPlayed = (s) =>
            {
            };

            // Money purchases lock the dialog with a purchasing message and a disabled close
            // button until a callback arrives. Coin purchases lock nothing, and
            // OnPaymentDidComplete destroys the dialog instead.
            if (!SharedManagers.transactionDecider.PreferCoins())
            {
                ShowResultText(PurchasingText);
                _waitingForResult = true;
                closeButton.enabled = false;
            }

            SharedManagers.transactionDecider.PurchaseBundle(
                "MoreLives_Single",
                OnPaymentDidComplete,
                OnPaymentError,
                OnPaymentDidCancel,
                OnPaymentDidDefer,
                onAdPlayed);
        }

        // The buy telemetry variant depends on whether Start created an ad button, and is sent for
        // both the boost and purchase paths.
        if(adsButton != null) {
            MetricsManager.SendPELBERIXCustomEvents ("2654", "out_of_lives", "video_available", "buy", string.Empty, string.Empty, string.Empty, false);
        } else {
            MetricsManager.SendPELBERIXCustomEvents ("2654", "out_of_lives", "no_video_available", "buy", string.Empty, string.Empty, string.Empty, false);
        }
    }

    /// <summary>
    /// Shows success and saves after redeeming the boost; no lives are added here, and the close
    /// button was never disabled on this path.
    /// </summary>
    private void OnUsedDeferredPurchaseTokenComplete()
    {
        ShowResultText(PurchaseSucceededText);
        _haveResult = true;
        _waitingForResult = false;
        PersistedDataManager.instance.Save();
    }

    /// <summary>
    /// Takes a localization key and hides every purchase control, the title and the countdown,
    /// leaving only the result message.
    /// </summary>
    private void ShowResultText(string text)
    {
        askButton.SetActive(false);
        moreLivesButton.SetActive(false);
        titleText.gameObject.SetActive(false);
        timeToNextLife.gameObject.SetActive(false);
        nextLifeTime.gameObject.SetActive(false);
        resultText.gameObject.SetActive(true);
        resultText.text = SharedManagers.localizationManager.GetLocalizedString(text, null);
    }

    /// <summary>
    /// Ends the wait and re-enables close; unlike cancel, no reset is scheduled, so the failure
    /// message stays until the dialog closes.
    /// </summary>
    private void OnPaymentError(string reason)
    {
        PDebug.Log("Payment error: " + reason);
        int currencyCents = SharedManagers.transactionManager.TryGetCatalogItemPriceInCents(StoreItemID.MoreLives);
        MetricsManager.SendPELBERIXCustomEvents("2641", telemetryLocation, "IAP_PURCHASE", "IAP_FAIL", "more_lives_5", string.Empty, string.Empty, false);
        PDebug.Log("telemetry call: purchase error at the App Store step");
        ShowResultText(PurchaseFailedText);
        _haveResult = true;
        _waitingForResult = false;
        closeButton.enabled = true;
        PersistedDataManager.instance.RecordLifePacksPurchase();
        PersistedDataManager.instance.SaveImmediate(true);
    }

    /// <summary>
    /// Schedules ResetResult so the player can try again after resetAfterCancelWaitTime seconds.
    /// </summary>
    private void OnPaymentDidCancel(string reason)
    {
        PDebug.Log("Payment canceled: " + reason);
        SendPurchasedCancelMetrics();
        ShowResultText(PurchaseCanceledText);
        _haveResult = true;
        _waitingForResult = false;
        closeButton.enabled = true;
        StartCoroutine(ResetResult());
    }

    /// <summary>
    /// Clears both flags and shows the buy controls again; OnUpdateUI's next run then reapplies its
    /// own visibility rules.
    /// </summary>
    private System.Collections.IEnumerator ResetResult()
    {
        yield return new WaitForSeconds(resetAfterCancelWaitTime);

        _haveResult = false;
        _waitingForResult = false;
        moreLivesButton.SetActive(true);

        resultText.gameObject.SetActive(false);

        if (AgeGateTOSDialog.GetUserFBAllowed())
        {
            askButton.SetActive(true);
        }
    }

    /// <summary>
    /// Static so both the instance completion path and the static recovery path can send the same
    /// telemetry.
    /// </summary>
    private static void SendPurchaseCompleteMetrics()
    {
        float currencyDollars = SharedManagers.transactionManager.TryGetCatalogItemPrice(StoreItemID.MoreLives);
        // Multiplies by 100 and truncates toward zero rather than rounding, so a product of 299.7
        // becomes 299.
        int currencyCents = (int)(currencyDollars * 100);

        // Send PELBERIX event for this purchase
        MetricsManager.SendPELBERIXCustomEvents("2641", telemetryLocation, "IAP_PURCHASE", "IAP_SUCCESS", "more_lives_5", currencyCents.ToString(), string.Empty, false);
        MetricsManager.SendPELBERIXCustomEvents("2642", "SOURCE", "BUY", "more_lives_5", string.Empty, string.Empty, string.Empty, false);
        MetricsManager.telemetry_sku = "more_lives_5";
        MetricsManager.telemetry_skuty = "LIVES";
        MetricsManager.telemetry_iapcent = currencyCents;
        MetricsManager.telemetry_iaploc = telemetryLocation;
        MetricsManager.SendCopernicusECommData();
        PDebug.Log("telemetry call: player completed the purchase at the App Store step");
        SwrveComponent.Instance.SDK.Iap(1, "More_Lives_5", currencyDollars, "USD");
    }

    /// <summary>
    /// Public static entry for a purchase completed without a live dialog: it credits lives and
    /// sends metrics but touches no UI, raises no OnLivesAdded and does not save.
    /// </summary>
    public static void OnPaymentDidComplete_Static() 
    {
        PDebug.Log("Add lives transaction recovered");
        PersistedDataManager.instance.RecordUserHasMonetized();
        AddLives_Static();
        SendPurchaseCompleteMetrics();
    }
    
    private void OnPaymentDidComplete()
    {
        PDebug.Log("Payment completed");
        PersistedDataManager.instance.RecordUserHasMonetized();
        // Adds CalculateMaxLives() lives on top of the current count, with any cap left to
        // LifeManager; close is false so the success message stays.
        AddLives(LifeManager.CalculateMaxLives(), false);
        SendPurchaseCompleteMetrics();
        ShowResultText(PurchaseSucceededText);
        _haveResult = true;
        _waitingForResult = false;
        closeButton.enabled = true;

        PersistedDataManager.instance.RecordLifePacksPurchase();
        PersistedDataManager.instance.SaveImmediate(true);

        // For coins, close the dialog after awarding to prevent it from getting stuck.
        if (SharedManagers.transactionDecider.PreferCoins()) 
        {
            Destroy(this.gameObject);
            return;
        }
    }

    /// <summary>
    /// Shows the deferred message and re-enables close; no lives are added on this path.
    /// </summary>
    private void OnPaymentDidDefer(string details)
    {
        PDebug.Log("Payment deferred");
        int currencyCents = SharedManagers.transactionManager.TryGetCatalogItemPriceInCents(StoreItemID.MoreLives);
        MetricsManager.SendPELBERIXCustomEvents("2641", telemetryLocation, "IAP_PURCHASE", "IAP_DEFERRED", "more_lives_5", string.Empty, string.Empty, false);
        PDebug.Log("telemetry call: purchase deferred at the App Store step");
        PersistedDataManager.instance.RecordLifePacksPurchase();
        ShowResultText(PurchaseDeferredText);
        _haveResult = true;
        _waitingForResult = false;
        closeButton.enabled = true;
        PersistedDataManager.instance.SaveImmediate(true);
    }

    public void OnAskFriendsButtonRelease()
    {
        // Nothing happens without age-gate permission. Logged-in players get the friend selector
        // for life requests; others get a login dialog if its prefab is assigned.
        if (AgeGateTOSDialog.GetUserFBAllowed())
        {
            FacebookManager fbManager = SharedManagers.facebookManager;
            if(fbManager.IsFBLoggedIn())
            {
                //Telemetry
                MetricsManager.SendPELBERIXCustomEvents("2647", telemetryLocation, "SHOW", string.Empty, string.Empty, string.Empty, string.Empty, false);
                // Every request telemetry field is overwritten, empties included, before the
                // social send.
                MetricsManager.telemetry_rloc = telemetryLocation;
                MetricsManager.telemetry_revt = "SHOW";
                MetricsManager.telemetry_rsvt = string.Empty;
                MetricsManager.telemetry_rslt = string.Empty;
                MetricsManager.telemetry_rtyp = string.Empty;
                MetricsManager.telemetry_rqid = string.Empty;
                MetricsManager.telemetry_rqrid = string.Empty;
                MetricsManager.SendCopernicusSocialData();

                MessageManager.instance.ShowFriendSelector(MessageData.RequestType.RequestLife, "AskForHelpDialogTitle", "2647", telemetryLocation, true, 0);
            }
            else
            {
                if (facebookDialogPrefab != null)
                {
                    GameObject go = Instantiate(facebookDialogPrefab) as GameObject;
                    GUIFacebookLoginDialog fbDialog = go.GetComponent<GUIFacebookLoginDialog>();
                    fbDialog.telemetryLocation = "LIFEBANK";
                }
            }
        }
    }

    private static void AddLives_Static()
    {
        // Always grants CalculateMaxLives() lives, the same amount the instance path grants.
        LifeManager.instance.AddLives(LifeManager.CalculateMaxLives(), float.NaN);
    }

    /// <summary>
    /// Credits lives, then notifies OnLivesAdded listeners, then optionally closes.
    /// </summary>
    private void AddLives(int deltaLives, bool close)
    {
        LifeManager.instance.AddLives(deltaLives, float.NaN);
        if (OnLivesAdded != null)
        {
            OnLivesAdded();
        }

        if (close)
        {
            Destroy(gameObject);
        }
    }

    public void OnCloseButtonRelease()
    {
        // Ignore if waiting for payment results.
        if (!_waitingForResult)
        {
            // Unity defers the destruction until the end of the frame, so the metrics call below
            // still runs. Closing before any result counts as declining the purchase.
            Destroy(gameObject);

            if (!_haveResult)
            {
                SendPurchasedCancelMetrics();
            }
        }
    }

    private void SendPurchasedCancelMetrics()
    {
        // Shared by closing without a result and by a store-side cancel.
        int currencyCents = SharedManagers.transactionManager.TryGetCatalogItemPriceInCents(StoreItemID.MoreLives);
        MetricsManager.SendPELBERIXCustomEvents("2641", telemetryLocation, "IAP_PURCHASE", "IAP_CANCEL", "more_lives_5", string.Empty, string.Empty, false);
        PDebug.Log("telemetry call: player declines the purchase option");
    }

    /// <summary>
    /// Called if you increment a lot of lives on this dialog so the UI will update
    /// </summary>
    private void OnUpdateUI()
    {
        LifeManager lifeManager = LifeManager.instance;
        int lives = lifeManager.GetLifeCount();

        // Below the maximum, the countdown shows only when no purchase is pending and no result is
        // on screen. With 0 of 5 lives and idle: countdown, buy and ask are shown. With 3 of 5:
        // countdown and ask but no buy. With 5 of 5: the max title shows and all of these are
        // hidden.
        bool showLivesText = false;
        if (lives < LifeManager.CalculateMaxLives())
        {
            showLivesText = !_waitingForResult && !_haveResult;
            nextLifeTime.text = (showLivesText ? lifeManager.GetTimeUntilNextLifeString() : string.Empty);
            titleText.text = _localizedGetMoreLivesText;
        }
        else
        {
            //if MaxLivesText is too long, adjust the titleText box accordingly
            titleText.text = _localizedMaxLivesText;
            titleText.pivot = UIWidget.Pivot.Top;
            titleText.overflowMethod = UILabel.Overflow.ResizeHeight;
        }

        timeToNextLife.gameObject.SetActive(showLivesText);
        nextLifeTime.gameObject.SetActive(showLivesText);
        // The buy button is offered only when the player has no lives left.
        moreLivesButton.SetActive(showLivesText && !(lives > 0));
        
        // Without age-gate permission the ask button and sign-in hint stay hidden. With it, the
        // hint shows whenever the player is not logged in, even while the countdown is hidden.
        if (AgeGateTOSDialog.GetUserFBAllowed())
        {
            askButton.SetActive(showLivesText);
            if (SharedManagers.facebookManager.IsFBLoggedIn())
            {
                signInText.SetActive(false);
            }
            else
            {
                signInText.SetActive(true);
            }
        }
        else
        {
            askButton.SetActive(false);
            signInText.SetActive(false);
        }
    }

    public void OnNotifcationCheckboxToggle()
    {
        // Persists the choice, then has LifeManager refresh its local notification so the change
        // applies at once.
        Preferences.SetPreference("Get full lives notifications", livesNotificationCheckbox.value);
        LifeManager.instance.UpdateLocalNotification();
    }
}
