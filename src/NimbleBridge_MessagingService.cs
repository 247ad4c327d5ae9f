using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

public class NimbleBridge_MessagingService
{
  [DllImport("NimbleCInterfaceMessaging")]
  private static extern void NimbleBridge_MessagingService_connect(
      BridgeConnectCallback callback, IntPtr callbackData, BridgeMessagingNotificationListener listener);

  [DllImport("NimbleCInterfaceMessaging")]
  private static extern void NimbleBridge_MessagingService_disconnect();

  [DllImport("NimbleCInterfaceMessaging")]
  private static extern void NimbleBridge_MessagingService_attach();

  [DllImport("NimbleCInterfaceMessaging")]
  private static extern void NimbleBridge_MessagingService_detach();

  [DllImport("NimbleCInterfaceMessaging")]
  private static extern void NimbleBridge_MessagingService_fetchChannelList(
      BridgeConnectCallback callback, IntPtr callbackData);

  [DllImport("NimbleCInterfaceMessaging")]
  private static extern IntPtr NimbleBridge_MessagingService_addChatInvitationReceivedListener(
      BridgeChatInvitationReceivedCallback callback, IntPtr callbackData);

  [DllImport("NimbleCInterfaceMessaging")]
  private static extern void NimbleBridge_MessagingService_removeChatInvitationReceivedListener(IntPtr listener);

  [DllImport("NimbleCInterfaceMessaging")]
  private static extern void NimbleBridge_MessagingService_initiateChat(
      IntPtr userIds, BridgeGenericCallback callback, IntPtr callbackData);

  [DllImport("NimbleCInterfaceMessaging")]
  private static extern IntPtr NimbleBridge_MessagingService_addMessageReceivedListener(
      BridgeMessageReceivedCallback callback, IntPtr callbackData);

  [DllImport("NimbleCInterfaceMessaging")]
  private static extern void NimbleBridge_MessagingService_removeMessageReceivedListener(IntPtr listener);

  [DllImport("NimbleCInterfaceMessaging")]
  private static extern void NimbleBridge_MessagingService_sendMessage(
      NimbleBridge_MessagingMessage message, BridgeGenericCallback callback, IntPtr callbackData);

  [DllImport("NimbleCInterfaceMessaging")]
  private static extern void NimbleBridge_MessagingService_assignWorldChat(
      WorldChatAssignRequest worldChatAssignRequest, BridgeWorldChatAssignCallback callback, IntPtr callbackData);

  [DllImport("NimbleCInterfaceMessaging")]
  private static extern void NimbleBridge_MessagingService_fetchWorldChatConfig(
      BridgeWorldChatConfigCallback callback, IntPtr callbackData);

  [DllImport("NimbleCInterfaceMessaging")]
  private static extern void NimbleBridge_MessagingService_fetchWorldChatShards(
      string worldName, int startIndex, int count, BridgeFetchShardsCallback callback, IntPtr callbackData);

  [DllImport("NimbleCInterfaceMessaging")]
  private static extern void NimbleBridge_MessagingService_fetchModerationRoles(
      BridgeModerationRolesCallback callback, IntPtr callbackData);

  [DllImport("NimbleCInterfaceMessaging")]
  private static extern void NimbleBridge_MessagingService_setAutoTranslate(
      bool autoTranslate, string language, BridgeGenericCallback callback, IntPtr callbackData);

  [DllImport("NimbleCInterfaceMessaging")]
  private static extern void NimbleBridge_MessagingService_fetchPreferences(
      BridgePreferenceCallback callback, IntPtr callbackData);

  private NimbleBridge_MessagingService()
  {
  }

