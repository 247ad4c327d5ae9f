/*
 * Wraps a native messaging connection library so managed code can connect, disconnect, reconnect
 * and listen for disconnections. Each public call registers the caller's delegate with the
 * callback helper, which returns an opaque handle. It then passes that handle and a static
 * trampoline to the native function. When native code calls back, the trampoline recovers the
 * delegate from the handle and has the helper run it on the main thread. Instances hold no state:
 * the trampoline delegates live in static fields shared by every instance.
 */
using System;
using System.Runtime.InteropServices;

public class NimbleBridge_MessagingConnectionService
{
    /// <summary>
    /// Native callbacks use the StdCall convention, so these delegate types must match the
    /// signatures the native library invokes.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    private delegate void BridgeConnectCallback(IntPtr errorPtr, IntPtr callbackDataPtr);

    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    private delegate void BridgeDisconnectedCallback(int disconnectedReason, IntPtr callbackDataPtr);

    public delegate void ConnectCallback(NimbleBridge_Error error);

    public delegate void DisconnectedCallback(NimbleBridge_MessagingService.DisconnectionReason disconnectionReason);

    /// <summary>
    /// Holds the native handle returned when a listener is added; the same object must be handed
    /// back to RemoveDisconnectedListener to unregister it.
    /// </summary>
    public class DisconnectedListener
    {
        internal IntPtr listener;

        internal DisconnectedListener(IntPtr listener)
        {
            this.listener = listener;
        }
    }

    /// <summary>
    /// Kept in static fields so the delegates passed to native code stay referenced and are not
    /// garbage collected while native code may still call them.
    /// </summary>
    private static BridgeConnectCallback connectCallback;
    private static BridgeConnectCallback reconnectCallback;
    private static BridgeDisconnectedCallback disconnectedCallback;

    [DllImport("NimbleCInterfaceMessaging")]
    private static extern void NimbleBridge_MessagingConnectionService_connect(BridgeConnectCallback callback, IntPtr callbackData);

    [DllImport("NimbleCInterfaceMessaging")]
    private static extern void NimbleBridge_MessagingConnectionService_disconnect();

    [DllImport("NimbleCInterfaceMessaging")]
    private static extern void NimbleBridge_MessagingConnectionService_reconnect(BridgeConnectCallback callback, IntPtr callbackData);

    [DllImport("NimbleCInterfaceMessaging")]
    private static extern IntPtr NimbleBridge_MessagingConnectionService_addDisconnectedListener(BridgeDisconnectedCallback callback, IntPtr callbackData);

    [DllImport("NimbleCInterfaceMessaging")]
    private static extern void NimbleBridge_MessagingConnectionService_removeDisconnectedListener(IntPtr listener);

    private NimbleBridge_MessagingConnectionService()
    {
    }

    /// <summary>
    /// Marks the trampoline as called from native code, which is why it must be static and find its
    /// target through the callback data handle.
    /// </summary>
    [MonoPInvokeCallback(typeof(BridgeConnectCallback))]
    private static void OnConnectCallback(IntPtr errorPtr, IntPtr callbackDataPtr)
    {
        NimbleBridge_CallbackHelper callbackHelper = NimbleBridge_CallbackHelper.Get();

        // Wraps the native error pointer immediately, on the calling thread, before the callback
        // is queued for the main thread.
        NimbleBridge_Error error = new NimbleBridge_Error(errorPtr);
        ConnectCallback callback = (ConnectCallback) callbackHelper.GetData(callbackDataPtr);

        callbackHelper.RunOnMainThread(callbackDataPtr, () =>
        {
            callback(error);
        });
    }

    [MonoPInvokeCallback(typeof(BridgeDisconnectedCallback))]
    private static void OnDisconnectedCallback(int disconnectedReason, IntPtr callbackDataPtr)
    {
        NimbleBridge_CallbackHelper callbackHelper = NimbleBridge_CallbackHelper.Get();

        DisconnectedCallback callback = (DisconnectedCallback) callbackHelper.GetData(callbackDataPtr);

        callbackHelper.RunOnMainThread(callbackDataPtr, () =>
        {
            // Casting an int to an enum never fails, so a reason code with no named member reaches
            // the callback unchanged.
            callback((NimbleBridge_MessagingService.DisconnectionReason)disconnectedReason);
        });
    }

    public void Connect(ConnectCallback callback)
    {
        NimbleBridge_CallbackHelper callbackHelper = NimbleBridge_CallbackHelper.Get();

        IntPtr callbackData = callbackHelper.MakeCallbackData(callback);

        // Created once on first use; Reconnect keeps its own field but points it at the same
        // trampoline.
        if (connectCallback == null) connectCallback = OnConnectCallback;
        NimbleBridge_MessagingConnectionService_connect(connectCallback, callbackData);
    }

    public void Disconnect()
    {
        NimbleBridge_MessagingConnectionService_disconnect();
    }

    public void Reconnect(ConnectCallback callback)
    {
        NimbleBridge_CallbackHelper callbackHelper = NimbleBridge_CallbackHelper.Get();

        IntPtr callbackData = callbackHelper.MakeCallbackData(callback);

        if (reconnectCallback == null) reconnectCallback = OnConnectCallback;
        NimbleBridge_MessagingConnectionService_reconnect(reconnectCallback, callbackData);
    }

    public DisconnectedListener AddDisconnectedListener(DisconnectedCallback callback)
    {
        NimbleBridge_CallbackHelper callbackHelper = NimbleBridge_CallbackHelper.Get();

        // A new handle is made per registration, so adding the same delegate twice gives two
        // separate native listeners.
        var callbackData = callbackHelper.MakeCallbackData(callback);

        if (disconnectedCallback == null) disconnectedCallback = OnDisconnectedCallback;
        var listener = NimbleBridge_MessagingConnectionService_addDisconnectedListener(disconnectedCallback, callbackData);

        return new DisconnectedListener(listener);
    }

    public void RemoveDisconnectedListener(DisconnectedListener listener)
    {
        NimbleBridge_MessagingConnectionService_removeDisconnectedListener(listener.listener);
    }

    /// <summary>
    /// Returns a fresh instance on every call; since all state is static, any two instances behave
    /// the same.
    /// </summary>
    public static NimbleBridge_MessagingConnectionService GetComponent()
    {
        return new NimbleBridge_MessagingConnectionService();
    }
}
