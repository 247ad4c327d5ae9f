using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;

#if UNITY_WEBGL

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Android;
using UnityEngine.Networking;
using UnityEngine.Scripting;

#endif // UNITY_WEBGL

public class NimbleBridge_MessagingChannel
{
  internal IntPtr wrapper;


  #region Native Imports

  [DllImport("NimbleCInterfaceMessaging")]
  internal static extern void NimbleBridge_MessagingChannel_dispose(IntPtr wrapper);

  [DllImport("NimbleCInterfaceMessaging")]
  internal static extern string NimbleBridge_MessagingChannel_getName(IntPtr wrapper);

  [DllImport("NimbleCInterfaceMessaging")]
  internal static extern string NimbleBridge_MessagingChannel_getId(IntPtr wrapper);

  [DllImport("NimbleCInterfaceMessaging")]
  internal static extern int NimbleBridge_MessagingChannel_getType(IntPtr wrapper);

  [DllImport("NimbleCInterfaceMessaging")]
  static extern void NimbleBridge_MessagingChannel_leave(
      IntPtr wrapper,
      BridgeChannelCallback callback,
      IntPtr callbackData);

  [DllImport("NimbleCInterfaceMessaging")]
  static extern void NimbleBridge_MessagingChannel_fetchMessageHistory(
      IntPtr channel,
      int count,
      BridgeFetchMessagesCallback callback,
      IntPtr callbackData);

  [DllImport("NimbleCInterfaceMessaging")]
  static extern void NimbleBridge_MessagingChannel_fetchMessageHistoryWithTimestamp(
      IntPtr channel,
      int count,
      long timestamp,
      BridgeFetchMessagesCallback callback,
      IntPtr callbackData);

  [DllImport("NimbleCInterfaceMessaging")]
  static extern void NimbleBridge_MessagingChannel_sendMessage(
      IntPtr channel,
      NimbleBridge_MessagingMessage message,
      BridgeSendMessageCallback callback,
      IntPtr callbackData);

  [DllImport("NimbleCInterfaceMessaging")]
  static extern void NimbleBridge_MessagingChannel_subscribe(
      IntPtr channel,
      BridgeChannelCallback callback,
      IntPtr callbackData,
      BridgeChannelListener listener);

  [DllImport("NimbleCInterfaceMessaging")]
  static extern void NimbleBridge_MessagingChannel_subscribeWithDetails(
      IntPtr channel,
      BridgeChannelDetailCallback callback,
      IntPtr callbackData,
      BridgeChannelListener listener);

  [DllImport("NimbleCInterfaceMessaging")]
  static extern void NimbleBridge_MessagingChannel_unsubscribe(
      IntPtr channel,
      BridgeChannelCallback callback,
      IntPtr callbackData);

  [DllImport("NimbleCInterfaceMessaging")]
  static extern void NimbleBridge_MessagingChannel_muteUser(
      IntPtr channel,
      string userID,
      BridgeMuteUserCallback callback,
      IntPtr callbackData);

  [DllImport("NimbleCInterfaceMessaging")]
  static extern void NimbleBridge_MessagingChannel_unmuteUser(
      IntPtr channel,
      string userID,
      BridgeMuteUserCallback callback,
      IntPtr callbackData);

  [DllImport("NimbleCInterfaceMessaging")]
  static extern void NimbleBridge_MessagingChannel_muteGroupUser(
      IntPtr channel,
      string userID,
      BridgeMuteUserCallback callback,
      IntPtr callbackData);

  [DllImport("NimbleCInterfaceMessaging")]
  static extern void NimbleBridge_MessagingChannel_unmuteGroupUser(
      IntPtr channel,
      string userID,
      BridgeMuteUserCallback callback,
      IntPtr callbackData);

  [DllImport("NimbleCInterfaceMessaging")]
  static extern IntPtr NimbleBridge_MessagingChannel_getMutedUsers(
      IntPtr channel);

  [DllImport("NimbleCInterfaceMessaging")]
  static extern void NimbleBridge_MessagingChannel_muteWorldChatUser(
      IntPtr channel,
      string userID,
      BridgeMuteUserCallback callback,
      IntPtr callbackData);

