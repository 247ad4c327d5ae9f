using System;
using SimpleJSON;

namespace Tracking
{
    /** Group events pertain to the management (create/delete/etc.) of groups and associated membership.
      * A Group can represent all sorts of client-defined entities: chat room, clan, platoon, team, organized event, etc.  
      * Groups fall into two major categories: Strong (persisted) and  Loose (ephemeral).  
      * It is a client decision regarding whether or not a group is persisted.
      *
      * A group is most commonly thought of as a social construct, but some games use the 
      * PIN group instrumentation as a general means by which to communicate team membership.
      */
    public class PinGroupEvent : PinEvent
    {
        // GROUP TYPES
        public struct Type
        {
            public const string STRONG = "strong"; // Persisted group - a group that lasts between sessions (e.g. guild/clan, event that stays between sessions).
            public const string LOOSE  = "loose";  // Non-persisted group - typically a temporary group (e.g. a lobby, a PK party, a chat room).
        }

        // GROUP ACTION
        public struct Status
        {
            public const string CREATE        = "create";
            public const string DELETE        = "delete";
            public const string ADD_MEMBER    = "add_member";
            public const string REMOVE_MEMBER = "remove_member";
            public const string REQUEST_MEMBER = "request_member";  // Join a group
            public const string ERROR         = "error";
        }

        // MEMBER_ID TYPES
        public struct MemberType
        {
            public const string NUCLEUS  = "nucleus";             // PIN platform-level identification.
            public const string PERSONA  = "persona";             // Social/“Profile” level identification.
            public const string SYNERGY  = "synergy";             // For client-side integration (e.g. Facebook) with HQ.
        }

        // Constructor and required parameters.
        public PinGroupEvent(string type, string groupId, string status) : base("group")
        {
            // Required Parameters
            addRequiredParameterAsString("type", type);
            addRequiredParameterAsString("group_id", groupId);
            addRequiredParameterAsString("status", status);
        }

        // Optional Parameters

        // GROUP CLASS
        // This is an optional, freeform way to describe a group (e.g. "guild", "platoon", "squad", "clan", "pk_party", "lobby", "parade", "event").
        // As groups are created, join/leave, and are destroyed, event tracking will take place.  Filtering events based on "class" can help 
        // isolate an area of analysis.
        public void setClass(string cls)
        {
            addParameterAsString("class", cls);
        }

        // MEMBER_TYPE
        // Indicates the context within which member_id should be interpreted.
        public void setMemberType(string memberType)
        {
            addParameterAsString("member_type", memberType);
        }

        // MEMBER_ID
        // Unique member id.
        // In the context of the event, usually member_id matches user_id (i.e. the member adds himself to the group).
        // The main time that this is not true is when a group_add_member event is sent for someone else (e.g. the group designates someone else to join).
        public void setMemberId(string memberId)
        {
            addParameterAsString("member_id", memberId);
        }

        // Member IDs
        public void setMembers(JSONNode members)
        {
            addParameterAsJsonNode("members", members);
        }
    }
}
