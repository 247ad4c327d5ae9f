/*
 * Wraps native account objects and two social sign-in services for managed code. The persona,
 * PID-info and user-info classes each own one native pointer through SafeHandle. Every getter
 * passes the wrapper itself to an exported C function, and the native object is disposed once,
 * when the wrapper is released. The Kakao and Line classes keep no state of their own. Login
 * stores the managed callback with NimbleBridge_CallbackHelper and gives the resulting pointer and
 * the static OnRequest to the native library; OnRequest later uses that pointer to find the
 * callback and schedule it through RunOnMainThread.
 */
using System;
using System.Runtime.InteropServices;

/// <summary>
/// Owns one native persona object. The base constructor is given ownsHandle true, so the runtime
/// calls ReleaseHandle exactly once when the wrapper is disposed or finalized, unless the handle is
/// invalid.
/// </summary>
public class NimbleBridge_Persona : SafeHandle
{
    /// <summary>
    /// Members are positional and match the integer returned by getShowPersona: NONE is 0 and
    /// FRIENDS_OF_FRIENDS is 4. Inserting or reordering members changes how native values are read.
    /// </summary>
    public enum PrivacyLevel
    {
        PERSONA_PRIVACY_LEVEL_NONE,
        PERSONA_PRIVACY_LEVEL_NO_ONE,
        PERSONA_PRIVACY_LEVEL_EVERYONE,
        PERSONA_PRIVACY_LEVEL_FRIENDS,
        PERSONA_PRIVACY_LEVEL_FRIENDS_OF_FRIENDS
    }
    /// <summary>
    /// GetStatus fills this with a plain cast, so member order fixes the mapping: PENDING is 1 and
    /// BANNED is 6.
    /// </summary>
    public enum Status
    {
        PERSONA_STATUS_NONE,
        PERSONA_STATUS_PENDING,
        PERSONA_STATUS_ACTIVE,
        PERSONA_STATUS_DEACTIVATED,
        PERSONA_STATUS_DISABLED,
        PERSONA_STATUS_DELETED,
        PERSONA_STATUS_BANNED
    }
    /// <summary>
    /// GetStatusReasonCode also fills this with a plain cast of the native integer, so every
    /// member's numeric value must stay as it is.
    /// </summary>
    public enum StatusReasonCodes
    {
        PERSONA_STATUS_REASON_CODES_NONE,
        PERSONA_STATUS_REASON_CODES_ONE,
        PERSONA_STATUS_REASON_CODES_REACTIVATED_CUSTOMER,
        PERSONA_STATUS_REASON_CODES_INVALID_EMAIL,
        PERSONA_STATUS_REASON_CODES_PRIVACY_POLICY,
        PERSONA_STATUS_REASON_CODES_PARENTS_REQUEST,
        PERSONA_STATUS_REASON_CODES_SUSPENDED_MISCONDUCT_GENERAL,
        PERSONA_STATUS_REASON_CODES_SUSPENDED_MISCONDUCT_HARASSMENT,
        PERSONA_STATUS_REASON_CODES_SUSPENDED_MISCONDUCT_MACROING,
        PERSONA_STATUS_REASON_CODES_SUSPENDED_MISCONDUCT_EXPLOITATION,
        PERSONA_STATUS_REASON_CODES_SUSPENDED_FRAUD,
        PERSONA_STATUS_REASON_CODES_CUSTOMER_OPT_OUT,
        PERSONA_STATUS_REASON_CODES_CUSTOMER_UNDER_AGE,
        PERSONA_STATUS_REASON_CODES_EMAIL_CONFIRMATION_REQUIRED,
        /// <summary>
        /// The explicit 14 and 15 equal what the implicit sequence already gives, because
        /// EMAIL_CONFIRMATION_REQUIRED is 13. The members after them continue from 15, so
        /// DEACTIVATED_EMAIL_LINK is 16 and DEACTIVATED_AFFILIATE is 20.
        /// </summary>
        PERSONA_STATUS_REASON_CODES_MISTYPED_ID = 14,
        PERSONA_STATUS_REASON_CODES_ABUSED_ID = 15,
        PERSONA_STATUS_REASON_CODES_DEACTIVATED_EMAIL_LINK,
        PERSONA_STATUS_REASON_CODES_DEACTIVATED_CS,
        PERSONA_STATUS_REASON_CODES_CLAIMED_BY_TRUE_OWNER,
        PERSONA_STATUS_REASON_CODES_BANNED,
        PERSONA_STATUS_REASON_CODES_DEACTIVATED_AFFILIATE
    }

