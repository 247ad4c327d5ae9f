/*
 * Wraps a native friends-list pointer in a SafeHandle so the native object is disposed once the
 * managed wrapper is released, and forwards reads of friend IDs, profiles, counts and page size
 * straight to exported C functions. A refresh records the scope's concrete type and the caller's
 * delegate as callback data, then hands the native side a pointer to that data plus the static
 * OnRefreshCallback. When the native side calls back, the recorded type decides which managed
 * wrappers are built around the returned pointers. The caller's delegate is then queued through
 * the callback helper under the same data pointer.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using UnityEngine;


public class NimbleBridge_FriendsList : SafeHandle
{
    [DllImport("NimbleCInterface", EntryPoint = "NimbleBridge_FriendsList_dispose")]
    private static extern void NimbleBridge_FriendsList_dispose(IntPtr wrapper);

    /// <summary>
    /// Passing the SafeHandle itself lets the marshaler hold a reference on the handle for the
    /// duration of the native call.
    /// </summary>
    [DllImport("NimbleCInterface", EntryPoint = "NimbleBridge_FriendsList_isNull")]
    private static extern bool NimbleBridge_FriendsList_isNull(NimbleBridge_FriendsList wrapper);

    [DllImport("NimbleCInterface", EntryPoint = "NimbleBridge_FriendsList_getFriends")]
    private static extern IntPtr NimbleBridge_FriendsList_getFriends(NimbleBridge_FriendsList wrapper);

    [DllImport("NimbleCInterface", EntryPoint = "NimbleBridge_FriendsList_getFriendProfile")]
    private static extern IntPtr NimbleBridge_FriendsList_getFriendProfile(NimbleBridge_FriendsList wrapper, string userId);

    [DllImport("NimbleCInterface", EntryPoint = "NimbleBridge_FriendsList_getTotalFriendCount")]
    private static extern int NimbleBridge_FriendsList_getTotalFriendCount(NimbleBridge_FriendsList wrapper);

    [DllImport("NimbleCInterface", EntryPoint = "NimbleBridge_FriendsList_refreshFriendsList")]
    private static extern void NimbleBridge_FriendsList_refreshFriendsList(NimbleBridge_FriendsList friendsList, NimbleBridge_FriendsRefreshScope refreshScope, BridgeRefreshCallback callback, IntPtr callbackData);

    [DllImport("NimbleCInterface", EntryPoint = "NimbleBridge_FriendsList_getRefreshPageSize")]
    private static extern int NimbleBridge_FriendsList_getRefreshPageSize(NimbleBridge_FriendsList wrapper);

    private NimbleBridge_FriendsList() : base(IntPtr.Zero, true) {}
    internal NimbleBridge_FriendsList(IntPtr handle) : base(IntPtr.Zero, true) {
        this.SetHandle(handle);
    }

    //Callback to wrap refresh callback
    private enum RefreshScopeType
    {
        /// <summary>
        /// Tags which concrete scope class started the refresh, so the callback can pick the
        /// matching wrapper types.
        /// </summary>
        BASIC_INFO,
        IDENTITY_INFO,
        IMAGE_URL
    };

    /// <summary>
    /// Boxed into the callback helper by RefreshFriendsList and unboxed by OnRefreshCallback; the
    /// same pointer identifies it in both places.
    /// </summary>
    private struct BridgeRefreshCallbackData {
        public RefreshScopeType type;
        public RefreshCallback callback;

        public BridgeRefreshCallbackData(RefreshScopeType type, RefreshCallback callback) {
            this.type = type;
            this.callback = callback;
        }
    };

    /// <summary>
    /// Declares the native-callable signature as Cdecl; every argument arrives as a raw pointer.
    /// </summary>
    [UnmanagedFunctionPointer (CallingConvention.Cdecl)]
    private delegate void BridgeRefreshCallback(IntPtr friendsListPtr, IntPtr refreshScopePtr, IntPtr refreshResultPtr, IntPtr callbackDataPtr);

    /// <summary>
    /// Must be static and carry this attribute so the Mono AOT runtime can give native code a
    /// pointer to it; per-call state travels through callbackDataPtr instead.
    /// </summary>
    [MonoPInvokeCallback (typeof (BridgeRefreshCallback))]
    private static void OnRefreshCallback (IntPtr friendsListPtr, IntPtr refreshScopePtr, IntPtr refreshResultPtr, IntPtr callbackDataPtr) {
        NimbleBridge_CallbackHelper helper = NimbleBridge_CallbackHelper.Get ();
        BridgeRefreshCallbackData callbackData = (BridgeRefreshCallbackData)helper.GetData(callbackDataPtr);
        // Each raw pointer gets a new owning wrapper, so each will call its own dispose export
        // when released.
        NimbleBridge_FriendsList friendsList = new NimbleBridge_FriendsList(friendsListPtr);
        NimbleBridge_FriendsRefreshScope refreshScope = null;
        NimbleBridge_FriendsRefreshResult refreshResult = null;

        // BASIC_INFO is the only case that wraps the result as a range result; an unmatched type
        // leaves scope and result null, and the callback still runs with those nulls.
        if (callbackData.type == RefreshScopeType.BASIC_INFO) {
            refreshScope = new NimbleBridge_FriendsRefreshBasicInfo(refreshScopePtr);
            refreshResult = new NimbleBridge_FriendsRangeRefreshResult(refreshResultPtr);
        }
        else if (callbackData.type == RefreshScopeType.IDENTITY_INFO) {
            refreshScope = new NimbleBridge_FriendsRefreshIdentityInfo(refreshScopePtr);
            refreshResult = new NimbleBridge_FriendsRefreshResult(refreshResultPtr);
        }
        else if (callbackData.type == RefreshScopeType.IMAGE_URL) {
            refreshScope = new NimbleBridge_FriendsRefreshImageUrl(refreshScopePtr);
            refreshResult = new NimbleBridge_FriendsRefreshResult(refreshResultPtr);
        }
        // The caller's delegate runs inside the queued action, not on the thread that invoked
        // OnRefreshCallback.
        helper.RunOnMainThread(callbackDataPtr, () => {
            callbackData.callback(friendsList, refreshScope, refreshResult);
        });
    }

    /// <summary>
    /// Zero means no native object; SafeHandle skips ReleaseHandle for an invalid handle.
    /// </summary>
    public override bool IsInvalid {
        get { return handle == IntPtr.Zero; }
    }

    protected override bool ReleaseHandle() {
        NimbleBridge_FriendsList_dispose(handle);
        return true;
    }

    public bool IsNull() {
        return NimbleBridge_FriendsList_isNull(this);
    }

    public string[] GetFriends() {
        IntPtr ptr = NimbleBridge_FriendsList_getFriends(this);
        return MarshalUtility.ConvertPtrToStringArray(ptr, MarshalUtility.MarshalType.ReturnValue);
    }

    /// <summary>
    /// The returned pointer is wrapped as-is; no null check happens here.
    /// </summary>
    public NimbleBridge_User GetFriendProfile(string userId) {
        return new NimbleBridge_User(NimbleBridge_FriendsList_getFriendProfile(this, userId));
    }

    public int GetTotalFriendCount() {
        return NimbleBridge_FriendsList_getTotalFriendCount(this);
    }

    public delegate void RefreshCallback(NimbleBridge_FriendsList friendsList, NimbleBridge_FriendsRefreshScope refreshScope, NimbleBridge_FriendsRefreshResult refreshResult);

    /// <summary>
    /// Matching uses exact GetType equality, so a subclass of one of the three scope types matches
    /// none and callbackDataPtr stays zero; a null refreshScope throws NullReferenceException
    /// before any native call.
    /// </summary>
    public void RefreshFriendsList(NimbleBridge_FriendsRefreshScope refreshScope, RefreshCallback callback) {
        IntPtr callbackDataPtr = IntPtr.Zero;

        if (refreshScope.GetType() == typeof(NimbleBridge_FriendsRefreshBasicInfo))
            callbackDataPtr = NimbleBridge_CallbackHelper.Get().MakeCallbackData(new BridgeRefreshCallbackData(RefreshScopeType.BASIC_INFO, callback));
        else if (refreshScope.GetType() == typeof(NimbleBridge_FriendsRefreshIdentityInfo))
            callbackDataPtr = NimbleBridge_CallbackHelper.Get().MakeCallbackData(new BridgeRefreshCallbackData(RefreshScopeType.IDENTITY_INFO, callback));
        else if (refreshScope.GetType() == typeof(NimbleBridge_FriendsRefreshImageUrl))
            callbackDataPtr = NimbleBridge_CallbackHelper.Get().MakeCallbackData(new BridgeRefreshCallbackData(RefreshScopeType.IMAGE_URL, callback));

        // The marshaler turns OnRefreshCallback into a function pointer, and the native side later
        // invokes it with callbackDataPtr.
        NimbleBridge_FriendsList_refreshFriendsList(this, refreshScope, OnRefreshCallback, callbackDataPtr);
    }

    public int GetRefreshPageSize() {
        return NimbleBridge_FriendsList_getRefreshPageSize(this);
    }
}
