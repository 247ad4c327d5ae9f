/*
 * Builds a refresh scope aimed at image URLs for chosen friend ids, shaped like the identity-info
 * scope. The constructor marshals the id array, creates the native scope from it and stores the
 * resulting handle; GetTargetedFriendIds converts the native id list back into strings.
 */
using System;
using System.Runtime.InteropServices;

public class NimbleBridge_FriendsRefreshImageUrl : NimbleBridge_FriendsRefreshScope
{
    [DllImport("NimbleCInterface", EntryPoint = "NimbleBridge_FriendsRefreshImageUrl_FriendsRefreshImageUrl")]
    static extern IntPtr NimbleBridge_FriendsRefreshImageUrl_FriendsRefreshImageUrl(IntPtr userIds);

    [DllImport("NimbleCInterface", EntryPoint = "NimbleBridge_FriendsRefreshImageUrl_getTargetedFriendIds")]
    static extern IntPtr NimbleBridge_FriendsRefreshImageUrl_getTargetedFriendIds(NimbleBridge_FriendsRefreshImageUrl wrapper);

    /// <summary>
    /// Starts from a zero handle because the native scope needs the converted id array first.
    /// </summary>
    public NimbleBridge_FriendsRefreshImageUrl(String[] userIds) : base(System.IntPtr.Zero)
    {
        var userIdsWrapper = MarshalUtility.ConvertArrayToPtr(userIds);
        // Installs the handle of the newly created native scope in place of the zero handle.
        base.SetHandle(NimbleBridge_FriendsRefreshImageUrl_FriendsRefreshImageUrl(userIdsWrapper));
    }

    internal NimbleBridge_FriendsRefreshImageUrl(System.IntPtr handle) : base(handle)
    {
    }
    
    public String[] GetTargetedFriendIds()
    {
        var ptr = NimbleBridge_FriendsRefreshImageUrl_getTargetedFriendIds(this);
        // Converted with the ReturnValue marshal type, as the pointer comes back from a native
        // call.
        return MarshalUtility.ConvertPtrToStringArray(ptr, MarshalUtility.MarshalType.ReturnValue);
    }
}