    /// <summary>
    /// Takes the raw IntPtr rather than the wrapper because it is called from ReleaseHandle. By
    /// then the SafeHandle is being closed and could no longer be marshalled as a parameter.
    /// </summary>
    [DllImport("NimbleCInterface")]
    private static extern void NimbleBridge_IdentityPersona_dispose(IntPtr wrapper);
    /// <summary>
    /// The remaining imports take the wrapper as a SafeHandle. The marshaller passes its pointer
    /// and holds a reference on it for the length of the call, so ReleaseHandle cannot run on
    /// another thread while a getter is still using the native object.
    /// </summary>
    [DllImport("NimbleCInterface")]
    private static extern bool NimbleBridge_IdentityPersona_isNull(NimbleBridge_Persona wrapper);
    [DllImport("NimbleCInterface")]
    private static extern long NimbleBridge_IdentityPersona_getPersonaId(NimbleBridge_Persona wrapper);
    [DllImport("NimbleCInterface")]
    private static extern string NimbleBridge_IdentityPersona_getPid(NimbleBridge_Persona wrapper);
    [DllImport("NimbleCInterface")]
    private static extern string NimbleBridge_IdentityPersona_getDisplayName(NimbleBridge_Persona wrapper);
    [DllImport("NimbleCInterface")]
    private static extern string NimbleBridge_IdentityPersona_getName(NimbleBridge_Persona wrapper);
    [DllImport("NimbleCInterface")]
    private static extern string NimbleBridge_IdentityPersona_getNamespaceName(NimbleBridge_Persona wrapper);
    [DllImport("NimbleCInterface")]
    private static extern bool NimbleBridge_IdentityPersona_isVisible(NimbleBridge_Persona wrapper);
    [DllImport("NimbleCInterface")]
    private static extern string NimbleBridge_IdentityPersona_getDateCreated(NimbleBridge_Persona wrapper);
    [DllImport("NimbleCInterface")]
    private static extern string NimbleBridge_IdentityPersona_getLastAuthenticated(NimbleBridge_Persona wrapper);
    [DllImport("NimbleCInterface")]
    private static extern int NimbleBridge_IdentityPersona_getStatus(NimbleBridge_Persona wrapper);
    [DllImport("NimbleCInterface")]
    private static extern int NimbleBridge_IdentityPersona_getStatusReasonCode(NimbleBridge_Persona wrapper);
    [DllImport("NimbleCInterface")]
    private static extern int NimbleBridge_IdentityPersona_getShowPersona(NimbleBridge_Persona wrapper);
    [DllImport("NimbleCInterface")]
    private static extern double NimbleBridge_IdentityPersona_getExpiryTime(NimbleBridge_Persona wrapper);

    /// <summary>
    /// The interop marshaller needs a parameterless constructor to create this wrapper when a
    /// native function returns it. It starts with a zero handle and the marshaller then stores the
    /// returned pointer.
    /// </summary>
    internal NimbleBridge_Persona() : base(IntPtr.Zero, true) { }
    /// <summary>
    /// Takes ownership of a native pointer obtained elsewhere. That pointer is disposed when this
    /// wrapper is released, so the caller must not dispose it separately or wrap it twice.
    /// </summary>
    internal NimbleBridge_Persona(System.IntPtr handle) : base(IntPtr.Zero, true)
    {
        this.SetHandle(handle);
    }

    /// <summary>
    /// A zero pointer counts as invalid, which keeps ReleaseHandle from running on it. Wrappers
    /// built with the parameterless constructor that never received a pointer are therefore never
    /// disposed natively.
    /// </summary>
    public override bool IsInvalid => this.handle == System.IntPtr.Zero;

    /// <summary>
    /// Reports success unconditionally after the native dispose call, so the runtime treats the
    /// handle as released either way.
    /// </summary>
    protected override bool ReleaseHandle() { NimbleBridge_IdentityPersona_dispose(this.handle); return true; }

