/*
 * Exposes the native friends service as callback-based operations for user search, invitation
 * listing and sending or answering invitations. Each public method registers the caller's delegate
 * with NimbleBridge_CallbackHelper to get an opaque pointer. It then hands that pointer and a
 * static trampoline to the native export. When native code calls back, the trampoline wraps the
 * raw result pointers in managed objects, looks up the stored delegate by that pointer and asks
 * the helper to run it on the main thread. The instance holds no state, so any instance from
 * GetComponent behaves the same.
 */
using System;
using System.Runtime.InteropServices;
using AOT;

public class NimbleBridge_OriginFriendsService
{
    /// <summary>
    /// Each export takes a trampoline delegate plus the callbackData pointer, which native returns
    /// unchanged when it calls back.
    /// </summary>
    [DllImport("NimbleCInterface", EntryPoint = "NimbleBridge_OriginFriendsService_searchUserByEmail")]
    static extern void NimbleBridge_OriginFriendsService_searchUserByEmail(string email, BridgeUserSearchCallback callback, IntPtr callbackData);
    [DllImport("NimbleCInterface", EntryPoint = "NimbleBridge_OriginFriendsService_searchUserByDisplayName")]
    static extern void NimbleBridge_OriginFriendsService_searchUserByDisplayName(string namePrefix, BridgeUserSearchCallback callback, IntPtr callbackData);
    [DllImport("NimbleCInterface", EntryPoint = "NimbleBridge_OriginFriendsService_listFriendInvitationsSent")]
    static extern void NimbleBridge_OriginFriendsService_listFriendInvitationsSent(BridgeUserSearchCallback callback, IntPtr callbackData);
    [DllImport("NimbleCInterface", EntryPoint = "NimbleBridge_OriginFriendsService_listFriendInvitationsReceived")]
    static extern void NimbleBridge_OriginFriendsService_listFriendInvitationsReceived(BridgeUserSearchCallback callback, IntPtr callbackData);
    [DllImport("NimbleCInterface", EntryPoint = "NimbleBridge_OriginFriendsService_sendFriendInvitation")]
    static extern void NimbleBridge_OriginFriendsService_sendFriendInvitation(string pid, string comment, BridgeFriendInvitationCallback callback, IntPtr callbackData);
    [DllImport("NimbleCInterface", EntryPoint = "NimbleBridge_OriginFriendsService_acceptFriendInvitation")]
    static extern void NimbleBridge_OriginFriendsService_acceptFriendInvitation(string pid, BridgeFriendInvitationCallback callback, IntPtr callbackData);
    [DllImport("NimbleCInterface", EntryPoint = "NimbleBridge_OriginFriendsService_declineFriendInvitation")]
    static extern void NimbleBridge_OriginFriendsService_declineFriendInvitation(string pid, BridgeFriendInvitationCallback callback, IntPtr callbackData);
    [DllImport("NimbleCInterface", EntryPoint = "NimbleBridge_OriginFriendsService_sendInvitationOverEmail")]
    static extern void NimbleBridge_OriginFriendsService_sendInvitationOverEmail(IntPtr targets, string title, string message, BridgeFriendInvitationCallback callback, IntPtr callbackData);
    [DllImport("NimbleCInterface", EntryPoint = "NimbleBridge_OriginFriendsService_sendInvitationOverSMS")]
    static extern void NimbleBridge_OriginFriendsService_sendInvitationOverSMS(IntPtr targets, string message, BridgeFriendInvitationCallback callback, IntPtr callbackData);

    /// <summary>
    /// Private, so instances come only from GetComponent.
    /// </summary>
    private NimbleBridge_OriginFriendsService()
    {
    }
    
    /// <summary>
    /// Cdecl delegate describing the native signature for results that carry a user list;
    /// OnUserSearchCallback is passed where this type is expected.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void BridgeUserSearchCallback(IntPtr usersPtr, IntPtr errorPtr, IntPtr callbackDataPtr);

    /// <summary>
    /// AOT runtimes can call back into managed code only through static methods marked with this
    /// attribute, so the per-call delegate is recovered from callbackDataPtr instead of being
    /// captured in a closure.
    /// </summary>
    [MonoPInvokeCallback(typeof(BridgeUserSearchCallback))]
    private static void OnUserSearchCallback(IntPtr usersPtr, IntPtr errorPtr, IntPtr callbackDataPtr)
    {
        NimbleBridge_CallbackHelper cbh = NimbleBridge_CallbackHelper.Get();
        // Users and error are wrapped on the thread native calls in on, before dispatch, so the
        // main-thread closure captures only managed objects.
        NimbleBridge_User[] users = MarshalUtility.ConvertPtrToArray<NimbleBridge_User>(usersPtr, ptr => new NimbleBridge_User(ptr));
        NimbleBridge_Error error = new NimbleBridge_Error(errorPtr);
        // GetData maps the pointer back to the delegate that MakeCallbackData stored in the public
        // method; the cast fails if the pointer was registered with another delegate type.
        NimbleUserSearchCallback callback = (NimbleUserSearchCallback)cbh.GetData(callbackDataPtr);
        // callbackDataPtr goes to the helper along with the closure that invokes the user
        // callback.
        cbh.RunOnMainThread(callbackDataPtr, () => callback(users, error));
    }

