using System;
using System.Collections.Generic;
using SimpleJSON;

namespace Tracking
{
    /** Friends events pertain to social interactions between a persona and another nucleus/persona, synergy id or client-identified "friend".
      * Authentication events (e.g. login, logout, etc.) are omitted.
      * Friends events can capture relationships that are persisted with a globally referable identifier (such as a nucleus id or synergy id) or
      * something client-defined (e.g. a Persona name) that may be persisted and also may be purely ephemeral.
      */
    public class PinFriendsEvent : PinEvent
    {
        // ACTION values
        public struct Action
        {
            public const string INVITE          = "invite";
            public const string INVITE_ACCEPTED = "invite_accepted";
            public const string REMOVE          = "remove";                 // Remove from friends list.  Not de-friending.
            public const string BAN             = "ban";
            public const string ERROR           = "error";
        }

        // FRIEND_TYPE values
        public struct FriendType
        {
            public const string NUCLEUS  = "nucleus";                 // PIN platform-level identification.
            public const string PERSONA  = "persona";                 // Social/“Profile” level identification.
            public const string SYNERGY  = "synergy";                 // For client-side integration (e.g. Facebook) with PIN.
        }

        // Constructor and required parameters
        // Note: friendId must not be an empty array

        public PinFriendsEvent(string []friendId, string friendType, string action) : base("friends")
        {
            // Required Parameters
            addRequiredParameterAsStringArray("frid", friendId);
            addRequiredParameterAsString("friend_type", friendType);
            addRequiredParameterAsString("action", action);
        }

        // Optional Parameters

        // Friend identifier.  When sending multiple PIN events, this identifier must be the same during an individual session. 
        // It does not matter what the identifier actually is, so long as it is used the same throughout and it is unique to the account.
        public void setFriendId(string[] friendId)
        {
            // List of friends that the event applies.  Example: ["session-id-of-friend-1", "session-id-of-frient-2", ... ]
            addParameterAsStringArray("frid", friendId, false);
        }

        public void setFriendType(string friendType)
        {
            addParameterAsString("friend_type", friendType);
        }

        public void setFriends(JSONNode friends)
        {
            // List of friends of the user logging in.
            addParameterAsJsonNode("friends", friends);
        }

        public void setSource(string source)
        {
            // What service provider the login originated from. 
            // If this is not a cross platform game, this can be omitted because the client platform is implied by the environment name.
            addParameterAsString("source", source);
        }
            
        public void setNetwork(string network)
        {
            addParameterAsString("network", network);
        }

    }
}
