using System;
using System.Collections.Generic;
using SimpleJSON;

namespace Tracking
{
    /** This event captures account status, as is expected from a standard Identity Management system.  
      * A player account is the mechanism by which the game and a server interrelate with one another, establish a trusted relationship, and 
      * provide a way for synergy points to collect together.
      */
    public class PinAccountEvent : PinEvent
    {
        // Metadata values.  The following information can be posted about an account.
        public struct Metadata
        {
            public const string METHOD_NAME   = "method_name";
            public const string DESCRIPTION   = "description";
            public const string OWNER         = "owner";
            public const string METHOD_PARAM  = "method_param";
        }        

        public struct Type
        {
            public const string CREATE        = "create";
            public const string SUSPEND       = "suspend";
            public const string BAN           = "ban";
            public const string DELETE_TYPE   = "delete";
            public const string REACTIVATE    = "reactivate";
            public const string SANCTION      = "sanction";
            /** Usage Model: low-level software monitoring tools that can determine whether a player is cheating, suspicious of suspended, but a judgement has not yet been called have an "account_type" field that is set to "flag".  This may result in lower priority punishment events that a "sanction" (e.g. therefore no game ban).
             */
            public const string FLAG          = "flag";
            public const string VALIDATE      = "validate";
            public const string ACTIVE        = "active";
            public const string VOLATILE      = "volatile";
            public const string PENDING       = "pending";
            /** Usage Model: it is hard to tell whether someone deactivated or was banned.  Therefore, the deactivated_value indicates that is an normally altruistic or neutral action, not a punitive one.  This negates the differentiation of "deactivated" and "banned".  In order to respect the heirarchy of severity, a new value should be used to represent the event, "disabled".
             */
            public const string DEACTIVATED   = "deactivated";
            /** Usage Model: indicates that the account is disabled due behavior related to lack of assent.
             */
            public const string DISABLED      = "disabled";
            public const string TENTATIVE     = "tentative";
            public const string CHILD_PENDING  = "child_pending";
            public const string CHILD_APPROVED = "child_approved";
            public const string INCOMPLETE     = "incomplete";
            public const string INCOMPLETE_PHONE = "incomplete_phone";
        }

        // Constructor and required parameters

        public PinAccountEvent(string type, string accountType) : base("account")
        {
            // Required Parameters
            addRequiredParameterAsString("type", type);
            addParameterAsString("account_type", accountType, true);
        }

        // Optional Parameters
        public void setSource(string source)
        {
            addParameterAsString("source", source);
        }
        public void setReason(string reason)
        {
            addParameterAsString("reason", reason);
        }
        public void setDuration(uint duration)
        {
            addParameterAsUInt("duration", duration);
        }
        public void setMetadata(JSONNode metadata)
        {
            addParameterAsJsonNode("metadata", metadata);
        }
        public void setAccountIds(Dictionary<string, string> accountIds)
        {
            addParameterAsStringMap("acntid", accountIds);
        }
        public void setLoadTime(uint duration)
        {
            addParameterAsUInt("ldur", duration);
        }
    }
}