    /// <summary>
    /// Asks the native side whether its object is null, which is separate from IsInvalid. IsInvalid
    /// only checks whether the managed pointer is zero.
    /// </summary>
    public bool IsNull() { return NimbleBridge_IdentityPersona_isNull(this); }
    public long GetPersonaId() { return NimbleBridge_IdentityPersona_getPersonaId(this); }
    public string GetPid() { return NimbleBridge_IdentityPersona_getPid(this); }
    public string GetDisplayName() { return NimbleBridge_IdentityPersona_getDisplayName(this); }
    public string GetName() { return NimbleBridge_IdentityPersona_getName(this); }
    public string GetNamespaceName() { return NimbleBridge_IdentityPersona_getNamespaceName(this); }
    public bool IsVisible() { return NimbleBridge_IdentityPersona_isVisible(this); }
    public string GetDateCreated() { return NimbleBridge_IdentityPersona_getDateCreated(this); }
    public string GetLastAuthenticated() { return NimbleBridge_IdentityPersona_getLastAuthenticated(this); }
    /// <summary>
    /// An enum cast does not validate its input. For example, a native status of 9 yields
    /// (Status)9, which matches no named member and raises no error, so callers comparing against
    /// members should expect unnamed values.
    /// </summary>
    public Status GetStatus() { return (Status)NimbleBridge_IdentityPersona_getStatus(this); }
    public StatusReasonCodes GetStatusReasonCode() { return (StatusReasonCodes)NimbleBridge_IdentityPersona_getStatusReasonCode(this); }
    public PrivacyLevel GetShowPersona() { return (PrivacyLevel)NimbleBridge_IdentityPersona_getShowPersona(this); }
    /// <summary>
    /// The double is returned exactly as the native function reports it, with no conversion to a
    /// managed time type.
    /// </summary>
    public double GetExpiryTime() { return NimbleBridge_IdentityPersona_getExpiryTime(this); }
}

/// <summary>
/// Same ownership pattern as the persona wrapper. There is no constructor taking a pointer, so
/// instances get their handle from the interop marshaller when a native function returns this type.
/// </summary>
public class NimbleBridge_PidInfo : SafeHandle
{
    [DllImport("NimbleCInterface")]
    private static extern void NimbleBridge_IdentityPidInfo_dispose(IntPtr wrapper);
    [DllImport("NimbleCInterface")]
    private static extern bool NimbleBridge_IdentityPidInfo_isNull(NimbleBridge_PidInfo wrapper);
    [DllImport("NimbleCInterface")]
    private static extern string NimbleBridge_IdentityPidInfo_getPid(NimbleBridge_PidInfo wrapper);
    [DllImport("NimbleCInterface")]
    private static extern string NimbleBridge_IdentityPidInfo_getStrength(NimbleBridge_PidInfo wrapper);
    [DllImport("NimbleCInterface")]
    private static extern string NimbleBridge_IdentityPidInfo_getDateOfBirth(NimbleBridge_PidInfo wrapper);
    [DllImport("NimbleCInterface")]
    private static extern string NimbleBridge_IdentityPidInfo_getCountry(NimbleBridge_PidInfo wrapper);
    [DllImport("NimbleCInterface")]
    private static extern string NimbleBridge_IdentityPidInfo_getLanguage(NimbleBridge_PidInfo wrapper);
    [DllImport("NimbleCInterface")]
    private static extern string NimbleBridge_IdentityPidInfo_getLocale(NimbleBridge_PidInfo wrapper);
    [DllImport("NimbleCInterface")]
    private static extern string NimbleBridge_IdentityPidInfo_getStatus(NimbleBridge_PidInfo wrapper);
    [DllImport("NimbleCInterface")]
    private static extern string NimbleBridge_IdentityPidInfo_getReasonCode(NimbleBridge_PidInfo wrapper);
    [DllImport("NimbleCInterface")]
    private static extern string NimbleBridge_IdentityPidInfo_getTermsOfServiceVersion(NimbleBridge_PidInfo wrapper);
    [DllImport("NimbleCInterface")]
    private static extern string NimbleBridge_IdentityPidInfo_getDateCreated(NimbleBridge_PidInfo wrapper);
    [DllImport("NimbleCInterface")]
    private static extern string NimbleBridge_IdentityPidInfo_getDateModified(NimbleBridge_PidInfo wrapper);
    [DllImport("NimbleCInterface")]
    private static extern string NimbleBridge_IdentityPidInfo_getLastAuthenticationDate(NimbleBridge_PidInfo wrapper);
    [DllImport("NimbleCInterface")]
    private static extern string NimbleBridge_IdentityPidInfo_getRegistrationSource(NimbleBridge_PidInfo wrapper);
    [DllImport("NimbleCInterface")]
    private static extern string NimbleBridge_IdentityPidInfo_getAuthenticationSource(NimbleBridge_PidInfo wrapper);
    [DllImport("NimbleCInterface")]
    private static extern string NimbleBridge_IdentityPidInfo_getAnonymousPid(NimbleBridge_PidInfo wrapper);
    [DllImport("NimbleCInterface")]
    private static extern double NimbleBridge_IdentityPidInfo_getExpiryTime(NimbleBridge_PidInfo wrapper);

