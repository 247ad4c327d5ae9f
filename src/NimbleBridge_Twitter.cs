/*
 * Wraps the native Twitter login library for managed code; every method forwards directly to an
 * exported C function, and instances hold no fields, so GetComponent can hand out a fresh object
 * each time. Login is asynchronous. The caller's delegate is registered with the shared callback
 * helper, only the resulting handle crosses into native code, and OnRequest maps that handle back
 * to the delegate and runs it on the main thread with the wrapped error. After login, the access
 * token and token secret are read back through separate calls.
 */
using System.Runtime.InteropServices;
using AOT;
using System;
public class NimbleBridge_Twitter {
    public enum State { 
        UNINITIALIZED, 
        LOGGED_IN, 
        LOGGED_OUT
    };
    
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void BridgeRequestCallback(IntPtr error, IntPtr callbackDataPtr);
    public delegate void RequestCallback(NimbleBridge_Error error);
    
    // Twitter
    [DllImport("NimbleCInterfaceTwitter")]
    private static extern int NimbleBridge_Twitter_getState();
    
    [DllImport("NimbleCInterfaceTwitter")]
    private static extern NimbleBridge_Error NimbleBridge_Twitter_initialize(string apiKey, string apiSecret, string redirectUrl);
     
    [DllImport("NimbleCInterfaceTwitter")]
    private static extern void NimbleBridge_Twitter_login(BridgeRequestCallback callback, IntPtr callbackData);
        
    [DllImport("NimbleCInterfaceTwitter")]
    private static extern void NimbleBridge_Twitter_logout();
        
    [DllImport("NimbleCInterfaceTwitter")]
    private static extern string NimbleBridge_Twitter_getAccessToken();
    
    [DllImport("NimbleCInterfaceTwitter")]
    private static extern string NimbleBridge_Twitter_getAccessTokenSecret();
    
    private NimbleBridge_Twitter() { }    
    
    public static NimbleBridge_Twitter GetComponent() {
        return new NimbleBridge_Twitter();
    }
    
    /// <summary>
    /// Must be static and marked for AOT so native code can call it; the helper resolves which
    /// caller's delegate this reply belongs to.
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
    
    /// <summary>
    /// The cast maps 0 to UNINITIALIZED, 1 to LOGGED_IN and 2 to LOGGED_OUT; any other integer
    /// becomes an unnamed State value rather than an error.
    /// </summary>
    public State GetState() {
        return (State) NimbleBridge_Twitter_getState();
    }

    public NimbleBridge_Error Initialize(string apiKey, string apiSecret, string redirectUrl) {
        return NimbleBridge_Twitter_initialize(apiKey, apiSecret, redirectUrl);
    }
    
    public void Login(RequestCallback callback) {
        IntPtr callbackData = NimbleBridge_CallbackHelper.Get().MakeCallbackData(callback);
        NimbleBridge_Twitter_login(OnRequest, callbackData);
    }
    
    public void Logout() {
        NimbleBridge_Twitter_logout();
    }

    public string GetAccessToken() {
        return NimbleBridge_Twitter_getAccessToken();
    }
    
    public string GetAccessTokenSecret() {
        return NimbleBridge_Twitter_getAccessTokenSecret();
    }
};
