/*
 * Builds a refresh scope aimed at identity info for a chosen set of friend ids, and can read those
 * ids back. The public constructor converts the managed id array to a native pointer first, then
 * creates the native scope and installs its handle. GetTargetedFriendIds turns the native array
 * back into managed strings.
 */
using System;
using System.Runtime.InteropServices;

public class NimbleBridge_FriendsRefreshIdentityInfo : NimbleBridge_FriendsRefreshScope
{
    [DllImport("NimbleCInterface", EntryPoint = "NimbleBridge_FriendsRefreshIdentityInfo_FriendsRefreshIdentityInfo")]
    static extern IntPtr NimbleBridge_FriendsRefreshIdentityInfo_FriendsRefreshIdentityInfo(IntPtr userIds);

    [DllImport("NimbleCInterface", EntryPoint = "NimbleBridge_FriendsRefreshIdentityInfo_getTargetedFriendIds")]
    static extern IntPtr NimbleBridge_FriendsRefreshIdentityInfo_getTargetedFriendIds(NimbleBridge_FriendsRefreshIdentityInfo wrapper);

    /// <summary>
    /// The base starts with a zero handle because the ids must be marshalled before the native
    /// constructor can run.
    /// </summary>
    public NimbleBridge_FriendsRefreshIdentityInfo(String[] userIds) : base(System.IntPtr.Zero)
    {
        var userIdsWrapper = MarshalUtility.ConvertArrayToPtr(userIds);
        // SetHandle replaces the zero handle, so the wrapper has a real native object once the
        // constructor returns.
        base.SetHandle(NimbleBridge_FriendsRefreshIdentityInfo_FriendsRefreshIdentityInfo(userIdsWrapper));
    }

    internal NimbleBridge_FriendsRefreshIdentityInfo(System.IntPtr handle) : base(handle)
    {
    }
    
    public String[] GetTargetedFriendIds()
    {
        var ptr = NimbleBridge_FriendsRefreshIdentityInfo_getTargetedFriendIds(this);
        // The pointer is tagged as a return value so MarshalUtility applies its return-value
        // handling during conversion.
        return MarshalUtility.ConvertPtrToStringArray(ptr, MarshalUtility.MarshalType.ReturnValue);
    }
}
