using SimpleJSON;

namespace Tracking
{
    /** This event captures the state or change in state of a challenge.
      * A challenge is a social invitation to someone.
      */
    public class PinChallengeEvent : PinEvent
    {
        // RECIPIENT_TYPES values
        public struct RecipientType
        {
            public const string SYNERGY  = "synergy";             // For client-side integration (e.g. Facebook) with HQ.
            public const string NUCLEUS  = "nucleus";             // PIN platform-level identification.
            public const string PERSONA  = "persona";             // Social/"Profile" level identification.
            public const string GROUP    = "group";
            public const string GLOBAL   = "global";
        }

        // CHALLENGE STATUS values
        // note: error can occur at any time
        public struct Status
        {
            /** When a challenge is first sent out.
             */
            public const string SENT      = "sent";
            public const string ACCEPTED  = "accepted";
            public const string DECLINED  = "declined";
            public const string CANCELED  = "canceled";
            public const string ABORTED   = "aborted";
            public const string COMPLETED = "completed";
            public const string ERROR_STATUS   = "error";
        }

        // STATUS CODE values
        public struct StatusCode
        {
            /** When a challenge ends in a tie
             */
            public const string TIE  = "tie";
            /** When a user wins a challenge
             */
            public const string WIN  = "win";
            /** When a user loses a challenge
             */
            public const string LOSE = "lose";
        }

        // Constructor and required parameters

        public PinChallengeEvent(string status) : base ("challenge")
        {
            // Required Parameters
            addRequiredParameterAsString("status", status);
        }

        // Optional Parameters

        public void setType(string type)
        {
            addParameterAsString("type", type);
        }
        public void setChallengeId(string challengeId)
        {
            addParameterAsString("challenge_id", challengeId);
        }
        public void setRecipients(JSONNode recipients)
        {
            addParameterAsJsonNode("recipients", recipients);
        }
        public void setChallenger(JSONNode challenger)
        {
            addParameterAsJsonNode("challenger", challenger);
        }
        public void setChallengeGUID(string challengeGUID)
        {
            addParameterAsString("challenge_guid", challengeGUID) ;
        }
    }
}
