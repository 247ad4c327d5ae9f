/*
 * Receives the connection errors and disconnections of the messaging service after Connect; the game
 * overrides what it wants to handle.
 */
public class NimbleBridge_MessagingNotificationListener
{
    public virtual void OnConnectionError(NimbleBridge_Error error)
    {
    }

    public virtual void OnDisconnect(NimbleBridge_MessagingService.DisconnectionReason reason)
    {
    }
}
