/*
 * Wraps a native friends result that describes which slice of the friend list a range refresh
 * covered. Each getter forwards to a NimbleCInterface export, passing this wrapper object itself
 * as the argument, and returns the native value unchanged with no caching or range checks.
 */
using System;
using System.Runtime.InteropServices;

public class NimbleBridge_FriendsRangeRefreshResult : NimbleBridge_FriendsRefreshResult
{
    [DllImport("NimbleCInterface", EntryPoint = "NimbleBridge_FriendsRangeRefreshResult_getRefreshStartIndex")]
    static extern int NimbleBridge_FriendsRangeRefreshResult_getRefreshStartIndex(NimbleBridge_FriendsRangeRefreshResult wrapper);

    [DllImport("NimbleCInterface", EntryPoint = "NimbleBridge_FriendsRangeRefreshResult_getRefreshSize")]
    static extern int NimbleBridge_FriendsRangeRefreshResult_getRefreshSize(NimbleBridge_FriendsRangeRefreshResult wrapper);

    [DllImport("NimbleCInterface", EntryPoint = "NimbleBridge_FriendsRangeRefreshResult_getTotalFriendCount")]
    static extern int NimbleBridge_FriendsRangeRefreshResult_getTotalFriendCount(NimbleBridge_FriendsRangeRefreshResult wrapper);

    [DllImport("NimbleCInterface", EntryPoint = "NimbleBridge_FriendsRangeRefreshResult_isFriendListEndInRefresh")]
    static extern Boolean NimbleBridge_FriendsRangeRefreshResult_isFriendListEndInRefresh(NimbleBridge_FriendsRangeRefreshResult wrapper);
    
    /// <summary>
    /// Adopts a handle that native code already produced; internal, so only code in this assembly
    /// wraps such results.
    /// </summary>
    internal NimbleBridge_FriendsRangeRefreshResult(IntPtr handle) : base(handle)
    {
    }

    /// <summary>
    /// Start position of the refreshed slice, as reported by the native result.
    /// </summary>
    public int GetRefreshStartIndex()
    {
        return NimbleBridge_FriendsRangeRefreshResult_getRefreshStartIndex(this);
    }

    public int GetRefreshSize()
    {
        return NimbleBridge_FriendsRangeRefreshResult_getRefreshSize(this);
    }

    /// <summary>
    /// Size of the whole friend list, as opposed to the slice that GetRefreshSize reports.
    /// </summary>
    public int GetTotalFriendCount()
    {
        return NimbleBridge_FriendsRangeRefreshResult_getTotalFriendCount(this);
    }

    /// <summary>
    /// The extern above returns Boolean with default marshalling, which reads a 4-byte value from
    /// native.
    /// </summary>
    public bool IsFriendListEndInRefresh()
    {
        return NimbleBridge_FriendsRangeRefreshResult_isFriendListEndInRefresh(this);
    }
}
