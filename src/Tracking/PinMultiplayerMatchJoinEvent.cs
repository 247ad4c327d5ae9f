using SimpleJSON;

namespace Tracking
{
    /** This event captures the status of a player (human or AI) joining a match.
      */
    public class PinMultiplayerMatchJoinEvent : PinEvent
    {
        // STATUS values.
        public struct Status
        {
            public const string SUCCESS        = "success";
            public const string CANCELED       = "canceled";
            public const string ERROR_STATUS   = "error";
            public const string FOUND          = "found";
            public const string FOUND_RESERVED = "found_reserved";
            public const string CREATED        = "created";
            public const string CREATED_RESERVED = "created_reserved";
            public const string TIMEOUT        = "timeout";
            public const string SUCCESS_RESERVED = "success_reserved";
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

        // JOIN_METHOD values
        public struct JoinMethod
        {
            public const string DIRECT = "direct";
            public const string MATCHMAKING = "matchmaking";
            public const string REMATCH = "rematch";
            public const string CREATED = "created";
        }

        // CXN_TECH values
        public struct CxnTech
        {
            public const string NORMAL     = "normal";
            public const string DEMANGLER  = "demangler";
            public const string CONCIERGE  = "concierge";
        }

        // Allowable values for the friend_type field.
        public struct FriendType
        {
            /** Synergy ID, such as the Facebook UID.
             */
            public const string SYNERGY = "synergy";
            /** Platform-level user ID
             */
            public const string NUCLEUS = "nucleus";
            public const string PERSONA = "persona";
        }

        // Constructor and required parameters

        public PinMultiplayerMatchJoinEvent(string status, string phase) : base("mp_match_join")
        {
            // Required Parameters
            addRequiredParameterAsString("status", status);
            addRequiredParameterAsString("phase", phase);
        }


        // Optional Parameters

        
        // A unique identifier for the game instance.  This is required/desired whenever possible.
        // It is a unique identifier for the "join/leave" events.  In the case where game servers do not have this, the establishment of a join/leave event 
        // can occur by one player joining a game, another player joining, first player leaving, second player leaving.
        public void setInstanceId(string instanceId)
        {
            addParameterAsString("instance_id", instanceId);
        }

        // NET_TOPO
        // This is an optional parameter when there is an authoritative host (i.e. source of truth).  
        // For the "client_server_peer_hosted" option, this is done at server selection/allocation.  For example, when the game servers 
        // are actually hosted on clients, and the matchmaker picks one of the clients to be the server, this would be "client_server_peer_hosted".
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

        // JOIN_METHOD
        // Optional in case when it cannot be tracked. 
        // Use this field to indicate how the match is being joined.  This optional parameter is useful for understanding how players are currently joining matches.
        // It also provides a hint for data ops for how to compute a unique identifier for the complete match.  The input may come from the PIN instrumentaiton, 
        // or a server-side data exporter, but certainly the axis of direct versus matchmaking is key.
        public void setJoinMethod(string joinMethod)
        {
            addParameterAsString("join_method", joinMethod);
        }

        // CXN_TECH
        // The technology for which the connection was made.
        // For applications that use remote servers, establishing a connection to the server may be easy.  
        // However, for games with peer-to-peer connections, mangled NAT environments (as seen with Playstation 3), or clients that are masked from the public by 
        // authentication nodes, there needs to be some ping sweeping, handshaking, relaying, or reconfiguraiton on the network.
        // This field describes the level of complexity to make the connection, which is useful for interpreting post-connection complexity and any issues 
        // seen in the game (e.g. connects but disconnects later).
        // In the event thate a matchmaker picks a PS4 client to be the game server, probably the connection technology is "normal" because packets are outgoing 
        // and seem like standard inbound requests to server.  However, if there is a failover to PS3 (which is known to have NAT issues), there would likely be 
        // a need for relayed/demangled connection over the network.
        public void setConnectionTechnology(string technology)
        {
            addParameterAsString("cxn_tech", technology);
        }

        // Amount of time spent matchmaking, which should be in increments of 100 milliseconds.
        // This metric should be computed for the all players, not just unique matches.
        public void setMatchmakingDuration(uint duration)
        {
            addParameterAsUInt("mmdur", duration);
        }

        // Maximum amount of time spent matchmaking, which should be in increments of 100 milliseconds.
        public void setMaxMatchmakingDuration(uint duration)
        {
            addParameterAsUInt("max_mmdur", duration);
        }

        // The fit score that the match was made that contributed to the decision.  This can be an aggregate score of indivdual player scores.  The score will
        // probably stem from various rankings (e.g. player skill, level, latency between players, aggregate level of party).  
        // This needs to be in the context of representing a high-resolution score for proper use in a Gaussian curve.  
        // There is no associated with units with the score, so long as it is a good metric that represents the level of fit wihtin the context of the player base.
        //
        // This metric should be computed for the all players, not just unique matches.
        public void setFitScore(long score)
        {
            addParameterAsLong("fitscore", score);
        }

        // The maximum level of fitness required to permit the join. 
        // This metric should be computed for the all players, not just unique matches.
        public void setMaxFitScore(long score)
        {
            addParameterAsLong("max_fitscore", score);
        }

        // SCENARIO values
        public void setScenario(string scenario)
        {
            addParameterAsString("scenario", scenario);
        }
        public void setScenarioSubsession(string subsession)
        {
            addParameterAsString("scenario_subsession", subsession);
        }
        public void setScenarioVariant(string variant)
        {
            addParameterAsString("scenario_variant", variant);
        }
        public void setScenarioVersion(string version)
        {
            addParameterAsString("scenario_version", version);
        }
        public void setScenarioParams(JSONNode map)
        {
            addParameterAsJsonNode("scenario_params", map);
        }

        // FRIEND_ID
        // An optional array of friend identifies, which people something wants to play with.
        public void setFriendIds(string[] friendIds)
        {
            addParameterAsStringArray("friend_id", friendIds) ;
        }

        // FRIEND_TYPE
        // Indicates the context within which you should interpret friend_id.
        public void setFriendType(string friendType)
        {
            addParameterAsString("friend_type", friendType);
        }

        // A unique match identifier.  Not required.  This is used for Zone based games so that all servers for a match will use the same mid under the same goid.
        public void setMatchId(string matchId)
        {
            addParameterAsString("mid", matchId);
        }

        // A unique identifier for the game instance.  This is required/desired whenever possible.  Not required.
        // It is a unique identifier for the "join/leave" events.  In the case where game servers do not have this, 
        // the establishment of a join/leave event can occur by one player joining a game, another player joining, 
        // first player leaving, second player leaving.
        //
        // Used to be referred to as game_session_id.
        public void setGameSessionId(string gameSessionId)
        {
            addParameterAsString("goid", gameSessionId);
        }

        // A unique identifier for the game server.  Not required.
        public void setServerId(string serverId)
        {
            addParameterAsString("server_id", serverId);
        }

        // A user-friendly identifier for the server.  Example: "US_East_18_8935". Not required.
        public void setServerName(string serverName)
        {
            addParameterAsString("server_name", serverName);
        }
    }
}
