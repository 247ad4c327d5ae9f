using System.Collections.Generic;
using SimpleJSON;


namespace Tracking
{
    /** This event captures inventory information about a player.  Ideally it is sent once an account is linked (i.e. the player is restored).
      *
      * Example: { "inventory": { "playerids": { "synergy": "100234765" }, "assets": [{ "id": "342", "quantity": "1", "id_type": "name" }] } }
      *
      * This event can also be sent upon modifications to a player's inventory, which is accomplished using the transaction asset fields.
      */
    public class PinInventoryEvent : PinEvent
    {
        // ASSET FIELD NAMES
        public struct Assets
        {
            /** Indicates if the asset can be acquired with premium currency which costs cash money.  Allowable values are 0 or 1. */
            public const string PREMIUM     = "premium";
            /** Indicates if the asset can be acquired through the consumption of time and effort.  Allowable values are 0 or 1. */
            public const string GRIND       = "grind";
            public const string CATEGORY    = "category";
            public const string NAME        = "name";
            public const string ID          = "id";
            public const string QUANTITY    = "quantity";
            public const string DURABLE     = "durable";
            public const string CONSUMABLE  = "consumable";
            public const string PACK        = "pack";
            public const string ID_TYPE     = "id_type";
            /** GUID field. Also see Transaction event GUID field. */
            public const string GUID        = "guid";
            /** First Party ID. */
            public const string FP_ID       = "fp_id";
            /** Offer ID. This is to capture one such identifier used for Origin e-Commerce bundles. */
            public const string OFFER_ID    = "offer_id";
        }

        // Constructor and required parameters
        public PinInventoryEvent(JSONNode assets) : base("inventory")
        {
            // Required parameters.
            addParameterAsJsonNode("assets", assets, true);
        }

        // Optional Parameters
        public void setPlayerIds(Dictionary<string, string> playerIds)
        {
            // The key will explain the meaning of the key/value pair.  Example: { "synergy": "<id>" }  or { "nucleus": "<id>" }
            addParameterAsStringMap("playerids", playerIds, true);
        }
    }
}
