/*
 * Bridges C# calls to a native account library: each request method turns its managed callback
 * into an opaque pointer through NimbleBridge_CallbackHelper, then passes that pointer and the
 * static OnRequestCallback to a P/Invoke. When the native side answers, OnRequestCallback parses
 * the JSON text, wraps the error pointer, fetches the original delegate with the same pointer and
 * schedules it on the main thread. GetState and Logout return without a callback. The class keeps
 * no fields, so all shared state lives in the callback helper and the native library.
 */
using System;
using System.Runtime.InteropServices;

using SimpleJSON;
using AOT;

public class NimbleBridge_NexusDrateDorService
  {
    /// <summary>
    /// GetState casts the native integer straight to this enum, so the implicit values LOGGED_IN =
    /// 0 and LOGGED_OUT = 1 must stay in this order; any other native value gives an unnamed State
    /// without an exception.
    /// </summary>
    public enum State
      {
        LOGGED_IN,
        LOGGED_OUT
      }

	public delegate void RequestCallback (JSONNode data, NimbleBridge_Error error);
    
    /// <summary>
    /// Each call returns a fresh instance; since the class has no fields, any instance behaves the
    /// same, and the private constructor makes this the only way to get one.
    /// </summary>
    public static NimbleBridge_NexusDrateDorService GetComponent ()
      {
        return new NimbleBridge_NexusDrateDorService ();
      }

    public State GetState ()
      {
        return (State)NimbleBridge_NexusDrateDor_getState ();
      }

    public void LoginWithPasswordEmail (string email, string password, RequestCallback callback)
      {
        // The pointer stands for this delegate until OnRequestCallback looks it up with GetData,
        // so the same value must reach the native call unchanged.
        IntPtr cb = NimbleBridge_CallbackHelper.Get ().MakeCallbackData (callback);
        // OnRequestCallback is converted to a BridgeRequestCallback delegate; it is static and
        // marked MonoPInvokeCallback because IL2CPP can only call static methods back from native
        // code.
        NimbleBridge_NexusDrateDor_loginWithPasswordEmail (email, password, OnRequestCallback, cb);
      }

    public void LoginWithPasswordPhone (string phone, string regionCode, string password, RequestCallback callback)
      {
        IntPtr cb = NimbleBridge_CallbackHelper.Get ().MakeCallbackData (callback);
        NimbleBridge_NexusDrateDor_loginWithPasswordPhone (phone, regionCode, password, OnRequestCallback, cb);
      }

    public void LoginWithCodeEmail (string email, string code, RequestCallback callback)
      {
        IntPtr cb = NimbleBridge_CallbackHelper.Get ().MakeCallbackData (callback);
        NimbleBridge_NexusDrateDor_loginWithCodeEmail (email, code, OnRequestCallback, cb);
      }

    public void LoginWithCodePhone (string phone, string regionCode, string code, RequestCallback callback)
      {
        IntPtr cb = NimbleBridge_CallbackHelper.Get ().MakeCallbackData (callback);
        NimbleBridge_NexusDrateDor_loginWithCodePhone (phone, regionCode, code, OnRequestCallback, cb);
      }

    public void Logout ()
      {
        // No callback is passed, so the caller gets no result or error from signing out.
        NimbleBridge_NexusDrateDor_logout ();
      }

    public void RegisterEmail (string email, string dob, string languageCode, string countryCode, RequestCallback callback)
      {
        IntPtr cb = NimbleBridge_CallbackHelper.Get ().MakeCallbackData (callback);
        NimbleBridge_NexusDrateDor_registerEmail (email, dob, languageCode, countryCode, OnRequestCallback, cb);
      }

    public void RegisterPhone (string phone, string regionCode, string dob, string languageCode, string countryCode, RequestCallback callback)
      {
        IntPtr cb = NimbleBridge_CallbackHelper.Get ().MakeCallbackData (callback);
        NimbleBridge_NexusDrateDor_registerPhone (phone, regionCode, dob, languageCode, countryCode, OnRequestCallback, cb);
      }

    public void ResendRegistrationCodeEmail (string email, RequestCallback callback)
      {
        IntPtr cb = NimbleBridge_CallbackHelper.Get ().MakeCallbackData (callback);
        NimbleBridge_NexusDrateDor_resendRegistrationCodeEmail (email, OnRequestCallback, cb);
      }

    public void ResendRegistrationCodePhone (string phone, string regionCode, RequestCallback callback)
      {
        IntPtr cb = NimbleBridge_CallbackHelper.Get ().MakeCallbackData (callback);
        NimbleBridge_NexusDrateDor_resendRegistrationCodePhone (phone, regionCode, OnRequestCallback, cb);
      }

    //
    // Private
    //

    private NimbleBridge_NexusDrateDorService ()
      {
      }

    //
    // Callback Handlers
    //
    [MonoPInvokeCallback(typeof(BridgeRequestCallback))]
    private static void OnRequestCallback (string data, IntPtr errorPtr, IntPtr callbackDataPtr)
      {
        // Parsing, error wrapping and the delegate lookup run on whatever thread the native
        // library calls back on; only the game's RequestCallback is deferred to the main thread.
        NimbleBridge_CallbackHelper callbackHelper = NimbleBridge_CallbackHelper.Get ();
        JSONNode json = JSON.Parse (data);
        NimbleBridge_Error error = new NimbleBridge_Error (errorPtr);
        RequestCallback callback = (RequestCallback)callbackHelper.GetData (callbackDataPtr);
        // The lambda uses only the captured json, error and callback locals, so it reads nothing
        // from the native arguments after this method has returned.
        callbackHelper.RunOnMainThread (callbackDataPtr, () =>
        {
            callback (json, error);
        });
      }

    /// <summary>
    /// Cdecl must match how the native library calls the function pointer; the MonoPInvokeCallback
    /// attribute above names this type so IL2CPP can generate the matching wrapper.
    /// </summary>
    [UnmanagedFunctionPointer (CallingConvention.Cdecl)]
    private delegate void BridgeRequestCallback (string data, IntPtr errorPtr, IntPtr callbackDataPtr);

    //
    // P/Invokes
    //
    
    [DllImport ("NimbleCInterfaceNexus2")] private static extern int NimbleBridge_NexusDrateDor_getState ();
    [DllImport ("NimbleCInterfaceNexus2")] private static extern void NimbleBridge_NexusDrateDor_loginWithPasswordEmail (string email, string password, BridgeRequestCallback callback, IntPtr callbackData);
    [DllImport ("NimbleCInterfaceNexus2")] private static extern void NimbleBridge_NexusDrateDor_loginWithPasswordPhone (string phone, string regionCode, string password, BridgeRequestCallback callback, IntPtr callbackData);
    [DllImport ("NimbleCInterfaceNexus2")] private static extern void NimbleBridge_NexusDrateDor_loginWithCodeEmail (string email, string code, BridgeRequestCallback callback, IntPtr callbackData);
    [DllImport ("NimbleCInterfaceNexus2")] private static extern void NimbleBridge_NexusDrateDor_loginWithCodePhone (string phone, string regionCode, string code, BridgeRequestCallback callback, IntPtr callbackData);
    [DllImport ("NimbleCInterfaceNexus2")] private static extern void NimbleBridge_NexusDrateDor_logout ();
    [DllImport ("NimbleCInterfaceNexus2")] private static extern void NimbleBridge_NexusDrateDor_registerEmail (string email, string dob, string languageCode, string countryCode, BridgeRequestCallback callback, IntPtr callbackData);
    [DllImport ("NimbleCInterfaceNexus2")] private static extern void NimbleBridge_NexusDrateDor_registerPhone (string phone, string regionCode, string dob, string languageCode, string countryCode, BridgeRequestCallback callback, IntPtr callbackData);
    [DllImport ("NimbleCInterfaceNexus2")] private static extern void NimbleBridge_NexusDrateDor_resendRegistrationCodeEmail (string email, BridgeRequestCallback callback, IntPtr callbackData);
    [DllImport ("NimbleCInterfaceNexus2")] private static extern void NimbleBridge_NexusDrateDor_resendRegistrationCodePhone (string phone, string regionCode, BridgeRequestCallback callback, IntPtr callbackData);
  }
