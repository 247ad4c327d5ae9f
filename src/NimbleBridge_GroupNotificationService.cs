/*
 * Connects managed code to a native group notification service. Public methods forward to native
 * calls, and native code calls back into three static trampolines. Each registration stores the
 * user's delegate through NimbleBridge_CallbackHelper and passes the returned pointer to native
 * code along with a trampoline. When native code fires, the trampoline looks the delegate up by
 * that pointer, converts the native values and runs the delegate on the main thread. Listener
 * objects keep the native handle so the matching Remove call can unregister it.
 */
using System.Runtime.InteropServices;
using System;

public class NimbleBridge_GroupNotificationService
{
    
    public class NotificationListener
    {
        /// <summary>
        /// Native handle returned at registration. It is set to IntPtr.Zero once removed, which is
        /// how a second removal is skipped.
        /// </summary>
        internal IntPtr listener;
        internal NotificationListener(IntPtr listener)
        {
            this.listener = listener;
        }
    }
    public class DisconnectedListener
    {
        /// <summary>
        /// Same handle rule as NotificationListener: non-zero while registered, IntPtr.Zero after
        /// RemoveGroupDisconnectedListener.
        /// </summary>
        internal IntPtr listener;
        internal DisconnectedListener(IntPtr listener)
        {
            this.listener = listener;
        }
    }
    
    [DllImport("NimbleCInterfaceMessaging")]
    private static extern void NimbleBridge_GroupNotificationService_connect(BridgeConnectCallback callback, IntPtr callbackData);
    [DllImport("NimbleCInterfaceMessaging")]
    private static extern void NimbleBridge_GroupNotificationService_disconnect();
    [DllImport("NimbleCInterfaceMessaging")]
    private static extern void NimbleBridge_GroupNotificationService_attach();
    [DllImport("NimbleCInterfaceMessaging")]
    private static extern void NimbleBridge_GroupNotificationService_detach();
    [DllImport("NimbleCInterfaceMessaging")]
    private static extern IntPtr NimbleBridge_GroupNotificationService_addGroupNotificationListener(BridgeNotificationCallback callback, IntPtr callbackData);
    [DllImport("NimbleCInterfaceMessaging")]
    private static extern void NimbleBridge_GroupNotificationService_removeGroupNotificationListener(IntPtr listener);
    [DllImport("NimbleCInterfaceMessaging")]
    private static extern IntPtr NimbleBridge_GroupNotificationService_addGroupDisconnectedListener(BridgeDisconnectedCallback callback, IntPtr callbackData);
    [DllImport("NimbleCInterfaceMessaging")]
    private static extern void NimbleBridge_GroupNotificationService_removeGroupDisconnectedListener(IntPtr listener);

    /// <summary>
    /// These are held in static fields so the delegate objects passed to native code stay reachable
    /// and are not garbage collected while native code can still call them. One trampoline serves
    /// every registration, and callbackDataPtr tells the registrations apart.
    /// </summary>
    private static BridgeConnectCallback sConnectCallback_Helper = OnConnectCallback;
    
    private static BridgeNotificationCallback sNotificationCallback_Helper = OnNotificationCallback;
    
    private static BridgeDisconnectedCallback sDisconnectedCallback_Helper = OnDisconnectedCallback;
    /// <summary>
    /// Private, so instances come only from GetComponent.
    /// </summary>
    private NimbleBridge_GroupNotificationService()
    {
    }

    /// <summary>
    /// Lets ahead-of-time builds expose this static method to native code as a callback.
    /// </summary>
    [AOT.MonoPInvokeCallback(typeof(BridgeConnectCallback))]
    private static void OnConnectCallback(IntPtr errorPtr, IntPtr callbackDataPtr)
    {
        NimbleBridge_CallbackHelper callbackHelper = NimbleBridge_CallbackHelper.Get();
        // The error is wrapped on the calling thread, before the work is handed to the main
        // thread.
        NimbleBridge_Error error = new NimbleBridge_Error(errorPtr);
        ConnectCallback callback = (ConnectCallback) callbackHelper.GetData(callbackDataPtr);
        // The user delegate runs on the main thread rather than on the thread native code called
        // from.
        callbackHelper.RunOnMainThread(callbackDataPtr, () =>
        {
            callback(error);
        });
    }
    
    [AOT.MonoPInvokeCallback(typeof(BridgeNotificationCallback))]
    private static void OnNotificationCallback(NativeNotification nativeNotification, IntPtr callbackDataPtr)
    {
        NimbleBridge_CallbackHelper callbackHelper = NimbleBridge_CallbackHelper.Get();
        // Copies the marshaled native fields into the public struct one by one.
        GroupNotification notification = default(GroupNotification);
        notification.fromPersonaId = nativeNotification.fromPersonaId;
        notification.fromDisplayName = nativeNotification.fromDisplayName;
        notification.groupId = nativeNotification.groupId;
        notification.groupDisplayName = nativeNotification.groupDisplayName;
        notification.newRole = nativeNotification.newRole;
        // The cast has no range check. An int such as 3 becomes GROUP_INVITATION_SENT, while one
        // outside 0 to 9 stays an unnamed enum value.
        notification.type = (NotificationType) nativeNotification.type;
        NotificationCallback callback = (NotificationCallback) callbackHelper.GetData(callbackDataPtr);
        callbackHelper.RunOnMainThread(callbackDataPtr, () =>
        {
            callback(notification);
        });
    }
    