  [DllImport("NimbleCInterfaceMessaging")]
  static extern void NimbleBridge_MessagingChannel_unmuteWorldChatUser(
      IntPtr channel,
      string userID,
      BridgeMuteUserCallback callback,
      IntPtr callbackData);

  [DllImport("NimbleCInterfaceMessaging")]
  static extern void NimbleBridge_MessagingChannel_fetchWorldChatMutedUsers(
      IntPtr channel,
      BridgeFetchWorldChatMutedUsersCallback callback,
      IntPtr callbackData);

  [DllImport("NimbleCInterfaceMessaging")]
  static extern void NimbleBridge_MessagingChannel_fetchMembers(
      IntPtr channel,
      BridgeFetchMembersCallback callback,
      IntPtr callbackData);

  [DllImport("NimbleCInterfaceMessaging")]
  static extern void NimbleBridge_MessagingChannel_fetchMembersWithParams(
      IntPtr channel,
      FetchMembersRequest request,
      BridgeFetchMembersWithParamsCallback callback,
      IntPtr callbackData);

  [DllImport("NimbleCInterfaceMessaging")]
  static extern void NimbleBridge_MessagingChannel_stickMessage(
      IntPtr channel,
      NimbleBridge_MessagingMessage message,
      int index,
      BridgeStickMessageCallback callback,
      IntPtr callbackData);

  [DllImport("NimbleCInterfaceMessaging")]
  static extern void NimbleBridge_MessagingChannel_unstickMessage(
      IntPtr channel,
      int index,
      BridgeUnstickMessageCallback callback,
      IntPtr callbackData);

  [DllImport("NimbleCInterfaceMessaging")]
  static extern void NimbleBridge_MessagingChannel_fetchStickyMessages(
      IntPtr channel,
      BridgeFetchStickyMessagesCallback callback,
      IntPtr callbackData);

  [DllImport("NimbleCInterfaceMessaging")]
  static extern void NimbleBridge_MessagingChannel_sendStickyMessage(
      IntPtr channel,
      NimbleBridge_MessagingMessage message,
      int index,
      BridgeSendMessageCallback callback,
      IntPtr callbackData);

  #endregion

  #region Bridge Structures

  public struct FetchMembersRequest
  {
    public int startIndex;
    public int count;

    public FetchMembersRequest(int startIndex, int count)
    {
      this.startIndex = startIndex;
      this.count = count;
    }
  }




  [StructLayout (LayoutKind.Sequential)]
  struct BridgeChannelListener
  {
    public IntPtr onMessageReceived;
    public IntPtr data;

    public BridgeChannelListener(
        NimbleBridge_MessagingChannelListener listener)
    {
      onMessageReceived = Marshal.GetFunctionPointerForDelegate(
          (BridgeMessageReceivedCallback) OnMessageReceivedCallback);
      data = NimbleBridge_CallbackHelper.Get().MakeCallbackData(listener);
    }
  }

  #endregion

