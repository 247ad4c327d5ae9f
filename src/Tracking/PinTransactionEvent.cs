using System;
using System.Collections.Generic;
using SimpleJSON;

namespace Tracking
{
    /** This event captures a transaction.  It is most effectively used to represent a trade or exchange of assets between parties.
      * The asset_in and asset_out event parameters are guaranteed to have the following fields within each object inside the asset array:
      * <name, quantity, category, id, premium, grind>.  
      * However, it is significantly preferred to have the id_type field instead of the id field.  Example: { "transaction": { "asset_in": [ { "name": "COIN228907", "quantity": 400, "category": "click", "id_type": "guid" } ] } }
      * Ideal examples could include item purchases and achievement purchases.
      */
    public class PinTransactionEvent : PinEvent
    {
        // ASSET BALANCE
        //
        // Example: {"bal1": [{"amount": 545121435177472, "name": "primary", "id_type": "guid"}], "bal2": [{"amount": 3498, "name": "MP_HOW_1940_scout", "id_type": "guid"}] }
        // 
        // assets_in, assets_out, bal1, or bal2 will include the specified set of event parameters.  For each asset, the following fields are required: name, quantity.  
        // In bal1 and bal2, quantity may be submitted as quantity_int if the value is a whole number (e.g. transaction event code "gain" may occur for PIN_C balance in increments of whole numbers, not requiring quantity to be submitted as a floating value).
        // In asset fields, there is a required field called quantity which represents the amount of the asset being exchanged in the transaction.
        // Optionally, one may submit quantity as quantity_float, such as when it is explicitly known that the quantity value will never be a whole number (e.g. PIN_C may always come back with decimal figures due the client_process transaction event, so quantity should be submitted as quantity_float in asset fields). 
        //
        // Assuming one shouldn’t submit conflicting quantity values such that one can understand them to be contradictory amounts (e.g. "quantity": "0.0" and "quantity_int": "1" for the same bln object are not permitted together), the following assumptions may be used to include one or both keys to submit that amount value:
        //
        // Only quantity: It is not known what type of value (integer or decimal) will be submitted, but it is guaranteed that that one form of quantity will be submitted as a string (not integer or decimal data types).
        // quantity and quantity_float: Once can assume that quantity may have a whole number or a decimal value, but that there will always be a decimal amount of quantity submitted within quantity_float.
        // quantity and quantity_int: One can assume that quantity contains a decimal amount, and that quantity_int will contain a whole number amount.
        // quantity, quantity_float and quantity_int: This scenario may happen in the future, but the intent would be to target to the more accurate representation of balance amount.  The full range of data types is supported, but not required.
        // quantity_float and quantity_int: In this scenario, one may still be able to piece together the balance amount, but an explicit quantity value is required when the PIN event is sent out (so that the information would be clear for server-side data feed processing). Should this occur client-side, quantity should always be included in some form. However, server-side, the data could still be consumable if it were to be possible for processing (probably converting to a decimal data type for the amount and not a string type.
        //
        // name = string wallet key
        // quantity = wallet amount 
        // quantity_int = wallet amount as integer when the amount probably be an integer. Only one between quantity and quantity_int will be sent.
        // id_type = id encoding format. "guid" for all currently.
        //
        public struct AssetBalance
        {
            //premium — indicates if the asset can be acquired with premium currency which costs cash money. Allowable values are 0 or 1. — Optional on Create, Update and Required on Delete
            public const string PREMIUM       = "premium";
            //grind — indicates if the asset can be acquired through the consumption of time and effort. Allowable values are 0 or 1. — Optional on Create, Update and Required on Delete
            public const string GRIND         = "grind";
            // "real" to indicate that the real money wallet is being debitted or credited. — Optional
            public const string REAL          = "real";
            // category — category is the category of the asset, e.g “weapon”, “powerup”, “sprite”, “vc”, “pin” or “pinc” or any other unique string. — Required on Create and Optional on Update and Delete
            public const string CATEGORY      = "category";
            // “name” field indicates the actual name of the asset and in some cases this is a configuration name. — Required on Create and Optional on Update and Delete
            public const string NAME          = "name";
            // id — id field holds a particular asset's ID inside the game and will always be optional. — Optional depending on the value of “id_type”
            public const string ID            = "id";
            // name, quantity — Required on Create, Update and Delete
            // quantity — Quantity of the asset being acquired/purchased/retired. — Optional on Delete. At this time, default value considered for Delete is 1.
            public const string QUANTITY      = "quantity";
            public const string QUANTITY_INT  = "quantity_int";
            public const string DURABLE       = "durable";
            public const string CONSUMABLE    = "consumable";
            // pack - Name of the pack or bundle to which this asset belongs to. — For Create, Optional if “category” = "pack". For Update and Delete, optional
            public const string PACK          = "pack";
            // id_type - string enumeration, which is typically "guid" at the time of writing this, or "name", that describes the type of identifier being sent in the event. — Required
            public const string ID_TYPE       = "id_type";
            // "guid" - GUID field. — Optional
            public const string GUID          = "guid";
            // "fp_id" - First party ID
            public const string FP_ID           = "fp_id";
            // "offer_id" - Offer id for Origin e-Commerce
            public const string OFFER_ID        = "offer_id";
        }

