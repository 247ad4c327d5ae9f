using System;
using System.Collections.Generic;
using SimpleJSON;

namespace Tracking
{
    /** This event captures statistics for people and teams at key points in the game play.  There needs to be one of these events for each person in the match.
      */
    public class PinMultiplayerMatchInfoEvent : PinEvent
    {
        // Values that status may take at the current time.  It is a superset across all games.
        public struct Status
        {
            public const string JOIN          = "join";
            public const string MATCH_BEGIN   = "match_begin";
            public const string LEAVE         = "leave";
            public const string MATCH_END     = "match_end";
        }

        // PHASE values
        public struct Phase
        {
            public const string PRE_GAME  = "pre_game";
            public const string IN_GAME   = "in_game";
            public const string POST_GAME = "post_game";
        }

        // NET_TOPO values.  Also used in the connection.leave (mp_session_leave) event. 
        // These are optional, but provide a valuable way to segment the player base.
        public struct NetTopo
        {
            public const string CLIENT_SERVER_PEER_HOSTED                    = "client_server_peer_hosted";
            public const string CLIENT_SERVER_DEDICATED                      = "client_server_dedicated";
            public const string NETWORK_DISABLED                             = "network_disabled";
            public const string PEER_HOSTED_DIRTYCAST_FAILOVER               = "peer_hosted_dirtycast_failover";
            public const string PEER_TO_PEER_FULL_MESH                       = "peer_to_peer_full_mesh";
            public const string PEER_TO_PEER_PARTIAL_MESH                    = "peer_to_peer_partial_mesh";
            public const string PEER_TO_PEER_DIRTYCAST_FAILOVER              = "peer_to_peer_dirtycast_failover";
        }

        // CLIENT_TYPE values
        public struct ClientType
        {
            public const string USER             = "user";
            public const string LIMITED_USER     = "limited_user";
            public const string WEB_USER         = "web_user";
            public const string DEDICATED_SERVER = "dedicated_server";
            public const string CLIENT_TOOLS     = "client_tools";
        }

        // END_REASON values
        public struct EndReason
        {
            public const string NORMAL = "normal";
            public const string ERROR_REASON = "error";
        }

        // Constructor and required parameters.

        // Whether or not teams_stats is a required event parameter depends on whether the game has teams or not.  
        // If there are no teams, the parameter should still be sent, but i should have zero entries.  
        // While player_stats is always necessary, but teams_stats is only necessary when teams exist.
        public PinMultiplayerMatchInfoEvent(string status, string phase, Dictionary<string, string> teams_stats, Dictionary<string, string> player_stats) : base("mp_match_info")
        {
            // Required Parameters
            addRequiredParameterAsString("status", status);
            addRequiredParameterAsString("phase", phase);
            
            // Team Statistics
            // This map is keyed off a team_id, and contains a JSON string that will map to the number of players on that team.
            // Example: { "team_stats": { "neutral": {"count": 128}, "blue": {"count": 72}, "cyan": {"count": 26}, "green": {"count": 30} } }
            addParameterAsStringMap("team_stats", teams_stats, true);

            // An array of keyed player statistics, where player_id is the corresponding key.  
            // Players are identified in this list by a unique identifier, which should be the accepted unique identifier for the given platform implementation.
            // 
            // The minimum values that should populate player_stats are the player IDs with partial statistics names appended.
            // For example, { "1237": ["rank": "2", "team": "neutral", "kills": "0", "deaths": "0", "revives": "0", etc.] } is a minimum set of player_stats if 
            // there are no player statistics.
            // The other statistics are optional and are game-dependent.  In this example, "rank": "2" was the assigned rank,
            // "team": "neutral" indicates that the player is not on a team yet, a series of "stats" has a zeroed-out attributed.
            addParameterAsStringMap("player_stats", player_stats, true);
        }

        // A start_session event must be sent before this event to define the true start of the match.

        // Optional Parameters

        // DIFFICULTY_LEVEL
        // "None" is meant for board games with no difficulty level, but where the side of the player is a variable.
        public void setDifficultyLevel(string level)
        {
            addParameterAsString("diff", level);
        }

        // PLAYER_PING_SITE
        // Ping site block where your session player (the game client's (human) account holder) is connected.  
        // The account owner would typically be denoted by server ID of 1.   Example: "AMER_USSC" (i.e. US South Central).
        public void setPlayerPingSite(string pingSite)
        {
            addParameterAsString("player_ps", pingSite);
        }

