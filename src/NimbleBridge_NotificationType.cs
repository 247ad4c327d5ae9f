/*
 * The notification codes a messaging notification message carries, cast from the native integer.
 */
public enum NimbleBridge_NotificationType
{
    UNDEFINED = 0,
}