        // CODE VALUES
        public struct Code
        {
            public const string GAIN = "gain";
            // "drain" — This occurs very rarely, but might happen.  It indicates a loss of an asset that does not immediately follow a reason.  This is different than a spend (e.g. buy, upgrade, create), transfer (e.g. gift), and could be a loss due to cheating or a bundle server change.
            public const string DRAIN = "drain";
            public const string TRANSFER = "transfer";
            public const string EXCHANGE = "exchange";
            // "entitlement" — It occurs when someone has an entitlement which exists without a product (e.g. a free update for existing purchases).
            public const string ENTITLEMENT = "entitlement";
        }

        // REVENUE MODEL VALUES
        public struct RevenueModel
        {
            public const string BASE_GAME = "base_game";
            public const string PDLC = "pdlc";
            public const string MTX = "mtx";
            public const string SUBSCRIPTION = "subscription";
            public const string BUNDLE = "bundle";
            public const string VIRTUAL = "virtual";
        }

        // STATUS values
        public struct Status
        {
            // “complete” — This is to indicate the transaction was successful. This standard implies complete means that the transaction is done, and it ended successfully.  The asset must be written into the assets.
            public const string COMPLETE        = "complete";
            // "error" — This is to indicate the transaction had an error, which could be that the transaction failed at begin or failed after the transaction was started.  The asset must not be written into the assets.  Server-side validation must be done for the primary platform in a given revenue control streams (such as iOS), and client-side validation must be done for all other platforms (such as Android).
            public const string ERROR_STATUS       = "error";
            public const string INPROGRESS      = "inprogress";
            public const string INITIATED       = "initiated";
            public const string CANCELED        = "canceled";
            public const string RECEIPT_CONSUMED = "receipt_consumed";
            public const string RESTORED        = "restored";
        }

        // TYPE values
        public struct Type
        {
            // "commission" — This type of transaction is typically direct and surprising to the player.
            public const string COMMISSION                   = "commission";
            // "engagement_reward" -- This type of transaction is a reward given to the player in response to completin an in-game challenge, activity or task AND that requires logging into an account (i.e. players in offlien mode are prompted to login).
            public const string ENGAGEMENT_REWARD            = "engagement_reward";
            // "item_purchase" — This type of transaction occurs in exchange for using a currency to purchase a dynamic build product asset (build up).
            public const string ITEM_PURCHASE                = "item_purchase";
            // "currency_purchase" — This type of transaction occurs when a player exchanges a currency with an external currency, which is generally process by e-commerce services. The PIN_C balance_transaction will easily be distinguished between gain and drain.
            public const string CURRENCY_PURCHASE            = "currency_purchase";
            // "sell_back" — This type of transaction occurs when an in-game assets is exchanged for PIN_C in the game world.  This transaction type may be used to replace the "sell_item" type used in previous titles.  Sell_back is the generic term for either selling an item or breaking it down into its component parts.
            public const string SELL_BACK                    = "sell_back";
            // "bonus" — This type of transaction results in a currency value being given to the player as a mechanism to aid that player in her/his progression inside the game world.
            public const string BONUS                        = "bonus";
            // "advertisement_reward" — This type of transaction occurs when there is an in-game trade for in-game currency.  This is similar to the currency_purchase event.  This is the preferred method to indicate an advertisement has been seen, where the reward for watching the advertisement is in-game currency (e.g. PIN_C).
            public const string ADVERTISEMENT_REWARD         = "advertisement_reward";
            // "admin_action" — This type of transaction occurs by a commissoiner to restore things like health or armor to a player, and to clean up issues like illegal PIN_Cs in a player's balance.  This type of transaction does not necessarily need to have a guid corresponding with it, as admin actions may touch multiple PIN_Cs or multiple assets without concern of tracking progress. This transaction type used to be called "transaction_validate".
            public const string ADMIN_ACTION                 = "admin_action";
            // "preorder_reward" — This type of transaction means a player earned the wallet amount from a preorder task.
            public const string PREORDER_REWARD              = "preorder_reward";
            // "auction_sale" — This type of transaction occurs when a player exchanges the asset for money through submitting the item to the marketplace (i.e. auction) and one buyer acquires it.
            public const string AUCTION_SALE                 = "auction_sale";
            // "currency_exchange" — This type of transaction occurs when a player exchanges a PIN_C balance with another PIN_C balance (not a real money transaction).
            public const string CURRENCY_EXCHANGE            = "currency_exchange";
            // "transfer_from_previous_title" — This type of transaction occurs when assets pass from a previous title into this one.
            public const string TRANSFER_FROM_PREVIOUS_TITLE = "transfer_from_previous_title";
            // "rush" — This is the custom transaction to handle rush activity
            public const string RUSH         = "rush";
            // "upgrade" — This is the custom transaction for upgrading buildings
            public const string UPGRADE      = "upgrade";
            // "boost" — This is the custom transaction for Gameplay Boosting
            public const string BOOST        = "boost";

