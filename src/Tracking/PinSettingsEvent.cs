using System;
using SimpleJSON;

namespace Tracking
{
    /** This event captures state information about high level settings that a player can establish for his/her account.
      */
    public class PinSettingsEvent : PinEvent
    {
        public struct Type
        {
            /** Only applicable for free-to-play games where the age of the user was determined to be appropriate for telephony, but their consent has not been determined.
             */
            public const string OPT_IN_TEL  = "opt_in_tel";
            /** Similar to OPT_IN_TEL, but made for crash logging.
             */
            public const string OPT_IN_CRASH = "opt_in_crash";
            /** Push notification, which incidentally is another telephony opt-in, but on the phone.
             */
            public const string OPT_IN_PN   = "opt_in_pn";
            /** Represents passive IP placement by geography, regardless of how the geography is determined.
             */
            public const string GEO_IP      = "geo_ip";
            /** Represents the game setup that a user has created.  Note that there needs to be one event sent for each game setting change.  
             */
            public const string GAME_SETTING = "game_setting";
        }

        // STATUS values
        public struct Status
        {
            public const string ACCEPTED    = "accepted";
            public const string DECLINED    = "declined";
            public const string SKIPPED     = "skipped";
        }


        // Constructor and required parameters.
        public PinSettingsEvent(string type, string status) : base("settings")
        {
            // Required Parameters
            addRequiredParameterAsString("type", type);
            addRequiredParameterAsString("status", status);
        }

        // Optional Parameters

        /** E.g. { "settings": { "ping_site": "amer_ussc", "max_troops": "44", "blood": "true" } }
        */
        public void setSettings(JSONNode settings)
        {
            addParameterAsJsonNode("settings", settings);
        }
    }
}