  [MonoPInvokeCallback(typeof(BridgeChatInvitationReceivedCallback))]
  private static void OnChatInvitationReceivedCallback(NativeChatInvitation nativeInvitation, IntPtr callbackDataPtr)
  {
    NimbleBridge_CallbackHelper helper = NimbleBridge_CallbackHelper.Get();
    ChatInvitation invitation = new ChatInvitation
    {
        channel = new NimbleBridge_MessagingChannel(nativeInvitation.channelWrapper),
        fromUserId = nativeInvitation.fromUserId,
        members = new List<string>(
            MarshalUtility.ConvertPtrToStringArray(
                nativeInvitation.memberArray,
                MarshalUtility.MarshalType.CallbackParam))
    };
    ChatInvitationReceivedCallback callback = (ChatInvitationReceivedCallback) helper.GetData(callbackDataPtr);
    helper.RunOnMainThread(callbackDataPtr, () => callback(invitation));
  }

  [MonoPInvokeCallback(typeof(BridgeMessageReceivedCallback))]
  private static void OnMessageReceivedCallback(IntPtr messagePtr, IntPtr callbackDataPtr)
  {
    NimbleBridge_CallbackHelper helper = NimbleBridge_CallbackHelper.Get();
    NimbleBridge_MessagingMessage message = NimbleBridge_MessagingMessage.PtrToMessage(messagePtr);
    MessageReceivedCallback callback = (MessageReceivedCallback) helper.GetData(callbackDataPtr);
    helper.RunOnMainThread(callbackDataPtr, () => callback(message));
  }

  [MonoPInvokeCallback(typeof(BridgeConnectCallback))]
  private static void OnConnectCallback(IntPtr channelArray, IntPtr errorPtr, IntPtr callbackDataPtr)
  {
    NimbleBridge_CallbackHelper helper = NimbleBridge_CallbackHelper.Get();
    NimbleBridge_MessagingChannel[] channels = MarshalUtility.ConvertPtrToArray(
        channelArray,
        (IntPtr ptr) =>
        {
          return new NimbleBridge_MessagingChannel(ptr);
        });
    NimbleBridge_Error error = new NimbleBridge_Error(errorPtr);
    ConnectCallback callback = (ConnectCallback) helper.GetData(callbackDataPtr);
    helper.RunOnMainThread(callbackDataPtr, () => callback(channels, error));
  }

  [MonoPInvokeCallback(typeof(BridgeGenericCallback))]
  private static void OnGenericCallback(IntPtr errorPtr, IntPtr callbackDataPtr)
  {
    NimbleBridge_CallbackHelper helper = NimbleBridge_CallbackHelper.Get();
    NimbleBridge_Error error = new NimbleBridge_Error(errorPtr);
    GenericCallback callback = (GenericCallback) helper.GetData(callbackDataPtr);
    helper.RunOnMainThread(callbackDataPtr, () => callback(error));
  }

  [MonoPInvokeCallback(typeof(BridgeWorldChatAssignCallback))]
  private static void OnWorldChatAssignCallback(NativeWorldChatAssignResponse nativeResponse, IntPtr errorPtr, IntPtr callbackDataPtr)
  {
    NimbleBridge_CallbackHelper helper = NimbleBridge_CallbackHelper.Get();
    WorldChatAssignResponse response = new WorldChatAssignResponse
    {
        remainingDailyShardSwitchCount = nativeResponse.remainingDailyShardSwitchCount,
        channel = new NimbleBridge_MessagingChannel(nativeResponse.channelWrapper),
        shardIndex = nativeResponse.shardIndex,
        worldChatName = nativeResponse.worldChatName,
    };
    NimbleBridge_Error error = new NimbleBridge_Error(errorPtr);
    WorldChatAssignCallback callback = (WorldChatAssignCallback) helper.GetData(callbackDataPtr);
    helper.RunOnMainThread(callbackDataPtr, () => callback(response, error));
  }

