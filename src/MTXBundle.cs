/// <summary>
/// Holds bundle metadata: one primary offer plus optional bonus offers, keyed by a bundle ID and a
/// store SKU. MakeSingleItemBundle builds a bundle with only a primary item. When that item maps to
/// a boost type, it caches the boost's deferred-grant message from the shared boost manager, so
/// GetDeferredGrantMessage can return it later without another lookup. MTXBundleItem maps store
/// item IDs to boost types and returns Unknown for items with no boost. MTXBundleOfferDefinition
/// pairs a loss count with the bundle ID to offer once that many losses are reached.
/// </summary>
public class MTXBundle {
    // All metadata for a bundle as defined by IAC and Apple.
    
    public MTXBundleItem primaryOffer;
    public MTXBundleItem[] bonusOffers;
    public string bundleID;
    public string sku;
    
    private string _deferredGrantMessage = string.Empty;
    
    /// <summary>
    /// A null and an empty bonus array both count as single-item. A bundle with bonus offers is
    /// what switches the point-of-loss dialog to its bundle layout.
    /// </summary>
    public bool IsSingleItem() {
        return (bonusOffers == null || bonusOffers.Length == 0);
    }
    
    public static MTXBundle MakeSingleItemBundle(StoreItemID itemID, int quantity) {
        MTXBundle bundle = new MTXBundle();
        bundle.primaryOffer = new MTXBundleItem();
        bundle.primaryOffer.itemID = itemID;
        bundle.primaryOffer.quantity = quantity;

        // Items that GetItemAsBoost maps to Unknown keep the empty message. The boost type is used
        // as an index into the boost manager's array, so the enum's integer values must line up
        // with that array.
        Boost.BoostType boostType = bundle.primaryOffer.GetItemAsBoost();
        if (boostType != Boost.BoostType.Unknown && bundle.IsSingleItem()) {
            bundle._deferredGrantMessage = SharedManagers.boostManager.boosts[(int) boostType].GetDeferredGrantMessage();
        }
        return bundle;
    }

    public string GetDeferredGrantMessage() {
        return _deferredGrantMessage;
    }
    
    public override string ToString() {
        string str = primaryOffer.ToString();
        if (bonusOffers != null) {
            int numBonus = bonusOffers.Length;
            for (int i = 0; i < numBonus; i++) {
                // Bonus items are appended through their own ToString, so a bundle prints as, for
                // example, "RingOfFirex3, ExtraGreenPegx1".
                str += ", " + bonusOffers[i];
            }
        }
        return str;
    }
}

public class MTXBundleItem {
    public StoreItemID itemID;
    public int quantity;
    
    public Boost.BoostType GetItemAsBoost() {
        // CrewGateA and CrewGateB both map to the same deferred crew-gate boost, and any item not
        // listed returns Unknown.
        switch (itemID) {
            case StoreItemID.ExtraGreenPeg: return Boost.BoostType.ExtraGreenPegs;
            case StoreItemID.ExtraPurplePeg: return Boost.BoostType.ExtraPurplePegs;
            case StoreItemID.RingOfFire: return Boost.BoostType.RingOfFire;
            case StoreItemID.RainbowBall: return Boost.BoostType.RainbowBall;
            case StoreItemID.SuperGuide: return Boost.BoostType.SuperGuide;
            case StoreItemID.SuperMaster: return Boost.BoostType.SuperMaster;
            case StoreItemID.TimeBombExtender: return Boost.BoostType.TimeBombExtender;
            case StoreItemID.MoreBalls: return Boost.BoostType.ExtraBalls;
            case StoreItemID.MoreBallsPointOfLoss: return Boost.BoostType.ExtraBallsPointOfLoss;
            case StoreItemID.MoreLives: return Boost.BoostType.ExtraLivesDeferred;
            case StoreItemID.CrewGateA: return Boost.BoostType.CrewGateDeferred;
            case StoreItemID.CrewGateB: return Boost.BoostType.CrewGateDeferred;
            case StoreItemID.EggNet: return Boost.BoostType.EggNet;
            case StoreItemID.UnlimitedLives: return Boost.BoostType.UnlimitedLives;
            case StoreItemID.PyroBall: return Boost.BoostType.PyroBall;
            case StoreItemID.LightningStrike: return Boost.BoostType.RockIt;
            case StoreItemID.Coins: return Boost.BoostType.CoinsDeferred;
            case StoreItemID.BossRebattle: return Boost.BoostType.BossBattleRetry;
            default:
                break;
        }
        
        return Boost.BoostType.Unknown;
    }
    
    public override string ToString() {
        return itemID + "x" + quantity;
    }
}

public class MTXBundleOfferDefinition {
    /// <summary>
    /// ChooseBundleOffer takes the last definition in a list whose numberOfLosses is at or below
    /// the player's losses, so each list is expected in ascending order of this value.
    /// </summary>
    public int numberOfLosses;
    public string bundleID;
}
