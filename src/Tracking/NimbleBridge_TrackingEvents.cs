/*
 * Defines the standard tracking events. Each one is a PinEvent subclass whose constructor passes a
 * fixed event name to the base, then records its mandatory fields through the addRequiredParameter
 * methods. Setter methods add optional fields through the addParameter methods. A required field
 * that is null or empty adds text to the event's error instead of a value, and the tracking
 * service's LogEvent returns that error instead of sending the event. Optional setters silently
 * drop empty strings, zero numbers, false flags and null nodes. Nested structs hold the string
 * constants meant for status and reason fields, but the constructors accept any string.
 */
using System;
using SimpleJSON;

using Tracking;

namespace Tracking
{
    // Standard events
    public class PinBootStartEvent : PinEvent
    {
        /// <summary>
        /// The base constructor runs first and stores "boot_start" as core.en. Both arguments must
        /// be non-empty or the event carries an error; for example, a null status appends
        /// "Null/empty value for key status".
        /// </summary>
        public PinBootStartEvent(string source, string status) : base("boot_start")
        {
            addRequiredParameterAsString("source", source);
            addRequiredParameterAsString("status", status);
        }
    }

    public class PinBootEndEvent : PinEvent
    {
        /// <summary>
        /// sessionDuration goes through the required UInt path, which checks only the key. So a
        /// duration of 0 is written as sdur 0, rather than dropped as the optional UInt setters
        /// would do.
        /// </summary>
        public PinBootEndEvent(string endReason, UInt32 sessionDuration) : base("boot_end")
        {
            addRequiredParameterAsString("end_reason", endReason);
            addRequiredParameterAsUInt("sdur", sessionDuration);
        }

        /// <summary>
        /// Values intended for end_reason. Nothing here checks that the constructor argument is one
        /// of them.
        /// </summary>
        public struct EndReason
        {
            public const string NORMAL = "normal";
            public const string ERROR = "error";
            public const string OPT_OUT_TEL = "opt_out_tel";
            public const string UNKNOWN = "unknown";
            public const string BACKGROUND = "background";
        }; // EndReason

    } // PinBootEndEvent

    public class PinLoginEvent : PinEvent
    {
        /// <summary>
        /// type and status are both required non-empty strings; source is the only optional field.
        /// </summary>
        public PinLoginEvent(string type, string status) : base("login")
        {
            addRequiredParameterAsString("type", type);
            addRequiredParameterAsString("status", status);
        }

        /// <summary>
        /// A null or empty source leaves the event unchanged and records no error.
        /// </summary>
        public void setSource(string source)
        {
            addParameterAsString("source", source);
        }

        /// <summary>
        /// Values intended for the login status argument; plain strings, not enforced.
        /// </summary>
        public struct Status
        {
            public const string START_FLOW = "start_flow";
            public const string SUCCESS = "success";
            public const string ERROR = "error";
            public const string CANCEL = "cancel";
        }; // Status
    } // PinLoginEvent

    public class PinLogoutEvent : PinEvent
    {
        /// <summary>
        /// Both strings are required; the session duration is optional and set separately below.
        /// </summary>
        public PinLogoutEvent(string type, string endReason) : base("logout")
        {
            addRequiredParameterAsString("type", type);
            addRequiredParameterAsString("end_reason", endReason);
        }

        /// <summary>
        /// The optional UInt path skips zero, so passing 0 writes no sdur field at all.
        /// </summary>
        public void setRealCurrentSessionDuration(UInt32 duration)
        {
            addParameterAsUInt("sdur", duration);
        }

        public struct EndReason
        {
            public const string NORMAL = "normal";
            public const string ERROR = "error";
            public const string OPT_OUT_TEL = "opt_out_tel";
            public const string BACKGROUND = "background";
            public const string UNKNOWN = "unknown";
        }; // EndReason
    } // PinLogoutEvent

    public class PinGameStartEvent : PinEvent
    {
        /// <summary>
        /// status is the only required field; all the setters below are optional.
        /// </summary>
        public PinGameStartEvent(string status) : base("game_start")
        {
            addRequiredParameterAsString("status", status);
        }

        /// <summary>
        /// Load time goes under ldur; 0 is omitted.
        /// </summary>
        public void setLoadTime(UInt32 duration)
        {
            addParameterAsUInt("ldur", duration);
        }