    /// <summary>
    /// Invitation results carry only a success flag and an error; the flag is marshalled as a
    /// single byte (I1).
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void BridgeFriendInvitationCallback(
        [MarshalAs(UnmanagedType.I1)] Boolean sentSuccessfully,
        IntPtr errorPtr,
        IntPtr callbackDataPtr);

    /// <summary>
    /// Same path as OnUserSearchCallback, without any payload to convert.
    /// </summary>
    [MonoPInvokeCallback(typeof(BridgeFriendInvitationCallback))]
    private static void OnFriendInvitationCallback(bool sentSuccessfully, IntPtr errorPtr, IntPtr callbackDataPtr)
    {
        NimbleBridge_CallbackHelper cbh = NimbleBridge_CallbackHelper.Get();
        NimbleBridge_Error error = new NimbleBridge_Error(errorPtr);
        NimbleFriendInvitationCallback callback = (NimbleFriendInvitationCallback)cbh.GetData(callbackDataPtr);
        cbh.RunOnMainThread(callbackDataPtr, () => callback(sentSuccessfully, error));
    }

    /// <summary>
    /// Returns a new instance on every call; because the class has no fields, callers may keep or
    /// discard it freely.
    /// </summary>
    public static NimbleBridge_OriginFriendsService GetComponent()
    {
        return new NimbleBridge_OriginFriendsService();
    }
    
    public void SearchUserByEmail(string email, NimbleUserSearchCallback callback)
    {
        // Registering first yields the pointer that the native call needs as its last argument; it
        // is the only link native holds back to the callback.
        IntPtr cb = NimbleBridge_CallbackHelper.Get().MakeCallbackData(callback);
        NimbleBridge_OriginFriendsService_searchUserByEmail(email, OnUserSearchCallback, cb);
    }
    
    public void SearchUserByDisplayName(string namePrefix, NimbleUserSearchCallback callback)
    {
        IntPtr cb = NimbleBridge_CallbackHelper.Get().MakeCallbackData(callback);
        NimbleBridge_OriginFriendsService_searchUserByDisplayName(namePrefix, OnUserSearchCallback, cb);
    }

    /// <summary>
    /// Reuses the user-search trampoline, so the sent invitations arrive as a NimbleBridge_User
    /// array.
    /// </summary>
    public void ListFriendInvitationsSent(NimbleUserSearchCallback callback)
    {

        IntPtr cb = NimbleBridge_CallbackHelper.Get().MakeCallbackData(callback);
        NimbleBridge_OriginFriendsService_listFriendInvitationsSent(OnUserSearchCallback, cb);
    }

    /// <summary>
    /// Received invitations also go through OnUserSearchCallback, with the same callback shape as a
    /// search.
    /// </summary>
    public void ListFriendInvitationsReceived(NimbleUserSearchCallback callback)
    {

        IntPtr cb = NimbleBridge_CallbackHelper.Get().MakeCallbackData(callback);
        NimbleBridge_OriginFriendsService_listFriendInvitationsReceived(OnUserSearchCallback, cb);
    }

    /// <summary>
    /// Result arrives through OnFriendInvitationCallback as a success flag plus error, on the main
    /// thread.
    /// </summary>
    public void SendFriendInvitation(string pid, string comment, NimbleFriendInvitationCallback callback)
    {
        IntPtr cb = NimbleBridge_CallbackHelper.Get().MakeCallbackData(callback);
        NimbleBridge_OriginFriendsService_sendFriendInvitation(pid, comment, OnFriendInvitationCallback, cb);
    }

    /// <summary>
    /// pid identifies the invitation's other user, as in SendFriendInvitation.
    /// </summary>
    public void AcceptFriendInvitation(string pid, NimbleFriendInvitationCallback callback)
    {
        IntPtr cb = NimbleBridge_CallbackHelper.Get().MakeCallbackData(callback);
        NimbleBridge_OriginFriendsService_acceptFriendInvitation(pid, OnFriendInvitationCallback, cb);
    }

    public void DeclineFriendInvitation(string pid, NimbleFriendInvitationCallback callback)
    {
        IntPtr cb = NimbleBridge_CallbackHelper.Get().MakeCallbackData(callback);
        NimbleBridge_OriginFriendsService_declineFriendInvitation(pid, OnFriendInvitationCallback, cb);
    }

    public void SendInvitationOverEmail(string[] targets, string title, string message, NimbleFriendInvitationCallback callback)
    {
        // The targets array is marshalled to a native pointer before the callback is registered
        // and the export is called.
        IntPtr targetsWrapper = MarshalUtility.ConvertArrayToPtr(targets);
        IntPtr cb = NimbleBridge_CallbackHelper.Get().MakeCallbackData(callback);
        NimbleBridge_OriginFriendsService_sendInvitationOverEmail(targetsWrapper, title, message, OnFriendInvitationCallback, cb);
    }
    
    /// <summary>
    /// Same flow as the email variant, but without a title.
    /// </summary>
    public void SendInvitationOverSMS(string[] targets, string message, NimbleFriendInvitationCallback callback)
    {
        IntPtr targetsWrapper = MarshalUtility.ConvertArrayToPtr(targets);
        IntPtr cb = NimbleBridge_CallbackHelper.Get().MakeCallbackData(callback);
        NimbleBridge_OriginFriendsService_sendInvitationOverSMS(targetsWrapper, message, OnFriendInvitationCallback, cb);
    }
}
