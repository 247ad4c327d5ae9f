/*
 * Receives the messages of a subscribed channel; the game overrides what it wants to handle.
 */
public class NimbleBridge_MessagingChannelListener
{
    public virtual void OnMessageReceived(NimbleBridge_MessagingChannel channel, NimbleBridge_MessagingMessage message)
    {
    }
}
