/// <summary>
/// Wraps the native friends notification service in managed calls: Connect, Disconnect, Attach and
/// Detach go straight to the native library. The add-listener methods first register a managed
/// callback with NimbleBridge_CallbackHelper, then give native a shared static bridge delegate plus
/// the callback-data pointer. When native fires, the matching static On...Callback finds the
/// managed callback by that pointer, turns the raw arguments into managed types and queues the call
/// through RunOnMainThread. Native listener handles are wrapped so they can be removed later.
/// Instances carry no fields, so all state lives in static fields or native code.
/// </summary>
public class NimbleBridge_FriendsNotificationService
{
	public class NotificationListener
	{
		internal NotificationListener(System.IntPtr listener)
		{
			this.listener = listener;
		}

		/// <summary>
		/// Native handle returned by the add call; it is reset to IntPtr.Zero after removal so that
		/// a second Remove call does nothing.
		/// </summary>
		internal System.IntPtr listener;
	}

	/// <summary>
	/// Cdecl signatures that the native library calls back through, so parameter types and order
	/// must match the native side.
	/// </summary>
	[System.Runtime.InteropServices.UnmanagedFunctionPointerAttribute(System.Runtime.InteropServices.CallingConvention.Cdecl)]
	private delegate void BridgeConnectCallback(System.IntPtr errorPtr, System.IntPtr callbackDataPtr);

	public delegate void ConnectCallback(NimbleBridge_Error error);

	[System.Runtime.InteropServices.UnmanagedFunctionPointerAttribute(System.Runtime.InteropServices.CallingConvention.Cdecl)]
	private delegate void BridgeNotificationCallback(NativeNotification nativeNotification, System.IntPtr callbackDataPtr);

	public delegate void NotificationCallback(FriendsNotification notification);

	[System.Runtime.InteropServices.UnmanagedFunctionPointerAttribute(System.Runtime.InteropServices.CallingConvention.Cdecl)]
	private delegate void BridgeDisconnectedCallback(int disconnectedReason, System.IntPtr callbackDataPtr);

	public delegate void DisconnectedCallback(NimbleBridge_MessagingService.DisconnectionReason disconnectionReason);

	public enum NotificationType
	{
		FRIEND_INVITE = 0,

		ACCEPT_FRIEND_INVITE = 1,

		REJECT_FRIEND_INVITE = 2,

		REMOVE_FRIEND = 3,

		UNDEFINED = 4
	}

	/// <summary>
	/// Layout native passes by value to the notification callback; its field order and types must
	/// match the native struct, which is why type stays a raw int here and is cast in
	/// OnNotificationCallback.
	/// </summary>
	private struct NativeNotification
	{
		public string fromPersonaId;
		public string fromDisplayName;
		public int type;
	}

	/// <summary>
	/// Managed copy handed to user callbacks, with type converted to the NotificationType enum.
	/// </summary>
	public struct FriendsNotification
	{
		public string fromPersonaId;
		public string fromDisplayName;
		public NotificationType type;
	}

	public class DisconnectedListener
	{
		internal DisconnectedListener(System.IntPtr listener)
		{
			this.listener = listener;
		}

		internal System.IntPtr listener;
	}

	/// <summary>
	/// Kept in static fields so the delegate handed to native stays reachable and is not garbage
	/// collected while native may still call it; each is set lazily on first use and shared by all
	/// instances and registrations.
	/// </summary>
	private static BridgeConnectCallback bridgeConnectCallback;

	private static BridgeNotificationCallback bridgeNotificationCallback;

	private static BridgeDisconnectedCallback bridgeDisconnectedCallback;


	[System.Runtime.InteropServices.DllImport("NimbleCInterfaceFriends2", EntryPoint = "NimbleBridge_FriendsNotificationService_connect")]
	private static extern void NimbleBridge_FriendsNotificationService_connect(BridgeConnectCallback callback, System.IntPtr callbackData);		

