using SimpleJSON;

namespace Tracking
{
    /** Track assent events pertaining to the creation or capture steps of an account
      */
    public class PinRegistrationEvent : PinEvent
    {

        // STATUS values
        public struct Status
        {
            public const string POP_UP_SEEN       = "pop_up_seen";
            /** target was accessed and email was entered.
             */
            public const string EMAIL_ENTERED     = "email_entered";
            public const string CODE_VERIFIED     = "code_verified";
            public const string PROFILE_COMPLETED = "profile_completed";
            public const string CANCELED          = "canceled";
            public const string ERROR_STATUS          = "error";
        }

        // STATUS CODE values
        public struct StatusCode
        {
            public const string INVALID_CREDENTIALS  = "invalid_credentials";
            public const string SERVER_TIMEOUT       = "server_timeout";
        }

        // constructor and required parameters
        public PinRegistrationEvent(string source, string status) : base("registration")
        {
            // Required Parameters
            addRequiredParameterAsString("source", source);
            addRequiredParameterAsString("status", status);
        }

        // Optional Parameters
        public void setDomain(string domain)
        {
            addParameterAsString("domain", domain);
        }
    }
}