  [MonoPInvokeCallback(typeof(BridgeWorldChatConfigCallback))]
  private static void OnWorldChatConfigCallback(MessagingConfig config, IntPtr errorPtr, IntPtr callbackDataPtr)
  {
    NimbleBridge_CallbackHelper helper = NimbleBridge_CallbackHelper.Get();
    NimbleBridge_Error error = new NimbleBridge_Error(errorPtr);
    WorldChatConfigCallback callback = (WorldChatConfigCallback) helper.GetData(callbackDataPtr);
    helper.RunOnMainThread(callbackDataPtr, () => callback(config, error));
  }

  [MonoPInvokeCallback(typeof(BridgeFetchShardsCallback))]
  private static void OnFetchShardsCallback(
      int startIndexRequested,
      int countRequested,
      string worldName,
      NimbleBridge_ShardArray shardArray,
      int totalShardCount,
      IntPtr errorPtr,
      IntPtr callbackDataPtr)
  {
    NimbleBridge_CallbackHelper helper = NimbleBridge_CallbackHelper.Get();
    NimbleBridge_Error error = new NimbleBridge_Error(errorPtr);
    Shard[] shards = MarshalUtility.ConvertPtrToArray<Shard>(
        shardArray.Size, shardArray.Shards, MarshalUtility.MarshalType.CallbackParam);
    FetchShardsCallback callback = (FetchShardsCallback) helper.GetData(callbackDataPtr);
    helper.RunOnMainThread(callbackDataPtr,
        () => callback(startIndexRequested, countRequested, worldName, shards, totalShardCount, error));
  }

  [MonoPInvokeCallback(typeof(BridgeModerationRolesCallback))]
  private static void OnModerationRolesCallback(NimbleBridge_ModerationRoleDetailsArray detailsArray, IntPtr errorPtr, IntPtr callbackDataPtr)
  {
    NimbleBridge_CallbackHelper helper = NimbleBridge_CallbackHelper.Get();
    NimbleBridge_Error error = new NimbleBridge_Error(errorPtr);
    NativeModerationRoleDetails[] nativeDetails = MarshalUtility.ConvertPtrToArray<NativeModerationRoleDetails>(
        detailsArray.Size, detailsArray.Details, MarshalUtility.MarshalType.CallbackParam);
    ModerationRoleDetails[] details = new ModerationRoleDetails[nativeDetails.Length]; 
    for (int index = 0; index < details.Length; ++index)
    {
      int[] rolesAsInts = MarshalUtility.ConvertPtrToArray<int>(
          nativeDetails[index].rolesLength.ToInt32(), nativeDetails[index].roles, MarshalUtility.MarshalType.CallbackParam);
      ModerationRoleDetails detailsEntry = new ModerationRoleDetails()
      {
        roles = new ModerationRole[rolesAsInts.Length],
      };
      for (int arrayIndex = 0; arrayIndex < rolesAsInts.Length; ++arrayIndex)
      {
        detailsEntry.roles[arrayIndex] = (ModerationRole) rolesAsInts[arrayIndex];
      }
      details[index] = detailsEntry;
    }
    ModerationRolesCallback callback = (ModerationRolesCallback) helper.GetData(callbackDataPtr);
    helper.RunOnMainThread(callbackDataPtr, () => callback(details, error));
  }

  [MonoPInvokeCallback(typeof(BridgePreferenceCallback))]
  private static void OnPreferenceCallback(Preference preference, IntPtr errorPtr, IntPtr callbackDataPtr)
  {
    NimbleBridge_CallbackHelper helper = NimbleBridge_CallbackHelper.Get();
    NimbleBridge_Error error = new NimbleBridge_Error(errorPtr);
    PreferenceCallback callback = (PreferenceCallback) helper.GetData(callbackDataPtr);
    helper.RunOnMainThread(callbackDataPtr, () => callback(preference, error));
  }

