/*
 * Turns a native message pointer into a managed wrapper whose subtype matches the type code
 * reported by the native library. Every getter then passes the stored handle to an exported
 * function, so reads must happen before the wrapper is released. The native object is disposed
 * once, through ReleaseHandle, when the SafeHandle is disposed or finalized.
 */
using System;
using System.Runtime.InteropServices;

public class NimbleBridge_MessagingMessage : SafeHandle {

    [DllImport("NimbleCInterfaceMessaging")]
    private static extern void NimbleBridge_MessagingMessage_Dispose(IntPtr wrapper);

    [DllImport("NimbleCInterfaceMessaging")]
    private static extern int NimbleBridge_MessagingMessage_getType(IntPtr wrapper);

    [DllImport("NimbleCInterfaceMessaging")]
    private static extern string NimbleBridge_MessagingMessage_getMessageId(IntPtr wrapper);

    [DllImport("NimbleCInterfaceMessaging")]
    private static extern string NimbleBridge_MessagingMessage_getAuthorUserId(IntPtr wrapper);

    [DllImport("NimbleCInterfaceMessaging")]
    private static extern string NimbleBridge_MessagingMessage_getAuthorDisplayName(IntPtr wrapper);

    [DllImport("NimbleCInterfaceMessaging")]
    private static extern long NimbleBridge_MessagingMessage_getTimestamp(IntPtr wrapper);

    /// <summary>
    /// The base gets a zero handle with ownsHandle true, and the real pointer is set afterwards, so
    /// the runtime will call ReleaseHandle for it; being protected, it is reached through the
    /// subclass constructors that PtrToMessage calls.
    /// </summary>
    protected NimbleBridge_MessagingMessage(IntPtr handle) : base(IntPtr.Zero, true) {
        base.SetHandle(handle);
    }

    /// <summary>
    /// The type code is read from the raw pointer before any wrapper exists. For example, a code
    /// equal to MUTED_MESSAGE yields a NimbleBridge_UserMutedMessage, while an unmatched code
    /// throws and no wrapper takes ownership of ptr.
    /// </summary>
    public static NimbleBridge_MessagingMessage PtrToMessage(IntPtr ptr) {
        NimbleBridge_MessageType messageType = (NimbleBridge_MessageType)NimbleBridge_MessagingMessage_getType(ptr);

        switch (messageType) {
            case NimbleBridge_MessageType.CHAT_MESSAGE:
            return new NimbleBridge_ChatMessage(ptr);
            case NimbleBridge_MessageType.NOTIFICATION_MESSAGE:
            return new NimbleBridge_NotificationMessage(ptr);
            case NimbleBridge_MessageType.CUSTOM_MESSAGE:
            return new NimbleBridge_CustomMessage(ptr);
            case NimbleBridge_MessageType.MUTED_MESSAGE:
            return new NimbleBridge_UserMutedMessage(ptr);
            case NimbleBridge_MessageType.UNMUTED_MESSAGE:
            return new NimbleBridge_UserUnmutedMessage(ptr);
            case NimbleBridge_MessageType.STICKY_NOTIFICATION_MESSAGE:
            return new NimbleBridge_StickyNotificationMessage(ptr);
            default:
            throw new Exception("Got unknown message type: " + messageType);
        }
    }

    /// <summary>
    /// A zero pointer counts as invalid, so the runtime skips ReleaseHandle for it.
    /// </summary>
    public override bool IsInvalid {
        get { return handle == IntPtr.Zero; }
    }

    /// <summary>
    /// Returning true tells the runtime the release succeeded, because the native dispose call
    /// gives no result to check.
    /// </summary>
    override protected bool ReleaseHandle() {
        NimbleBridge_MessagingMessage_Dispose(handle);
        return true;
    }

    /// <summary>
    /// The code is read again from the native object on each call rather than cached.
    /// </summary>
    public NimbleBridge_MessageType GetMessageType() {
        return (NimbleBridge_MessageType) NimbleBridge_MessagingMessage_getType(handle);
    }

    public string GetMessageId() {
        return NimbleBridge_MessagingMessage_getMessageId(handle);
    }

    public string GetAuthorUserId() {
        return NimbleBridge_MessagingMessage_getAuthorUserId(handle);
    }

    public string GetAuthorDisplayName() {
        return NimbleBridge_MessagingMessage_getAuthorDisplayName(handle);
    }

    public long GetTimestamp() {
        return NimbleBridge_MessagingMessage_getTimestamp(handle);
    }

}