        /// <summary>
        /// Skipped when the node is null or its Value is null; otherwise the node becomes the
        /// player_stats field.
        /// </summary>
        public void setPlayerStats(JSONNode playerStats)
        {
            addParameterAsJsonNode("player_stats", playerStats);
        }

        public void setTeamsStats(JSONNode teamStats)
        {
            addParameterAsJsonNode("teams_stats", teamStats);
        }

        public void setGameAttribute(JSONNode gameAttribute)
        {
            addParameterAsJsonNode("game_attr", gameAttribute);
        }

        public void setCharacterAttribute(JSONNode charAttribute)
        {
            addParameterAsJsonNode("character_attr", charAttribute);
        }

        public void setClassAttribute(JSONNode classAttribute)
        {
            addParameterAsJsonNode("class_attr", classAttribute);
        }

        /// <summary>
        /// Values for the game_start status. ERROR_STATUS carries the string "error".
        /// </summary>
        public struct Status
        {
            public const string GAME_BEGIN = "game_begin";
            public const string JOIN = "join";
            public const string OPT_IN_TEL = "opt_in_tel";
            public const string ERROR_STATUS = "error";
            public const string RESUME = "resume";
        }

    } // PinGameStartEvent

    public class PinGameEndEvent : PinEvent
    {
        /// <summary>
        /// Only end_reason is required; durations, stats and attributes are optional.
        /// </summary>
        public PinGameEndEvent(string endReason) : base("game_end")
        {
            addRequiredParameterAsString("end_reason", endReason);
        }

        /// <summary>
        /// gdur, sdur and cdur are three separate keys, each set independently by its own setter.
        /// Each one omits its key when given 0.
        /// </summary>
        public void setTotalCurrentSessionDuration(UInt32 duration)
        {
            addParameterAsUInt("gdur", duration);
        }

        public void setRealCurrentSessionDuration(UInt32 duration)
        {
            addParameterAsUInt("sdur", duration);
        }

        public void setRealCumulativeDuration(UInt32 duration)
        {
            addParameterAsUInt("cdur", duration);
        }

        public void setPlayerStats(JSONNode playerStats)
        {
            addParameterAsJsonNode("player_stats", playerStats);
        }

        public void setTeamsStats(JSONNode teamStats)
        {
            addParameterAsJsonNode("teams_stats", teamStats);
        }

        public void setGameAttribute(JSONNode gameAttribute)
        {
            addParameterAsJsonNode("game_attr", gameAttribute);
        }

        public void setCharacterAttribute(JSONNode charAttribute)
        {
            addParameterAsJsonNode("character_attr", charAttribute);
        }

        public void setClassAttribute(JSONNode classAttribute)
        {
            addParameterAsJsonNode("class_attr", classAttribute);
        }

        public struct EndReason
        {
            public const string LEAVE = "leave";
            public const string GAME_END = "game_end";
            public const string ERROR_REASON = "error";
            public const string BACKGROUND = "background";
            public const string OPT_OUT_TEL = "opt_out_tel";
            public const string UNKNOWN = "unknown";
            public const string KICKED = "kicked";
            public const string RESTART = "restart";
        }
    } // PinGameEndEvent

    public class PinRoundStartEvent : PinEvent
    {
        /// <summary>
        /// round is required through the UInt path, so round 0 is still recorded; status must be
        /// non-empty.
        /// </summary>
        public PinRoundStartEvent(UInt32 round, string status) : base("round_start")
        {
            addRequiredParameterAsUInt("round", round);
            addRequiredParameterAsString("status", status);
        }

        public void setCharacterAttribute(JSONNode charAttribute)
        {
            addParameterAsJsonNode("character_attr", charAttribute);
        }

        public void setRoundAttribute(JSONNode roundAttribute)
        {
            addParameterAsJsonNode("round_attr", roundAttribute);
        }

        public struct Status
        {
            public const string ROUND_BEGIN = "round_begin";
            public const string JOIN = "join";
            public const string ERROR = "error";
        }

    } // PinRoundStartEvent

