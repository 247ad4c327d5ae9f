/*
 * A managed copy of a broadcast message, filled from NimbleBridge_MessagingBroadcastMessageImpl.
 */
using System;

public struct NimbleBridge_MessagingBroadcastMessage
{
    public string broadcastId;
    public string senderId;
    public string status;
    public NimbleBridge_MessagingBroadcastEvent[] events;
    public Int64 created;
    public Int64 updated;
}
