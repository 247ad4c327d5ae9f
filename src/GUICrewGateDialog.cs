/*
 * Runs a modal map dialog for a crew gate, which can be passed by payment, a free unlock, a stored
 * deferred credit, a timer running out, or help from Facebook friends. Show picks the coin or
 * money buy button, sets the labels and blocks map input. It can also start a countdown driven by
 * the map UI update event, and spawn a silhouetted master character that moves in front once the
 * dialog's widget is drawn. Purchases go through the transaction decider, whose callbacks show a
 * result text, send telemetry and, on success, process the bundle's items. Hide removes the input
 * block, the timer subscription and the character's render queue, then destroys the dialog;
 * UnlockCrewGate and the close button both go through it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GUICrewGateDialog : MonoBehaviour
{
    public string titleLocalizationID;
    public string descriptionLocalizationID;
    public string connectLocalizationID;
    public string askFriendsLocalizationID;
    public string masterHeartTextDescriptionID;
    public string masterHeartUnlockInTextID;

    public UILabel titleLabel;
    public UILabel descriptionLabel;
    public UILabel facebookButtonLabel;
    public UILabel unlockButtonLabel;
    public UILabel timeRemainingLabel;
    public UILabel resultText;
    public UILabel masterHeartTextDescriptionLabel;
    public UILabel masterHeartUnlockInLabel;

    public GameObject masterHeartDescriptionTitleLabel;

    /// <summary>
    /// The first texture fills empty friend slots when logged in; the second fills every slot on a
    /// free gate.
    /// </summary>
    public Texture defaultFriendPicture;
    public Texture bjornFriendPicture;
    /// <summary>
    /// Parallel slot arrays. Checkmarks may be empty, but when present they are indexed up to the
    /// placeholder count, so they need at least that many entries.
    /// </summary>
    public GameObject[] friendPictures;
    public UITexture[] friendPicturePlaceholders;
    public GameObject[] friendPictureCheckmarks;

    /// <summary>
    /// Seconds before ResetResult restores the buttons after a cancelled or deferred payment.
    /// </summary>
    public float resetAfterCancelWaitTime = 5f;

    /// <summary>
    /// Show sets this to whichever buy button it displays; ShowResultText and ResetResult toggle
    /// it, so Show must run before either.
    /// </summary>
    private GameObject unlockButton;
    public GameObject moneyBuyButton;
    public GameObject coinBuyButton;
    public UILabel coinAmount;

    public GameObject facebookButton;
    public UIButton closeButton;

    public BuyButtonTextWrangler buyButtonTextManager;

    // character animations
    public GameObject remixStageMaster;
    public GameObject characterPlaceholder;
    public UIWidget targetWidget;
    public UISprite leftBorder;
    public UISprite rightBorder;


    private const string PurchasingText = "PurchaseInProgress";
    private const string PurchaseSucceededText = "PurchaseSucceeded";
    private const string PurchaseFailedText = "PurchaseFailed";
    private const string PurchaseCanceledText = "PurchaseCanceled";
    private const string PurchaseDeferredText = "PurchaseDeferred";

    private UIPanel _panel;

    private bool _isMasterHeartCrewGate;
    private bool _isFree;
    private bool _waitingForFacebook;
    /// <summary>
    /// Set while a money purchase is pending, and blocks the close button until a payment callback
    /// clears it.
    /// </summary>
    private bool _waitingForResult;
    private bool _haveResult;
    /// <summary>
    /// Lets picture callbacks that arrive late return without touching destroyed widgets.
    /// </summary>
    private bool _destroyed;

    private bool _useCrewGateTimer;
    /// <summary>
    /// Parsed from persisted data in Show and compared against UtcNow, so it is treated as a UTC
    /// time.
    /// </summary>
    private DateTime _timerEndTime;
    private MTXBundle _mtxBundle;

    private CharacterAnimation _charAnim;
    private const string telemetryLocation = "MAP";

    private void Awake()
    {
        _panel = GetComponent<UIPanel>();
    }

    private void Start()
    {
        FacebookManager facebookManager = SharedManagers.facebookManager;
        // Subscribes first, then applies the current login state once, so the label and pictures
        // are correct before any change event; OnDestroy unsubscribes.
        facebookManager.OnLoginChanged += OnFBLoginChanged;

        OnFBLoginChanged(facebookManager.IsFBLoggedIn());

        // warn user that they have a crew gate credit available
        if (BoostManager.GetBoostInventoryCount(Boost.BoostType.CrewGateDeferred) > 0)
        {
            // An unused deferred credit triggers a native alert; OnClickUnlockButton spends such a
            // credit instead of charging.
            string title = SharedManagers.localizationManager.GetLocalizedString("CrewGateTitleGeneric");
            string descr = SharedManagers.localizationManager.GetLocalizedString("UnusedCrewGateCredit");
            NativeAlertHelper.ShowNativeAlert(title, descr, gameObject);
        }
    }

    private void OnDestroy()
    {
        SharedManagers.facebookManager.OnLoginChanged -= OnFBLoginChanged;
        _destroyed = true;
    }

    public void Show(string titleLocalizationID, string descriptionLocalizationID, bool isFree, bool useCrewGateTimer, MTXBundle crewGateBundle, bool isMasterHeartDialog, CrewGateDefinition crewGateData)
    {
        _isMasterHeartCrewGate = isMasterHeartDialog;
        _isFree = isFree;
        _useCrewGateTimer = useCrewGateTimer;
        _mtxBundle = crewGateBundle;

        // Coins are used only when the decider prefers them, the catalog shows coin prices and the
        // gate isn't free. Both buttons are hidden first so exactly one ends up active.
        bool preferCoins = SharedManagers.transactionDecider.PreferCoins() && SharedManagers.catalogManager.showCoinPriceOnButtons;
        coinBuyButton.SetActive(false);
        moneyBuyButton.SetActive(false);

        if (preferCoins && !_isFree)
        {
            unlockButton = coinBuyButton;
            coinBuyButton.SetActive(true);
            IACProduct product = SharedManagers.catalogManager.GetProduct(_mtxBundle.bundleID);

            if (product != null)
            {
                // The price is cast to int, dropping any fraction; a missing product leaves the
                // label unchanged.
                coinAmount.text = ((int)product.GetPrice(true, product.IsOnSale())).ToString();
            }
        }
        else
        {
            unlockButton = moneyBuyButton;
            moneyBuyButton.SetActive(true);
        }

        LocalizationManager localizationManager = SharedManagers.localizationManager;
        SetText(localizationManager, titleLabel, titleLocalizationID);
        SetText(localizationManager, descriptionLabel, descriptionLocalizationID);

        if (_useCrewGateTimer)
        {
            // DateTime.Parse throws if the persisted string is null, empty or malformed.
            // UpdateTimeRemaining stays hooked to the map UI update until Hide removes it.
            string timerEndTime = PersistedDataManager.instance.GetCrewGateTimerEndTime();
            _timerEndTime = DateTime.Parse(timerEndTime);
            MetaMapManager.instance.uiController.OnUpdateUI += UpdateTimeRemaining;
            TimeSpan timeRemaining = _timerEndTime - System.DateTime.UtcNow;
            PDebug.Log("<color=green>Crew gate time remaining: " + timeRemaining + "</color>");
        }

        if (_isFree)
        {
            facebookButton.SetActive(false);
        }

        MetaMapManager metaMapManager = MetaMapManager.instance;
        string crewName = PersistedDataManager.instance.GetCrewGateName();
        DraperManager.instance.ShowPlacement("crew_gate_launch");
        if (isMasterHeartDialog)
        {
            Dictionary<string, string> variables = new Dictionary<string, string>();
            // {COUNT} is replaced with the master heart's remaining level count.
            variables.Add("{COUNT}", LifeManager.instance.GetMasterHeartRemainingLevelCount(true).ToString());
            masterHeartTextDescriptionLabel.text = localizationManager.GetLocalizedString(masterHeartTextDescriptionID, variables);
            masterHeartUnlockInLabel.text = localizationManager.GetLocalizedString(masterHeartUnlockInTextID);

            // look to see if we are REMIXING!

            if (crewGateData.isRemixStage)
            {
                remixStageMaster.SetActive(true);
            }
            else
            {
                remixStageMaster.SetActive(false);

                // instantiate new character sim prefab 
                GameObject ch = (GameObject)Instantiate(crewGateData.masterPrefab);
                _charAnim = ch.GetComponent<CharacterAnimation>();

                UpdateBorders(_charAnim.GetBordersValue());

                this.SilhouetteCharacter();

                ch.SetActive(false);

                this.InvokeWhenConditionIsTrue(this.MoveCharacterToFront, this.CanMoveCharacter);

            }
        }

        if (!_isFree)
        {
            buyButtonTextManager.SetBundleForSale(_mtxBundle);
        }

        // Map input stays blocked until Hide.
        MetaMapManager.instance.uiController.BlockInput(true);
    }

    private bool CanMoveCharacter()
    {
        // GetRenderQueue falls back to the panel's starting queue while the widget has no draw
        // call, so this stays false until the target widget is actually drawn.
        return GetRenderQueue(targetWidget) > _panel.startingRenderQueue;
    }

    private void MoveCharacterToFront()
    {
        // Uses the target widget's draw-call queue so the character renders in that slot.
        int newRenderQueue = GetRenderQueue(targetWidget);
        _charAnim.gameObject.SetActive(true);
        _charAnim.SetRenderQueue(newRenderQueue);

        Transform target = _charAnim.transform;

        // by altering the character's placeholder parent's scale
        // we need to adjust where the charcter is layed out on the graph
        // to negate that effect.
        Vector3 nCharPos = target.localPosition;
        // The character's own x scale is the factor. Dividing the position by it and setting scale
        // to one keeps the layout after reparenting: for example, position (200, 100) with scale 2
        // becomes (100, 50).
        Vector3 nParentCharPos = target.localScale;
        target.parent = this.characterPlaceholder.transform;
        float x = nParentCharPos.x;
        target.localPosition = nCharPos / x;
        target.localScale = Vector3.one;
    }

    private int GetRenderQueue(UIWidget widget)
    {
        int panelRenderQueue = _panel.startingRenderQueue;
        if (widget != null && widget.drawCall != null)
        {
            panelRenderQueue = widget.drawCall.renderQueue;
        }
        return panelRenderQueue;
    }

    private void UpdateBorders(Vector2 borders)
    {
        // Border values are fill amounts: x for the left border, y for the right.
        leftBorder.fillAmount = borders.x;
        rightBorder.fillAmount = borders.y;
    }

    private void SilhouetteCharacter()
    {
        CustomBoneAnimation.BoneAnimation anim = _charAnim.GetComponent<CustomBoneAnimation.BoneAnimation>();
        // Black mesh color turns the character into a silhouette; updateColors marks the colors to
        // be reapplied.
        anim.SetMeshColor(Color.black);
        anim.updateColors = true;
    }

    private void Hide()
    {
        // Undoes Show's setup: the input block, the timer subscription, and the character's render
        // queue, reset with -1.
        MetaMapManager.instance.uiController.BlockInput(false);
        if (_useCrewGateTimer)
        {
            MetaMapManager.instance.uiController.OnUpdateUI -= UpdateTimeRemaining;
        }

        if (_charAnim != null)
        {
            _charAnim.SetRenderQueue(-1);
        }
        Destroy(gameObject);
    }

    private void SetText(LocalizationManager localizationManager, UILabel label, string localizationID)
    {
        // A null or empty ID leaves the label's existing text.
        if (!String.IsNullOrEmpty(localizationID))
        {
            label.text = localizationManager.GetLocalizedString(localizationID);
        }
    }

    public void OnClickUnlockButton()
    {
        // Free gates unlock at once, and a stored deferred credit is spent through BuyCrewGate and
        // saved; otherwise a purchase starts. The funnel event is sent on every path, labelled
        // free or purchase.
        if (_isFree)
        {
            ShowResultText("Unlocked!");
            UnlockCrewGate(false, false);
        }
        else if (BoostManager.GetBoostInventoryCount(Boost.BoostType.CrewGateDeferred) > 0)
        {
            ShowResultText("Unlocked!");
            BuyCrewGate();
            PersistedDataManager.instance.Save();
        }
        else
        {
            // For money purchases, closing is disabled and a progress text shown until a payment
            // callback re-enables closing; coin purchases skip this.
            if (!SharedManagers.transactionDecider.PreferCoins())
            {
                ShowResultText(PurchasingText);
                _waitingForResult = true;
                closeButton.enabled = false;
            }
           
            
            // The final completion callback does nothing; results arrive through the four payment
            // callbacks.
            System.Action<string> completion = delegate(string str) { };
            SharedManagers.transactionDecider.PurchaseBundle(_mtxBundle.bundleID, OnPaymentDidComplete, OnPaymentError, OnPaymentDidCancel, OnPaymentDidDefer, completion);
        }
        CrewGateManager.instance.SendCrewGateFunnelEvent(PersistedDataManager.instance.GetCrewGateName(), _isFree ? "free" : "purchase", String.Empty, String.Empty);
    }

    public void OnClickFacebookButton()
    {
        FacebookManager facebookManager = SharedManagers.facebookManager;

        // When not logged in, this starts a login and waits, and the label and pictures then
        // update through OnFBLoginChanged. When logged in, it opens the friend selector to request
        // crew help.
        if (!facebookManager.IsFBLoggedIn())
        {
            _waitingForFacebook = true;

            // 2645 telemetry
            MetricsManager.SendPELBERIXCustomEvents("2645", telemetryLocation, "CONNECT", string.Empty, string.Empty, string.Empty, string.Empty, false);

            // 2622 telemetry
            MetricsManager.telemetry_rloc = telemetryLocation;
            // These telemetry fields are static and shared, so each one is set before
            // SendCopernicusSocialData reads them.
            MetricsManager.telemetry_revt = "FBCONNECT";
            MetricsManager.telemetry_rsvt = "CONNECT";
            MetricsManager.telemetry_rslt = "COMPLETE";
            MetricsManager.telemetry_fbcr = "+1 Life";
            MetricsManager.telemetry_rtyp = string.Empty;
            MetricsManager.telemetry_rqid = string.Empty;
            MetricsManager.telemetry_rqrid = string.Empty;
            MetricsManager.SendCopernicusSocialData();

            facebookManager.FBLogin(telemetryLocation);
        }
        else
        {
            CrewGateManager.instance.SendCrewGateFunnelEvent(PersistedDataManager.instance.GetCrewGateName(), "beg", String.Empty, String.Empty);
            // 2647
            MetricsManager.SendPELBERIXCustomEvents("2647", telemetryLocation, "SHOW", string.Empty, string.Empty, string.Empty, string.Empty, false);

            // 2622 telemetry
            MetricsManager.telemetry_rloc = telemetryLocation;
            MetricsManager.telemetry_revt = "SHOW";
            MetricsManager.telemetry_rsvt = string.Empty;
            MetricsManager.telemetry_rslt = string.Empty;
            MetricsManager.telemetry_rtyp = string.Empty;
            MetricsManager.telemetry_rqid = string.Empty;
            MetricsManager.telemetry_rqrid = string.Empty;
            MetricsManager.SendCopernicusSocialData();
            MessageManager.instance.ShowFriendSelector(MessageData.RequestType.RequestCrew, "AskForHelpDialogTitle", "2647", telemetryLocation, true);
        }
    }

    public void OnClickCloseButton()
    {
        // Close is ignored while a money payment is pending; a Facebook login still being waited
        // on is reported as cancelled before hiding.
        if (!_waitingForResult)
        {
            if (_waitingForFacebook)
            {
                // 2645 telemetry
                MetricsManager.SendPELBERIXCustomEvents("2645", telemetryLocation, "CANCEL", string.Empty, string.Empty, string.Empty, string.Empty, false);

                // 2622 telemetry
                MetricsManager.telemetry_rloc = telemetryLocation;
                MetricsManager.telemetry_revt = "FBCONNECT";
                MetricsManager.telemetry_rsvt = "CANCEL";
                MetricsManager.telemetry_rslt = "CANCEL";
                MetricsManager.telemetry_fbcr = string.Empty;
                MetricsManager.telemetry_rtyp = string.Empty;
                MetricsManager.telemetry_rqid = string.Empty;
                MetricsManager.telemetry_rqrid = string.Empty;
                MetricsManager.SendCopernicusSocialData();
            }
           
            CrewGateManager.instance.SendCrewGateFunnelEvent(PersistedDataManager.instance.GetCrewGateName(), "close", String.Empty, String.Empty);

            Hide();
            DraperManager.instance.ShowPlacement("crew_gate_close");
        }
    }

    private static MetaMapCrewGate GetMetaMapCrewGate()
    {
        string crewName = PersistedDataManager.instance.GetCrewGateName();
        return (MetaMapManager.instance.GetCrewGateForLevel(crewName));
    }

    private void OnFBLoginChanged(bool loggedIn)
    {
        LocalizationManager lm = SharedManagers.localizationManager;
        // The label follows the login state, and any login change ends the wait started by the
        // Facebook button.
        SetText(lm, facebookButtonLabel, loggedIn ? askFriendsLocalizationID : connectLocalizationID);

        if (_waitingForFacebook)
        {
            _waitingForFacebook = false;
        }
        UpdateFriendPictures(loggedIn);
    }

    private void UpdateFriendPictures(bool loggedIn)
    {
        // Free gates fill every slot with the fixed texture and a checkmark. Logged-in players get
        // one slot per crew Facebook ID, up to the slot count, with pictures loaded asynchronously
        // and the default texture in the rest. For example, 5 slots and 2 IDs load slots 0 and 1
        // and default slots 2 to 4; logged out on a paid gate changes nothing.
        int placeholderCount = friendPicturePlaceholders.Length;
        bool hasCheckMark = friendPictureCheckmarks.Length>0;
        if (_isFree)
        {
            for (int i = 0; i < placeholderCount; i++)
            {
                friendPicturePlaceholders[i].mainTexture = bjornFriendPicture;
                if (hasCheckMark)
                { 
                    friendPictureCheckmarks[i].SetActive(true);
                }
            }
        }
        else if (loggedIn)
        {
            FacebookManager facebookManager = SharedManagers.facebookManager;
            List<string> crewFacebookIDs = PersistedDataManager.instance.GetCrewGateFacebookIDs();
            int validFriendPics = Math.Min(placeholderCount, crewFacebookIDs.Count);
            for (int i = 0; i < validFriendPics; i++)
            {
                string crewFacebookID = crewFacebookIDs[i];
                if (hasCheckMark)
                { 
                    friendPictureCheckmarks[i].SetActive(true);
                }
                facebookManager.LoadFriendPicture(crewFacebookID, new FacebookManager.FriendPictureLoadedCallback(SetFriendPicTexture));
            }
            for (int i = validFriendPics; i < placeholderCount; i++)
            {
                friendPicturePlaceholders[i].mainTexture = defaultFriendPicture;
            }
        }
    }

    private void SetFriendPicTexture(string fbid, Texture texture)
    {
        if (_destroyed)
        {
            return;
        }
        List<string> crewFacebookIDs = PersistedDataManager.instance.GetCrewGateFacebookIDs();
        // The slot is the ID's position in the crew list, matching the request order. IDs beyond
        // the slot count are dropped, and a duplicated ID lands in its first slot.
        int i = crewFacebookIDs.IndexOf(fbid);
        if (i >= 0 && i < friendPicturePlaceholders.Length)
        {
            friendPicturePlaceholders[i].mainTexture = texture;
        }
    }

    private void ShowResultText(string text)
    {
        // Replaces the buttons with a message whose argument is looked up as a localization ID.
        facebookButton.SetActive(false);
        unlockButton.SetActive(false);
        resultText.gameObject.SetActive(true);
        resultText.text = SharedManagers.localizationManager.GetLocalizedString(text);

        if (_isMasterHeartCrewGate)
        {
            masterHeartTextDescriptionLabel.gameObject.SetActive(false);
            masterHeartDescriptionTitleLabel.SetActive(false);
        }
    }

    private IEnumerator ResetResult() 
    {
        // After the wait, restores what ShowResultText hid so the player can try again.
        yield return new WaitForSeconds(resetAfterCancelWaitTime);
        _haveResult = false;
        _waitingForResult = false;
        facebookButton.SetActive(true);
        unlockButton.SetActive(true);
        resultText.gameObject.SetActive(false);

        if (_isMasterHeartCrewGate)
        {
            masterHeartTextDescriptionLabel.gameObject.SetActive(true);
            masterHeartDescriptionTitleLabel.SetActive(true);
        }
    }

    private void UnlockCrewGate(bool friendsHelped, bool timerCompleted)
    {
        // Hides and destroys the dialog first, then lets the crew gate manager complete the gate.
        Hide();
        CrewGateManager.instance.CompleteCrewGate(friendsHelped, timerCompleted);
    }

    /// <summary>
    /// The crew gate name with a crew_gate_ prefix, used as the item name in purchase telemetry.
    /// </summary>
    private static string GetIAPName()
    {
        return "crew_gate_" + PersistedDataManager.instance.GetCrewGateName();
    }

    private void OnPaymentError(string reason)
    {
        PDebug.Log("Payment error: " + reason);

        // notify telemetry that we had an error
 
        string iapName = GetIAPName();
        // The error path takes a cents price straight from the transaction manager; cancel, defer
        // and success convert a dollar price instead.
        int priceCents = SharedManagers.transactionManager.TryGetCatalogItemPriceInCents(_mtxBundle);
        MetricsManager.SendPELBERIXCustomEvents("2641", "MAP", "IAP_PURCHASE", "IAP_FAIL", iapName, priceCents.ToString(), string.Empty, false);
        PDebug.Log("telemetry call: purchase error at the App Store step");

        ShowResultText(PurchaseFailedText);
        _haveResult = true;
        _waitingForResult = false;
        closeButton.enabled = true;
    }

    private void OnPaymentDidCancel(string reason)
    {
        PDebug.Log("Payment canceled: " + reason);

        SendPurchasedCancelMetrics();

        ShowResultText(PurchaseCanceledText);
        _haveResult = true;
        _waitingForResult = false;
        closeButton.enabled = true;
        // Cancel and defer restore the dialog after resetAfterCancelWaitTime; error and success
        // leave the result text showing.
        StartCoroutine(ResetResult());
    }

    private void OnPaymentDidDefer(string reason)
    {
        PDebug.Log("Payment deferred: " + reason);

        SendPurchasedDeferMetrics();

        ShowResultText(PurchaseDeferredText);
        _haveResult = true;
        _waitingForResult = false;
        closeButton.enabled = true;
        StartCoroutine(ResetResult());
    }

    private void SendPurchasedCancelMetrics()
    {
        string iapName = GetIAPName();

        // need price in cents so that we can report in PELBERIX the price of the crew gate bundle
        MTXBundle bundle = CrewGateManager.instance.GetBundleForCrewGate(PersistedDataManager.instance.GetCrewGateName());
        float priceUSD = SharedManagers.transactionManager.TryGetCatalogItemPrice(bundle);
        // The dollar price is converted to cents and truncated; for example, 4.5 becomes 450.
        int priceInCents = (int)(priceUSD*100.0f);
       
        // PELBERIX 
        MetricsManager.SendPELBERIXCustomEvents("2641", "MAP", "IAP_PURCHASE", "IAP_CANCEL", iapName, priceInCents.ToString(), string.Empty, false);
        PDebug.Log("telemetry call: player declines the purchase option");
    }

    private void SendPurchasedDeferMetrics()
    {
        string iapName = GetIAPName();
        MTXBundle bundle = CrewGateManager.instance.GetBundleForCrewGate(PersistedDataManager.instance.GetCrewGateName());
        float priceUSD = SharedManagers.transactionManager.TryGetCatalogItemPrice(bundle);
        int priceInCents = (int)(priceUSD * 100.0f);

        // PELBERIX 
        MetricsManager.SendPELBERIXCustomEvents("2641", "MAP", "IAP_PURCHASE", "IAP_DEFER", iapName, priceInCents.ToString(), string.Empty, false);
        PDebug.Log("telemetry call: player declines the purchase option");
    }

    private static void SendPurchaseCompleteMetrics()
    {
        // get the bundle id of the crew gate we are unlocking
        string iapName = GetIAPName();

        // map crew gate bundle id to price (USD) 
        // get the price
        MTXBundle bundle = CrewGateManager.instance.GetBundleForCrewGate(PersistedDataManager.instance.GetCrewGateName());
        float priceUSD = SharedManagers.transactionManager.TryGetCatalogItemPrice(bundle);

        // need price in cents so that we can report in PELBERIX the price of the crew gate bundle
        int priceInCents = (int)(priceUSD * 100.0f);

        // PELBERIX 
        MetricsManager.SendPELBERIXCustomEvents("2641", "MAP", "IAP_PURCHASE", "IAP_SUCCESS", iapName, priceInCents.ToString(), string.Empty, false);
        // Besides the success event, this logs a source event and e-commerce data, then reports
        // the purchase to Swrve in USD.
        MetricsManager.SendPELBERIXCustomEvents("2642", "SOURCE", "BUY", iapName, string.Empty, string.Empty, string.Empty, false);

        // Copernicus
        MetricsManager.telemetry_sku = iapName;
        MetricsManager.telemetry_skuty = "GATES";
        MetricsManager.telemetry_iapcent = priceInCents;
        MetricsManager.telemetry_iaploc = telemetryLocation;
        MetricsManager.SendCopernicusECommData();
        PDebug.Log("telemetry call: player completed the purchase at the App Store step");
     
        SwrveComponent.Instance.SDK.Iap(1, iapName, (double)priceUSD, "USD");
    }

    private void OnPaymentDidComplete()
    {
        // Marks the user as monetized and grants the bundle, which may unlock and hide the dialog.
        // It then sends success metrics and saves at once instead of through the regular Save.
        PDebug.Log("Payment completed");

        // remember that player chose to monetize.
        PersistedDataManager.instance.RecordUserHasMonetized();

        // item is now unlocked!
        this.BuyCrewGate();

        // notify telemetry that the IAP transaction is complete
        SendPurchaseCompleteMetrics();

        ShowResultText(PurchaseSucceededText);
        _haveResult = true;
        _waitingForResult = false;
        closeButton.enabled = true;

        PersistedDataManager.instance.SaveImmediate(true);
    }


    private void BuyCrewGate()
    {
        // we need to do this so that we can unlock Master Offer crew gates
        if (_mtxBundle.bonusOffers != null)
        {
            // Bonus offers are processed before the primary offer, so a bonus unlimited-lives item
            // is granted before a crew gate item calls UnlockCrewGate.
            int len = _mtxBundle.bonusOffers.Length;
            for (int i = 0; i < len; i++)
            {
                ProcessStoreItemID(_mtxBundle.bonusOffers[i].itemID);
            }
        }

        ProcessStoreItemID(_mtxBundle.primaryOffer.itemID);
    }

    private void ProcessStoreItemID(StoreItemID itemID)
    {
        // Either crew gate item adds a deferred crew gate boost and unlocks. Unlimited lives is
        // activated only if not already active, so repeats don't stack; other item IDs are
        // ignored.
        switch (itemID)
        {
            case StoreItemID.CrewGateA:
            case StoreItemID.CrewGateB:
                SharedManagers.boostManager.ActivateBoost(Boost.BoostType.CrewGateDeferred);
                UnlockCrewGate(false, false);
                break;
            // special case: we want the offer bundle to be able to unlock unlimited lives
            case StoreItemID.UnlimitedLives:
                if (!PersistedDataManager.instance.GetUnlimitedLivesActive())
                {
                    SharedManagers.boostManager.ActivateBoost(Boost.BoostType.UnlimitedLives);
                    PersistedDataManager.instance.SetUnlimitedLivesActive(true);
                }
                break;
        }
    }

    private void UpdateTimeRemaining()
    {
        TimeSpan timeRemaining = _timerEndTime - System.DateTime.UtcNow;
        // Once the end time has passed, the gate unlocks as timer-completed, which hides the
        // dialog and unhooks this handler; until then the label shows the remaining time.
        if (timeRemaining.CompareTo(TimeSpan.Zero) < 0)
        {
            UnlockCrewGate(false, true);
        }
        else if (timeRemainingLabel != null)
        {
            timeRemainingLabel.text = SharedManagers.localizationManager.GetTimeString(timeRemaining);
        }
    }
}