    public class PinRoundEndEvent : PinEvent
    {
        /// <summary>
        /// player_stats is required here. A null node, or one whose Value is null, adds an error,
        /// and the service will then return that error instead of logging the event.
        /// </summary>
        public PinRoundEndEvent(UInt32 round, JSONNode playerStats) : base("round_end")
        {
            addRequiredParameterAsUInt("round", round);
            addRequiredParameterAsJsonNode("player_stats", playerStats);
        }

        public void setRoundAttribute(JSONNode roundAttribute)
        {
            addParameterAsJsonNode("round_attr", roundAttribute);
        }

        public void setCharacterAttribute(JSONNode charAttribute)
        {
            addParameterAsJsonNode("character_attr", charAttribute);
        }

        public void setClassAttribute(JSONNode classAttribute)
        {
            addParameterAsJsonNode("class_attr", classAttribute);
        }

        /// <summary>
        /// Game session time goes to gdur and round time to rdur; either is omitted when 0.
        /// </summary>
        public void setGameSessionDuration(UInt32 duration)
        {
            addParameterAsUInt("gdur", duration);
        }

        public void setRoundDuration(UInt32 duration)
        {
            addParameterAsUInt("rdur", duration);
        }

        /// <summary>
        /// end_reason is optional here, unlike the game, play-session and logout events, whose
        /// constructors require it.
        /// </summary>
        public void setEndReason(string endReason)
        {
            addParameterAsString("end_reason", endReason);
        }

        public void setTeamStats(JSONNode teamStats)
        {
            addParameterAsJsonNode("team_stats", teamStats);
        }

        public struct EndReason
        {
            public const string ROUND_END = "round_end";
            public const string LEAVE = "leave";
            public const string KICKED = "kicked";
            public const string RESTART = "restart";
            public const string OPT_OUT_TEL = "opt_out_tel";
            public const string ERROR = "error";
            public const string UNKNOWN = "unknown";
            public const string BACKGROUND = "background";
        }

        /// <summary>
        /// These values suit the base setStatusCode, which writes status_code only for a non-empty
        /// string.
        /// </summary>
        public struct StatusCode
        {
            public const string WIN = "win";
            public const string LOSE = "lose";
            public const string TIE = "tie";
            public const string COMPLETE = "complete";
            public const string FAIL = "fail";
            public const string ERROR = "error";
        }

    } // PinRoundEndEvent

    public class PinPlaySessionStartEvent : PinEvent
    {
        /// <summary>
        /// status is required; the session, character and class attributes are optional JSON nodes.
        /// </summary>
        public PinPlaySessionStartEvent(string status) : base("play_sess_start")
        {
            addRequiredParameterAsString("status", status);
        }

        public void setPlaySessionAttribute(JSONNode playSessionAttribute)
        {
            addParameterAsJsonNode("play_sess_attr", playSessionAttribute);
        }

        public void setCharacterAttribute(JSONNode charAttribute)
        {
            addParameterAsJsonNode("character_attr", charAttribute);
        }

        public void setClassAttribute(JSONNode classAttribute)
        {
            addParameterAsJsonNode("class_attr", classAttribute);
        }

        public struct Status {
            public const string JOIN = "join";
            public const string GAME_BEGIN = "game_begin";
            public const string SUCCESS = "success";
            public const string ERROR = "error";
        }

    } // PinPlaySessionStartEvent

    public class PinPlaySessionEndEvent : PinEvent
    {
        /// <summary>
        /// The duration comes first and is written through the required path, so sdur 0 is kept.
        /// end_reason must be non-empty.
        /// </summary>
        public PinPlaySessionEndEvent(UInt32 sessionDuration, string endReason) : base("play_sess_end")
        {
            addRequiredParameterAsUInt("sdur", sessionDuration);
            addRequiredParameterAsString("end_reason", endReason);
        }

        public void setPlaySessionAttribute(JSONNode playSessionAttribute)
        {
            addParameterAsJsonNode("play_sess_attr", playSessionAttribute);
        }

        public void setCharacterAttribute(JSONNode charAttribute)
        {
            addParameterAsJsonNode("character_attr", charAttribute);
        }

        public void setClassAttribute(JSONNode classAttribute)
        {
            addParameterAsJsonNode("class_attr", classAttribute);
        }

        public void setGameSessionDuration(UInt32 duration)
        {
            addParameterAsUInt("gdur", duration);
        }

