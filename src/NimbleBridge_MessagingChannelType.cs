/*
 * The channel type codes the messaging library reports, cast from the native integer.
 */
public enum NimbleBridge_MessagingChannelType
{
    UNDEFINED = 0,
}