  #region Bridge Delegates
  [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
  delegate void BridgeChannelCallback(IntPtr errorPtr, IntPtr callbackDataPtr);

  [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
  delegate void BridgeChannelDetailCallback(
      NimbleBridge_MessagingChannel.ChannelDetailsImpl details,
      IntPtr errorPtr,
      IntPtr callbackDataPtr);

  [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
  delegate void BridgeFetchMembersCallback(
      IntPtr channelPtr,
      IntPtr membersPtr,
      IntPtr errorPtr,
      IntPtr callbackDataPtr);

  [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
  delegate void BridgeFetchMembersWithParamsCallback(
      IntPtr channelPtr,
      NimbleBridge_MessagingChannel.NativeFetchMembersResponse response,
      IntPtr errorPtr,
      IntPtr callbackDataPtr);

  [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
  delegate void BridgeFetchMessagesCallback(
      IntPtr channelPtr,
      IntPtr messageArray,
      IntPtr errorPtr,
      IntPtr callbackDataPtr);

  [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
  delegate void BridgeFetchStickyMessagesCallback(
      IntPtr channelPtr,
      NimbleBridge_StickyMessageInfoArray stickyMessageInfoArray,
      IntPtr errorPtr,
      IntPtr callbackDataPtr);

  [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
  delegate void BridgeFetchWorldChatMutedUsersCallback(
      IntPtr channelPtr,
      IntPtr muteListPtr,
      IntPtr errorPtr,
      IntPtr callbackDataPtr);

  [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
  delegate void BridgeMessageReceivedCallback(
      IntPtr channelPtr,
      IntPtr messagePtr,
      IntPtr callbackDataPtr);

  [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
  delegate void BridgeMuteUserCallback(
      IntPtr channelPtr,
      string userId,
      IntPtr errorPtr,
      IntPtr callbackDataPtr);

  [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
  delegate void BridgeSendMessageCallback(
      IntPtr channelPtr,
      IntPtr messagePtr,
      IntPtr errorPtr,
      IntPtr callbackDataPtr);

  [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
  delegate void BridgeStickMessageCallback(
      IntPtr channelPtr,
      IntPtr messagePtr,
      int index,
      IntPtr errorPtr,
      IntPtr callbackDataPtr);

  [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
  delegate void BridgeUnstickMessageCallback(
      IntPtr channelPtr,
      int index,
      IntPtr errorPtr,
      IntPtr callbackDataPtr);

  public delegate void ChannelCallback(
      NimbleBridge_Error error);

  public struct ChannelDetails
  {
    public NimbleBridge_MessagingChannel channel;
    public MutedUser[] mutedUsers;
  }

  struct ChannelDetailsImpl
  {
    public IntPtr channel;
    public IntPtr mutedUsers;
    public IntPtr mutedUsersLength;
  }

  public delegate void ChannelDetailCallback(
    NimbleBridge_MessagingChannel.ChannelDetails details,
    NimbleBridge_Error error);

  public delegate void FetchMembersCallback(
      NimbleBridge_MessagingChannel channel,
      string[] members,
      NimbleBridge_Error error);

  public struct FetchMembersResponse
  {
    public int totalMemberCount;
    public int startIndex;
    public List<string> members;
  }

  public delegate void FetchMembersWithParamsCallback(
      NimbleBridge_MessagingChannel channel,
      NimbleBridge_MessagingChannel.FetchMembersResponse response,
      NimbleBridge_Error error);

  public delegate void FetchMessagesCallback(
      NimbleBridge_MessagingChannel channel,
      NimbleBridge_MessagingMessage[] messages,
      NimbleBridge_Error error);

  public delegate void FetchStickyMessagesCallback(
      NimbleBridge_MessagingChannel channel,
      StickyMessageInfo[] stickyMessageInfos,
      NimbleBridge_Error error);

  public delegate void FetchWorldChatMutedUsersCallback(
      NimbleBridge_MessagingChannel channel,
      string[] muteList,
      NimbleBridge_Error error);

  public delegate void MuteUserCallback(
      NimbleBridge_MessagingChannel channel,
      string userId,
      NimbleBridge_Error error);

  public enum MutedBy
  {
    ADMIN_MUTED = 0,
    USER_MUTED = 1,
  }

  public struct MutedUser
  {
    public string userId;
    public MutedBy[] mutedBy;
  }

  struct MutedUserImpl
  {
    public string userId;
    public IntPtr mutedBy; // 'int*'
    public IntPtr mutedByLength; // 'int'
  }

  struct NativeFetchMembersResponse
  {
    public int totalMemberCount;
    public int startIndex;
    public IntPtr memberArray;
  }

  public delegate void SendMessageCallback(
      NimbleBridge_MessagingChannel channel,
      NimbleBridge_MessagingMessage message,
      NimbleBridge_Error error);

  public delegate void StickMessageCallback(
      NimbleBridge_MessagingChannel channel,
      NimbleBridge_MessagingMessage message,
      int index,
      NimbleBridge_Error error);

  public struct StickyMessageInfo
  {
    public NimbleBridge_MessagingMessage message;
    public string stickyAuthorPersonaId;
    public string stickyAuthorDisplayName;
    public string stickyTimestamp;
  }

  struct StickyMessageInfoImpl
  {
    public IntPtr message;
    public string stickyAuthorPersonaId;
    public string stickyAuthorDisplayName;
    public string stickyTimestamp;
  }

  public delegate void UnstickMessageCallback(
      NimbleBridge_MessagingChannel channel,
      int index,
      NimbleBridge_Error error);

  #endregion

  internal NimbleBridge_MessagingChannel(IntPtr wrapper)
  {
    this.wrapper = wrapper;
  }

  #region Bridge callback helpers

  [MonoPInvokeCallback(typeof(BridgeChannelCallback))]
  private static void OnChannelCallback(
    IntPtr errorPtr,
    IntPtr callbackDataPtr)
  {
    var helper = NimbleBridge_CallbackHelper.Get();
    var error = new NimbleBridge_Error(errorPtr);
    var callback = (ChannelCallback)helper.GetData(callbackDataPtr);
    helper.RunOnMainThread(
        callbackDataPtr,
        () => {
          callback(error);
        });
  }

  [MonoPInvokeCallback(typeof(BridgeChannelDetailCallback))]
  private static void OnChannelDetailCallback(
    ChannelDetailsImpl bridgeDetails,
    IntPtr errorPtr,
    IntPtr callbackDataPtr)
  {
    var helper = NimbleBridge_CallbackHelper.Get();
    var details = new NimbleBridge_MessagingChannel.ChannelDetails();
    details.channel = new NimbleBridge_MessagingChannel(bridgeDetails.channel);
    var bridgeMutedUsers = MarshalUtility.ConvertPtrToArray<NimbleBridge_MessagingChannel.MutedUserImpl>(
      bridgeDetails.mutedUsersLength.ToInt32(), bridgeDetails.mutedUsers, MarshalUtility.MarshalType.CallbackParam);
    var mutedUsers = new NimbleBridge_MessagingChannel.MutedUser[bridgeMutedUsers.Length];
    for (int i = 0; i < mutedUsers.Length; i++)
    {
      var bridgeMutedUser = bridgeMutedUsers[i];
      int[] bridgeMutedBy = MarshalUtility.ConvertPtrToArray<int>(
        bridgeMutedUser.mutedByLength.ToInt32(), bridgeMutedUser.mutedBy, MarshalUtility.MarshalType.CallbackParam);
      var mutedUser = new NimbleBridge_MessagingChannel.MutedUser();
      mutedUser.userId = bridgeMutedUser.userId;
      mutedUser.mutedBy = new NimbleBridge_MessagingChannel.MutedBy[bridgeMutedBy.Length];
      for (int j = 0; j < bridgeMutedBy.Length; j++)
      {
        mutedUser.mutedBy[j] = (NimbleBridge_MessagingChannel.MutedBy) bridgeMutedBy[j];
      }
      mutedUsers[i] = mutedUser;

    }
    details.mutedUsers = mutedUsers;
    var error = new NimbleBridge_Error(errorPtr);
    var callback = (ChannelDetailCallback)helper.GetData(callbackDataPtr);
    helper.RunOnMainThread(
        callbackDataPtr,
        () => {
          callback(details, error);
        });
  }

  [MonoPInvokeCallback(typeof(BridgeFetchMessagesCallback))]
  private static void OnFetchMessagesCallback(
    IntPtr channelPtr,
    IntPtr messageArray,
    IntPtr errorPtr,
    IntPtr callbackDataPtr)
  {
    var helper = NimbleBridge_CallbackHelper.Get();
    var channel = new NimbleBridge_MessagingChannel(channelPtr);
    var messages = MarshalUtility.ConvertPtrToArray(
      messageArray, NimbleBridge_MessagingMessage.PtrToMessage);
    var error = new NimbleBridge_Error(errorPtr);
    var callback = (FetchMessagesCallback)helper.GetData(callbackDataPtr);
    helper.RunOnMainThread(
        callbackDataPtr,
        () => {
          callback(channel, messages, error);
        });
  }

  [MonoPInvokeCallback(typeof(BridgeMuteUserCallback))]
  private static void OnMuteUserCallback(
    IntPtr channelPtr,
    string userId,
    IntPtr errorPtr,
    IntPtr callbackDataPtr)
  {
    var helper = NimbleBridge_CallbackHelper.Get();
    var channel = new NimbleBridge_MessagingChannel(channelPtr);
    var error = new NimbleBridge_Error(errorPtr);
    var callback = (MuteUserCallback)helper.GetData(callbackDataPtr);
    helper.RunOnMainThread(
        callbackDataPtr,
        () => {
          callback(channel, userId, error);
        });
  }

  [MonoPInvokeCallback(typeof(BridgeFetchWorldChatMutedUsersCallback))]
  private static void OnFetchWorldChatMutedUsersCallback(
    IntPtr channelPtr,
    IntPtr muteListPtr,
    IntPtr errorPtr,
    IntPtr callbackDataPtr)
  {
    var helper = NimbleBridge_CallbackHelper.Get();
    var channel = new NimbleBridge_MessagingChannel(channelPtr);
    var muteList = MarshalUtility.ConvertPtrToStringArray(muteListPtr, MarshalUtility.MarshalType.CallbackParam);
    var error = new NimbleBridge_Error(errorPtr);
    var callback = (FetchWorldChatMutedUsersCallback)helper.GetData(callbackDataPtr);
    helper.RunOnMainThread(
        callbackDataPtr,
        () => {
          callback(channel, muteList, error);
        });
  }

  [MonoPInvokeCallback(typeof(BridgeSendMessageCallback))]
  private static void OnSendMessageCallback(
    IntPtr channelPtr,
    IntPtr messagePtr,
    IntPtr errorPtr,
    IntPtr callbackDataPtr)
  {
    var helper = NimbleBridge_CallbackHelper.Get();
    var channel = new NimbleBridge_MessagingChannel(channelPtr);
    var message = NimbleBridge_MessagingMessage.PtrToMessage(messagePtr);
    var error = new NimbleBridge_Error(errorPtr);
    var callback = (SendMessageCallback)helper.GetData(callbackDataPtr);
    helper.RunOnMainThread(
        callbackDataPtr,
        () =>
        {
          callback(channel, message, error);
        });
  }

  [MonoPInvokeCallback(typeof(BridgeFetchMembersCallback))]
  private static void OnFetchMembersCallback(
    IntPtr channelPtr,
    IntPtr membersPtr,
    IntPtr errorPtr,
    IntPtr callbackDataPtr)
  {
    var helper = NimbleBridge_CallbackHelper.Get();
    var channel = new NimbleBridge_MessagingChannel(channelPtr);
    var members = MarshalUtility.ConvertPtrToStringArray(membersPtr, MarshalUtility.MarshalType.CallbackParam);
    var error = new NimbleBridge_Error(errorPtr);
    var callback = (FetchMembersCallback)helper.GetData(
        callbackDataPtr);
    helper.RunOnMainThread(
        callbackDataPtr,
        () =>
        {
          callback(channel, members, error);
        });
  }

  [MonoPInvokeCallback(typeof(BridgeFetchMembersWithParamsCallback))]
  private static void OnFetchMembersWithParamsCallback(
    IntPtr channelPtr,
    NativeFetchMembersResponse nativeResponse,
    IntPtr errorPtr,
    IntPtr callbackDataPtr)
  {
    var helper = NimbleBridge_CallbackHelper.Get();
    var channel = new NimbleBridge_MessagingChannel(channelPtr);
    var response = new FetchMembersResponse();
    response.totalMemberCount = nativeResponse.totalMemberCount;
    response.startIndex = nativeResponse.startIndex;
    var members = MarshalUtility.ConvertPtrToStringArray(
        nativeResponse.memberArray, MarshalUtility.MarshalType.CallbackParam);
    response.members = new List<string>(members);

    var error = new NimbleBridge_Error(errorPtr);
    var callback = (FetchMembersWithParamsCallback)helper.GetData(
        callbackDataPtr);
    helper.RunOnMainThread(callbackDataPtr, () =>
    {
      callback(channel, response, error);
    });
  }

  [MonoPInvokeCallback(typeof(BridgeStickMessageCallback))]
  private static void OnStickMessageCallback(
    IntPtr channelPtr,
    IntPtr messagePtr,
    int index,
    IntPtr errorPtr,
    IntPtr callbackDataPtr)
  {
    var helper = NimbleBridge_CallbackHelper.Get();
    var channel = new NimbleBridge_MessagingChannel(channelPtr);
    var message = NimbleBridge_MessagingMessage.PtrToMessage(messagePtr);
    var error = new NimbleBridge_Error(errorPtr);
    var callback = (StickMessageCallback)helper.GetData(callbackDataPtr);
    helper.RunOnMainThread(
        callbackDataPtr,
        () =>
        {
          callback(channel, message, index, error);
        });
  }

  [MonoPInvokeCallback (typeof (BridgeUnstickMessageCallback))]
  private static void OnUnstickMessageCallback(
    IntPtr channelPtr,
    int index,
    IntPtr errorPtr,
    IntPtr callbackDataPtr)
  {
    var helper = NimbleBridge_CallbackHelper.Get();
    var channel = new NimbleBridge_MessagingChannel(channelPtr);
    var error = new NimbleBridge_Error(errorPtr);
    var callback = (UnstickMessageCallback)helper.GetData(callbackDataPtr);
    helper.RunOnMainThread(
        callbackDataPtr,
        () =>
        {
          callback(channel, index, error);
        });
  }

  [MonoPInvokeCallback(typeof(BridgeFetchStickyMessagesCallback))]
  private static void OnFetchStickyMessagesCallback(
    IntPtr channelPtr,
    NimbleBridge_StickyMessageInfoArray stickyMessageInfoArray,
    IntPtr errorPtr,
    IntPtr callbackDataPtr)
  {
    var helper = NimbleBridge_CallbackHelper.Get();
    var channel = new NimbleBridge_MessagingChannel(channelPtr);
    var bridgeStickyMessageInfos = MarshalUtility.ConvertPtrToArray<NimbleBridge_MessagingChannel.StickyMessageInfoImpl>(
    stickyMessageInfoArray.Size, stickyMessageInfoArray.StickyMessageInfos, MarshalUtility.MarshalType.CallbackParam);
    var stickyMessageInfos = new StickyMessageInfo[bridgeStickyMessageInfos.Length];
    for (int i = 0; i < bridgeStickyMessageInfos.Length; i++)
    {
      var bridgeStickyMessageInfo = bridgeStickyMessageInfos[i];
      var stickyMessageInfo = new StickyMessageInfo();
      stickyMessageInfo.message = NimbleBridge_MessagingMessage.PtrToMessage (
        bridgeStickyMessageInfo.message);
      stickyMessageInfo.stickyAuthorPersonaId = bridgeStickyMessageInfo.stickyAuthorPersonaId;
      stickyMessageInfo.stickyAuthorDisplayName = bridgeStickyMessageInfo.stickyAuthorDisplayName;
      stickyMessageInfo.stickyTimestamp = bridgeStickyMessageInfo.stickyTimestamp;
      stickyMessageInfos[i] = stickyMessageInfo;

    }
    var error = new NimbleBridge_Error(errorPtr);
    var callback = (FetchStickyMessagesCallback)helper.GetData(callbackDataPtr);
    helper.RunOnMainThread(
        callbackDataPtr,
        () =>
        {
          callback(
              channel,
              stickyMessageInfos,
              error);
        });
  }

  [MonoPInvokeCallback(typeof(BridgeMessageReceivedCallback))]
  private static void OnMessageReceivedCallback(
    IntPtr channelPtr,
    IntPtr messagePtr,
    IntPtr callbackDataPtr)
  {
    var helper = NimbleBridge_CallbackHelper.Get();
    var channel = new NimbleBridge_MessagingChannel(channelPtr);
    var message = NimbleBridge_MessagingMessage.PtrToMessage(messagePtr);
    var listener = (NimbleBridge_MessagingChannelListener)helper.GetData(callbackDataPtr);
    helper.RunOnMainThread(callbackDataPtr, () =>
    {
      listener.OnMessageReceived(channel, message);
    });
  }

  #endregion

  #region Finalizer

  ~NimbleBridge_MessagingChannel()
  {
    if (wrapper != IntPtr.Zero)
    {
      NimbleBridge_MessagingChannel_dispose(wrapper);
      wrapper = IntPtr.Zero;
    }
  }

  #endregion

  #region NimbleBridge methods

  public string Name
  {
    get
    {
      return NimbleBridge_MessagingChannel_getName(wrapper);
    }
  }

  public string ChannelId
  {
    get
    {
      return NimbleBridge_MessagingChannel_getId(wrapper);
    }
  }

  public NimbleBridge_MessagingChannelType Type
  {
    get
    {
      return (NimbleBridge_MessagingChannelType) NimbleBridge_MessagingChannel_getType(wrapper);
    }
  }

  public void Leave(
      ChannelCallback callback)
  {
    IntPtr callbackData = NimbleBridge_CallbackHelper.Get().MakeCallbackData(callback);
    NimbleBridge_MessagingChannel_leave(
        wrapper,
        OnChannelCallback,
        callbackData);
  }

  public void FetchMessageHistory(
      int count,
      FetchMessagesCallback callback)
  {
    IntPtr callbackData = NimbleBridge_CallbackHelper.Get().MakeCallbackData(callback);
    NimbleBridge_MessagingChannel_fetchMessageHistory(
        wrapper,
        count,
        OnFetchMessagesCallback,
        callbackData);
  }

  public void FetchMessageHistory(
      int count,
      long timestamp,
      FetchMessagesCallback callback)
  {
    IntPtr callbackData = NimbleBridge_CallbackHelper.Get().MakeCallbackData(callback);
    NimbleBridge_MessagingChannel_fetchMessageHistoryWithTimestamp(
        wrapper,
        count,
        timestamp,
        OnFetchMessagesCallback,
        callbackData);
  }

  public void SendMessage(
      NimbleBridge_MessagingMessage message,
      SendMessageCallback callback)
  {
    IntPtr callbackData = NimbleBridge_CallbackHelper.Get().MakeCallbackData(callback);
    NimbleBridge_MessagingChannel_sendMessage(
        wrapper,
        message,
        OnSendMessageCallback,
        callbackData);
  }

  public void Subscribe(
      ChannelCallback callback,
      NimbleBridge_MessagingChannelListener listener)
  {
    var helper = NimbleBridge_CallbackHelper.Get();
    IntPtr callbackData = helper.MakeCallbackData(callback);
    var bridgeListener = new BridgeChannelListener(listener);
    NimbleBridge_MessagingChannel_subscribe(
        wrapper,
        OnChannelCallback,
        callbackData,
        bridgeListener);
  }

  public void Subscribe(
    ChannelDetailCallback callback,
    NimbleBridge_MessagingChannelListener listener)
  {
    var helper = NimbleBridge_CallbackHelper.Get();
    IntPtr callbackData = helper.MakeCallbackData(callback);
    var bridgeListener = new BridgeChannelListener(listener);
    NimbleBridge_MessagingChannel_subscribeWithDetails(
      wrapper,
      OnChannelDetailCallback,
      callbackData,
      bridgeListener);
  }

  public void Unsubscribe(
      ChannelCallback callback)
  {
    IntPtr callbackData = NimbleBridge_CallbackHelper.Get().MakeCallbackData(callback);
    NimbleBridge_MessagingChannel_unsubscribe(
        wrapper,
        OnChannelCallback,
        callbackData);
  }

  public void MuteUser(
      string userId,
      MuteUserCallback callback)
  {
    IntPtr callbackData = NimbleBridge_CallbackHelper.Get().MakeCallbackData(callback);
    NimbleBridge_MessagingChannel_muteUser(
        wrapper,
        userId,
        OnMuteUserCallback,
        callbackData);
  }

  public void UnMuteUser(
      string userId,
      MuteUserCallback callback)
  {
    IntPtr callbackData = NimbleBridge_CallbackHelper.Get().MakeCallbackData(callback);
    NimbleBridge_MessagingChannel_unmuteUser(
        wrapper,
        userId,
        OnMuteUserCallback,
        callbackData);
  }

  public void MuteGroupUser(
      string userId,
      MuteUserCallback callback)
  {
    IntPtr callbackData = NimbleBridge_CallbackHelper.Get().MakeCallbackData(callback);
    NimbleBridge_MessagingChannel_muteGroupUser(
        wrapper,
        userId,
        OnMuteUserCallback,
        callbackData);
  }

  public void UnMuteGroupUser(
      string userId,
      MuteUserCallback callback)
  {
    IntPtr callbackData = NimbleBridge_CallbackHelper.Get().MakeCallbackData(callback);
    NimbleBridge_MessagingChannel_unmuteGroupUser(
        wrapper,
        userId,
        OnMuteUserCallback,
        callbackData);
  }

  public string[] GetMutedUsers()
  {
    IntPtr userArray = NimbleBridge_MessagingChannel_getMutedUsers(wrapper);
    return MarshalUtility.ConvertPtrToStringArray(
      userArray, MarshalUtility.MarshalType.ReturnValue);
  }

  public void MuteWorldChatUser(
      string userId,
      MuteUserCallback callback)
  {
    IntPtr callbackData = NimbleBridge_CallbackHelper.Get().MakeCallbackData(callback);
    NimbleBridge_MessagingChannel_muteWorldChatUser(
        wrapper,
        userId,
        OnMuteUserCallback,
        callbackData);
  }

  public void UnmuteWorldChatUser(
      string userId,
      MuteUserCallback callback)
  {
    IntPtr callbackData = NimbleBridge_CallbackHelper.Get().MakeCallbackData(callback);
    NimbleBridge_MessagingChannel_unmuteWorldChatUser(
        wrapper,
        userId,
        OnMuteUserCallback,
        callbackData);
  }

  public void FetchWorldChatMutedUsers(
      FetchWorldChatMutedUsersCallback callback)
  {
    IntPtr callbackData = NimbleBridge_CallbackHelper.Get().MakeCallbackData(callback);
    NimbleBridge_MessagingChannel_fetchWorldChatMutedUsers(
        wrapper,
        OnFetchWorldChatMutedUsersCallback,
        callbackData);
  }

  public void FetchMembers(
      FetchMembersCallback callback)
  {
    IntPtr callbackData = NimbleBridge_CallbackHelper.Get().MakeCallbackData(callback);
    NimbleBridge_MessagingChannel_fetchMembers(
        wrapper,
        OnFetchMembersCallback,
        callbackData);
  }

  public void FetchMembers(
      FetchMembersRequest request,
      FetchMembersWithParamsCallback callback)
  {
    IntPtr callbackData = NimbleBridge_CallbackHelper.Get().MakeCallbackData(callback);
    NimbleBridge_MessagingChannel_fetchMembersWithParams(
        wrapper,
        request,
        OnFetchMembersWithParamsCallback,
        callbackData);
  }

  public void StickMessage(
      NimbleBridge_MessagingMessage message,
      int index,
      StickMessageCallback callback)
  {
    IntPtr callbackData = NimbleBridge_CallbackHelper.Get().MakeCallbackData(callback);
    NimbleBridge_MessagingChannel_stickMessage(
        wrapper,
        message,
        index,
        OnStickMessageCallback,
        callbackData);
  }

  public void UnstickMessage(
      int index,
      UnstickMessageCallback callback)
  {
    IntPtr callbackData = NimbleBridge_CallbackHelper.Get().MakeCallbackData(callback);
    NimbleBridge_MessagingChannel_unstickMessage(
        wrapper,
        index,
        OnUnstickMessageCallback,
        callbackData);
  }

  public void FetchStickyMessages(FetchStickyMessagesCallback callback)
  {
    IntPtr callbackData = NimbleBridge_CallbackHelper.Get().MakeCallbackData(callback);
    NimbleBridge_MessagingChannel_fetchStickyMessages(
        wrapper,
        OnFetchStickyMessagesCallback,
        callbackData);
  }

  public void SendStickyMessage(
      NimbleBridge_MessagingMessage message,
      int index,
      SendMessageCallback callback)
  {
    IntPtr callbackData = NimbleBridge_CallbackHelper.Get().MakeCallbackData(callback);
    NimbleBridge_MessagingChannel_sendStickyMessage(
        wrapper,
        message,
        index,
        OnSendMessageCallback,
        callbackData);
  }

  #endregion
}