        /// <summary>
        /// Stores the game session id under goid; an empty id is omitted.
        /// </summary>
        public void setGameSessionId(string gameSessionId)
        {
            addParameterAsString("goid", gameSessionId);
        }

        public void setPlayerStats(JSONNode playerStats)
        {
            addParameterAsJsonNode("player_stats", playerStats);
        }

        public struct EndReason
        {
            public const string LEAVE = "leave";
            public const string GAME_END = "game_end";
            public const string ERROR = "error";
            public const string OPT_OUT_TEL = "opt_out_tel";
            public const string UNKNOWN = "unknown";
        }
    } // PinPlaySessionEndEvent

    public class PinModeEnterEvent : PinEvent
    {
        /// <summary>
        /// msid and status are both required non-empty strings.
        /// </summary>
        public PinModeEnterEvent(string modeSessionId, string status) : base("mode_enter")
        {
            addRequiredParameterAsString("msid", modeSessionId);
            addRequiredParameterAsString("status", status);
        }

        public void setInstanceId(string instanceId)
        {
            addParameterAsString("instance_id", instanceId);
        }

        /// <summary>
        /// The optional bool path writes only true. setIsFirst(false) leaves is_first absent, the
        /// same result as never calling it.
        /// </summary>
        public void setIsFirst(bool isFirst)
        {
            addParameterAsBool("is_first", isFirst);
        }

        public struct Status
        {
            public const string SUCCESS = "success";
            public const string ERROR = "error";
        }
    } // PinModeEnterEvent

    public class PinModeExitEvent : PinEvent
    {
        /// <summary>
        /// mdur is set here through the required path, which keeps 0.
        /// </summary>
        public PinModeExitEvent(string modeSessionId, string leaveReason, UInt32 modeDuration) : base("mode_exit")
        {
            addRequiredParameterAsString("msid", modeSessionId);
            addRequiredParameterAsString("leave_reason", leaveReason);
            addRequiredParameterAsUInt("mdur", modeDuration);
        }

        public void setInstanceId(string instanceId)
        {
            addParameterAsString("instance_id", instanceId);
        }

        public void setCumulativeDuration(UInt32 duration)
        {
            addParameterAsUInt("cdur", duration);
        }

        /// <summary>
        /// Writes the same mdur key the constructor set and replaces it with a non-zero duration.
        /// Passing 0 is skipped by the optional path and leaves the constructor's value in place.
        /// </summary>
        public void setModeDuration(UInt32 duration)
        {
            addParameterAsUInt("mdur", duration);
        }

        public void setGameplayDuration(UInt32 duration)
        {
            addParameterAsUInt("gdur", duration);
        }

        /// <summary>
        /// Values intended for the leaveReason argument, stored under leave_reason.
        /// </summary>
        public struct LeaveReason
        {
            public const string LEAVE = "leave";
            public const string GAME_END = "game_end";
            public const string ERROR = "error";
            public const string OPT_OUT_TEL = "opt_out_tel";
            public const string UNKNOWN = "unknown";
            public const string BACKGROUND = "background";
        }

    } // PinModeExitEvent

    public class PinFavoriteEvent : PinEvent
    {
        /// <summary>
        /// Only type1 is required. The ids, names and second type below are optional strings,
        /// omitted when empty.
        /// </summary>
        public PinFavoriteEvent(string type1) : base("favorite")
        {
            addRequiredParameterAsString("type1", type1);
        }

        public void setType1Id(string type1Id)
        {
            addParameterAsString("type1_id", type1Id);
        }

        public void setType1Name(string type1Name)
        {
            addParameterAsString("type1_name", type1Name);
        }

        public void setType2(string type2)
        {
            addParameterAsString("type2", type2);
        }

        public void setType2Id(string type2Id)
        {
            addParameterAsString("type2_id", type2Id);
        }

        public void setType2Name(string type2Name)
        {
            addParameterAsString("type2_name", type2Name);
        }

    } // PinFavoriteEvent

    public class PinPlayerLevelEvent : PinEvent
    {
        /// <summary>
        /// is_primary goes through the required bool path, so false is written too, unlike optional
        /// bools, which record only true. type and level must be non-empty.
        /// </summary>
        public PinPlayerLevelEvent(string type, string level, bool isPrimary) : base("player_level")
        {
            addRequiredParameterAsString("type", type);
            addRequiredParameterAsString("level", level);
            addRequiredParameterAsBool("is_primary", isPrimary);
        }

