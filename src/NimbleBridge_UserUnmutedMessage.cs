/*
 * Reads who unmuted the user from an unmuted-event message: each getter asks the native messaging
 * library for the unmuting user's id or display name, passing this wrapper, and returns the native
 * string as a managed string.
 */
using System;
using System.Runtime.InteropServices;

public class NimbleBridge_UserUnmutedMessage : NimbleBridge_MessagingMessage
{
  [DllImport("NimbleCInterfaceMessaging")]
  private static extern string NimbleBridge_UserUnmutedMessage_getUnmutedByUserId(NimbleBridge_MessagingMessage wrapper);

  [DllImport("NimbleCInterfaceMessaging")]
  private static extern string NimbleBridge_UserUnmutedMessage_getUnmutedByUserDisplayName(NimbleBridge_MessagingMessage wrapper);

  /// <summary>
  /// Internal, so these wrappers are built only within this assembly from an existing native
  /// handle.
  /// </summary>
  internal NimbleBridge_UserUnmutedMessage(IntPtr handle) : base(handle) {}

  public string GetUnmutedByUserId()
  {
    return NimbleBridge_UserUnmutedMessage_getUnmutedByUserId(this);
  }

  public string GetUnmutedByUserDisplayName()
  {
    return NimbleBridge_UserUnmutedMessage_getUnmutedByUserDisplayName(this);
  }
}
