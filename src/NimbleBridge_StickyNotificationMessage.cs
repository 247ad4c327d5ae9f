/*
 * Reads the properties of a sticky notification from the native messaging library for this wrapped
 * message handle. Each getter makes a fresh native call every time it runs, passing this wrapper
 * as the argument, and nothing is cached on the managed side.
 */
using System;
using System.Runtime.InteropServices;

public class NimbleBridge_StickyNotificationMessage : NimbleBridge_MessagingMessage
{
  [DllImport("NimbleCInterfaceMessaging")]
  private static extern int NimbleBridge_StickyNotificationMessage_getStickyMessageChangeType(NimbleBridge_MessagingMessage wrapper);

  [DllImport("NimbleCInterfaceMessaging")]
  private static extern string NimbleBridge_StickyNotificationMessage_getText(NimbleBridge_MessagingMessage wrapper);

  [DllImport("NimbleCInterfaceMessaging")]
  private static extern string NimbleBridge_StickyNotificationMessage_getStickyAuthorPersonaId(NimbleBridge_MessagingMessage wrapper);

  [DllImport("NimbleCInterfaceMessaging")]
  private static extern string NimbleBridge_StickyNotificationMessage_getStickyAuthorDisplayName(NimbleBridge_MessagingMessage wrapper);

  /// <summary>
  /// The timestamp comes back as a string, not a number, and is returned unparsed.
  /// </summary>
  [DllImport("NimbleCInterfaceMessaging")]
  private static extern string NimbleBridge_StickyNotificationMessage_getStickyTimestamp(NimbleBridge_MessagingMessage wrapper);

  /// <summary>
  /// Index is returned as a plain int with no range check here.
  /// </summary>
  [DllImport("NimbleCInterfaceMessaging")]
  private static extern int NimbleBridge_StickyNotificationMessage_getIndex(NimbleBridge_MessagingMessage wrapper);

  internal NimbleBridge_StickyNotificationMessage(IntPtr handle) : base(handle) {}

  public NimbleBridge_StickyNotificationMessage.NimbleBridge_StickyMessageChangeType GetStickyMessageChangeType()
  {
    // The native int is cast directly, so it must follow the enum numbering below; any other value
    // becomes an unnamed enum value.
    return (NimbleBridge_StickyNotificationMessage.NimbleBridge_StickyMessageChangeType)NimbleBridge_StickyNotificationMessage_getStickyMessageChangeType(this);
  }

  public string GetText()
  {
    return NimbleBridge_StickyNotificationMessage_getText(this);
  }

  public string GetStickyAuthorPersonaId()
  {
    return NimbleBridge_StickyNotificationMessage_getStickyAuthorPersonaId(this);
  }

  public string GetStickyAuthorDisplayName()
  {
    return NimbleBridge_StickyNotificationMessage_getStickyAuthorDisplayName(this);
  }

  public string GetStickyTimestamp()
  {
    return NimbleBridge_StickyNotificationMessage_getStickyTimestamp(this);
  }

  public int GetIndex()
  {
    return NimbleBridge_StickyNotificationMessage_getIndex(this);
  }

  /// <summary>
  /// ADDED is 0 and REMOVED is 1 by declaration order, and these numbers must match the codes the
  /// native getter returns.
  /// </summary>
  public enum NimbleBridge_StickyMessageChangeType
  {
    ADDED,
    REMOVED,
  };
}