        // GAME_PING_SITE
        // Ping site block for the game server, where the client is connecting to (often the same as player_ping_site, but possibly also from a peer-to-peer connection).
        // The host will typically have a server_id of 0.  Example: "AMER_USSC" (i.e. US South Central).
        public void setGamePingSite(string pingSite)
        {
            addParameterAsString("game_ps", pingSite);
        }

        // NET_TOPO
        // This is an optional parameter when there is an authoritative host (i.e. source of truth).  
        // For the "client_server_peer_hosted" option, this is done at server selection/allocation.  
        // For example, when the game servers are actually hosted on clients, and the matchmaker picks one of the clients to be the server,  
        // this would be "client_server_peer_hosted".
        public void setNetworkTopology(string topology)
        {
            addParameterAsString("net_topo", topology);
        }

        // CLIENT_TYPE
        // This is an optional parameter describing the type of client.
        public void setClientType(string clientType)
        {
            addParameterAsString("client_type", clientType);
        }

        // END_REASON
        // Describes the normal/abnormal termination of a match.  This can be used along with the player_stats status_code field to indicate a tie is reached.
        public void setEndReason(string endReason)
        {
            addParameterAsString("end_reason", endReason);
        }

        // SESSION_CREATE_TIMESTAMP
        // The specific time of the session creation.  Actual time recorded in GMT.  The preferred display (which enables lexicographical sorts) is:
        // YYYY-MM-DD HH:mm:ss[.SSS[UTC]]" See ISO 8601 for more information.
        // This optional event parameter marks the point at which a session was created during prgression throughout the match life cycle (often a match type like MPM).
        public void setSessionCreateTimestamp(DateTime timestamp)
        {
            addParameterAsTimestamp("ts_screate", timestamp);
        }

        // MATCH_START_TIMESTAMP
        // The specific time of the match start.  Actual time recorded in GMT.  The preferred display (which enables lexicographical sorts) is:
        // YYYY-MM-DD HH:mm:ss[.SSS[UTC]]" See ISO 8601 for more information.
        // This optional event parameter marks the point at which matchmaking begins, though the game has not begun.
        public void setMatchStartTimestamp(DateTime timestamp)
        {
            addParameterAsTimestamp("ts_mstart", timestamp);
        }

        // MATCH_JOIN_TIMESTAMP
        // The specific time of the match join.  Actual time recorded in GMT.  The preferred display (which enables lexicographical sorts) is:
        // YYYY-MM-DD HH:mm:ss[.SSS[UTC]]" See ISO 8601 for more information.
        // This optional event parameter marks the point at which the player joined the match.
        public void setMatchJoinTimestamp(DateTime timestamp)
        {
            addParameterAsTimestamp("ts_mjoin", timestamp);
        }

        // MATCH_END_TIMESTAMP
        // The specific time of the match end.  Actual time recorded in GMT.  The preferred display (which enables lexicographical sorts) is:
        // YYYY-MM-DD HH:mm:ss[.SSS[UTC]]" See ISO 8601 for more information.
        // This optional event parameter marks the point at which the match ended.
        public void setMatchEndTimestamp(DateTime timestamp)
        {
            addParameterAsTimestamp("ts_mend", timestamp);
        }

        // PLAYER_COUNT
        // This field indicates the number of player on a team.
        public void setPlayerCount(long numPlayers)
        {
            addParameterAsLong("player_cnt", numPlayers);
        }

        // MAX_PLAYERS
        // This field indicates the maximum number of people that can participate in a match (not necessarily the minimum).
        public void setMaxPlayers(long maxPlayers)
        {
            addParameterAsLong("max_players", maxPlayers);
        }

        // NUM_TEAMS
        // This field indicates the number of teams participating in a match.  
        // This is typically 0 for free-for-all matches, 1 for a banner or sand-box type mode, and 2 for most other modes.
        public void setNumTeams(long numTeams)
        {
            addParameterAsLong("num_teams", numTeams);
        }

        // A unique match identifier.  Not required.  
        // This is used for zoned games so that all servers for a match will use the same mid under the same goid.
        // It was formally used as a key for every PIN event, but never fully rolled out in that original intent.  
        // It is now repurposed as a top-level event parameter.
        public void setMatchId(string matchId)
        {
            addParameterAsString("mid", matchId);
        }

        // A unique identifier for the game instance.  
        // This is required/desired whenever possible.  
        // It is a unique identifier for the "join/leave" events.  
        // In the case where game servers do not have this, the establishment of a join/leave event can occur by 
        // one player joining a game, another player joining, first player leaving, second player leaving.
        //
        // Used to be referred to as game_session_id.
        public void setGameSessionId(string gameSessionId)
        {
            addParameterAsString("goid", gameSessionId);
        }
    }
}