        public void setLevelName(string levelName)
        {
            addParameterAsString("level_name", levelName);
        }

        public void setInstanceId(string instanceId)
        {
            addParameterAsString("instance_id", instanceId);
        }

        /// <summary>
        /// gdur, sdur, tdur and cdur are separate keys; any setter given 0 leaves its key out.
        /// </summary>
        public void setTotalCurrentSessionDuration(UInt32 duration)
        {
            addParameterAsUInt("gdur", duration);
        }

        public void setRealCurrentSessionDuration(UInt32 duration)
        {
            addParameterAsUInt("sdur", duration);
        }

        public void setTotalCumulativeDuration(UInt32 duration)
        {
            addParameterAsUInt("tdur", duration);
        }

        public void setRealCumulativeDuration(UInt32 duration)
        {
            addParameterAsUInt("cdur", duration);
        }

    } // PinPlayerLevelEvent

    public class PinMilestoneEvent : PinEvent
    {
        /// <summary>
        /// The constructor takes type, moment, milestoneId but writes type, mstid, then moment.
        /// Each of the three must be non-empty.
        /// </summary>
        public PinMilestoneEvent(string type, string moment, string milestoneId) : base("milestone")
        {
            addRequiredParameterAsString("type", type);
            addRequiredParameterAsString("mstid", milestoneId);
            addRequiredParameterAsString("moment", moment);
        }

        public void setInstanceId(string instanceId)
        {
            addParameterAsString("instance_id", instanceId);
        }

        /// <summary>
        /// The difficulty level is stored as a string under diff; an empty level is omitted.
        /// </summary>
        public void setDifficultyLevel(string level)
        {
            addParameterAsString("diff", level);
        }

        public void setTotalCurrentSessionDuration(UInt32 duration)
        {
            addParameterAsUInt("gdur", duration);
        }

        public void setRealCurrentSessionDuration(UInt32 duration)
        {
            addParameterAsUInt("sdur", duration);
        }

        public void setTotalCumulativeDuration(UInt32 duration)
        {
            addParameterAsUInt("tdur", duration);
        }

        public void setRealCumulativeDuration(UInt32 duration)
        {
            addParameterAsUInt("cdur", duration);
        }

    } // PinMilestoneEvent

    public class PinPageViewEvent : PinEvent
    {
        /// <summary>
        /// type and pgid are required; time spent, origin page and load time are optional.
        /// </summary>
        public PinPageViewEvent(string type, string pageId) : base("page_view")
        {
            addRequiredParameterAsString("type", type);
            addRequiredParameterAsString("pgid", pageId);
        }

        /// <summary>
        /// Time spent goes under pgdur and load time under ldur below; both omit 0.
        /// </summary>
        public void setTimeSpent(UInt32 duration)
        {
            addParameterAsUInt("pgdur", duration);
        }

        /// <summary>
        /// The id of the previous page goes under fromid; empty is omitted.
        /// </summary>
        public void setNavigatedFrom(string pageId)
        {
            addParameterAsString("fromid", pageId);
        }

        public void setLoadDuration(UInt32 duration)
        {
            addParameterAsUInt("ldur", duration);
        }

    } // PinPageViewEvent

    public class PinMessageEvent : PinEvent
    {
        /// <summary>
        /// type, service and status are all required. The nested Type and Status structs list the
        /// intended values.
        /// </summary>
        public PinMessageEvent(string type, string service, string status) : base("message")
        {
            addRequiredParameterAsString("type", type);
            addRequiredParameterAsString("service", service);
            addRequiredParameterAsString("status", status);
        }

        public void setContentType(string contentType)
        {
            addParameterAsString("content_type", contentType);
        }

        public void setContent(string content)
        {
            addParameterAsString("content", content);
        }

        public void setOption(string option)
        {
            addParameterAsString("option", option);
        }

        public void setFormat(string format)
        {
            addParameterAsString("format", format);
        }

        public void setClientState(string clientState)
        {
            addParameterAsString("client_state", clientState);
        }

        public void setMessageId(string messageId)
        {
            addParameterAsString("msg_id", messageId);
        }