    internal NimbleBridge_PidInfo() : base(IntPtr.Zero, true) { }

    public override bool IsInvalid => this.handle == System.IntPtr.Zero;

    protected override bool ReleaseHandle() { NimbleBridge_IdentityPidInfo_dispose(this.handle); return true; }

    public bool IsNull() { return NimbleBridge_IdentityPidInfo_isNull(this); }
    public string GetPid() { return NimbleBridge_IdentityPidInfo_getPid(this); }
    public string GetStrength() { return NimbleBridge_IdentityPidInfo_getStrength(this); }
    public string GetDateOfBirth() { return NimbleBridge_IdentityPidInfo_getDateOfBirth(this); }
    public string GetCountry() { return NimbleBridge_IdentityPidInfo_getCountry(this); }
    public string GetLanguage() { return NimbleBridge_IdentityPidInfo_getLanguage(this); }
    public string GetLocale() { return NimbleBridge_IdentityPidInfo_getLocale(this); }
    /// <summary>
    /// Status and reason code come back here as raw strings, unlike the persona wrapper's
    /// enum-typed getters, so no cast or range mapping is applied.
    /// </summary>
    public string GetStatus() { return NimbleBridge_IdentityPidInfo_getStatus(this); }
    public string GetReasonCode() { return NimbleBridge_IdentityPidInfo_getReasonCode(this); }
    public string GetTermsOfServiceVersion() { return NimbleBridge_IdentityPidInfo_getTermsOfServiceVersion(this); }
    public string GetDateCreated() { return NimbleBridge_IdentityPidInfo_getDateCreated(this); }
    public string GetDateModified() { return NimbleBridge_IdentityPidInfo_getDateModified(this); }
    public string GetLastAuthenticationDate() { return NimbleBridge_IdentityPidInfo_getLastAuthenticationDate(this); }
    public string GetRegistrationSource() { return NimbleBridge_IdentityPidInfo_getRegistrationSource(this); }
    public string GetAuthenticationSource() { return NimbleBridge_IdentityPidInfo_getAuthenticationSource(this); }
    public string GetAnonymousPid() { return NimbleBridge_IdentityPidInfo_getAnonymousPid(this); }
    public double GetExpiryTime() { return NimbleBridge_IdentityPidInfo_getExpiryTime(this); }
}

/// <summary>
/// Same SafeHandle ownership pattern as the PID-info wrapper: the native user-info object is
/// disposed once when this wrapper is released, and a zero handle is never disposed.
/// </summary>
public class NimbleBridge_UserInfo : SafeHandle
{
    [DllImport("NimbleCInterface")]
    private static extern void NimbleBridge_IdentityUserInfo_dispose(IntPtr wrapper);
    [DllImport("NimbleCInterface")]
    private static extern bool NimbleBridge_IdentityUserInfo_isNull(NimbleBridge_UserInfo wrapper);
    [DllImport("NimbleCInterface")]
    private static extern string NimbleBridge_IdentityUserInfo_getPid(NimbleBridge_UserInfo wrapper);
    [DllImport("NimbleCInterface")]
    private static extern string NimbleBridge_IdentityUserInfo_getUserId(NimbleBridge_UserInfo wrapper);
    [DllImport("NimbleCInterface")]
    private static extern string NimbleBridge_IdentityUserInfo_getUsername(NimbleBridge_UserInfo wrapper);
    [DllImport("NimbleCInterface")]
    private static extern string NimbleBridge_IdentityUserInfo_getDisplayName(NimbleBridge_UserInfo wrapper);
    [DllImport("NimbleCInterface")]
    private static extern string NimbleBridge_IdentityUserInfo_getEmail(NimbleBridge_UserInfo wrapper);
    [DllImport("NimbleCInterface")]
    private static extern string NimbleBridge_IdentityUserInfo_getDateOfBirth(NimbleBridge_UserInfo wrapper);
    [DllImport("NimbleCInterface")]
    private static extern string NimbleBridge_IdentityUserInfo_getAvatarUrl(NimbleBridge_UserInfo wrapper);

