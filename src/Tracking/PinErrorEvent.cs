using System;
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;

namespace Tracking
{
    /** This event captures "error" conditions that were recognized by the application.  The number of "error" conditions that can be captured via this enum is limited.
      */
    public class PinErrorEvent : PinEvent
    {
        public struct Type
        {
            public const string CRASH              = "crash";                // Disaster recovery problem, which is when a core game dump and a crash log regarding the focus of a build event take place.
            public const string DESYNC             = "desync";               // When a client's determinism results in a state report that is not identical to that of other active players.
            public const string DISCONNECT         = "disconnect";           // When players abnormally leave a session, typically without saving their progress.
            public const string CONNECTION_FAILURE = "connection_failure";   // When a normal exchange was expected, but for some reason there was a problem.
        }

        // Constructor and required parameters

        public PinErrorEvent(string type, string errorSid) : base("error")
        {
            // Required Parameters
            addRequiredParameterAsString("type", type);
            // Stack ID (sid) is required.  Error ID (errId) is optional.
            addRequiredParameterAsString("sid", errorSid);
        }

        // Optional Parameters
        public void setErrorId(string errorId)
        {
            addParameterAsString("errId", errorId);
        }
        public void setCategory(string categoryId)
        {
            addParameterAsString("catgid", categoryId);
        }
        public void setServerType(string serverType)
        {
            addParameterAsString("server_type", serverType);
        }
        public void setServerName(string serverName)
        {
            addParameterAsString("server_name", serverName);
        }
        public void setEndpoint(string restEndpoint)
        {
            addParameterAsString("rest_endpoint", restEndpoint);
        }
    }
}
