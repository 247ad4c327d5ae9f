/*
 * Keeps lookup tables of purchasable bundles and picks which bundle to offer when a player loses a
 * level. RefreshBundles rebuilds every table from scratch: first the hard-coded single-item
 * bundles, then any bundles and per-item offer flows from game-data tunables. It runs on Start,
 * whenever tunables load, and when the pricing A/B test sets its variable. Offer flows map a level
 * index to a list of loss-count thresholds. GetPointOfLossBundleOffer walks them for the current
 * level and loss total, and falls back to the item's single-item bundle when nothing matches.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class MTXBundleManager : MonoBehaviour, ABTestable {
	private const string ABTestVariableUseAlternateSKUs = "sku_price";

	/// <summary>
	/// Set by ApplyABTestVariables. BuildDefaultSKUs reads it on each refresh to choose which SKU
	/// pair to register for lives and ring of fire.
	/// </summary>
	[NonSerialized] public static bool useAlternateSKUs = false;

    private Dictionary<string, MTXBundle> _bundlesBySKU;
    private Dictionary<string, MTXBundle> _bundlesByBundleID;
    /// <summary>
    /// Filled only by AddSingleItemBundle, so bundles from tunables never appear here, even
    /// single-item ones.
    /// </summary>
    private Dictionary<StoreItemID, MTXBundle> _singleItemBundlesByItemID;

    /// <summary>
    /// Sorted by level index ascending. ChooseBundleOffer relies on that order to find the highest
    /// index not past the current level.
    /// </summary>
    private SortedDictionary<int, List<MTXBundleOfferDefinition>> _moreBallsBundleOfferFlow;
    private SortedDictionary<int, List<MTXBundleOfferDefinition>> _timeBombBundleOfferFlow;
    private SortedDictionary<int, List<MTXBundleOfferDefinition>> _eggNetBundleOfferFlow;
    
    private LevelManager _lvlMgr;
    /// <summary>
    /// Set only by a tunables refresh that returns a list, and true only if that list has at least
    /// one bundle. Default SKUs alone never set it, and a refresh with tunables disabled or a null
    /// list leaves the previous value in place.
    /// </summary>
    private bool _bundlesAvailable = false;

    void Awake() {
        _lvlMgr = SharedManagers.levelManager;
        _bundlesBySKU = new Dictionary<string, MTXBundle>();
        _bundlesByBundleID = new Dictionary<string, MTXBundle>();
        _singleItemBundlesByItemID = new Dictionary<StoreItemID, MTXBundle>();

        _moreBallsBundleOfferFlow = new SortedDictionary<int, List<MTXBundleOfferDefinition>>();
        _timeBombBundleOfferFlow = new SortedDictionary<int, List<MTXBundleOfferDefinition>>();
        _eggNetBundleOfferFlow = new SortedDictionary<int, List<MTXBundleOfferDefinition>>();
    }
    
    void Start() {
        // Register to support A/B tests.
        SharedManagers.abTestManager.RegisterTestable(this);
        
        SharedManagers.serverTunablesManager.OnTunablesLoaded += OnNewTunables;
        // Tables are built immediately, so lookups work before any tunables arrive.
        RefreshBundles();
    }
    
    void OnNewTunables(ServerTunablesManager.TunablesSource source) {
        RefreshBundles();
    }

    void RefreshBundles() {
        _bundlesBySKU.Clear();
        _bundlesByBundleID.Clear();
        _singleItemBundlesByItemID.Clear();
        
        _moreBallsBundleOfferFlow.Clear();
        _timeBombBundleOfferFlow.Clear();
        _eggNetBundleOfferFlow.Clear();

        // Defaults go in first with Add, then tunable bundles are written by indexer. A tunable
        // bundle with the same SKU or bundle ID therefore replaces the default in those two
        // tables, while the item-ID table still points at the default.
        BuildDefaultSKUs();

        if (GameDataTunables.IsGameDataTunablesEnabled()) {
            List<MTXBundle> tunableSKUs = GameDataTunables.GetBundleSKUDefinitions();
            if (tunableSKUs != null) {
                int len = tunableSKUs.Count;
                for (int i = 0; i < len; i++) {
                    MTXBundle mtxBundle = tunableSKUs[i];
                    _bundlesBySKU[mtxBundle.sku] = mtxBundle;
                    _bundlesByBundleID[mtxBundle.bundleID] = mtxBundle;
                    PDebug.Log("Adding bundle " + mtxBundle.bundleID + " for SKU " + mtxBundle.sku + ": " + mtxBundle);
                }
                // An empty list sets this false, which makes ChooseBundleOffer return null for
                // every offer flow.
                _bundlesAvailable = len > 0;
            } else {
                PDebug.Log("No bundles from server tunables");
            }
            
            // Passed by ref so GetBundleOffers can fill or replace the freshly cleared flow
            // dictionaries.
            GameDataTunables.GetBundleOffers(StoreItemID.MoreBallsPointOfLoss, ref _moreBallsBundleOfferFlow);
            GameDataTunables.GetBundleOffers(StoreItemID.TimeBombExtender, ref _timeBombBundleOfferFlow);
            GameDataTunables.GetBundleOffers(StoreItemID.EggNet, ref _eggNetBundleOfferFlow);
        } else {
            PDebug.Log("Tunables disabled");
        }
    }

    /// <summary>
    /// Returns true if the bundle manager has recieved some bundle data and the purchase state is reliable for UI display.
    /// Otherwise returns false.
    /// </summary>
    /// <returns></returns>
    public bool AreBundlesAvailable() {
        return _bundlesAvailable;
    }
    
    public MTXBundle GetMTXBundle(String bundleID)
    {
        // A missing ID logs and returns null rather than throwing, so callers must check the
        // result.
        if (_bundlesByBundleID.ContainsKey(bundleID))
        {
            return _bundlesByBundleID[bundleID];
        }
        
        PDebug.Log("No bundle exists for bundle ID " + bundleID);
        return null;
    }

    public MTXBundle GetMTXBundleForSKU(string sku)
    {
        if (_bundlesBySKU.ContainsKey(sku))
        {
            return _bundlesBySKU[sku];
        }
        
        return null;
    }

    public MTXBundle GetSingleItemMTXBundle(StoreItemID itemID) {
        if (_singleItemBundlesByItemID.ContainsKey(itemID))
        {
            return _singleItemBundlesByItemID[itemID];
        }
        
        return null;
    }
    
    /// <summary>
    /// Only the three point-of-loss item IDs are handled. Any other ID, or a flow and single-item
    /// fallback that both yield nothing, logs an error and returns null.
    /// </summary>
    public MTXBundle GetPointOfLossBundleOffer(StoreItemID itemID, String levelName) {
        
        MTXBundle chosenBundle = null;
        switch (itemID)
        {
            case StoreItemID.EggNet:
                chosenBundle = ChooseBundleOffer(levelName, _eggNetBundleOfferFlow);
                if (chosenBundle == null)
                {
                    chosenBundle = GetSingleItemMTXBundle(StoreItemID.EggNet);
                }
                break;
            case StoreItemID.TimeBombExtender:
                chosenBundle = ChooseBundleOffer(levelName, _timeBombBundleOfferFlow);
                if (chosenBundle == null)
                {
                    chosenBundle = GetSingleItemMTXBundle(StoreItemID.TimeBombExtender);
                }
                break;
            case StoreItemID.MoreBallsPointOfLoss:
                chosenBundle = ChooseBundleOffer(levelName, _moreBallsBundleOfferFlow);
                if (chosenBundle == null)
                {
                    chosenBundle = GetSingleItemMTXBundle(StoreItemID.MoreBallsPointOfLoss);
                }
                break;
        }

        if (chosenBundle == null)
        {
            PDebug.LogError("Tried to get bundle for non-POL item ID " + itemID);
        }

        return chosenBundle;
    }

    private MTXBundle ChooseBundleOffer(String levelName, SortedDictionary<int, List<MTXBundleOfferDefinition>> offerFlow) {
        if (!_bundlesAvailable) {
            return null;
        }
        
        // Example: with flow keys 0, 10 and 25 and a level index of 17, keys 0 and 10 pass and 25
        // stops the loop, so keyLevelIndex is 10. If every key exceeds the level index,
        // keyLevelIndex stays 0, which returns null below unless the flow has a key 0.
        int levelIndex = _lvlMgr.GetLevelIndex(levelName);
        int keyLevelIndex = 0;
        foreach (int offerFlowLevelIndex in offerFlow.Keys) {
            if (offerFlowLevelIndex <= levelIndex) {
                keyLevelIndex = offerFlowLevelIndex;
            } else {
                break;
            }
        }
        PDebug.Log("MTXBundleMgr: Using level offers for level index " + keyLevelIndex);
        
        // Get the number of previous lives lost - if this is a level in a series, check the total for the entire series.
        PersistedDataManager dm = PersistedDataManager.instance;
        int livesLost = 0;
        // Levels in a series sum the losses across all their sub-levels, so the threshold check
        // uses the series total rather than the count for one sub-level.
        if (_lvlMgr.isLevelInSeries(levelName))
        {
            List<string> levels = _lvlMgr.GetAllLevelsInSeries(levelName);
            int subLevelCount = levels.Count;
            for (int i=0; i<subLevelCount; i++)
            {
                livesLost += dm.GetLivesLostOnLevel(levels[i]);
            }
        }
        else
        {
            livesLost = dm.GetLivesLostOnLevel(levelName);
        }
        PDebug.Log("MTXBundleMgr: # of losses is " + livesLost);

        List<MTXBundleOfferDefinition> chosenMTXOfferDefs;
        if (!offerFlow.TryGetValue(keyLevelIndex, out chosenMTXOfferDefs)) {
            return null;
        }
        int len = chosenMTXOfferDefs.Count;
        MTXBundleOfferDefinition chosenMTXOfferDef = null;
        // Example: with thresholds 0, 2 and 5 and 3 losses, the loop picks the 2 entry and stops
        // at 5. With thresholds starting at 1 and 0 losses nothing is chosen, null is returned,
        // and the caller falls back to the single-item bundle.
        for (int i = 0; i < len; i++) {
            if (chosenMTXOfferDefs[i].numberOfLosses <= livesLost) {
                chosenMTXOfferDef = chosenMTXOfferDefs[i];
            } else {
                break;
            }
        }
        
        if (chosenMTXOfferDef == null) {
            return null;
        }
        
        PDebug.Log("MTXBundleMgr: Using bundle ID " + chosenMTXOfferDef.bundleID);
        
        // The bundle ID comes from tunables and may name no known bundle, in which case
        // GetMTXBundle logs and returns null.
        return this.GetMTXBundle(chosenMTXOfferDef.bundleID);
    }
    
    private void BuildDefaultSKUs()
    {
	    // The alternate branch also pushes the just-registered lives and ring-of-fire bundles into
	    // the product catalog, so the catalog carries the alternate SKUs.
	    if (useAlternateSKUs) {
          AddSingleItemBundle("MoreLives_Single", "869848", StoreItemID.MoreLives);
          AddSingleItemBundle("RingOfFire_Single", "869833", StoreItemID.RingOfFire, 3);

          UpdateIACCatalogForItem(StoreItemID.MoreLives);
          UpdateIACCatalogForItem(StoreItemID.RingOfFire);
        } else {
          AddSingleItemBundle("MoreLives_Single", "869112", StoreItemID.MoreLives);
          AddSingleItemBundle("RingOfFire_Single", "869101", StoreItemID.RingOfFire, 3);
        }

	    // Quantity defaults to 1 when omitted, so TimeBombExtender grants one while ExtraGreenPeg
	    // grants three.
	    AddSingleItemBundle("ExtraGreenPeg_Single", "869115", StoreItemID.ExtraGreenPeg, 3);
        AddSingleItemBundle("ExtraPurplePeg_Single", "869114", StoreItemID.ExtraPurplePeg, 3);
	    AddSingleItemBundle("MoreBalls_Single", "869655", StoreItemID.MoreBalls, 3);
	    AddSingleItemBundle("TimeBombExtender_Single", "869099", StoreItemID.TimeBombExtender);
        AddSingleItemBundle("SuperGuide_Single", "869100", StoreItemID.SuperGuide, 3);
        AddSingleItemBundle("SuperMaster_Single", "869116", StoreItemID.SuperMaster, 3);
      AddSingleItemBundle("RainbowBall_Single", "869102", StoreItemID.RainbowBall, 3);
      AddSingleItemBundle("CrewGateA_Single", "869117", StoreItemID.CrewGateA);
	    AddSingleItemBundle("CrewGateB_Single", "869642", StoreItemID.CrewGateB);
	    AddSingleItemBundle("BossRebattle_Single", "869643", StoreItemID.BossRebattle);
	    AddSingleItemBundle("MoreBallsPOL_Single", "869113", StoreItemID.MoreBallsPointOfLoss);
	    AddSingleItemBundle("EggNet_Single", "869710", StoreItemID.EggNet);
	    AddSingleItemBundle("Unlimited_Lives_Next_World", "869825", StoreItemID.UnlimitedLives);
		AddSingleItemBundle("PyroBall_Single", "null", StoreItemID.PyroBall);
		AddSingleItemBundle("LightningStrike_Single", "870199", StoreItemID.LightningStrike);
    }

    // This is a hack to get direct access to the non-abstracted catalog classes.
    void UpdateIACCatalogForItem(StoreItemID itemID){
      IACProductCatalog catalog = SharedManagers.catalogManager.productCatalog;
      TransactionManager tm = SharedManagers.transactionManager;

      // Requires the item's single-item bundle to be registered already, which is why
      // BuildDefaultSKUs calls this only after AddSingleItemBundle.
      MTXBundle bundle = GetSingleItemMTXBundle(itemID);
      string title = tm.TryGetCatalogItemTitle(bundle);
      string description = tm.TryGetCatalogItemDescription(bundle);
      float price = tm.TryGetCatalogItemPrice(bundle);
      string priceWithCurrencyAndFormat = tm.TryGetCatalogItemPriceWithCurrencyAndFormat(bundle);

      catalog.AddOrUpdateAPhysicalItem(
        bundle.bundleID,
        bundle.sku,
        price,
        priceWithCurrencyAndFormat,
        title,
        description
      );
    }
    
    private void AddSingleItemBundle(String bundleID, String sku, StoreItemID itemID, int quantity=1) {
        MTXBundle bundle = MTXBundle.MakeSingleItemBundle(itemID, quantity);
        bundle.bundleID = bundleID;
        bundle.sku = sku;
        
        // Dictionary.Add throws on a duplicate key, which is why RefreshBundles clears all three
        // tables first. Every default bundle ID, SKU and item ID must be unique.
        _bundlesBySKU.Add(sku, bundle);
        _bundlesByBundleID.Add(bundleID, bundle);
        _singleItemBundlesByItemID.Add(itemID, bundle);
    }

    public string GetABTestResourceID() {
        return "pricing_test";
    }

    public void ApplyABTestVariables(Dictionary<string, string> variables) {
        string useAlternateSKUsValue = string.Empty;
        // Only a present variable triggers a refresh. When it is absent, the current SKU choice
        // stays.
        if (variables.TryGetValue(ABTestVariableUseAlternateSKUs, out useAlternateSKUsValue)) {
            ABTestManager.TryConvertValueAbsolute(useAlternateSKUsValue, ref useAlternateSKUs);
            RefreshBundles();
        }
    }
}
