/*
 * The type codes the messaging library reports for a message; PtrToMessage picks the wrapper class by
 * them. CHAT_MESSAGE is 0, so a message with no type set reads as a chat message.
 */
public enum NimbleBridge_MessageType
{
    CHAT_MESSAGE = 0,
    NOTIFICATION_MESSAGE = 1,
    CUSTOM_MESSAGE = 2,
    MUTED_MESSAGE = 3,
    UNMUTED_MESSAGE = 4,
    STICKY_NOTIFICATION_MESSAGE = 5,
}