  [MonoPInvokeCallback(typeof(BridgeOnConnectionErrorCallback))]
  private static void OnConnectionErrorCallback(IntPtr errorPtr, IntPtr callbackDataPtr)
  {
    NimbleBridge_CallbackHelper helper = NimbleBridge_CallbackHelper.Get();
    var error = new NimbleBridge_Error(errorPtr);
    var listener = (NimbleBridge_MessagingNotificationListener)helper.GetData(callbackDataPtr);
    helper.RunOnMainThread(callbackDataPtr, () => listener.OnConnectionError(error));
  }

  [MonoPInvokeCallback(typeof(BridgeOnDisconnectedCallback))]
  private static void OnDisconnectedCallback(int reason, IntPtr callbackDataPtr)
  {
    NimbleBridge_CallbackHelper helper = NimbleBridge_CallbackHelper.Get();
    var listener = (NimbleBridge_MessagingNotificationListener)helper.GetData(callbackDataPtr);
    helper.RunOnMainThread(callbackDataPtr, () => listener.OnDisconnect((DisconnectionReason) reason));
  }

  public static NimbleBridge_MessagingService GetComponent()
  {
    return new NimbleBridge_MessagingService();
  }

  public ChatInvitationReceivedListener AddChatInvitationReceivedListener(ChatInvitationReceivedCallback callback)
  {
    NimbleBridge_CallbackHelper helper = NimbleBridge_CallbackHelper.Get();
    IntPtr callbackDataPtr = helper.MakeCallbackData(callback);
    return new ChatInvitationReceivedListener(
        NimbleBridge_MessagingService_addChatInvitationReceivedListener(
            OnChatInvitationReceivedCallback, callbackDataPtr));
  }

  public void RemoveChatInvitationReceivedListener(ChatInvitationReceivedListener listener)
  {
    if (listener.listener != IntPtr.Zero)
    {
      NimbleBridge_MessagingService_removeChatInvitationReceivedListener(listener.listener);
      listener.listener = IntPtr.Zero;
    }
  }

  public MessageReceivedListener AddMessageReceivedListener(MessageReceivedCallback callback)
  {
    NimbleBridge_CallbackHelper helper = NimbleBridge_CallbackHelper.Get();
    IntPtr callbackDataPtr = helper.MakeCallbackData(callback);
    return new MessageReceivedListener(
        NimbleBridge_MessagingService_addMessageReceivedListener(
            OnMessageReceivedCallback, callbackDataPtr));
  }

  public void RemoveMessageReceivedListener(MessageReceivedListener listener)
  {
    if (listener.listener != IntPtr.Zero)
    {
      NimbleBridge_MessagingService_removeMessageReceivedListener(listener.listener);
      listener.listener = IntPtr.Zero;
    }
  }

  // Connects to the messaging system and reports the current channels through the callback; the listener receives
  // connection errors and disconnections.
  public void Connect(ConnectCallback callback, NimbleBridge_MessagingNotificationListener listener)
  {
    NimbleBridge_CallbackHelper helper = NimbleBridge_CallbackHelper.Get();
    IntPtr callbackPtr = helper.MakeCallbackData(callback);
    BridgeMessagingNotificationListener bridgeListener = new BridgeMessagingNotificationListener(
      helper.MakeCallbackData(listener));

    NimbleBridge_MessagingService_connect(OnConnectCallback, callbackPtr, bridgeListener);
  }

  // Disconnects from the Nimble messaging system. Users won't be able to communicate with one another until
  // Connect has been called again.
  public void Disconnect()
  {
    NimbleBridge_MessagingService_disconnect();
  }

  // Attach the user to the Nimble Messaging system. This will make the user available for other users to contact them.
  public void Attach()
  {
    NimbleBridge_MessagingService_attach();
  }

  // Detach the user from the Nimble Messaging system. This will make the user unavailable for other users to contact
  // them.
  public void Detach()
  {
    NimbleBridge_MessagingService_detach();
  }

  // Fetch a list of channels.
  public void FetchChannelList(ConnectCallback callback)
  {
    NimbleBridge_CallbackHelper helper = NimbleBridge_CallbackHelper.Get();
    IntPtr callbackPtr = helper.MakeCallbackData(callback);

    NimbleBridge_MessagingService_fetchChannelList(OnConnectCallback, callbackPtr);
  }