	[System.Runtime.InteropServices.DllImport("NimbleCInterfaceFriends2", EntryPoint = "NimbleBridge_FriendsNotificationService_disconnect")]
	private static extern void NimbleBridge_FriendsNotificationService_disconnect();		

	[System.Runtime.InteropServices.DllImport("NimbleCInterfaceFriends2", EntryPoint = "NimbleBridge_FriendsNotificationService_attach")]
	private static extern void NimbleBridge_FriendsNotificationService_attach();		

	[System.Runtime.InteropServices.DllImport("NimbleCInterfaceFriends2", EntryPoint = "NimbleBridge_FriendsNotificationService_detach")]
	private static extern void NimbleBridge_FriendsNotificationService_detach();		

	[System.Runtime.InteropServices.DllImport("NimbleCInterfaceFriends2", EntryPoint = "NimbleBridge_FriendsNotificationService_addFriendsNotificationListener")]
	private static extern System.IntPtr NimbleBridge_FriendsNotificationService_addFriendsNotificationListener(BridgeNotificationCallback callback, System.IntPtr callbackData);		

	[System.Runtime.InteropServices.DllImport("NimbleCInterfaceFriends2", EntryPoint = "NimbleBridge_FriendsNotificationService_removeFriendsNotificationListener")]
	private static extern void NimbleBridge_FriendsNotificationService_removeFriendsNotificationListener(System.IntPtr listener);		

	[System.Runtime.InteropServices.DllImport("NimbleCInterfaceFriends2", EntryPoint = "NimbleBridge_FriendsNotificationService_addFriendsDisconnectedListener")]
	private static extern System.IntPtr NimbleBridge_FriendsNotificationService_addFriendsDisconnectedListener(BridgeDisconnectedCallback callback, System.IntPtr callbackData);		

	[System.Runtime.InteropServices.DllImport("NimbleCInterfaceFriends2", EntryPoint = "NimbleBridge_FriendsNotificationService_removeFriendsDisconnectedListener")]
	private static extern void NimbleBridge_FriendsNotificationService_removeFriendsDisconnectedListener(System.IntPtr listener);



	/// <summary>
	/// Runs on whichever thread native calls from: the managed callback is looked up here from
	/// callbackDataPtr but only invoked later on the main thread. MonoPInvokeCallback marks this
	/// static method as callable from native code under AOT.
	/// </summary>
	[AOT.MonoPInvokeCallback(typeof(BridgeConnectCallback))]
	private static void OnConnectCallback(System.IntPtr errorPtr, System.IntPtr callbackDataPtr)
	{
		NimbleBridge_CallbackHelper helper = NimbleBridge_CallbackHelper.Get();
		NimbleBridge_Error error = new NimbleBridge_Error(errorPtr);
		ConnectCallback callback = (ConnectCallback) helper.GetData(callbackDataPtr);
		helper.RunOnMainThread(callbackDataPtr, () => { callback(error); } );
	}

	[AOT.MonoPInvokeCallback(typeof(BridgeNotificationCallback))]
	private static void OnNotificationCallback(NativeNotification nativeNotification, System.IntPtr callbackDataPtr)
	{
		NimbleBridge_CallbackHelper helper = NimbleBridge_CallbackHelper.Get();
		FriendsNotification notification = new FriendsNotification();
		notification.fromPersonaId = nativeNotification.fromPersonaId;
		notification.fromDisplayName = nativeNotification.fromDisplayName;
		// Plain cast with no range check, so a native value outside 0 to 4 becomes an unnamed enum
		// value, for example 7 stays (NotificationType)7.
		notification.type = (NotificationType) nativeNotification.type;
		NotificationCallback callback = (NotificationCallback) helper.GetData(callbackDataPtr);
		helper.RunOnMainThread(callbackDataPtr, () => { callback(notification); });
	}

