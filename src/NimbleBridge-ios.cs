/*
 * Wraps the native library NimbleCInterfaceNexus2 through P/Invoke and exposes three managed
 * facades: account status and personas, social-sharing attribution, and default-service setup.
 * Synchronous getters call a native entry point and convert its result on the spot. Asynchronous
 * requests share one pattern: NimbleBridge_CallbackHelper turns the managed delegate into an
 * opaque pointer, which goes to native code together with a static trampoline. When native code
 * calls back, the trampoline converts unmanaged data, looks the delegate up by that pointer and
 * hands the call to RunOnMainThread. The facade instances hold no fields, so all shared state
 * lives in the native layer and the helper.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using AOT;

/// <summary>
/// Stateless facade over the native account service; every public method forwards to one native
/// entry point and converts what comes back.
/// </summary>
public class NimbleBridge_NexusService {
  /// <summary>
  /// Managed status snapshot, produced both by GetStatusInfo and by status-listener notifications,
  /// in each case through StatusInfoImpl.ToStatusInfo.
  /// </summary>
  public struct StatusInfo {
    public Status status;
    public bool hasPersonaConflict;
    public bool hasPersonaIdChanged;
    public NimbleBridge_Error error;
    public override string ToString() {
      // ToStatusInfo always constructs an error object, even from a zero pointer, so converted
      // snapshots always get the Error line; only a default-constructed StatusInfo omits it.
      // Example: READY with no conflict and no id change prints "Status: READY\nConflict:
      // False\nIdChanged: False" followed by the error line.
      string errorStr = error != null ? ("\nError: " + error) : string.Empty;
      return string.Format("Status: {0}\nConflict: {1}\nIdChanged: {2}{3}", status, hasPersonaConflict, hasPersonaIdChanged, errorStr);
    }
    /// <summary>
    /// These numbers must match the native int status, because ToStatusInfo casts the raw int
    /// directly without any lookup.
    /// </summary>
    public enum Status {
      UNAVAILABLE = 0,
      OFFLINE = 1,
      AUTHENTICATING = 2,
      READY = 3,
    }
  }
  /// <summary>
  /// Handle for a native status listener; its constructor is internal, so callers only get one from
  /// AddStatusUpdateListener.
  /// </summary>
  public class StatusUpdateListener {
    /// <summary>
    /// Native listener pointer; RemoveStatusUpdateListener sets it to zero so that a second removal
    /// does nothing.
    /// </summary>
    internal IntPtr listener;
    internal StatusUpdateListener(IntPtr listener) {
      this.listener = listener;
    }
  }
  /// <summary>
  /// Native-layout mirror of the status struct returned by getStatusInfo and passed to status
  /// callbacks; field order and sizes must match the native side.
  /// </summary>
  private struct StatusInfoImpl {
    public int status;
    /// <summary>
    /// I1 marshals the bool as a single byte instead of the default four-byte BOOL; without it,
    /// every later field would be read at the wrong offset.
    /// </summary>
    [MarshalAs(UnmanagedType.I1)]
    public bool hasPersonaConflict;
    [MarshalAs(UnmanagedType.I1)]
    public bool hasPersonaIdChanged;
    /// <summary>
    /// Raw native error pointer, wrapped rather than read here.
    /// </summary>
    public IntPtr error;
    public StatusInfo ToStatusInfo() {
      // The enum cast does not validate its input: an unknown value such as 7 becomes an unnamed
      // Status that prints as "7".
      return new StatusInfo { status = (StatusInfo.Status) status
        , hasPersonaConflict = hasPersonaConflict
        , hasPersonaIdChanged = hasPersonaIdChanged
        , error = new NimbleBridge_Error(error)
      };
    }
  }
  /// <summary>
  /// Public signature that callers supply; the trampoline OnStatusUpdateCallback invokes it after
  /// conversion.
  /// </summary>
  public delegate void StatusUpdateCallback(StatusInfo statusInfo);

  /// <summary>
  /// Each add call hands native code the static trampoline and the helper's data pointer; the
  /// IntPtr it returns is the listener handle that removal needs later.
  /// </summary>
  [DllImport ("NimbleCInterfaceNexus2", EntryPoint = "NimbleBridge_NexusService_addStatusUpdateListener")]
  private static extern IntPtr NimbleBridge_NexusService_addStatusUpdateListener(BridgeStatusUpdateCallback callback, IntPtr callbackData);

  [DllImport ("NimbleCInterfaceNexus2", EntryPoint = "NimbleBridge_NexusService_removeStatusUpdateListener")]
  private static extern void NimbleBridge_NexusService_removeStatusUpdateListener(IntPtr listener);

  /// <summary>
  /// Returns the struct by value, so the status is read synchronously, with no callback.
  /// </summary>
  [DllImport ("NimbleCInterfaceNexus2", EntryPoint = "NimbleBridge_NexusService_getStatusInfo")]
  private static extern StatusInfoImpl NimbleBridge_NexusService_getStatusInfo();

  /// <summary>
  /// Returns a native string-array pointer, which GetLoggedInAuthenticators decodes with the
  /// ReturnValue marshal type.
  /// </summary>
  [DllImport ("NimbleCInterfaceNexus2", EntryPoint = "NimbleBridge_NexusService_getLoggedInAuthenticators")]
  private static extern IntPtr NimbleBridge_NexusService_getLoggedInAuthenticators();

  [DllImport ("NimbleCInterfaceNexus2", EntryPoint = "NimbleBridge_NexusService_getAccessToken")]
  private static extern string NimbleBridge_NexusService_getAccessToken();

  /// <summary>
  /// The persona struct carries a personaProperties pointer that unmanagedPersonaToManaged reads
  /// and then frees.
  /// </summary>
  [DllImport ("NimbleCInterfaceNexus2", EntryPoint = "NimbleBridge_NexusService_getPersona")]
  private static extern UnmanagedNexusPersona NimbleBridge_NexusService_getPersona();

  [DllImport ("NimbleCInterfaceNexus2", EntryPoint = "NimbleBridge_NexusService_requestPersona")]
  private static extern void NimbleBridge_NexusService_requestPersona(BridgePersonaCallback callback, IntPtr callbackData);

  [DllImport ("NimbleCInterfaceNexus2", EntryPoint = "NimbleBridge_NexusService_getDisplayName")]
  private static extern string NimbleBridge_NexusService_getDisplayName();

  [DllImport ("NimbleCInterfaceNexus2", EntryPoint = "NimbleBridge_NexusService_setDisplayName")]
  private static extern void NimbleBridge_NexusService_setDisplayName(string displayName, BridgeDisplayNameCallback callback, IntPtr callbackData);

  [DllImport ("NimbleCInterfaceNexus2", EntryPoint = "NimbleBridge_NexusService_requestServerAuthCode")]
  private static extern void NimbleBridge_NexusService_requestServerAuthCode(string serverClientId, string scope, BridgeServerAuthCodeCallback callback, IntPtr callbackData);

  /// <summary>
  /// personaIds is a pointer built by MarshalUtility.ConvertArrayToPtr from a managed set.
  /// </summary>
  [DllImport ("NimbleCInterfaceNexus2", EntryPoint = "NimbleBridge_NexusService_requestPersonaForPersonaIds")]
  private static extern void NimbleBridge_NexusService_requestPersonaForPersonaIds(IntPtr personaIds, BridgePersonasCallback callback, IntPtr callbackData);

  [DllImport ("NimbleCInterfaceNexus2", EntryPoint = "NimbleBridge_NexusService_requestPersonaForFriends")]
  private static extern void NimbleBridge_NexusService_requestPersonaForFriends(string authenticatorType, IntPtr friendIds, BridgePersonasCallback callback, IntPtr callbackData);

  [DllImport ("NimbleCInterfaceNexus2", EntryPoint = "NimbleBridge_NexusService_requestPersonaForDisplayName")]
  private static extern void NimbleBridge_NexusService_requestPersonaForDisplayName(string searchString, BridgePersonaListCallback callback, IntPtr callbackData);

  [DllImport ("NimbleCInterfaceNexus2", EntryPoint = "NimbleBridge_NexusService_requestPersonaForTagName")]
  private static extern void NimbleBridge_NexusService_requestPersonaForTagName(string searchString, BridgePersonaCallback callback, IntPtr callbackData);

  /// <summary>
  /// pageNumber and pageSize are passed as unsigned ints exactly as the caller gave them.
  /// </summary>
  [DllImport ("NimbleCInterfaceNexus2", EntryPoint = "NimbleBridge_NexusService_requestInactivePersonaLinks")]
  private static extern void NimbleBridge_NexusService_requestInactivePersonaLinks(string authenticatorType, uint pageNumber, uint pageSize, BridgePersonaLinksCallback callback, IntPtr callbackData);

  /// <summary>
  /// Takes no callback, so the caller gets neither a result nor an error from this call.
  /// </summary>
  [DllImport ("NimbleCInterfaceNexus2", EntryPoint = "NimbleBridge_NexusService_changeActivePersona")]
  private static extern void NimbleBridge_NexusService_changeActivePersona(string personaId);
  
  /// <summary>
  /// Private constructor: instances come only from GetComponent.
  /// </summary>
  private NimbleBridge_NexusService() {}

  /// <summary>
  /// Copies the scalar and string fields directly, then parses the ANSI personaProperties text with
  /// SimpleJSON and frees that buffer. Each unmanaged persona must therefore be converted exactly
  /// once, because a second conversion would read memory that has already been released.
  /// OnPersonaCallback runs this conversion inside its main-thread lambda, while the map and list
  /// trampolines run it before scheduling.
  /// </summary>
  private static NimbleBridge_NexusPersona unmanagedPersonaToManaged(UnmanagedNexusPersona cintPersona) {
    var result = new NimbleBridge_NexusPersona();
    result.personaId = cintPersona.personaId;
    result.pidId = cintPersona.pidId;
    result.name = cintPersona.name;
    result.displayName = cintPersona.displayName;
    result.nickName = cintPersona.nickName;
    result.namespaceName = cintPersona.namespaceName;
    result.isVisible = cintPersona.isVisible;
    result.status = cintPersona.status;
    result.statusReasonCode = cintPersona.statusReasonCode;
    result.privacyLevel = cintPersona.privacyLevel;
    result.dateCreated = cintPersona.dateCreated;
    result.lastAuthenticated = cintPersona.lastAuthenticated;
    result.personaProperties = SimpleJSON.JSON.Parse (Marshal.PtrToStringAnsi(cintPersona.personaProperties));
    // The managed side owns this buffer, so it is released here with FreeCoTaskMem once the JSON
    // has been parsed.
    Marshal.FreeCoTaskMem (cintPersona.personaProperties);
    return result;
  }

  public delegate void DisplayNameCallback(string displayName, NimbleBridge_Error error);
  /// <summary>
  /// Cdecl matches the native calling convention for every bridge delegate in this file.
  /// </summary>
  [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
  private delegate void BridgeDisplayNameCallback(string displayName, IntPtr errorPtr, IntPtr callbackDataPtr);

  /// <summary>
  /// MonoPInvokeCallback marks the static method as callable from native code under ahead-of-time
  /// compilation; an instance method or lambda could not stand in for it here.
  /// </summary>
  [MonoPInvokeCallback(typeof(BridgeDisplayNameCallback))]
  private static void OnDisplayNameCallback(string displayName, IntPtr errorPtr, IntPtr callbackDataPtr) {
    var helper = NimbleBridge_CallbackHelper.Get ();
    // The error is wrapped on the calling thread, before the delegate is dispatched.
    var error = new NimbleBridge_Error (errorPtr);
    // Resolves the caller's delegate from the opaque pointer created by MakeCallbackData when the
    // request was made; the cast must match the delegate type that was registered.
    var callback = (DisplayNameCallback) helper.GetData(callbackDataPtr);
    // The delegate runs on the main thread rather than the native thread; the data pointer goes
    // along with the action.
    helper.RunOnMainThread (callbackDataPtr, () => {
        callback(displayName, error);
    });
  }
  
  public delegate void ServerAuthCodeCallback(string authCode, NimbleBridge_Error error);
  [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
  private delegate void BridgeServerAuthCodeCallback(string authCode, IntPtr errorPtr, IntPtr callbackDataPtr);

  [MonoPInvokeCallback(typeof(BridgeServerAuthCodeCallback))]
  private static void OnServerAuthCodeCallback(string authCode, IntPtr errorPtr, IntPtr callbackDataPtr) {
    var helper = NimbleBridge_CallbackHelper.Get ();
    // Same trampoline pattern as OnDisplayNameCallback: wrap the error, look up the delegate,
    // dispatch on the main thread.
    var error = new NimbleBridge_Error (errorPtr);
    var callback = (ServerAuthCodeCallback) helper.GetData(callbackDataPtr);
    helper.RunOnMainThread (callbackDataPtr, () => {
        callback(authCode, error);
    });
  }

  public delegate void PersonaCallback(NimbleBridge_NexusPersona persona, NimbleBridge_Error error);
  [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
  private delegate void BridgePersonaCallback(UnmanagedNexusPersona persona, IntPtr errorPtr, IntPtr callbackDataPtr);
  
  /// <summary>
  /// Serves both RequestPersona and RequestPersonaForTagName, since both register a
  /// PersonaCallback.
  /// </summary>
  [MonoPInvokeCallback(typeof(BridgePersonaCallback))]
  private static void OnPersonaCallback(UnmanagedNexusPersona unmanagedPersona, IntPtr errorPtr, IntPtr callbackDataPtr) {
    var helper = NimbleBridge_CallbackHelper.Get ();
    var error = new NimbleBridge_Error (errorPtr);
    var callback = (PersonaCallback) helper.GetData(callbackDataPtr);
    helper.RunOnMainThread (callbackDataPtr, () => {
        // The persona conversion happens inside the lambda, so the properties buffer is read and
        // freed only when the main thread runs it.
        callback(unmanagedPersonaToManaged(unmanagedPersona), error);
    });
  }
  
  public delegate void PersonasCallback(Dictionary<string, NimbleBridge_NexusPersona> personaMap, NimbleBridge_Error error);
  /// <summary>
  /// Sequential layout keeps length, keys and values in the order the native struct uses.
  /// </summary>
  [StructLayout(LayoutKind.Sequential)]
  private struct PersonaMap {
    /// <summary>
    /// Count of entries in values; the keys array is decoded from its own pointer, not with this
    /// count.
    /// </summary>
    public int length;
    public IntPtr keys;
    public IntPtr values;
  }
  
  [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
  private delegate void BridgePersonasCallback(PersonaMap personaMap, IntPtr errorPtr, IntPtr callbackDataPtr);

  [MonoPInvokeCallback(typeof(BridgePersonasCallback))]
  private static void OnPersonasCallback(PersonaMap personaMap, IntPtr errorPtr, IntPtr callbackDataPtr) {
    var helper = NimbleBridge_CallbackHelper.Get ();
    var error = new NimbleBridge_Error (errorPtr);
    var personas = new Dictionary<string, NimbleBridge_NexusPersona>();
    var keys = MarshalUtility.ConvertPtrToStringArray(personaMap.keys, MarshalUtility.MarshalType.CallbackParam);
    var unmanagedPersonas = MarshalUtility.ConvertPtrToArray<UnmanagedNexusPersona> (personaMap.length, personaMap.values, MarshalUtility.MarshalType.CallbackParam);
    // Keys and personas are paired by index, so the native arrays must stay aligned. The indexer
    // overwrites instead of throwing: keys ["a","a"] leave a single entry holding the second
    // persona.
    for(var i = 0; i < keys.Length; i++) {
      personas[keys[i]] = unmanagedPersonaToManaged(unmanagedPersonas[i]);
    }
    // The dictionary is fully built before dispatch, so every properties buffer is freed before
    // the callback runs.
    var callback = (PersonasCallback) helper.GetData(callbackDataPtr);
    helper.RunOnMainThread (callbackDataPtr, () => {
        callback(personas, error);
    });
  }
  
  public delegate void PersonaListCallback(NimbleBridge_NexusPersona[] personas, NimbleBridge_Error error);
  [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
  private delegate void BridgePersonaListCallback(UnmanagedNexusPersonaArray personasArray, IntPtr error, IntPtr callbackDataPtr);
  
  [MonoPInvokeCallback(typeof(BridgePersonaListCallback))]
  private static void OnPersonaListCallback(UnmanagedNexusPersonaArray personasArray, IntPtr errorPtr, IntPtr callbackDataPtr) {
    var helper = NimbleBridge_CallbackHelper.Get ();
    // Size and Personas from the native array struct decide how many persona structs are read.
    var unmanagedPersonas = MarshalUtility.ConvertPtrToArray<UnmanagedNexusPersona> (personasArray.Size, personasArray.Personas, MarshalUtility.MarshalType.CallbackParam);
    var personas = new NimbleBridge_NexusPersona[unmanagedPersonas.Length];
    // Each persona is converted once, which also frees its properties buffer.
    for(var i = 0; i < unmanagedPersonas.Length; i++) {
      personas[i] = unmanagedPersonaToManaged(unmanagedPersonas[i]);
    }
    var error = new NimbleBridge_Error (errorPtr);
    var callback = (PersonaListCallback) helper.GetData(callbackDataPtr);
    helper.RunOnMainThread (callbackDataPtr, () => {
        callback(personas, error);
    });
  }

  public delegate void PersonaLinksCallback(string[] personaIds, NimbleBridge_Error error);
  [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
  private delegate void BridgePersonaLinksCallback(IntPtr personaIds, IntPtr error, IntPtr callbackDataPtr);
  
  [MonoPInvokeCallback(typeof(BridgePersonaLinksCallback))]
  private static void OnPersonaLinksCallback(IntPtr personaIdsPtr, IntPtr errorPtr, IntPtr callbackDataPtr) {
    var helper = NimbleBridge_CallbackHelper.Get ();
    // Decodes the id list with the CallbackParam marshal type, matching the other callback-side
    // conversions.
    var personaIds = MarshalUtility.ConvertPtrToStringArray(personaIdsPtr, MarshalUtility.MarshalType.CallbackParam);
    var error = new NimbleBridge_Error(errorPtr);
    var callback = (PersonaLinksCallback) helper.GetData(callbackDataPtr);
    helper.RunOnMainThread (callbackDataPtr, () => {
        callback(personaIds, error);
    });
  }
  
  /// <summary>
  /// Returns a fresh stateless wrapper on every call; all instances behave the same.
  /// </summary>
  public static NimbleBridge_NexusService GetComponent() {
    return new NimbleBridge_NexusService();
  }

  /// <summary>
  /// The returned handle is the only way to unregister later, so callers need to keep it.
  /// </summary>
  public StatusUpdateListener AddStatusUpdateListener(StatusUpdateCallback callback) {
    IntPtr callbackDataPtr = NimbleBridge_CallbackHelper.Get().MakeCallbackData(callback);
    return new StatusUpdateListener(NimbleBridge_NexusService_addStatusUpdateListener(OnStatusUpdateCallback, callbackDataPtr));
  }

  /// <summary>
  /// The zero check makes repeated removal a no-op; passing null throws a NullReferenceException.
  /// </summary>
  public void RemoveStatusUpdateListener(StatusUpdateListener listener) {
    if(listener.listener != IntPtr.Zero) {
      NimbleBridge_NexusService_removeStatusUpdateListener(listener.listener);
      listener.listener = IntPtr.Zero;
    }
  }

  [MonoPInvokeCallback(typeof(BridgeStatusUpdateCallback))]
  private static void OnStatusUpdateCallback(StatusInfoImpl statusInfoImpl, IntPtr callbackDataPtr) {
    var helper = NimbleBridge_CallbackHelper.Get ();
    var statusInfo = statusInfoImpl.ToStatusInfo();
    var callback = (StatusUpdateCallback) helper.GetData(callbackDataPtr);
    helper.RunOnMainThread (callbackDataPtr, () => {
        callback(statusInfo);
    });
  }

  [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
  private delegate void BridgeStatusUpdateCallback(StatusInfoImpl statusInfoImpl, IntPtr callbackDataPtr);

  /// <summary>
  /// Synchronous read of the current status, converted the same way listener updates are.
  /// </summary>
  public StatusInfo GetStatusInfo() {
    return NimbleBridge_NexusService_getStatusInfo().ToStatusInfo();
  }

  public HashSet<string> GetLoggedInAuthenticators() {
    // The set drops duplicates: ["a","a","b"] yields two entries.
    var authenticators = MarshalUtility.ConvertPtrToStringArray(NimbleBridge_NexusService_getLoggedInAuthenticators(), MarshalUtility.MarshalType.ReturnValue);
    return new HashSet<string>(authenticators);
  }

  public string GetAccessToken() {
    return NimbleBridge_NexusService_getAccessToken();
  }

  /// <summary>
  /// Synchronous fetch; the conversion frees the properties buffer, so the native struct must not
  /// be used again.
  /// </summary>
  public NimbleBridge_NexusPersona GetPersona() {
    return unmanagedPersonaToManaged(NimbleBridge_NexusService_getPersona());
  }

  /// <summary>
  /// Asynchronous counterpart of GetPersona; the result arrives through OnPersonaCallback.
  /// </summary>
  public void RequestPersona(PersonaCallback callback) {
    IntPtr callbackDataPtr = NimbleBridge_CallbackHelper.Get().MakeCallbackData(callback);
    NimbleBridge_NexusService_requestPersona(OnPersonaCallback, callbackDataPtr);
  }

  public string GetDisplayName() {
    return NimbleBridge_NexusService_getDisplayName();
  }

  /// <summary>
  /// The native side reports the outcome through OnDisplayNameCallback with the resulting name and
  /// an error.
  /// </summary>
  public void SetDisplayName(string displayName, DisplayNameCallback callback) {
    IntPtr callbackDataPtr = NimbleBridge_CallbackHelper.Get().MakeCallbackData(callback);
    NimbleBridge_NexusService_setDisplayName(displayName, OnDisplayNameCallback, callbackDataPtr);
  }

  /// <summary>
  /// serverClientId and scope are forwarded unchanged; the code arrives through
  /// OnServerAuthCodeCallback.
  /// </summary>
  public void RequestServerAuthCode(string serverClientId, string scope, ServerAuthCodeCallback callback) {
    IntPtr callbackDataPtr = NimbleBridge_CallbackHelper.Get().MakeCallbackData(callback);
    NimbleBridge_NexusService_requestServerAuthCode(serverClientId, scope, OnServerAuthCodeCallback, callbackDataPtr);
  }

  public void RequestPersonaForPersonaIds(HashSet<string> personaIds, PersonasCallback callback) {
    // The id set is converted to a native array before the callback is registered and the request
    // is made.
    IntPtr personaIdsPtr = MarshalUtility.ConvertArrayToPtr(personaIds);
    IntPtr callbackDataPtr = NimbleBridge_CallbackHelper.Get().MakeCallbackData(callback);
    NimbleBridge_NexusService_requestPersonaForPersonaIds(personaIdsPtr, OnPersonasCallback, callbackDataPtr);
  }

  /// <summary>
  /// Same flow as RequestPersonaForPersonaIds, with authenticatorType added and friend ids in place
  /// of persona ids; both end in OnPersonasCallback.
  /// </summary>
  public void RequestPersonaForFriends(string authenticatorType, HashSet<string> friendIds, PersonasCallback callback) {
    IntPtr friendIdsPtr = MarshalUtility.ConvertArrayToPtr(friendIds);
    IntPtr callbackDataPtr = NimbleBridge_CallbackHelper.Get().MakeCallbackData(callback);
    NimbleBridge_NexusService_requestPersonaForFriends(authenticatorType, friendIdsPtr, OnPersonasCallback, callbackDataPtr);
  }

  /// <summary>
  /// Results come back as an array through OnPersonaListCallback, converted in the order the native
  /// side supplies them.
  /// </summary>
  public void RequestPersonaForDisplayName(string searchString, PersonaListCallback callback) {
    IntPtr callbackDataPtr = NimbleBridge_CallbackHelper.Get().MakeCallbackData(callback);
    NimbleBridge_NexusService_requestPersonaForDisplayName(searchString, OnPersonaListCallback, callbackDataPtr);
  }

  /// <summary>
  /// Reuses OnPersonaCallback, so a single persona comes back just as it does for RequestPersona.
  /// </summary>
  public void RequestPersonaForTagName(string searchString, PersonaCallback callback) {
    IntPtr callbackDataPtr = NimbleBridge_CallbackHelper.Get().MakeCallbackData(callback);
    NimbleBridge_NexusService_requestPersonaForTagName(searchString, OnPersonaCallback, callbackDataPtr);
  }

  /// <summary>
  /// Results are only persona id strings, delivered through OnPersonaLinksCallback.
  /// </summary>
  public void RequestInactivePersonaLinks(string authenticatorType, uint pageNumber, uint pageSize, PersonaLinksCallback callback) {
    IntPtr callbackDataPtr = NimbleBridge_CallbackHelper.Get().MakeCallbackData(callback);
    NimbleBridge_NexusService_requestInactivePersonaLinks(authenticatorType, pageNumber, pageSize, OnPersonaLinksCallback, callbackDataPtr);
  }

  public void ChangeActivePersona(string personaId) {
    NimbleBridge_NexusService_changeActivePersona(personaId);
  }
}
/// <summary>
/// Stateless facade over native social sharing: attribution listeners, URL requests, and reading or
/// clearing stored attribution data.
/// </summary>
public class NimbleBridge_NexusSocialSharing {
  /// <summary>
  /// Listener handle with the same lifecycle as StatusUpdateListener: created only by
  /// AddAttributionUpdateListener and zeroed on removal.
  /// </summary>
  public class AttributionUpdateListener {
    internal IntPtr listener;
    internal AttributionUpdateListener(IntPtr listener) {
      this.listener = listener;
    }
  }
  public delegate void AttributionUpdateCallback(string attributionData);

  [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
  private delegate void BridgeAttributionUpdateCallback(string attributionData, IntPtr callbackDataPtr);
  [DllImport ("NimbleCInterfaceNexus2", EntryPoint = "NimbleBridge_NexusSocialSharing_addAttributionUpdateListener")]
  private static extern IntPtr NimbleBridge_NexusSocialSharing_addAttributionUpdateListener(BridgeAttributionUpdateCallback callback, IntPtr callbackData);

  [DllImport ("NimbleCInterfaceNexus2", EntryPoint = "NimbleBridge_NexusSocialSharing_removeAttributionUpdateListener")]
  private static extern void NimbleBridge_NexusSocialSharing_removeAttributionUpdateListener(IntPtr listener);

  [DllImport ("NimbleCInterfaceNexus2", EntryPoint = "NimbleBridge_NexusSocialSharing_requestURL")]
  private static extern void NimbleBridge_NexusSocialSharing_requestURL(string targetApp, string data, BridgeRequestCallback requestCallback, IntPtr callbackData);

  [DllImport ("NimbleCInterfaceNexus2", EntryPoint = "NimbleBridge_NexusSocialSharing_getAttributionData")]
  private static extern string NimbleBridge_NexusSocialSharing_getAttributionData();

  [DllImport ("NimbleCInterfaceNexus2", EntryPoint = "NimbleBridge_NexusSocialSharing_clearAttributionData")]
  private static extern void NimbleBridge_NexusSocialSharing_clearAttributionData();
  

  private NimbleBridge_NexusSocialSharing() {}

  public delegate void RequestCallback(string url, NimbleBridge_Error error);
  [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
  private delegate void BridgeRequestCallback(string url, IntPtr error, IntPtr callbackDataPtr);

  /// <summary>
  /// Attribution updates carry only a string and no error object, so nothing is wrapped before
  /// dispatch.
  /// </summary>
  [MonoPInvokeCallback(typeof(BridgeAttributionUpdateCallback))]
  private static void OnAttributionUpdateCallback(string attributionData, IntPtr callbackDataPtr) {
    var helper = NimbleBridge_CallbackHelper.Get ();
    var callback = (AttributionUpdateCallback) helper.GetData(callbackDataPtr);
    helper.RunOnMainThread (callbackDataPtr, () => {
        callback(attributionData);
    });
  }

  [MonoPInvokeCallback(typeof(BridgeRequestCallback))]
  private static void OnRequestCallback(string url, IntPtr errorPtr, IntPtr callbackDataPtr) {
    var helper = NimbleBridge_CallbackHelper.Get ();
    var error = new NimbleBridge_Error (errorPtr);
    var callback = (RequestCallback) helper.GetData(callbackDataPtr);
    helper.RunOnMainThread (callbackDataPtr, () => {
        callback(url, error);
    });
  }
  
  public static NimbleBridge_NexusSocialSharing GetComponent() {
    return new NimbleBridge_NexusSocialSharing();
  }

  /// <summary>
  /// Registers the delegate with the callback helper and wraps the native listener pointer the add
  /// call returns.
  /// </summary>
  public AttributionUpdateListener AddAttributionUpdateListener(AttributionUpdateCallback callback) {
    IntPtr callbackDataPtr = NimbleBridge_CallbackHelper.Get().MakeCallbackData(callback);
    return new AttributionUpdateListener(NimbleBridge_NexusSocialSharing_addAttributionUpdateListener(OnAttributionUpdateCallback, callbackDataPtr));
  }

  /// <summary>
  /// The zero check makes repeated removal harmless, as in RemoveStatusUpdateListener.
  /// </summary>
  public void RemoveAttributionUpdateListener(AttributionUpdateListener listener) {
    if(listener.listener != IntPtr.Zero) {
      NimbleBridge_NexusSocialSharing_removeAttributionUpdateListener(listener.listener);
      listener.listener = IntPtr.Zero;
    }
  }

  /// <summary>
  /// targetApp and data are forwarded unchanged; the URL arrives through OnRequestCallback.
  /// </summary>
  public void RequestURL(string targetApp, string data, RequestCallback callback) {
    IntPtr callbackDataPtr = NimbleBridge_CallbackHelper.Get().MakeCallbackData(callback);
    NimbleBridge_NexusSocialSharing_requestURL(targetApp, data, OnRequestCallback, callbackDataPtr);
  }

  /// <summary>
  /// Synchronous read of the attribution data the native layer currently holds.
  /// </summary>
  public string GetAttributionData() {
    return NimbleBridge_NexusSocialSharing_getAttributionData();
  }

  /// <summary>
  /// Clears the stored attribution data on the native side; GetAttributionData reads from that same
  /// store.
  /// </summary>
  public void ClearAttributionData() {
    NimbleBridge_NexusSocialSharing_clearAttributionData();
  }
}
/// <summary>
/// Stateless facade that starts the native default service and registers the handler for persona
/// conflicts.
/// </summary>
public class NimbleBridge_NexusDefaultService {
  public delegate void PersonaConflictCallback(NimbleBridge_NexusPersonaConflictResolver resolver);
  [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
  private delegate void BridgePersonaConflictCallback(IntPtr resolverPtr, IntPtr callbackDataPtr);
  
  /// <summary>
  /// Unlike the other entry points, this one returns its error synchronously as the call's result.
  /// </summary>
  [DllImport ("NimbleCInterfaceNexus2", EntryPoint = "NimbleBridge_NexusDefaultService_initialize")]
  private static extern NimbleBridge_Error NimbleBridge_NexusDefaultService_initialize(string anonymousSecretKey, BridgePersonaConflictCallback callback, IntPtr callbackData);
  
  private NimbleBridge_NexusDefaultService() {}

  [MonoPInvokeCallback(typeof(BridgePersonaConflictCallback))]
  private static void OnPersonaConflictCallback(IntPtr resolverPtr, IntPtr callbackDataPtr) {
    var helper = NimbleBridge_CallbackHelper.Get ();
    // The resolver wraps the raw native pointer before the main-thread dispatch, so the callback
    // receives a managed object.
    var resolver = new NimbleBridge_NexusPersonaConflictResolver(resolverPtr);
    var callback = (PersonaConflictCallback) helper.GetData(callbackDataPtr);
    helper.RunOnMainThread (callbackDataPtr, () => {
        callback(resolver);
    });
  }
  
  public static NimbleBridge_NexusDefaultService GetComponent() {
    return new NimbleBridge_NexusDefaultService();
  }

  /// <summary>
  /// The conflict callback stays registered through the helper's data pointer and may be called
  /// later, while the returned error reports only the immediate outcome of initialization.
  /// </summary>
  public NimbleBridge_Error Initialize(string anonymousSecretKey, PersonaConflictCallback callback) {
    IntPtr callbackDataPtr = NimbleBridge_CallbackHelper.Get().MakeCallbackData(callback);
    return NimbleBridge_NexusDefaultService_initialize(anonymousSecretKey, OnPersonaConflictCallback, callbackDataPtr);
  }
}
