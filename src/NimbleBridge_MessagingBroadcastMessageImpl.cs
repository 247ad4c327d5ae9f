/*
 * Mirrors a native broadcast message as a plain struct and converts it into a managed
 * NimbleBridge_MessagingBroadcastMessage. ToMessage copies the scalar fields directly and expands
 * the events count and pointer into an array through MarshalUtility, using the caller's marshal
 * type.
 */
using System;

struct NimbleBridge_MessagingBroadcastMessageImpl
{
    public string broadcastId;
    public string senderId;
    public string status;
    public NimbleBridge_MessagingBroadcastEventArray events;
    public Int64 created;
    public Int64 updated;

    public NimbleBridge_MessagingBroadcastMessage ToMessage(MarshalUtility.MarshalType marshalType)
    {
        return new NimbleBridge_MessagingBroadcastMessage()
        {
            broadcastId = this.broadcastId,
            senderId = this.senderId,
            status = this.status,
            events = MarshalUtility.ConvertPtrToArray<NimbleBridge_MessagingBroadcastEvent>(this.events.Size, this.events.Events, marshalType),
            created = this.created,
            updated = this.updated
        };
    }
}
