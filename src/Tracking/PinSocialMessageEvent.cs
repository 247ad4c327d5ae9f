/*
 * Builds a social-message tracking event named "soc_message". The constructor records type,
 * format, network and status through the base class's required-parameter call. Optional setters
 * then add further named parameters through the base add calls. The nested structs list the
 * accepted strings for those parameters, but every setter takes a plain string or JSON node, so
 * nothing here checks that a value comes from them.
 */
using System;
using SimpleJSON;

namespace Tracking
{
    /** This event captures messages sent between users.  An array of users may be included.
      */
    public class PinSocialMessageEvent : PinEvent
    {
        /// <summary>
        /// Accepted values for the constructor's status argument.
        /// </summary>
        public struct Status
        {
            public const string SENT            = "sent";
            public const string DELIVERED       = "delivered";
            public const string OPENED          = "opened";
            public const string CLICK           = "click";
            public const string ERROR           = "error";
        }

        /// <summary>
        /// Accepted values for the constructor's format argument.
        /// </summary>
        public struct Format
        {
            public const string TEXT           = "text";
            public const string VIDEO          = "video";
        }

        /// <summary>
        /// Accepted values for setContentType.
        /// </summary>
        public struct ContentType
        {
            public const string GIFT_REQUEST   = "gift_request";
            public const string ACHIEVEMENT    = "achievement";
            public const string UPDATE         = "update";
            public const string UNKNOWN        = "unknown";
        }

        /// <summary>
        /// Accepted values for the constructor's network argument.
        /// </summary>
        public struct Network
        {
            public const string FACEBOOK       = "facebook";
            public const string GAME_CENTER    = "game_center";
            public const string ORIGIN         = "origin";
            public const string EA             = "ea";
        }

        /// <summary>
        /// Accepted values for setPlacement.
        /// </summary>
        public struct Placement
        {
            public const string WALL           = "wall";
            public const string NEWS_FEED      = "news_feed";
            public const string TIMELINE       = "timeline";
            public const string GROUP_CHAT     = "group_chat";
            public const string P2P            = "p2p";
            public const string GLOBAL_CHAT    = "global_chat";
        }

        /// <summary>
        /// Accepted values for the constructor's type argument.
        /// </summary>
        public struct Type
        {
            public const string POST           = "post";             // share with/without file attachment
            public const string SHARE          = "share";
            public const string LIKE           = "like";
            public const string CHAT           = "chat";
            public const string INBOX          = "inbox";
        }

        public struct RecipientType
        {
            public const string SYNERGY        = "synergy";
            public const string NUCLEUS        = "nucleus";          // PIN platform-level identification.
            public const string PERSONA        = "persona";          // Social/“Profile” level identification.
            public const string GROUP          = "group";
            public const string GLOBAL         = "global";
        }

        // Constructor and required parameters.

        public PinSocialMessageEvent(string type, string format, string network, string status) : base("soc_message")
        {
            // Required Parameters
            addRequiredParameterAsString("type", type);
            // Format, network and status follow type, all through the required variant, so each
            // event built here carries all four before any optional setter can run.
            addRequiredParameterAsString("format", format);
            addRequiredParameterAsString("network", network);
            addRequiredParameterAsString("status", status);
        }

        // Optional Parameters
        public void setPlacement(string placement)
        {
            addParameterAsString("placement", placement);
        }
        public void setMessageId(string messageId)
        {
            addParameterAsString("message_id", messageId);
        }
        /// <summary>
        /// Takes a prebuilt JSON node and hands it to the base under "items", so its shape is up to
        /// the caller.
        /// </summary>
        public void setItems(JSONNode items)
        {
            addParameterAsJsonNode("items", items);
        }
        public void setEventType(string eventType)
        {
            addParameterAsString("event_type", eventType);
        }
        public void setEventName(string eventName)
        {
            addParameterAsString("event_name", eventName);
        }
        public void setEventId(string eventId)
        {
            addParameterAsString("event_id", eventId);
        }
        public void setContentType(string contentType)
        {
            addParameterAsString("content_type", contentType);
        }
        /// <summary>
        /// The count is unsigned, so a negative count cannot be passed.
        /// </summary>
        public void setCount(uint count)
        {
            addParameterAsUInt("count", count);
        }
        /// <summary>
        /// Recipients and senders are JSON nodes rather than strings, so several users can go into
        /// one parameter.
        /// </summary>
        public void setRecipients(JSONNode recipients)
        {
            addParameterAsJsonNode("recipients", recipients);
        }
        public void setSenders(JSONNode senders)
        {
            addParameterAsJsonNode("senders", senders);
        }
    }
}
