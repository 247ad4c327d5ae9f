/*
 * Reads who muted the user from a muted-event message: each getter asks the native messaging
 * library for the muting user's id or display name, passing this wrapper, and returns the native
 * string as a managed string.
 */
using System;
using System.Runtime.InteropServices;

public class NimbleBridge_UserMutedMessage : NimbleBridge_MessagingMessage
{
  [DllImport("NimbleCInterfaceMessaging")]
  private static extern string NimbleBridge_UserMutedMessage_getMutedByUserId(NimbleBridge_MessagingMessage wrapper);

  [DllImport("NimbleCInterfaceMessaging")]
  private static extern string NimbleBridge_UserMutedMessage_getMutedByUserDisplayName(NimbleBridge_MessagingMessage wrapper);

  /// <summary>
  /// Internal, so these wrappers are built only within this assembly from an existing native
  /// handle.
  /// </summary>
  internal NimbleBridge_UserMutedMessage(IntPtr handle) : base(handle) {}

  public string GetMutedByUserId()
  {
    return NimbleBridge_UserMutedMessage_getMutedByUserId(this);
  }

  public string GetMutedByUserDisplayName()
  {
    return NimbleBridge_UserMutedMessage_getMutedByUserDisplayName(this);
  }
}