  // Initiate a chat with the given users.
  public void InitiateChat(List<string> userIds, GenericCallback callback)
  {
    NimbleBridge_CallbackHelper helper = NimbleBridge_CallbackHelper.Get();
    IntPtr callbackPtr = helper.MakeCallbackData(callback);
    IntPtr userIdsPtr = MarshalUtility.ConvertArrayToPtr(userIds);

    NimbleBridge_MessagingService_initiateChat(userIdsPtr, OnGenericCallback, callbackPtr);
  }

  // Assign a user to the world chat they're requesting to join.
  // Request params: worldChatAssignRequest - The world chat name that the user is attempting to join.
  // callback - Returns the response of the world chat assignment.
  public void AssignWorldChat(WorldChatAssignRequest worldChatAssignRequest, WorldChatAssignCallback callback)
  {
    NimbleBridge_CallbackHelper helper = NimbleBridge_CallbackHelper.Get();
    IntPtr callbackPtr = helper.MakeCallbackData(callback);

    NimbleBridge_MessagingService_assignWorldChat(worldChatAssignRequest, OnWorldChatAssignCallback, callbackPtr);
  }

  // Fetch the World Chat config for this game.
  // Callback - Returns the World Chat messaging config for this game.
  public void FetchWorldChatConfig(WorldChatConfigCallback callback)
  {
    NimbleBridge_CallbackHelper helper = NimbleBridge_CallbackHelper.Get();
    IntPtr callbackPtr = helper.MakeCallbackData(callback);

    NimbleBridge_MessagingService_fetchWorldChatConfig(OnWorldChatConfigCallback, callbackPtr);
  }

  // Fetch a paginated result set of World Chat shards.
  // Request params: worldName - Name of the World Chat to fetch info about.
  //                 startIndex - Starting index of the set of shards you wish to fetch. For example, if you want to
  //                              start at the second shard, send in the value 1.
  //                 count - Number of shards to return.
  // callback - Delegate called when the shard fetch is complete.
  public void FetchWorldChatShards(
      string worldName, int startIndex, int count, FetchShardsCallback callback)
  {
    // Perform the step of making the callback data, which allows us to bridge the callbacks between Unity and our
    // library.
    NimbleBridge_CallbackHelper helper = NimbleBridge_CallbackHelper.Get();
    IntPtr callbackPtr = helper.MakeCallbackData(callback);

    // Call the library and provide the callback.
    NimbleBridge_MessagingService_fetchWorldChatShards(worldName, startIndex, count, OnFetchShardsCallback, callbackPtr);
  }

  // Fetch the list of details for your player's available moderation roles.
  // Callback - Delegate called when the moderation roles have been fetched.
  public void FetchModerationRoles(ModerationRolesCallback callback)
  {
    NimbleBridge_CallbackHelper helper = NimbleBridge_CallbackHelper.Get();
    IntPtr callbackPtr = helper.MakeCallbackData(callback);

    NimbleBridge_MessagingService_fetchModerationRoles(OnModerationRolesCallback, callbackPtr);
  }

  // Set the user's auto translation preference.
  // Parameters: autoTranslate - Should auto translation be enabled?
  //             language      - Preferred translation target language.
  // Callback - Delegate called when the preference has been updated or an error has occurred.
  public void SetAutoTranslate(bool autoTranslate, string language, GenericCallback callback)
  {
    // Perform the step of making the callback data, which allows us to bridge the callbacks between Unity and our
    // library.
    NimbleBridge_CallbackHelper helper = NimbleBridge_CallbackHelper.Get();
    IntPtr callbackPtr = helper.MakeCallbackData(callback);

    NimbleBridge_MessagingService_setAutoTranslate(autoTranslate, language, OnGenericCallback, callbackPtr);
  }