    internal NimbleBridge_UserInfo() : base(IntPtr.Zero, true) { }
    
    public override bool IsInvalid => this.handle == IntPtr.Zero;

    protected override bool ReleaseHandle() { NimbleBridge_IdentityUserInfo_dispose(this.handle); return true; }

    public bool IsNull() { return NimbleBridge_IdentityUserInfo_isNull(this); }
    public string GetPid() { return NimbleBridge_IdentityUserInfo_getPid(this); }
    public string GetUserId() { return NimbleBridge_IdentityUserInfo_getUserId(this); }
    public string GetUsername() { return NimbleBridge_IdentityUserInfo_getUsername(this); }
    public string GetDisplayName() { return NimbleBridge_IdentityUserInfo_getDisplayName(this); }
    public string GetEmail() { return NimbleBridge_IdentityUserInfo_getEmail(this); }
    public string GetDateOfBirth() { return NimbleBridge_IdentityUserInfo_getDateOfBirth(this); }
    public string GetAvatarUrl() { return NimbleBridge_IdentityUserInfo_getAvatarUrl(this); }
}

/// <summary>
/// Every member calls a static native function with no per-instance state, so all instances of this
/// class act on the same native sign-in session.
/// </summary>
public class NimbleBridge_Kakao
{
    /// <summary>
    /// The shape the native library calls back with, using the C calling convention. It receives
    /// the native error pointer and the opaque pointer given to login.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void BridgeRequestCallback(IntPtr error, IntPtr callbackDataPtr);
    /// <summary>
    /// The managed callback callers pass to Login. It receives the error wrapper built from the
    /// native error pointer.
    /// </summary>
    public delegate void RequestCallback(NimbleBridge_Error error);

    /// <summary>
    /// Positional, cast from the native state integer: UNINITIALIZED is 0, LOGGED_IN is 1 and
    /// LOGGED_OUT is 2.
    /// </summary>
    public enum State { UNINITIALIZED, LOGGED_IN, LOGGED_OUT }

    [DllImport("NimbleCInterfaceKakao")] private static extern int NimbleBridge_Kakao_getState();
    [DllImport("NimbleCInterfaceKakao")] private static extern NimbleBridge_Error NimbleBridge_Kakao_initialize(string apiKey, string apiSecret, string redirectUrl);
    [DllImport("NimbleCInterfaceKakao")] private static extern void NimbleBridge_Kakao_login(BridgeRequestCallback callback, IntPtr callbackData);
    [DllImport("NimbleCInterfaceKakao")] private static extern void NimbleBridge_Kakao_logout();
    [DllImport("NimbleCInterfaceKakao")] private static extern string NimbleBridge_Kakao_getAccessToken();

    private NimbleBridge_Kakao() { }
    /// <summary>
    /// Returns a fresh object on every call. Because the class has no fields, any instance is
    /// interchangeable with any other.
    /// </summary>
    public static NimbleBridge_Kakao GetComponent() { return new NimbleBridge_Kakao(); }

    /// <summary>
    /// Static and marked with MonoPInvokeCallback so the runtime can expose it to native code under
    /// ahead-of-time compilation, where instance methods cannot be called back. The pointer that
    /// Login stored is the only way it can find the caller's callback.
    /// </summary>
    [MonoPInvokeCallback(typeof(BridgeRequestCallback))]
    private static void OnRequest(IntPtr errorPtr, IntPtr callbackDataPtr)
    {
        NimbleBridge_CallbackHelper helper = NimbleBridge_CallbackHelper.Get();
        // The error wrapper is built on the thread the native library calls back on, before the
        // switch. Only the finished wrapper is carried into the scheduled lambda.
        NimbleBridge_Error error = new NimbleBridge_Error(errorPtr);

        object data = helper.GetData(callbackDataPtr);
        // Throws InvalidCastException if the stored object is not a RequestCallback, so only
        // Login's callback data should reach this function.
        RequestCallback callback = (RequestCallback)data;

        // The lambda captures both callback and error. The same data pointer is handed to
        // RunOnMainThread alongside it, so the helper receives the key it issued in
        // MakeCallbackData.
        helper.RunOnMainThread(callbackDataPtr, () =>
        {
            callback(error);
        });
    }

