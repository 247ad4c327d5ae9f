/*
 * Wraps a native messaging message handle and reads its notification type from the native
 * messaging library, passing this wrapper as the native argument.
 */
using System;
using System.Runtime.InteropServices;

public class NimbleBridge_NotificationMessage : NimbleBridge_MessagingMessage
{
  [DllImport("NimbleCInterfaceMessaging")]
  private static extern int NimbleBridge_NotificationMessage_getNotificationType(NimbleBridge_MessagingMessage wrapper);

  internal NimbleBridge_NotificationMessage(IntPtr handle) : base(handle) {}

  public NimbleBridge_NotificationType GetNotificationType()
  {
    // The native int is cast directly, so a value with no matching enum member yields an unnamed
    // enum value rather than an exception.
    return (NimbleBridge_NotificationType)NimbleBridge_NotificationMessage_getNotificationType(this);
  }
}
