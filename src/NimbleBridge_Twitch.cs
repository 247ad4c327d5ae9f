/*
 * Wraps the native Twitch login library for managed code; each method forwards straight to an
 * exported C function, and the wrapper keeps no state of its own. Login is the only asynchronous
 * call. It stores the managed callback with the shared callback helper and hands the native side
 * an opaque handle. The static OnRequest later receives that handle back, turns the error pointer
 * into a NimbleBridge_Error and runs the caller's callback on the main thread. GetState maps the
 * native integer onto State by declaration order.
 */
using System.Runtime.InteropServices;
using AOT;
using System;

public class NimbleBridge_Twitch {
    public enum State { 
        UNINITIALIZED, 
        LOGGED_IN, 
        LOGGED_OUT
    };
    
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void BridgeRequestCallback(IntPtr error, IntPtr callbackDataPtr);
    public delegate void RequestCallback(NimbleBridge_Error error);
    
    // Twitch
    [DllImport("NimbleCInterfaceTwitch")]
    private static extern int NimbleBridge_Twitch_getState();
    
    [DllImport("NimbleCInterfaceTwitch")]
    private static extern NimbleBridge_Error NimbleBridge_Twitch_initialize(string apiKey, string apiSecret, string redirectUrl);
    
    [DllImport("NimbleCInterfaceTwitch")]
    private static extern void NimbleBridge_Twitch_login(BridgeRequestCallback callback, IntPtr callbackData);
    
    [DllImport("NimbleCInterfaceTwitch")]
    private static extern void NimbleBridge_Twitch_logout();
    
    [DllImport("NimbleCInterfaceTwitch")]
    private static extern string NimbleBridge_Twitch_getAccessToken();
    
    private NimbleBridge_Twitch() { }    
    
    public static NimbleBridge_Twitch GetComponent() {
        return new NimbleBridge_Twitch();
    }
    
    /// <summary>
    /// On AOT builds native code can only call a static method marked MonoPInvokeCallback, so the
    /// per-call delegate travels as the handle and is looked up here.
    /// </summary>
    [MonoPInvokeCallback(typeof(BridgeRequestCallback))]
    private static void OnRequest(IntPtr errorPtr, IntPtr callbackDataPtr) {
        NimbleBridge_CallbackHelper helper = NimbleBridge_CallbackHelper.Get();
        NimbleBridge_Error error = new NimbleBridge_Error(errorPtr);
        RequestCallback callback = (RequestCallback) helper.GetData(callbackDataPtr);
        helper.RunOnMainThread(callbackDataPtr, () => {
            callback(error);
        });
    }
    
    public State GetState() {
        return (State) NimbleBridge_Twitch_getState();
    }

    public NimbleBridge_Error Initialize(string apiKey, string apiSecret, string redirectUrl) {
        return NimbleBridge_Twitch_initialize(apiKey, apiSecret, redirectUrl);
    }
    
    public void Login(RequestCallback callback) {
        IntPtr callbackData = NimbleBridge_CallbackHelper.Get().MakeCallbackData(callback);
        NimbleBridge_Twitch_login(OnRequest, callbackData);
    }
    
    public void Logout() {
        NimbleBridge_Twitch_logout();
    }

    public string GetAccessToken() {
        return NimbleBridge_Twitch_getAccessToken();
    }
};