            /**  A transaction in which played spends Pin-C to purchase an entitlement. */
            public const string ENTITLEMENT_PURCHASE = "entitlement_purchase";
            /**  A transaction in which played spends Pin-C to purchase an entry. */
            public const string ENTRY_PURCHASE       = "entry_purchase";
            /**  The process of taking an asset that has been acquired and putting it in place so that it can be used. An escrow transaction does not occur when simply equiping an asset because equiping an asset is free. */
            public const string ESCROW               = "escrow";
            /**  The process of taking an asset that has been equiped and putting it in the inventory so that it is no longer being used. An unescrow transaction does not occur when replacing one equiped asset for another equiped asset. */
            public const string UNESCROW            = "unescrow";
            public const string BUY_NOW                   = "buy_now";
            public const string EXPIRED                   = "expired";
            public const string GIFT                      = "gift";
            public const string GIFT_REDEEMED             = "gift_redeemed";
            public const string PACK_OPEN                 = "pack_open";
            public const string RECOVERY_ATTEMPT          = "recovery_attempt";
            public const string RECOVERY                  = "recovery";
            public const string TRADE                     = "trade";
            public const string PURCHASE                  = "purchase";
            public const string SANDBOX_PURCHASE          = "sandbox_purchase";
            public const string RESTORE                   = "restore";
            public const string AUTO_PACK_OPEN            = "auto_pack_open";
            public const string REAL_MONEY_AUTO_PACK_OPEN = "real_money_auto_pack_open";
            public const string REAL_MONEY_PACK_OPEN      = "real_money_pack_open";
        }

        /**
          * Constructor and required parameters
          */
        public PinTransactionEvent(string code, string type, string revenueModel, string status, Dictionary<string, string> party1Ids, JSONNode party1Balances) : base("transaction")
        {
            // Required Parameters
            addRequiredParameterAsString("code", code);
            addRequiredParameterAsString("type", type);
            addRequiredParameterAsString("revenue_model", revenueModel);
            addRequiredParameterAsString("status", status);

            // Note: in general, the parties should be things like players, synergy ids, games, title management systems.
            addParameterAsStringMap("party1id", party1Ids);
            addParameterAsJsonNode("bal1", party1Balances);

        }

        // Optional Parameters

        public void setSource(string source)
        {
            addParameterAsString("source", source);
        }
        public void setParty2Id(Dictionary<string, string> playerIds)
        {
            addParameterAsStringMap("party2id", playerIds);
        }

        /**
          * @example         { "asset_in": [ { "name": "COIN228907", "quantity": 400, "category": "click", "id_type": "guid" } ] }
          */
        public void setAssetIn(JSONNode asset)
        {
            addParameterAsJsonNode("asset_in", asset);
        }

        /**
          * @example         { "asset_out": [ { "name": "COIN228907", "quantity": 400, "category": "click", "id_type": "guid"} ] }
          */
        public void setAssetOut(JSONNode asset)
        {
            addParameterAsJsonNode("asset_out", asset);
        }

        /**
          * @example         {"bal2": [{"amount": 3498, "name": "MP_HOW_1940_scout", "id_type": "guid"}] }
          */
        public void setParty2Balances(JSONNode asset)
        {
            addParameterAsJsonNode("bal2", asset);
        }

        /**
          * @example         { "meta": { "event_name": "balance_transaction", "event_type": "money", "winning_team": "red", "match_length": "30", "score: {"red": 1, "blue": 1} } }
          */
        public void setMetadata(JSONNode metadata)
        {
            addParameterAsJsonNode("meta", metadata);
        }

        // A unique transaction identifier inside of the game scope.  Not to be confused with a GUID, which is a field that uniquely references an asset inside the game.
        public void setTransactionId(string transactionId)
        {
            addParameterAsString("txid", transactionId);
        }

        // Sub type for the type of transaction. Use this in other client including console to add more detail. Just freeform. Use for informing only. A mandatory key is NOT REQUIRED in every event.
        public void setSubType(string subtype)
        {
            addParameterAsString("sub_type", subtype);
        }
    }
}