    public State GetState() { return (State)NimbleBridge_Kakao_getState(); }
    /// <summary>
    /// Returns the native result directly. Callers inspect it to see whether setup failed, and the
    /// three strings are passed through unchanged, with null marshalled as a null pointer.
    /// </summary>
    public NimbleBridge_Error Initialize(string apiKey, string apiSecret, string redirectUrl) { return NimbleBridge_Kakao_initialize(apiKey, apiSecret, redirectUrl); }
    public void Login(RequestCallback callback)
    {
        // The callback is registered before the native login starts, so its data pointer already
        // exists whenever the native side calls OnRequest, even if that happens before this method
        // returns.
        IntPtr callbackData = NimbleBridge_CallbackHelper.Get().MakeCallbackData(callback);
        // The method group creates a new BridgeRequestCallback delegate over the static OnRequest,
        // which the marshaller turns into a native function pointer.
        NimbleBridge_Kakao_login(OnRequest, callbackData);
    }
    public void Logout() { NimbleBridge_Kakao_logout(); }
    public string GetAccessToken() { return NimbleBridge_Kakao_getAccessToken(); }
}

/// <summary>
/// Mirrors the Kakao wrapper member for member but binds to NimbleCInterfaceLine, so the same
/// ordering and callback rules apply to this service's native session.
/// </summary>
public class NimbleBridge_Line
{
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void BridgeRequestCallback(IntPtr error, IntPtr callbackDataPtr);
    public delegate void RequestCallback(NimbleBridge_Error error);

    public enum State { UNINITIALIZED, LOGGED_IN, LOGGED_OUT }

    [DllImport("NimbleCInterfaceLine")] private static extern int NimbleBridge_Line_getState();
    [DllImport("NimbleCInterfaceLine")] private static extern NimbleBridge_Error NimbleBridge_Line_initialize(string apiKey, string apiSecret, string redirectUrl);
    [DllImport("NimbleCInterfaceLine")] private static extern void NimbleBridge_Line_login(BridgeRequestCallback callback, IntPtr callbackData);
    [DllImport("NimbleCInterfaceLine")] private static extern void NimbleBridge_Line_logout();
    [DllImport("NimbleCInterfaceLine")] private static extern string NimbleBridge_Line_getAccessToken();

    private NimbleBridge_Line() { }
    public static NimbleBridge_Line GetComponent() { return new NimbleBridge_Line(); }

    /// <summary>
    /// Identical flow to the Kakao OnRequest: look up the stored RequestCallback by the data
    /// pointer, wrap the error, and hand both to RunOnMainThread with that pointer.
    /// </summary>
    [MonoPInvokeCallback(typeof(BridgeRequestCallback))]
    private static void OnRequest(IntPtr errorPtr, IntPtr callbackDataPtr)
    {
        NimbleBridge_CallbackHelper helper = NimbleBridge_CallbackHelper.Get();
        NimbleBridge_Error error = new NimbleBridge_Error(errorPtr);

        object data = helper.GetData(callbackDataPtr);
        RequestCallback callback = (RequestCallback)data;

        helper.RunOnMainThread(callbackDataPtr, () =>
        {
            callback(error);
        });
    }

    public State GetState() { return (State)NimbleBridge_Line_getState(); }
    public NimbleBridge_Error Initialize(string apiKey, string apiSecret, string redirectUrl) { return NimbleBridge_Line_initialize(apiKey, apiSecret, redirectUrl); }
    public void Login(RequestCallback callback)
    {
        // As with Kakao, the callback is registered before the native login starts so that
        // OnRequest can always find it.
        IntPtr callbackData = NimbleBridge_CallbackHelper.Get().MakeCallbackData(callback);
        NimbleBridge_Line_login(OnRequest, callbackData);
    }
    public void Logout() { NimbleBridge_Line_logout(); }
    public string GetAccessToken() { return NimbleBridge_Line_getAccessToken(); }
}