  // Fetch the messaging preferences for the active user.
  // Callback - Delegate called when the messaging preferences have been fetched.
  public void FetchPreferences(PreferenceCallback callback)
  {
    NimbleBridge_CallbackHelper helper = NimbleBridge_CallbackHelper.Get();
    IntPtr callbackPtr = helper.MakeCallbackData(callback);

    NimbleBridge_MessagingService_fetchPreferences(OnPreferenceCallback, callbackPtr);
  }

  // Send a message to the given channel.
  public void SendMessage(NimbleBridge_MessagingMessage message, GenericCallback callback)
  {
    NimbleBridge_CallbackHelper helper = NimbleBridge_CallbackHelper.Get();
    IntPtr callbackPtr = helper.MakeCallbackData(callback);

    NimbleBridge_MessagingService_sendMessage(message, OnGenericCallback, callbackPtr);
  }

  public struct WorldChatAssignRequest
  {
    public WorldChatAssignRequest(string worldChatName)
    {
      this.worldChatName = worldChatName;
      this.shardIndex = -1;
    }

    public WorldChatAssignRequest(string worldChatName, int shardIndex)
    {
      this.worldChatName = worldChatName;
      this.shardIndex = shardIndex;
    }

    public string worldChatName;
    public int shardIndex;
  }

  // --- Private structs to marshal primitives properly for delegates and cross function marshaling ---
  [StructLayout(LayoutKind.Sequential)]
  private struct BridgeMessagingNotificationListener
  {
    public IntPtr onConnectionError;
    public IntPtr onDisconnected;
    public IntPtr data;
    public BridgeMessagingNotificationListener(IntPtr cbPtr)
    {
      onConnectionError = Marshal.GetFunctionPointerForDelegate(
          (BridgeOnConnectionErrorCallback)OnConnectionErrorCallback);
      onDisconnected = Marshal.GetFunctionPointerForDelegate((BridgeOnDisconnectedCallback)OnDisconnectedCallback);
      data = cbPtr;
    }
  }

  public class ChatInvitationReceivedListener
  {
    internal IntPtr listener;

    internal ChatInvitationReceivedListener(IntPtr listener)
    {
      this.listener = listener;
    }
  };

  public class MessageReceivedListener
  {
    internal IntPtr listener;

    internal MessageReceivedListener(IntPtr listener)
    {
      this.listener = listener;
    }
  };