	[AOT.MonoPInvokeCallback(typeof(BridgeDisconnectedCallback))]
	private static void OnDisconnectedCallback(int disconnectedReason, System.IntPtr callbackDataPtr)
	{
		NimbleBridge_CallbackHelper helper = NimbleBridge_CallbackHelper.Get();
		DisconnectedCallback callback = (DisconnectedCallback) helper.GetData(callbackDataPtr);
		// The raw int is cast unchecked to the messaging service's DisconnectionReason enum, so
		// both services share one set of reason values.
		helper.RunOnMainThread(callbackDataPtr, () => { callback((NimbleBridge_MessagingService.DisconnectionReason) disconnectedReason); } );
	}

	/// <summary>
	/// Private so callers go through GetComponent.
	/// </summary>
	private NimbleBridge_FriendsNotificationService()
	{
	}

	public void Connect(ConnectCallback callback)
	{
		// Native hands this pointer back to OnConnectCallback, which is how the reply finds this
		// particular managed callback.
		System.IntPtr callbackDataPtr = NimbleBridge_CallbackHelper.Get().MakeCallbackData(callback);
		// Set before the native call, since native may invoke the bridge delegate during or after
		// connect.
		if (bridgeConnectCallback == null) bridgeConnectCallback = OnConnectCallback;
		NimbleBridge_FriendsNotificationService_connect(bridgeConnectCallback, callbackDataPtr);
	}

	public void Disconnect()
	{
		NimbleBridge_FriendsNotificationService_disconnect();
	}

	public void Attach()
	{
		NimbleBridge_FriendsNotificationService_attach();
	}

	public void Detach()
	{
		NimbleBridge_FriendsNotificationService_detach();
	}

	public NotificationListener AddFriendsNotificationListener(NotificationCallback callback)
	{
		// The returned NotificationListener holds native's handle and is the only way to remove
		// this callback later.
		System.IntPtr callbackDataPtr = NimbleBridge_CallbackHelper.Get().MakeCallbackData(callback);
		if (bridgeNotificationCallback == null) bridgeNotificationCallback = OnNotificationCallback;
		return new NotificationListener(NimbleBridge_FriendsNotificationService_addFriendsNotificationListener(bridgeNotificationCallback, callbackDataPtr));
	}

	public void RemoveFriendsNotificationListener(NotificationListener listener)
	{
		// Zero means already removed or never issued by native, so repeated calls are no-ops; a
		// null listener throws here.
		if (listener.listener != System.IntPtr.Zero)
		{
			NimbleBridge_FriendsNotificationService_removeFriendsNotificationListener(listener.listener);
			listener.listener = System.IntPtr.Zero;
		}
	}

	public DisconnectedListener AddFriendsDisconnectedListener(DisconnectedCallback callback)
	{
		System.IntPtr callbackDataPtr = NimbleBridge_CallbackHelper.Get().MakeCallbackData(callback);
		if (bridgeDisconnectedCallback == null) bridgeDisconnectedCallback = OnDisconnectedCallback;
		return new DisconnectedListener(NimbleBridge_FriendsNotificationService_addFriendsDisconnectedListener(bridgeDisconnectedCallback, callbackDataPtr));
	}

	public void RemoveFriendsDisconnectedListener(DisconnectedListener listener)
	{
		// Same guard as notification removal: zero skips the native call, and clearing afterwards
		// stops a double removal.
		if (listener.listener != System.IntPtr.Zero)
		{
			NimbleBridge_FriendsNotificationService_removeFriendsDisconnectedListener(listener.listener);
			listener.listener = System.IntPtr.Zero;
		}
	}

	/// <summary>
	/// Returns a new instance on each call; because instances hold no fields, every instance drives
	/// the same static delegates and native service.
	/// </summary>
	public static NimbleBridge_FriendsNotificationService GetComponent()
	{
		return new NimbleBridge_FriendsNotificationService();
	}
}
