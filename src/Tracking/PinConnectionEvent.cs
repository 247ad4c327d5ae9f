using System;
using SimpleJSON;

namespace Tracking
{
    /** Connection events pertain to low-level network connections, specifically the establishment of multi-player network connections.
      * Instantiate this event and optionally invoke the setter functions to set optional parameters.  
      * This event is usually transmitted immediately.
      */
    public class PinConnectionEvent : PinEvent
    {
        // STATUS values.  Useful for tracking unsuccessful attempts to initialize network sessions with various peers.
        public struct Status
        {
            public const string SUCCESS = "success";
            public const string FAILURE = "failure";
        }

        // JOIN_METHOD values
        public struct JoinMethod
        {
            public const string MATCHMAKING = "matchmaking";
            public const string DIRECT = "direct";
            public const string CREATE = "create";
        }

        // NET_TOPO values.  Also used in the match.join (mp_match_join) event. 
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

        // CLIENT_TYPE values.  
        // These may be used in the connection.join (mp_session_join), connection.leave (mp_match_leave), and match.join (mp_match_join) events.
        public struct ClientType
        {
            public const string USER             = "user";
            public const string LIMITED_USER     = "limited_user";
            public const string WEB_USER         = "web_user";
            public const string DEDICATED_SERVER = "dedicated_server";
            /** Something outside the game that helps to manage the experience (e.g. cheating oversight, automated detection system, error handling manager, etc.)
             */
            public const string CLIENT_TOOLS     = "client_tools";
        }

        // CXN_TECH values
        // This is an optional parameter.  The technology for which the connection was made.
        // For applications that use remote servers, establishing a connection to the server may be easy.  
        // However, for games with peer-to-peer connections, mangled NAT environments (as seen with Playstation 3), or clients that are masked from 
        // the public by authentication nodes, there needs to be some ping sweeping, handshaking, relaying, or reconfiguraiton on the network.
        // This field describes the level of complexity to make the connection, which is useful for interpreting post-connection complexity and 
        // any issues seen in the game (e.g. connects but disconnects later).
        // In the event that a matchmaker picks a PS4 client to be the game server, probably the connection technology is "normal" because packets are outgoing 
        // and seem like standard inbound requests to server.  However, if there is a failover to PS3 (which is known to have NAT issues), there would likely be 
        // a need for relayed/demangled connection over the network.
        public struct CxnTech
        {
            public const string NORMAL     = "normal";
            public const string DEMANGLER  = "demangler";
            public const string CONCIERGE  = "concierge";
        }

        // Constructor and required parameters
        public PinConnectionEvent() :  base("connection")
        {
            // No parameter is required.
        }

        // Optional Parameters


        // PLAYER_PING_SITE
        // Ping site block where your session player (the game client's (human) account holder) is connected.  
        // The account owner would typically be denoted by server ID of 1.   Example: "AMER_USSC" (i.e. US South Central).
        public void setPlayerPingSite(string pingSite)
        {
            addParameterAsString("player_ps", pingSite);
        }

        // TARGET_IP_ADDRESS_FIELD_NAME
        // target IP address in this format means IPv4 address as xxx.yyy.zzz.www.  If the field is in ip address format, PIN web server changes it to ping site format.
        public void setTargetIpAddress(string ipAddress)
        {
            addParameterAsString("target_ip", ipAddress);
        }

        // TARGET_PING_SITE
        // Target ping site in this format is USA regions (AMER(Americas) and Canada are merged) as DATACENTER_REGION.  
        // Eg AMER_ASHB -> Ashburn,VA,USA AMER_CHAM -> Chamblee,GA,USA AMER_PHOE -> Phoenix,AZ,USA AMER_SANJ -> San Jose,CA,USA AMER_USSC -> San Antonio,TX,USA.
        public void setTargetPingSite(string pingSite)
        {
            addParameterAsString("target_ps", pingSite);
        }

        // GAME_PING_SITE
        // An optional, ping site block for the game server, where the client is connecting to (often the same as player_ping_site, but possibly also from a peer-to-peer connection).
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

        // JOIN_METHOD
        // Use this field to indicate how the match is being joined.  This optional parameter is useful for understanding how players are currently joining matches.
        // It provides a hint for data ops for tracking matchmaking/browser usage.
        public void setJoinMethod(string joinMethod)
        {
            addParameterAsString("join_method", joinMethod);
        }

        // CLIENT_TYPE
        // This is an optional parameter describing the type of client.
        public void setClientType(string clientType)
        {
            addParameterAsString("client_type", clientType);
        }

        // LEAVE_REASON
        // Optional, but useful in certain games.  Enables the ability to filter event based upon leave method.
        public void setLeaveReason(string reason)
        {
            addParameterAsString("leave_reason", reason);
        }

        // CXN_TECH
        // An optional parameter, but very useful.  The technology for which the connection was made.
        // For applications that use remote servers, establishing a connection to the server may be easy.  
        // However, for games with peer-to-peer connections, mangled NAT environments (as seen with Playstation 3), or clients that are masked from the public 
        // by authentication nodes, there needs to be some ping sweeping, handshaking, relaying, or reconfiguraiton on the network.
        // This field describes the level of complexity to make the connection, which is useful for interpreting post-connection complexity and any issues 
        // seen in the game (e.g. connects but disconnects later).
        // In the event that a matchmaker picks a PS4 client to be the game server, probably the connection technology is "normal" because packets are outgoing 
        // and seem like standard inbound requests to server.  However, if there is a failover to PS3 (which is known to have NAT issues), there would likely be 
        // a need for relayed/demangled connection over the network.
        public void setConnectionTechnology(string technology)
        {
            addParameterAsString("cxn_tech", technology);
        }
            
        // PACKET_LOSS
        // An optional value, sent as a whole number. This represents the percentage of packet loss associated with a connection.
        // It is useful at scale to be able to monitor packet loss to ensure the gameplay experience is satisfactory.
        public void setPacketLoss(float packetLoss)
        {
            addParameterAsLong("pkt_loss", Convert.ToInt64(packetLoss));
        }

        // AVERAGE_LATENCY
        // An optional value, sent as a whole number. The average latency in milliseconds of the connection over the Connection lifetime.
        // It is useful at scale to be able to monitor AVERAGE_LATENCY to ensure the gameplay experience is satisfactory.
        public void setAverageLatency(float latency)
        {
            addParameterAsLong("avg_lat", Convert.ToInt64(latency));
        }

        // MAX_LATENCY
        // An optional value, sent as a whole number. The maximum latency in milliseconds of the connection over the Connection lifetime.
        // It is useful at scale to be able to monitor max latency to ensure the gameplay experience is satisfactory.
        public void setMaxLatency(float latency)
        {
            addParameterAsLong("max_lat", Convert.ToInt64(latency));
        }

        // A unique identifier for the game instance.  This is required/desired whenever possible, but optional.
        // It is a unique identifier for the "join/leave" events.  In the case where game servers do not have this, the establishment of a join/leave event 
        // can occur by one player joining a game, another player joining, first player leaving, second player leaving.
        //
        // Used to be referred to as game_session_id.
        public void setGameSessionId(string gameSessionId)
        {
            addParameterAsString("goid", gameSessionId);
        }


        // STATUS
        // This is an optional parameter that indicates whether the cnxn request succeeded or failed. When status = "failure", it is required for 
        // clients to be able to indicate more insight into why the cxn request did not succeed using the status_code parameter. 
        // it is useful at scale to be able to monitor cnxn request failures to ensure the gameplay experience is satisfactory
        public void setStatus(string status)
        {
            addParameterAsString("status", status);
        }
    }
}