        public void setCampaignId(string campaignId)
        {
            addParameterAsString("campaign_id", campaignId);
        }

        public void setSegmentId(string segmentId)
        {
            addParameterAsString("segment_id", segmentId);
        }

        public void setDestinationName(string name)
        {
            addParameterAsString("destination_name", name);
        }

        /// <summary>
        /// The long is stored as a double by the base. 0 is omitted, and magnitudes beyond 2^53 are
        /// not kept exactly.
        /// </summary>
        public void setDestinationId(long destinationId)
        {
            addParameterAsLong("destination_id", destinationId);
        }

        /// <summary>
        /// count 0 is omitted, so a zero count cannot be reported through this setter.
        /// </summary>
        public void setCount(UInt32 count)
        {
            addParameterAsUInt("count", count);
        }

        public void setMedia(string media)
        {
            addParameterAsString("media", media);
        }

        public void setPlace(string place)
        {
            addParameterAsString("place", place);
        }

        /// <summary>
        /// Stored as a JSON array of numbers in element order; for example, {1.5f, 2f} becomes
        /// [1.5, 2]. A null or empty array is omitted.
        /// </summary>
        public void setLoc(float[] loc)
        {
            addParameterAsFloatArray("loc", loc);
        }

        public void setSize(float[] size)
        {
            addParameterAsFloatArray("size", size);
        }

        /// <summary>
        /// The track node is omitted when it is null or its Value is null.
        /// </summary>
        public void setTrack(JSONNode map)
        {
            addParameterAsJsonNode("track", map);
        }

        public void setRealCurrentSessionDuration(UInt32 duration)
        {
            addParameterAsUInt("sdur", duration);
        }

        public struct ClientState
        {
            public const string FOREGROUND = "foreground";
            public const string BACKGROUND = "background";
        }

        /// <summary>
        /// Values for the format field. PN and EMAIL use the same strings as the Type struct below.
        /// </summary>
        public struct Format
        {
            public const string INTERSTITIAL = "interstitial";
            public const string VIDEO = "video";
            public const string BANNER = "banner";
            public const string NATIVE = "native";
            public const string LIVE_TILE = "live_tile";
            public const string PERSISTENCE = "persistence";
            public const string CAROUSEL = "carousel";
            public const string AD_3D = "3d_ad";
            public const string DIG_ASSET = "dig_asset";
            public const string PN = "pn";
            public const string EMAIL = "email";
        }

        public struct Media
        {
            public const string IMAGE = "image";
            public const string TEXT = "text";
            public const string IMAGE_WITH_TEXT = "image_with_text";
            public const string RICH_MEDIA = "rich_media";
            public const string VIDEO = "video";
            public const string TEXT_WITH_LINK = "text_with_link";
        }

        public struct Option
        {
            public const string OPTION_YES = "yes";
            public const string OPTION_NO = "no";
            public const string OPTION_CANCEL = "cancel";
            public const string OPTION_INFO = "info";
        }

        public struct Place
        {
            public const string TOP = "top";
            public const string TOP_LEFT = "top_left";
            public const string TOP_RIGHT = "top_right";
            public const string BOTTOM = "bottom";
            public const string BOTTOM_LEFT = "bottom_left";
            public const string BOTTOM_RIGHT = "bottom_right";
        }

        /// <summary>
        /// Values for the required status argument. ERROR_STATUS is the string "error".
        /// </summary>
        public struct Status
        {
            public const string SENT = "sent";
            public const string RECEIVED = "received";
            public const string CLICK = "click";
            public const string DEEP_LINK_CLICK = "deep_link_click";
            public const string CONVERSION = "conversion";
            public const string ERROR_STATUS = "error";
            public const string OPENED = "opened";
            public const string STARTED = "started";
            public const string PARTIAL_VIEW = "partial_view";
            public const string COMPLETE = "complete";
            public const string END_CLICK = "end_click";
            public const string IMPRESSION = "impression";
            public const string CANCELED = "canceled";
            public const string TIME_OUT = "time_out";
        }

        public struct Type
        {
            public const string PN = "pn";
            public const string IN_GAME = "in_game";
            public const string EMAIL = "email";
            public const string THIRD_PARTY = "third_party";
        }
    } // PinMessageEvent
} // Tracking namespace