    [AOT.MonoPInvokeCallback(typeof(BridgeDisconnectedCallback))]
    private static void OnDisconnectedCallback(int disconnectedReason, IntPtr callbackDataPtr)
    {
        NimbleBridge_CallbackHelper callbackHelper = NimbleBridge_CallbackHelper.Get();
        DisconnectedCallback callback = (DisconnectedCallback) callbackHelper.GetData(callbackDataPtr);
        callbackHelper.RunOnMainThread(callbackDataPtr, () =>
        {
            // The native int is cast straight to DisconnectionReason, so its numbers must match
            // that enum's values.
            callback((NimbleBridge_MessagingService.DisconnectionReason) disconnectedReason);
        });
    }
    
    /// <summary>
    /// Cdecl signatures the native library calls back with; the trampolines above match them.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void BridgeConnectCallback(IntPtr errorPtr, IntPtr callbackDataPtr);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void BridgeDisconnectedCallback(int disconnectedReason, IntPtr callbackDataPtr);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void BridgeNotificationCallback(NativeNotification nativeNotification, IntPtr callbackDataPtr);
    
    public delegate void ConnectCallback(NimbleBridge_Error error);
    public delegate void DisconnectedCallback(NimbleBridge_MessagingService.DisconnectionReason disconnectionReason);
    /// <summary>
    /// These numbers must match the int in NativeNotification.type, since OnNotificationCallback
    /// casts it directly.
    /// </summary>
    public enum NotificationType
    {
        GROUP_JOIN_REQUEST_SENT = 0,
        GROUP_JOIN_REQUEST_ACCEPTED = 1,
        GROUP_JOIN_REQUEST_REJECTED = 2,
        GROUP_INVITATION_SENT = 3,
        GROUP_MEMBER_KICKED = 4,
        GROUP_MEMBER_ADDED = 5,
        MEMBER_ROLE_CHANGED = 6,
        GROUP_USER_MUTED = 7,
        GROUP_USER_UNMUTED = 8,
        UNDEFINED = 9,
    }
    public struct GroupNotification
    {
        public string fromPersonaId;
        public string fromDisplayName;
        public string groupId;
        public string groupDisplayName;
        public string newRole;
        public NotificationType type;
    }
    
    public delegate void NotificationCallback(GroupNotification notification);
    
    /// <summary>
    /// Stores the callback with the helper, then hands native code the static trampoline plus the
    /// returned pointer, which OnConnectCallback uses to find the callback again.
    /// </summary>
    public void Connect(ConnectCallback callback)
    {
        IntPtr callbackDataPtr = NimbleBridge_CallbackHelper.Get().MakeCallbackData(callback);
        NimbleBridge_GroupNotificationService_connect(sConnectCallback_Helper, callbackDataPtr);
        
    }

    /// <summary>
    /// Disconnect, Attach and Detach forward straight to native code and keep no managed state.
    /// </summary>
    public void Disconnect()
    {
        NimbleBridge_GroupNotificationService_disconnect();
        
    }

    public void Attach()
    {
        NimbleBridge_GroupNotificationService_attach();
        
    }

    public void Detach()
    {
        NimbleBridge_GroupNotificationService_detach();
        
    }

    /// <summary>
    /// Keep the returned listener: it holds the native handle that RemoveGroupNotificationListener
    /// needs.
    /// </summary>
    public NotificationListener AddGroupNotificationListener(NotificationCallback callback)
    {
        IntPtr callbackDataPtr = NimbleBridge_CallbackHelper.Get().MakeCallbackData(callback);
        return new NotificationListener(NimbleBridge_GroupNotificationService_addGroupNotificationListener(sNotificationCallback_Helper, callbackDataPtr));
    }

    public void RemoveGroupNotificationListener(NotificationListener listener)
    {
        // The zero check makes removal repeatable. The first call unregisters and clears the
        // handle, so later calls with the same listener do nothing.
        if (listener.listener != IntPtr.Zero)
        {
            NimbleBridge_GroupNotificationService_removeGroupNotificationListener(listener.listener);
            listener.listener = IntPtr.Zero;
        }
    }

    public DisconnectedListener AddGroupDisconnectedListener(DisconnectedCallback callback)
    {
        IntPtr callbackDataPtr = NimbleBridge_CallbackHelper.Get().MakeCallbackData(callback);
        return new DisconnectedListener(NimbleBridge_GroupNotificationService_addGroupDisconnectedListener(sDisconnectedCallback_Helper, callbackDataPtr));
    }

    public void RemoveGroupDisconnectedListener(DisconnectedListener listener)
    {
        if (listener.listener != IntPtr.Zero)
        {
            NimbleBridge_GroupNotificationService_removeGroupDisconnectedListener(listener.listener);
            listener.listener = IntPtr.Zero;
        }
    }
    /// <summary>
    /// The runtime fills this from the native struct in declaration order, so the fields must stay
    /// in the native order and types.
    /// </summary>
    private struct NativeNotification
    {
        public string fromPersonaId;
        public string fromDisplayName;
        public string groupId;
        public string groupDisplayName;
        public string newRole;
        public int type;
    }

    /// <summary>
    /// Returns a new wrapper on each call. The wrapper has no fields, so every instance drives the
    /// same native service.
    /// </summary>
    public static NimbleBridge_GroupNotificationService GetComponent()
    {
        return new NimbleBridge_GroupNotificationService();
    }
}
