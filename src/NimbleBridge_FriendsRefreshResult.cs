/*
 * Owning wrapper for one refresh outcome: OnRefreshCallback creates it from the native result
 * pointer, and the caller queries success, the error and the updated friends, each by a direct
 * call into the native library.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using UnityEngine;


public class NimbleBridge_FriendsRefreshResult : SafeHandle
{
    [DllImport("NimbleCInterface", EntryPoint = "NimbleBridge_FriendsRefreshResult_dispose")]
    private static extern void NimbleBridge_FriendsRefreshResult_dispose(IntPtr wrapper);

    [DllImport("NimbleCInterface", EntryPoint = "NimbleBridge_FriendsRefreshResult_isSuccess")]
    private static extern bool NimbleBridge_FriendsRefreshResult_isSuccess(NimbleBridge_FriendsRefreshResult wrapper);

    [DllImport("NimbleCInterface", EntryPoint = "NimbleBridge_FriendsRefreshResult_getError")]
    private static extern NimbleBridge_Error NimbleBridge_FriendsRefreshResult_getError(NimbleBridge_FriendsRefreshResult wrapper);

    [DllImport("NimbleCInterface", EntryPoint = "NimbleBridge_FriendsRefreshResult_getUpdatedFriends")]
    private static extern IntPtr NimbleBridge_FriendsRefreshResult_getUpdatedFriends(NimbleBridge_FriendsRefreshResult wrapper);

    internal NimbleBridge_FriendsRefreshResult(IntPtr handle) : base(IntPtr.Zero, true) {
        this.SetHandle(handle);
    }

    /// <summary>
    /// A zero handle counts as invalid, so ReleaseHandle never runs for it.
    /// </summary>
    public override bool IsInvalid {
        get { return handle == IntPtr.Zero; }
    }

    protected override bool ReleaseHandle() {
        NimbleBridge_FriendsRefreshResult_dispose(handle);
        return true;
    }

    public bool IsSuccess() {
        return NimbleBridge_FriendsRefreshResult_isSuccess(this);
    }

    /// <summary>
    /// The error is marshaled straight from the native call's return value.
    /// </summary>
    public NimbleBridge_Error GetError() {
        return NimbleBridge_FriendsRefreshResult_getError(this);
    }

    /// <summary>
    /// Each element pointer in the returned native array becomes its own NimbleBridge_User wrapper
    /// through the converter lambda.
    /// </summary>
    public NimbleBridge_User[] GetUpdatedFriends() {
        IntPtr ptr = NimbleBridge_FriendsRefreshResult_getUpdatedFriends(this);
        return MarshalUtility.ConvertPtrToArray(ptr, userPtr => new NimbleBridge_User(userPtr));
    }
}
