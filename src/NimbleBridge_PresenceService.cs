/*
 * Exposes the native presence service to C#. Each Add…Listener method and Connect registers the
 * managed delegate with NimbleBridge_CallbackHelper to obtain a data pointer, hands native code a
 * static bridge method plus that pointer, and, for listeners, wraps the returned native handle in
 * a small token class. When native code fires, the matching static On… method uses the pointer to
 * look up the delegate, converts native arguments into managed ones, and queues the call through
 * the helper's RunOnMainThread. Remove methods release the native listener and zero its handle,
 * while UpdateStatus, Subscribe and Unsubscribe return a NimbleBridge_Error built from the native
 * result pointer.
 */
using AOT;
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;

public class NimbleBridge_PresenceService
{

  // Interface delegates

  [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
  private delegate void BridgePresenceStatusCallback(NativePresenceUpdate presenceUpdate, IntPtr callbackDataPtr);

  /// <summary>
  /// Native error events carry an error pointer plus a string; the pointer is wrapped in
  /// NimbleBridge_Error before the user callback sees it.
  /// </summary>
  [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
  private delegate void BridgePresenceErrorCallback(IntPtr errorPtr, string data, IntPtr callbackDataPtr);

  /// <summary>
  /// The reason arrives as a raw int and is converted to
  /// NimbleBridge_MessagingService.DisconnectionReason only in OnPresenceDisconnectedCallback.
  /// </summary>
  [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
  private delegate void BridgePresenceDisconnectedCallback(int disconnectionReason, IntPtr callbackDataPtr);

  /// <summary>
  /// Signature of the completion callback for connect, which reports only an error pointer.
  /// </summary>
  [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
  private delegate void BridgePresenceCallback(IntPtr errorPtr, IntPtr callbackDataPtr);


  // Interface function imports

  [DllImport("NimbleCInterfaceMessaging")]
  private static extern IntPtr NimbleBridge_PresenceService_addPresenceUpdatedListener(BridgePresenceStatusCallback callback, IntPtr callbackData);

  /// <summary>
  /// Takes the handle that the matching add function returned, as kept in
  /// PresenceUpdatedListener.listener.
  /// </summary>
  [DllImport("NimbleCInterfaceMessaging")]
  private static extern void NimbleBridge_PresenceService_removePresenceUpdatedListener(IntPtr listener);

  [DllImport("NimbleCInterfaceMessaging")]
  private static extern IntPtr NimbleBridge_PresenceService_addPresenceErrorListener(BridgePresenceErrorCallback callback, IntPtr callbackData);

  [DllImport("NimbleCInterfaceMessaging")]
  private static extern void NimbleBridge_PresenceService_removePresenceErrorListener(IntPtr listener);

  [DllImport("NimbleCInterfaceMessaging")]
  private static extern IntPtr NimbleBridge_PresenceService_addPresenceDisconnectedListener(BridgePresenceDisconnectedCallback callback, IntPtr callbackData);

  [DllImport("NimbleCInterfaceMessaging")]
  private static extern void NimbleBridge_PresenceService_removePresenceDisconnectedListener(IntPtr listener);

  /// <summary>
  /// Returns nothing; the outcome of connecting is reported later through the callback.
  /// </summary>
  [DllImport("NimbleCInterfaceMessaging")]
  private static extern void NimbleBridge_PresenceService_connect(BridgePresenceCallback callback, IntPtr callbackData);

  [DllImport("NimbleCInterfaceMessaging")]
  private static extern void NimbleBridge_PresenceService_disconnect();

  [DllImport("NimbleCInterfaceMessaging")]
  private static extern void NimbleBridge_PresenceService_attach();

  [DllImport("NimbleCInterfaceMessaging")]
  private static extern void NimbleBridge_PresenceService_detach();

  /// <summary>
  /// The returned pointer is the native error result, which UpdateStatus wraps.
  /// </summary>
  [DllImport("NimbleCInterfaceMessaging")]
  private static extern IntPtr NimbleBridge_PresenceService_updateStatus(string status);

  /// <summary>
  /// Receives the pointer built by MarshalUtility.ConvertArrayToPtr from the managed list.
  /// </summary>
  [DllImport("NimbleCInterfaceMessaging")]
  private static extern IntPtr NimbleBridge_PresenceService_subscribe(IntPtr personaIds);

  [DllImport("NimbleCInterfaceMessaging")]
  private static extern IntPtr NimbleBridge_PresenceService_unsubscribe(IntPtr personaIds);


  /// <summary>
  /// Private, so instances come only from GetComponent.
  /// </summary>
  private NimbleBridge_PresenceService() {}

  /// <summary>
  /// Token holding the native listener handle; the field and constructor are internal, so only this
  /// assembly can create or clear it.
  /// </summary>
  public class PresenceUpdatedListener
  {
    internal IntPtr listener;
    internal PresenceUpdatedListener(IntPtr listener)
    {
      this.listener = listener;
    }
  }

  public class PresenceErrorListener
  {
    internal IntPtr listener;
    internal PresenceErrorListener(IntPtr listener)
    {
      this.listener = listener;
    }
  }

  public class PresenceDisconnectedListener
  {
    internal IntPtr listener;
    internal PresenceDisconnectedListener(IntPtr listener)
    {
      this.listener = listener;
    }
  }
    // Static functions
  public static NimbleBridge_PresenceService GetComponent()
  {
    // Returns a new object on each call; the class has no instance fields and every import is
    // static, so all instances drive the same native service.
    return new NimbleBridge_PresenceService();
  }
    // Interface functions
  public PresenceUpdatedListener AddPresenceUpdatedListener(PresenceStatusCallback callback)
  {
    // The helper turns the delegate into a pointer-sized key that native code hands back on every
    // event, letting the static bridge method find this delegate.
    IntPtr callbackDataPtr = NimbleBridge_CallbackHelper.Get().MakeCallbackData(callback);
    // A static method is passed because AOT platforms need static reverse-P/Invoke callbacks
    // marked MonoPInvokeCallback; per-listener context travels only in callbackDataPtr.
    return new PresenceUpdatedListener(NimbleBridge_PresenceService_addPresenceUpdatedListener(OnPresenceStatusCallback, callbackDataPtr));
  }

  public void RemovePresenceUpdatedListener(PresenceUpdatedListener listener)
  {
    // A zero handle marks a listener already removed, so calling Remove twice makes only one
    // native call.
    if (listener.listener != IntPtr.Zero)
    {
      NimbleBridge_PresenceService_removePresenceUpdatedListener(listener.listener);
      // Clearing the handle after native removal keeps a released handle from being passed to
      // native code again.
      listener.listener = IntPtr.Zero;
    }
  }

  public PresenceErrorListener AddPresenceerrorListener(PresenceErrorCallback callback)
  {
    IntPtr callbackDataPtr = NimbleBridge_CallbackHelper.Get().MakeCallbackData(callback);
    // Same registration path as the updated listener, with OnPresenceErrorCallback as the native
    // entry point.
    return new PresenceErrorListener(NimbleBridge_PresenceService_addPresenceErrorListener(OnPresenceErrorCallback, callbackDataPtr));
  }

  public void RemovePresenceErrorListener(PresenceErrorListener listener)
  {
    if (listener.listener != IntPtr.Zero)
    {
      NimbleBridge_PresenceService_removePresenceErrorListener(listener.listener);
      listener.listener = IntPtr.Zero;
    }
  }

  public PresenceDisconnectedListener AddPresenceDisconnectedListener(PresenceDisconnectedCallback callback)
  {
    IntPtr callbackDataPtr = NimbleBridge_CallbackHelper.Get().MakeCallbackData(callback);
    // Same registration path, with OnPresenceDisconnectedCallback receiving the raw reason code.
    return new PresenceDisconnectedListener(NimbleBridge_PresenceService_addPresenceDisconnectedListener(OnPresenceDisconnectedCallback, callbackDataPtr));
  }

  public void RemovePresenceDisconnectedListener(PresenceDisconnectedListener listener)
  {
    if (listener.listener != IntPtr.Zero)
    {
      NimbleBridge_PresenceService_removePresenceDisconnectedListener(listener.listener);
      listener.listener = IntPtr.Zero;
    }
  }

  public void Connect(PresenceCallback callback)
  {
    IntPtr callbackDataPtr = NimbleBridge_CallbackHelper.Get().MakeCallbackData(callback);
    // No result is returned here; success or failure reaches the caller's delegate through
    // OnPresenceCallback on the main thread.
    NimbleBridge_PresenceService_connect(OnPresenceCallback, callbackDataPtr);
  }

  public void Disconnect()
  {
    NimbleBridge_PresenceService_disconnect();
  }

  public void Attach()
  {
    NimbleBridge_PresenceService_attach();
  }

  public void Detach()
  {
    NimbleBridge_PresenceService_detach();
  }

  public NimbleBridge_Error UpdateStatus(string status)
  {
    IntPtr errorPtr = NimbleBridge_PresenceService_updateStatus(status);
    // A wrapper is created for every call, even for a zero pointer, so callers always get a
    // non-null object and must inspect it for the error state.
    return new NimbleBridge_Error(errorPtr);
  }

  public NimbleBridge_Error Subscribe(List<string> personaIds)
  {
    // Marshal array
    IntPtr personaIds_Ptr = MarshalUtility.ConvertArrayToPtr(personaIds);
    // The list becomes a native array pointer before the call; the returned pointer is the native
    // error result.
    IntPtr errorPtr = NimbleBridge_PresenceService_subscribe(personaIds_Ptr);
    return new NimbleBridge_Error(errorPtr);
  }

  public NimbleBridge_Error Unsubscribe(List<string> personaIds)
  {
    // Marshal array
    IntPtr personaIds_Ptr = MarshalUtility.ConvertArrayToPtr(personaIds);
    // Same flow as Subscribe, calling the native unsubscribe function instead.
    IntPtr errorPtr = NimbleBridge_PresenceService_unsubscribe(personaIds_Ptr);
    return new NimbleBridge_Error(errorPtr);
  }

  // Native to C# callback signatures

  public delegate void PresenceStatusCallback(PresenceStatusUpdate statusUpdate);
  public delegate void PresenceErrorCallback(NimbleBridge_Error error, string data);
  public delegate void PresenceDisconnectedCallback(NimbleBridge_MessagingService.DisconnectionReason disconnectionReason);
  public delegate void PresenceCallback(NimbleBridge_Error error);

  // Private nested type structs

  private struct NativePresenceUpdate
  {
    /// <summary>
    /// Field order and types must match the native struct, since it is marshalled by value into
    /// BridgePresenceStatusCallback and C# structs default to sequential layout.
    /// </summary>
    public string personaId;
    public string status;
    public Int64 timestamp;
  }

  // Dedicated type structs

  public struct PresenceStatusUpdate
  {
    /// <summary>
    /// Public mirror of the native struct, so callers never handle the marshalling type.
    /// </summary>
    public string personaId;
    public string status;
    public Int64 timestamp;
  }

  /// <summary>
  /// Runs on whichever thread native code uses, copying the update into managed fields before
  /// dispatching to the main thread.
  /// </summary>
  [AOT.MonoPInvokeCallback(typeof(BridgePresenceStatusCallback))]
  private static void OnPresenceStatusCallback(NativePresenceUpdate presenceUpdate, IntPtr callbackDataPtr)
  {
    NimbleBridge_CallbackHelper callbackHelper = NimbleBridge_CallbackHelper.Get();
    PresenceStatusUpdate statusUpdate = new PresenceStatusUpdate();
    statusUpdate.personaId = presenceUpdate.personaId;
    statusUpdate.status = presenceUpdate.status;
    statusUpdate.timestamp = presenceUpdate.timestamp;
    // The cast throws InvalidCastException if the pointer was registered for a different delegate
    // type.
    PresenceStatusCallback callback = (PresenceStatusCallback)callbackHelper.GetData(callbackDataPtr);
    // The user callback is deferred to the main thread instead of being invoked on the native
    // calling thread; the closure captures only managed values.
    callbackHelper.RunOnMainThread(callbackDataPtr, () =>
    {
      callback(statusUpdate);
    });
  }

  [AOT.MonoPInvokeCallback(typeof(BridgePresenceErrorCallback))]
  private static void OnPresenceErrorCallback(IntPtr errorPtr, string data, IntPtr callbackDataPtr)
  {
    NimbleBridge_CallbackHelper callbackHelper = NimbleBridge_CallbackHelper.Get();
    // The error is wrapped before dispatch, so the queued closure captures the wrapper and the
    // data string, not the raw pointer.
    NimbleBridge_Error error = new NimbleBridge_Error(errorPtr);
    PresenceErrorCallback callback = (PresenceErrorCallback)callbackHelper.GetData(callbackDataPtr);
    callbackHelper.RunOnMainThread(callbackDataPtr, () =>
    {
      callback(error, data);
    });
  }

  [AOT.MonoPInvokeCallback(typeof(BridgePresenceDisconnectedCallback))]
  private static void OnPresenceDisconnectedCallback(int disconnectionReason, IntPtr callbackDataPtr)
  {
    NimbleBridge_CallbackHelper callbackHelper = NimbleBridge_CallbackHelper.Get();
    PresenceDisconnectedCallback callback = (PresenceDisconnectedCallback)callbackHelper.GetData(callbackDataPtr);
    callbackHelper.RunOnMainThread(callbackDataPtr, () =>
    {
      // The cast happens inside the queued closure; an int with no matching member becomes an
      // unnamed enum value.
      callback((NimbleBridge_MessagingService.DisconnectionReason)disconnectionReason);
    });
  }

  /// <summary>
  /// Completion handler for Connect, delivering only the wrapped error to the caller's delegate.
  /// </summary>
  [AOT.MonoPInvokeCallback(typeof(BridgePresenceCallback))]
  private static void OnPresenceCallback(IntPtr errorPtr, IntPtr callbackDataPtr)
  {
    NimbleBridge_CallbackHelper callbackHelper = NimbleBridge_CallbackHelper.Get();
    NimbleBridge_Error error = new NimbleBridge_Error(errorPtr);
    PresenceCallback callback = (PresenceCallback)callbackHelper.GetData(callbackDataPtr);
    callbackHelper.RunOnMainThread(callbackDataPtr, () =>
    {
      callback(error);
    });
  }
}