  [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
  private delegate void BridgeChatInvitationReceivedCallback(NativeChatInvitation invitation, IntPtr callbackDataPtr);

  [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
  private delegate void BridgeConnectCallback(IntPtr channelArray, IntPtr errorPtr, IntPtr callbackDataPtr);

  [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
  private delegate void BridgeFetchShardsCallback(
      int startIndexRequested,
      int countRequested,
      string worldName,
      NimbleBridge_ShardArray shardArray,
      int totalShardCount,
      IntPtr errorPtr,
      IntPtr callbackDataPtr);

  [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
  private delegate void BridgeGenericCallback(IntPtr errorPtr, IntPtr callbackDataPtr);

  [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
  private delegate void BridgeMessageReceivedCallback(IntPtr messagePtr, IntPtr callbackDataPtr);

  [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
  private delegate void BridgeModerationRolesCallback(NimbleBridge_ModerationRoleDetailsArray detailsArray,
      IntPtr errorPtr, IntPtr callbackDataPtr);

  [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
  private delegate void BridgeOnConnectionErrorCallback(IntPtr errorPtr, IntPtr callbackDataPtr);

  [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
  private delegate void BridgeOnDisconnectedCallback(int reason, IntPtr callbackDataPtr);

  [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
  private delegate void BridgePreferenceCallback(Preference preference, IntPtr errorPtr, IntPtr callbackDataPtr);

  [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
  private delegate void BridgeWorldChatAssignCallback(NativeWorldChatAssignResponse response, IntPtr errorPtr,
      IntPtr callbackDataPtr);

  [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
  private delegate void BridgeWorldChatConfigCallback(MessagingConfig config, IntPtr errorPtr, IntPtr callbackDataPtr);

  // Holds data about a chat invitation.
  public struct ChatInvitation
  {
    public NimbleBridge_MessagingChannel channel;
    public string fromUserId;
    public List<string> members;
  }

  public enum DisconnectionReason
  {
    EXPLICIT_DISCONNECT,
    APP_SUSPENDED,
    USER_ID_CHANGE,
    CONNECTION_ERROR,
  }

  // Holds information about a world chat shard.
  public struct Shard
  {
    public int index;
    public int size;
  }

  // Holds information about the current world chat assignment state.
  // Parameters: remainingDailyShardSwitchCount - Indicates how many more times the player can change their world
  //                                              chat shard today.
  //             channel - Messaging channel of the user's world chat assignment.
  //             shardIndex - Shard index that the user is assigned to within the given world chat.
  //             worldChatName - The world chat name that the user is in.
  public struct WorldChatAssignResponse
  {
    public int remainingDailyShardSwitchCount;
    public NimbleBridge_MessagingChannel channel;
    public int shardIndex;
    public string worldChatName;
  }

  // Contains the world chat messaging configuration.
  // remainingDailyShardSwitchCount - Indicates how many more times the player can change their world chat shard
  //                                  today.
  // maxShards - Indicates how many world chat shards a world chat can have max.
  // maxShardSize - Size of each shard in users.
  // maxWorldNamesPerGame - Number of world chat names that can be assigned per game.
  // maxDailyShardSwitchCount - Number of times that a user can switch world chat shards in a single day.
  public struct MessagingConfig
  {
    public int remainingDailyShardSwitchCount;
    public int maxShards;
    public int maxShardSize;
    public int maxWorldNamesPerGame;
    public int maxDailyShardSwitchCount;
  }

  public enum ModerationRole
  {
    VOLUNTEER = 0,
    EMPLOYEE = 1,
  }

  public struct ModerationRoleDetails
  {
    public ModerationRole[] roles;
  }

  // Stores the user's messaging preferences (auto-translate options).
  public struct Preference
  {
    public bool autoTranslate;
    public string language;
  }

  [StructLayout(LayoutKind.Sequential)]
  private struct NativeChatInvitation
  {
    public IntPtr channelWrapper;
    public string fromUserId;
    public IntPtr memberArray;
  }

  [StructLayout(LayoutKind.Sequential)]
  private struct NativeModerationRoleDetails
  {
      public IntPtr roles;
      public IntPtr rolesLength;
  }

  [StructLayout(LayoutKind.Sequential)]
  private struct NativeWorldChatAssignResponse
  {
    public int remainingDailyShardSwitchCount;
    public IntPtr channelWrapper;
    public int shardIndex;
    public string worldChatName;
  }

  public delegate void WorldChatConfigCallback(MessagingConfig config, NimbleBridge_Error error);
  public delegate void ChatInvitationReceivedCallback(ChatInvitation invitation);
  public delegate void ConnectCallback(NimbleBridge_MessagingChannel[] channels, NimbleBridge_Error error);
  public delegate void FetchShardsCallback(
      int startIndexRequested,
      int countRequested,
      string worldName,
      Shard[] shardArray,
      int totalShardCount,
      NimbleBridge_Error error);
  public delegate void GenericCallback(NimbleBridge_Error error);
  public delegate void MessageReceivedCallback(NimbleBridge_MessagingMessage message);
  public delegate void PreferenceCallback(Preference preference, NimbleBridge_Error error);
  public delegate void WorldChatAssignCallback(WorldChatAssignResponse response, NimbleBridge_Error error);
  public delegate void ModerationRolesCallback(ModerationRoleDetails[] detailsArray, NimbleBridge_Error error);
}
