/*
 * Wraps a native identity authenticator handle and exposes its C entry points as managed calls.
 * The getters call straight into the native library and return its result. The asynchronous
 * requests register the caller's delegate with the callback helper, then pass the returned token
 * and a static trampoline to native code. Later, native code calls the trampoline, which recovers
 * the delegate from the token, wraps the native authenticator and error pointers in managed
 * objects, and queues the delegate to run on the main thread. The native object is released
 * through the SafeHandle when the wrapper is disposed or finalized.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using SimpleJSON;
using AOT;

public class NimbleBridge_Authenticator : SafeHandle
{
    /// <summary>
    /// Native state codes map one-to-one onto these values. GetState casts the raw integer, so a
    /// code outside 0–4 arrives as an unnamed State value rather than an exception: for example, 7
    /// yields (State)7.
    /// </summary>
    public enum State
    {
        NIMBLE_IDENTITY_AUTHENTICATION_UNAVAILABLE = 0,
        NIMBLE_IDENTITY_AUTHENTICATION_NONE = 1,
        NIMBLE_IDENTITY_AUTHENTICATION_GOING = 2,
        NIMBLE_IDENTITY_AUTHENTICATION_SUCCESS = 3,
        NIMBLE_IDENTITY_AUTHENTICATION_OFFLINE = 4
    };

    /// <summary>
    /// Invoked on the main thread for login, logout, the refreshes and authenticator switches. The
    /// error argument is always a newly constructed NimbleBridge_Error, even when native code
    /// passed a zero pointer, so callers must inspect it rather than test it for null.
    /// </summary>
    public delegate void Callback(NimbleBridge_Authenticator authenticator, NimbleBridge_Error error);

    /// <summary>
    /// Takes a raw pointer rather than the wrapper because it is called from ReleaseHandle, while
    /// the handle itself is being released.
    /// </summary>
    [DllImport("NimbleCInterface", EntryPoint = "NimbleBridge_IdentityAuthenticator_dispose")]
    private static extern void NimbleBridge_IdentityAuthenticator_dispose(IntPtr wrapper);

    /// <summary>
    /// Externs that take the wrapper itself let the interop marshaller pass its handle and keep the
    /// SafeHandle referenced for the length of the native call.
    /// </summary>
    [DllImport("NimbleCInterface", EntryPoint = "NimbleBridge_IdentityAuthenticator_getAuthenticatorId")]
    private static extern string NimbleBridge_IdentityAuthenticator_getAuthenticatorId(NimbleBridge_Authenticator wrapper);

    [DllImport("NimbleCInterface", EntryPoint = "NimbleBridge_IdentityAuthenticator_getState")]
    private static extern int NimbleBridge_IdentityAuthenticator_getState(NimbleBridge_Authenticator wrapper);

    [DllImport("NimbleCInterface", EntryPoint = "NimbleBridge_IdentityAuthenticator_login")]
    private static extern void NimbleBridge_IdentityAuthenticator_login(NimbleBridge_Authenticator wrapper, NimbleBridge_LoginParams loginParams, BridgeCallback callback, IntPtr callbackData);

    [DllImport("NimbleCInterface", EntryPoint = "NimbleBridge_IdentityAuthenticator_logout")]
    private static extern void NimbleBridge_IdentityAuthenticator_logout(NimbleBridge_Authenticator wrapper, BridgeCallback callback, IntPtr callbackData);

    [DllImport("NimbleCInterface", EntryPoint = "NimbleBridge_IdentityAuthenticator_getUserInfo")]
    private static extern NimbleBridge_UserInfo NimbleBridge_IdentityAuthenticator_getUserInfo(NimbleBridge_Authenticator wrapper);

    [DllImport("NimbleCInterface", EntryPoint = "NimbleBridge_IdentityAuthenticator_refreshUserInfo")]
    private static extern void NimbleBridge_IdentityAuthenticator_refreshUserInfo(NimbleBridge_Authenticator wrapper, BridgeCallback callback, IntPtr callbackData);

    [DllImport("NimbleCInterface", EntryPoint = "NimbleBridge_IdentityAuthenticator_getPidInfo")]
    private static extern NimbleBridge_PidInfo NimbleBridge_IdentityAuthenticator_getPidInfo(NimbleBridge_Authenticator wrapper);

    [DllImport("NimbleCInterface", EntryPoint = "NimbleBridge_IdentityAuthenticator_refreshPidInfo")]
    private static extern void NimbleBridge_IdentityAuthenticator_refreshPidInfo(NimbleBridge_Authenticator wrapper, BridgeCallback callback, IntPtr callbackData);

    /// <summary>
    /// Returns a raw pointer to a native array, which GetPersonas converts element by element.
    /// </summary>
    [DllImport("NimbleCInterface", EntryPoint = "NimbleBridge_IdentityAuthenticator_getPersonas")]
    private static extern IntPtr NimbleBridge_IdentityAuthenticator_getPersonas(NimbleBridge_Authenticator wrapper);

    [DllImport("NimbleCInterface", EntryPoint = "NimbleBridge_IdentityAuthenticator_refreshPersonas")]
    private static extern void NimbleBridge_IdentityAuthenticator_refreshPersonas(NimbleBridge_Authenticator wrapper, BridgeCallback callback, IntPtr callbackData);

    [DllImport("NimbleCInterface", EntryPoint = "NimbleBridge_IdentityAuthenticator_getPersonaById")]
    private static extern NimbleBridge_Persona NimbleBridge_IdentityAuthenticator_getPersonaById(NimbleBridge_Authenticator wrapper, string namespaceName, long personaId);

    [DllImport("NimbleCInterface", EntryPoint = "NimbleBridge_IdentityAuthenticator_getPersonaByName")]
    private static extern NimbleBridge_Persona NimbleBridge_IdentityAuthenticator_getPersonaByName(NimbleBridge_Authenticator wrapper, string namespaceName, string name);

    [DllImport("NimbleCInterface", EntryPoint = "NimbleBridge_IdentityAuthenticator_requestServerAuthCode")]
    private static extern void NimbleBridge_IdentityAuthenticator_requestServerAuthCode(NimbleBridge_Authenticator wrapper, string serverId, string scope, BridgeServerAuthCodeCallback callback, IntPtr callbackData);

    /// <summary>
    /// userIds is a native array built by MarshalUtility.ConvertArrayToPtr, not a managed string
    /// array.
    /// </summary>
    [DllImport("NimbleCInterface", EntryPoint = "NimbleBridge_IdentityAuthenticator_requestIdentityForFriends")]
    private static extern void NimbleBridge_IdentityAuthenticator_requestIdentityForFriends(NimbleBridge_Authenticator wrapper, IntPtr userIds, BridgeAuthenticatedAPICallback callback, IntPtr callbackData);

    [DllImport("NimbleCInterface", EntryPoint = "NimbleBridge_IdentityAuthenticator_requestAccessToken")]
    private static extern void NimbleBridge_IdentityAuthenticator_requestAccessToken(NimbleBridge_Authenticator wrapper, BridgeAccessTokenCallback callback, IntPtr callbackData);

    /// <summary>
    /// The interop marshaller needs a parameterless constructor for SafeHandle types; this one
    /// starts with an invalid zero handle.
    /// </summary>
    private NimbleBridge_Authenticator()
        : base(IntPtr.Zero, true)
    {
    }

    /// <summary>
    /// Adopts an existing native pointer. Because ownsHandle is true, ReleaseHandle will dispose
    /// it. Passing IntPtr.Zero gives an object whose IsInvalid is true, and then ReleaseHandle is
    /// never called.
    /// </summary>
    internal NimbleBridge_Authenticator(IntPtr handle)
        : base(IntPtr.Zero, true)
    {
        this.SetHandle(handle);
    }

    public override bool IsInvalid
    {
        get { return this.handle == IntPtr.Zero; }
    }

    /// <summary>
    /// SafeHandle calls this at most once and only while IsInvalid is false, so the native dispose
    /// never receives a zero pointer from here.
    /// </summary>
    protected override bool ReleaseHandle()
    {
        NimbleBridge_IdentityAuthenticator_dispose(handle);
        return true;
    }

    public string GetAuthenticatorId()
    {
        return NimbleBridge_IdentityAuthenticator_getAuthenticatorId(this);
    }

    public State GetState()
    {
        return (State)NimbleBridge_IdentityAuthenticator_getState(this);
    }

    /// <summary>
    /// Registers the delegate with the callback helper, which returns an opaque token. Native code
    /// hands that token back to OnCallback, which looks the delegate up again. The call returns
    /// before the login finishes.
    /// </summary>
    public void Login(NimbleBridge_LoginParams loginParams, Callback callback)
    {
        var callbackDataPtr = NimbleBridge_CallbackHelper.Get().MakeCallbackData(callback);
        NimbleBridge_IdentityAuthenticator_login(this, loginParams, OnCallback, callbackDataPtr);
    }

    public void Logout(Callback callback)
    {
        var callbackDataPtr = NimbleBridge_CallbackHelper.Get().MakeCallbackData(callback);
        NimbleBridge_IdentityAuthenticator_logout(this, OnCallback, callbackDataPtr);
    }

    public NimbleBridge_UserInfo GetUserInfo()
    {
        return NimbleBridge_IdentityAuthenticator_getUserInfo(this);
    }

    public void RefreshUserInfo(Callback callback)
    {
        var callbackDataPtr = NimbleBridge_CallbackHelper.Get().MakeCallbackData(callback);
        NimbleBridge_IdentityAuthenticator_refreshUserInfo(this, OnCallback, callbackDataPtr);
    }

    public NimbleBridge_PidInfo GetPidInfo()
    {
        return NimbleBridge_IdentityAuthenticator_getPidInfo(this);
    }

    public void RefreshPidInfo(Callback callback)
    {
        var callbackDataPtr = NimbleBridge_CallbackHelper.Get().MakeCallbackData(callback);
        NimbleBridge_IdentityAuthenticator_refreshPidInfo(this, OnCallback, callbackDataPtr);
    }

    /// <summary>
    /// The factory lambda wraps each element pointer of the native array, so the result holds one
    /// NimbleBridge_Persona per native entry.
    /// </summary>
    public NimbleBridge_Persona[] GetPersonas()
    {
        var personasPtr = NimbleBridge_IdentityAuthenticator_getPersonas(this);
        return MarshalUtility.ConvertPtrToArray<NimbleBridge_Persona>(personasPtr, (ptr) =>
        {
            return new NimbleBridge_Persona(ptr);
        });
    }

    public void RefreshPersonas(Callback callback)
    {
        var callbackDataPtr = NimbleBridge_CallbackHelper.Get().MakeCallbackData(callback);
        NimbleBridge_IdentityAuthenticator_refreshPersonas(this, OnCallback, callbackDataPtr);
    }

    public NimbleBridge_Persona GetPersonaById(string namespaceName, long personaId)
    {
        return NimbleBridge_IdentityAuthenticator_getPersonaById(this, namespaceName, personaId);
    }

    public NimbleBridge_Persona GetPersonaByName(string namespaceName, string name)
    {
        return NimbleBridge_IdentityAuthenticator_getPersonaByName(this, namespaceName, name);
    }

    public delegate void ServerAuthCodeCallback(NimbleBridge_Authenticator authenticator, string code, string serverId, string scope, NimbleBridge_Error error);

    /// <summary>
    /// Has its own trampoline because the native result carries the code together with the serverId
    /// and scope it was requested for.
    /// </summary>
    public void RequestServerAuthCode(string serverId, string scope, ServerAuthCodeCallback callback)
    {
        var callbackDataPtr = NimbleBridge_CallbackHelper.Get().MakeCallbackData(callback);
        NimbleBridge_IdentityAuthenticator_requestServerAuthCode(this, serverId, scope, OnServerAuthCodeCallback, callbackDataPtr);
    }

    public delegate void AuthenticatedAPICallback(NimbleBridge_Authenticator authenticator, Dictionary<string, object> response, NimbleBridge_Error error);

    /// <summary>
    /// The ids are copied into a native array before the call. The response arrives later as JSON
    /// text and is turned into a dictionary before the callback runs.
    /// </summary>
    public void RequestIdentityForFriends(string[] userIds, AuthenticatedAPICallback callback)
    {
        var nativeUserIdsPtr = MarshalUtility.ConvertArrayToPtr(userIds);
        var callbackDataPtr = NimbleBridge_CallbackHelper.Get().MakeCallbackData(callback);
        NimbleBridge_IdentityAuthenticator_requestIdentityForFriends(this, nativeUserIdsPtr, OnAuthenticatedAPICallback, callbackDataPtr);
    }

    public delegate void AccessTokenCallback(NimbleBridge_Authenticator authenticator, string token, string tokenType, NimbleBridge_Error error);

    public void RequestAccessToken(AccessTokenCallback callback)
    {
        var callbackDataPtr = NimbleBridge_CallbackHelper.Get().MakeCallbackData(callback);
        NimbleBridge_IdentityAuthenticator_requestAccessToken(this, OnAccessTokenCallback, callbackDataPtr);
    }

    /// <summary>
    /// Internal, together with OnCallback, so the login resolver can route its switch result
    /// through the same trampoline. StdCall must match the convention the native library uses when
    /// it calls back.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    internal delegate void BridgeCallback(IntPtr authenticatorPtr, IntPtr errorPtr, IntPtr callbackData);

    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    internal delegate void BridgeServerAuthCodeCallback(IntPtr authenticatorPtr, string code, string serverId, string scope, IntPtr errorPtr, IntPtr callbackData);

    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    private delegate void BridgeAuthenticatedAPICallback(IntPtr authenticatorPtr, string responseStr, IntPtr errorPtr, IntPtr callbackData);

    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    private delegate void BridgeAccessTokenCallback(IntPtr authenticatorPtr, string token, string tokenType, IntPtr errorPtr, IntPtr callbackData);

    /// <summary>
    /// Static and marked MonoPInvokeCallback so that AOT builds generate an entry point native code
    /// can call. The cast only succeeds if the token was made from a Callback. Any caller that
    /// passes OnCallback must therefore register that delegate type, or the cast throws on the
    /// native thread.
    /// </summary>
    [MonoPInvokeCallback(typeof(BridgeCallback))]
    internal static void OnCallback(IntPtr authenticatorPtr, IntPtr errorPtr, IntPtr callbackData)
    {
        var helper = NimbleBridge_CallbackHelper.Get();
        var callback = (Callback)helper.GetData(callbackData);

        // The pointers are wrapped here, before the thread switch, so the queued closure captures
        // managed objects instead of raw pointers.
        var authenticator = new NimbleBridge_Authenticator(authenticatorPtr);
        var error = new NimbleBridge_Error(errorPtr);
        // Only the closure runs on the main thread; the lookup and wrapping above run on whatever
        // thread native code called from.
        helper.RunOnMainThread(callbackData, () =>
        {
            callback(authenticator, error);
        });
    }
    [MonoPInvokeCallback(typeof(BridgeServerAuthCodeCallback))]
    internal static void OnServerAuthCodeCallback(IntPtr authenticatorPtr, string code, string serverId, string scope, IntPtr errorPtr, IntPtr callbackData)
    {
        var helper = NimbleBridge_CallbackHelper.Get();
        var callback = (ServerAuthCodeCallback)helper.GetData(callbackData);

        var authenticator = new NimbleBridge_Authenticator(authenticatorPtr);
        var error = new NimbleBridge_Error(errorPtr);
        helper.RunOnMainThread(callbackData, () =>
        {
            callback(authenticator, code, serverId, scope, error);
        });
    }

    /// <summary>
    /// Parsing happens on the native calling thread. The response must be a top-level JSON object,
    /// because the explicit cast to JSONObject throws for any other node, such as an array.
    /// </summary>
    [MonoPInvokeCallback(typeof(BridgeAuthenticatedAPICallback))]
    private static void OnAuthenticatedAPICallback(IntPtr authenticatorPtr, string responseStr, IntPtr errorPtr, IntPtr callbackData)
    {
        var helper = NimbleBridge_CallbackHelper.Get();
        var callback = (AuthenticatedAPICallback)helper.GetData(callbackData);

        var authenticator = new NimbleBridge_Authenticator(authenticatorPtr);
        JSONObject jsonObj = (JSONObject)JSON.Parse(responseStr);
        var response = MarshalUtility.ConvertJsonToDictionary(jsonObj);
        var error = new NimbleBridge_Error(errorPtr);
        helper.RunOnMainThread(callbackData, () =>
        {
            callback(authenticator, response, error);
        });
    }
    /// <summary>
    /// Follows the same pattern as OnCallback. token and tokenType are already managed strings when
    /// the closure captures them.
    /// </summary>
    [MonoPInvokeCallback(typeof(BridgeAccessTokenCallback))]
    private static void OnAccessTokenCallback(IntPtr authenticatorPtr, string token, string tokenType, IntPtr errorPtr, IntPtr callbackData)
    {
        var helper = NimbleBridge_CallbackHelper.Get();
        var callback = (AccessTokenCallback)helper.GetData(callbackData);

        var authenticator = new NimbleBridge_Authenticator(authenticatorPtr);
        var error = new NimbleBridge_Error(errorPtr);
        helper.RunOnMainThread(callbackData, () =>
        {
            callback(authenticator, token, tokenType, error);
        });
    }
}
