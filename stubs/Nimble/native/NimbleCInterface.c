/*
 * Stands in for the native SDK's C interface libraries (NimbleCInterface, ...Messaging, ...Nexus2,
 * ...Aruba, ...Friends2, ...Tracking2, ...Twitter, ...Kakao, ...Line, ...Twitch): one function for
 * every [DllImport] extern of the bridge files in src/, with the C signature the C# side declares.
 * There is no service behind it, so every answer is neutral: NULL handles and lists, empty strings
 * (malloc'd, since the runtime frees returned strings), zero structs, 0 and false. A one-shot
 * request calls its callback once, synchronously, with a NULL error and the caller's callback data;
 * listener, conductor and provider callbacks are never called, and disposes free only what is kept
 * here. What the game only hands over is kept and given back: a chat message holds its text, a
 * tracking event is appended as one JSON line to tracking.log in the save folder, a trigger request
 * calls back once per trigger name with a trigger holding that name, and a friends refresh with no
 * error is a success. String lists and maps the C# side builds for a call (MarshalUtility) are
 * handed over, so they are freed here. The build (native.targets) compiles this one file and
 * installs it under all ten names.
 */
#include <stdbool.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <stdio.h>
#include <sys/stat.h>

#define EXPORT __attribute__((visibility("default")))

/* Structs passed by value, laid out as the C# side declares them (sequential). */
typedef struct { int32_t length; char** keys; char** values; } NimbleBridge_Map;
typedef struct { uint32_t width; uint32_t height; } AssetResolution;
typedef struct { void* loginCallback; void* logoutCallback; void* data; } BridgePlainConductor;
typedef struct { void* loginCallback; void* logoutCallback; void* data; } BridgeGenericConductor;
typedef struct { void* loginCallback; void* logoutCallback; void* pendingMigrationCallback; void* data; } BridgeAuthenticationConductor;
typedef struct { void* onConnectionError; void* onDisconnected; void* data; } BridgeMessagingNotificationListener;
typedef struct { void* onMessageReceived; void* data; } BridgeChannelListener;
typedef struct { const char* worldChatName; int32_t shardIndex; } WorldChatAssignRequest;
typedef struct { int32_t startIndex; int32_t count; } FetchMembersRequest;
typedef struct {
    char* personaId; char* pidId; char* name; char* displayName; char* nickName; char* namespaceName;
    bool isVisible; int32_t status; int32_t statusReasonCode; int32_t privacyLevel;
    char* dateCreated; char* lastAuthenticated; char* personaProperties;
} UnmanagedNexusPersona;
typedef struct { int32_t status; bool hasPersonaConflict; bool hasPersonaIdChanged; void* error; } StatusInfoImpl;
typedef struct { int32_t length; char** keys; UnmanagedNexusPersona* values; } PersonaMap;
typedef struct { int32_t Size; UnmanagedNexusPersona* Personas; } UnmanagedNexusPersonaArray;
typedef struct { int32_t size; void* roles; } NimbleBridge_GroupsGroupRoleArray;
typedef struct {
    int64_t creator; int64_t dateCreated; int64_t size; int64_t maxSize; int64_t lastAccessDate;
    char* groupTypeId; NimbleBridge_Map attributes; NimbleBridge_GroupsGroupRoleArray rolesArray;
    bool hasOverriddenJoinOptions; bool isFreeJoin; bool canInviteToJoin; bool isPasswordProtected; bool canUserRequestMembership;
    char* shortName; char* inviteURLKey;
} GroupsGroupDetailsImpl;
typedef struct { const char* fromPersonaId; const char* fromDisplayName; int32_t type; } FriendsNotification;
typedef struct { const char* fromPersonaId; const char* fromDisplayName; const char* groupId; const char* groupDisplayName; const char* newRole; int32_t type; } GroupNotification;
typedef struct { void* channelWrapper; const char* fromUserId; char** memberArray; } NativeChatInvitation;
typedef struct { int32_t remainingDailyShardSwitchCount; void* channelWrapper; int32_t shardIndex; const char* worldChatName; } NativeWorldChatAssignResponse;
typedef struct { int32_t remainingDailyShardSwitchCount; int32_t maxShards; int32_t maxShardSize; int32_t maxWorldNamesPerGame; int32_t maxDailyShardSwitchCount; } MessagingConfig;
typedef struct { int32_t Size; void* Shards; } NimbleBridge_ShardArray;
typedef struct { int32_t Size; void* Details; } NimbleBridge_ModerationRoleDetailsArray;
typedef struct { int32_t Size; void* StickyMessageInfos; } NimbleBridge_StickyMessageInfoArray;
typedef struct { int32_t autoTranslate; const char* language; } Preference;
typedef struct { void* channel; void* mutedUsers; intptr_t mutedUsersLength; } ChannelDetailsImpl;
typedef struct { int32_t totalMemberCount; int32_t startIndex; char** memberArray; } NativeFetchMembersResponse;
typedef struct { const char* personaId; const char* status; int64_t timestamp; } NativePresenceUpdate;

/* Callback types, one per C# delegate handed to native code. */
typedef void (*Kakao_BridgeRequestCallback)(void* error, void* callbackDataPtr);
typedef void (*Line_BridgeRequestCallback)(void* error, void* callbackDataPtr);
typedef void (*ArubaAction_OnLoadDelegate)(void* actionPtr, void* errorPtr, void* callbackDataPtr);
typedef void (*ArubaAction_OnRunDelegate)(void* actionPtr, int32_t eventInt, void* errorPtr, void* callbackDataPtr);
typedef void (*NexusService_BridgeStatusUpdateCallback)(StatusInfoImpl statusInfoImpl, void* callbackDataPtr);
typedef void (*NexusService_BridgePersonaCallback)(UnmanagedNexusPersona persona, void* errorPtr, void* callbackDataPtr);
typedef void (*NexusService_BridgeDisplayNameCallback)(const char* displayName, void* errorPtr, void* callbackDataPtr);
typedef void (*NexusService_BridgeServerAuthCodeCallback)(const char* authCode, void* errorPtr, void* callbackDataPtr);
typedef void (*NexusService_BridgePersonasCallback)(PersonaMap personaMap, void* errorPtr, void* callbackDataPtr);
typedef void (*NexusService_BridgePersonaListCallback)(UnmanagedNexusPersonaArray personasArray, void* error, void* callbackDataPtr);
typedef void (*NexusService_BridgePersonaLinksCallback)(void* personaIds, void* error, void* callbackDataPtr);
typedef void (*NexusSocialSharing_BridgeAttributionUpdateCallback)(const char* attributionData, void* callbackDataPtr);
typedef void (*NexusSocialSharing_BridgeRequestCallback)(const char* url, void* error, void* callbackDataPtr);
typedef void (*NexusDefaultService_BridgePersonaConflictCallback)(void* resolverPtr, void* callbackDataPtr);
typedef void (*ArubaService_OnRequestDelegate)(void* triggerPtr, void* errorPtr, void* callbackDataPtr);
typedef void (*ArubaActionProvider_BridgeLoadCallback)(void* actionPtr, void* providerDataPtr, void* callbackPtr);
typedef void (*ArubaActionProvider_BridgeRunCallback)(void* actionPtr, void* providerDataPtr, void* callbackPtr);
typedef void (*Authenticator_BridgeCallback)(void* authenticatorPtr, void* errorPtr, void* callbackData);
typedef void (*Authenticator_BridgeServerAuthCodeCallback)(void* authenticatorPtr, const char* code, const char* serverId, const char* scope, void* errorPtr, void* callbackData);
typedef void (*Authenticator_BridgeAuthenticatedAPICallback)(void* authenticatorPtr, const char* responseStr, void* errorPtr, void* callbackData);
typedef void (*Authenticator_BridgeAccessTokenCallback)(void* authenticatorPtr, const char* token, const char* tokenType, void* errorPtr, void* callbackData);
typedef void (*FriendsList_BridgeRefreshCallback)(void* friendsListPtr, void* refreshScopePtr, void* refreshResultPtr, void* callbackDataPtr);
typedef void (*FriendsNotificationService_BridgeConnectCallback)(void* errorPtr, void* callbackDataPtr);
typedef void (*FriendsNotificationService_BridgeNotificationCallback)(FriendsNotification nativeNotification, void* callbackDataPtr);
typedef void (*FriendsNotificationService_BridgeDisconnectedCallback)(int32_t disconnectedReason, void* callbackDataPtr);
typedef void (*GroupNotificationService_BridgeConnectCallback)(void* errorPtr, void* callbackDataPtr);
typedef void (*GroupNotificationService_BridgeNotificationCallback)(GroupNotification nativeNotification, void* callbackDataPtr);
typedef void (*GroupNotificationService_BridgeDisconnectedCallback)(int32_t disconnectedReason, void* callbackDataPtr);
typedef void (*MessagingChannel_BridgeChannelCallback)(void* errorPtr, void* callbackDataPtr);
typedef void (*MessagingChannel_BridgeFetchMessagesCallback)(void* channelPtr, void* messageArray, void* errorPtr, void* callbackDataPtr);
typedef void (*MessagingChannel_BridgeSendMessageCallback)(void* channelPtr, void* messagePtr, void* errorPtr, void* callbackDataPtr);
typedef void (*MessagingChannel_BridgeChannelDetailCallback)(ChannelDetailsImpl details, void* errorPtr, void* callbackDataPtr);
typedef void (*MessagingChannel_BridgeMuteUserCallback)(void* channelPtr, const char* userId, void* errorPtr, void* callbackDataPtr);
typedef void (*MessagingChannel_BridgeFetchWorldChatMutedUsersCallback)(void* channelPtr, void* muteListPtr, void* errorPtr, void* callbackDataPtr);
typedef void (*MessagingChannel_BridgeFetchMembersCallback)(void* channelPtr, void* membersPtr, void* errorPtr, void* callbackDataPtr);
typedef void (*MessagingChannel_BridgeFetchMembersWithParamsCallback)(void* channelPtr, NativeFetchMembersResponse response, void* errorPtr, void* callbackDataPtr);
typedef void (*MessagingChannel_BridgeStickMessageCallback)(void* channelPtr, void* messagePtr, int32_t index, void* errorPtr, void* callbackDataPtr);
typedef void (*MessagingChannel_BridgeUnstickMessageCallback)(void* channelPtr, int32_t index, void* errorPtr, void* callbackDataPtr);
typedef void (*MessagingChannel_BridgeFetchStickyMessagesCallback)(void* channelPtr, NimbleBridge_StickyMessageInfoArray stickyMessageInfoArray, void* errorPtr, void* callbackDataPtr);
typedef void (*MessagingConnectionService_BridgeConnectCallback)(void* errorPtr, void* callbackDataPtr);
typedef void (*MessagingConnectionService_BridgeDisconnectedCallback)(int32_t disconnectedReason, void* callbackDataPtr);
typedef void (*MessagingService_BridgeConnectCallback)(void* channelArray, void* errorPtr, void* callbackDataPtr);
typedef void (*MessagingService_BridgeChatInvitationReceivedCallback)(NativeChatInvitation invitation, void* callbackDataPtr);
typedef void (*MessagingService_BridgeGenericCallback)(void* errorPtr, void* callbackDataPtr);
typedef void (*MessagingService_BridgeMessageReceivedCallback)(void* messagePtr, void* callbackDataPtr);
typedef void (*MessagingService_BridgeWorldChatAssignCallback)(NativeWorldChatAssignResponse response, void* errorPtr, void* callbackDataPtr);
typedef void (*MessagingService_BridgeWorldChatConfigCallback)(MessagingConfig config, void* errorPtr, void* callbackDataPtr);
typedef void (*MessagingService_BridgeFetchShardsCallback)(int32_t startIndexRequested, int32_t countRequested, const char* worldName, NimbleBridge_ShardArray shardArray, int32_t totalShardCount, void* errorPtr, void* callbackDataPtr);
typedef void (*MessagingService_BridgeModerationRolesCallback)(NimbleBridge_ModerationRoleDetailsArray detailsArray, void* errorPtr, void* callbackDataPtr);
typedef void (*MessagingService_BridgePreferenceCallback)(Preference preference, void* errorPtr, void* callbackDataPtr);
typedef void (*NexusDrateDorService_BridgeRequestCallback)(const char* data, void* errorPtr, void* callbackDataPtr);
typedef void (*OriginFriendsService_BridgeUserSearchCallback)(void* usersPtr, void* errorPtr, void* callbackDataPtr);
typedef void (*OriginFriendsService_BridgeFriendInvitationCallback)(bool sentSuccessfully, void* errorPtr, void* callbackDataPtr);
typedef void (*PresenceService_BridgePresenceStatusCallback)(NativePresenceUpdate presenceUpdate, void* callbackDataPtr);
typedef void (*PresenceService_BridgePresenceErrorCallback)(void* errorPtr, const char* data, void* callbackDataPtr);
typedef void (*PresenceService_BridgePresenceDisconnectedCallback)(int32_t disconnectionReason, void* callbackDataPtr);
typedef void (*PresenceService_BridgePresenceCallback)(void* errorPtr, void* callbackDataPtr);
typedef void (*Twitch_BridgeRequestCallback)(void* error, void* callbackDataPtr);
typedef void (*Twitter_BridgeRequestCallback)(void* error, void* callbackDataPtr);

/* A zero-terminated string list built by MarshalUtility.ConvertArrayToPtr. */
static void free_list(void* list)
{
    if (list == NULL) return;
    for (char** item = (char**)list; *item != NULL; item++) free(*item);
    free(list);
}

static void free_map(NimbleBridge_Map map)
{
    free_list(map.keys);
    free_list(map.values);
}

/* A chat message made by NimbleBridge_ChatMessage_ChatMessage; an Aruba trigger is its strdup'd id. */
typedef struct { char* text; char* originalText; } ChatMessage;

/* One line as the C# tracking stand-in writes it, {"type":...,"parameters":...}, the event's JSON being the
 * parameters, in the save folder by the same setting as the engine's persistentDataPath: GAME_DATA_DIR, else
 * gamedata under the working directory. */
static void append_tracking_log(const char* type, const char* eventData)
{
    const char* dir = getenv("GAME_DATA_DIR");
    if (dir == NULL || *dir == '\0') dir = "gamedata";
    mkdir(dir, 0777);
    char path[4096];
    snprintf(path, sizeof path, "%s/tracking.log", dir);
    FILE* log = fopen(path, "a");
    if (log == NULL) return;
    fprintf(log, "{\"type\":\"%s\",\"parameters\":%s}\n", type, eventData);
    fclose(log);
}

/* ---- libNimbleCInterface ---- */
EXPORT void NimbleBridge_IdentityPersona_dispose(void* wrapper) { }
EXPORT int32_t NimbleBridge_IdentityPersona_isNull(void* wrapper) { return wrapper == NULL; }
EXPORT int64_t NimbleBridge_IdentityPersona_getPersonaId(void* wrapper) { return 0; }
EXPORT char* NimbleBridge_IdentityPersona_getPid(void* wrapper) { return strdup(""); }
EXPORT char* NimbleBridge_IdentityPersona_getDisplayName(void* wrapper) { return strdup(""); }
EXPORT char* NimbleBridge_IdentityPersona_getName(void* wrapper) { return strdup(""); }
EXPORT char* NimbleBridge_IdentityPersona_getNamespaceName(void* wrapper) { return strdup(""); }
EXPORT int32_t NimbleBridge_IdentityPersona_isVisible(void* wrapper) { return 0; }
EXPORT char* NimbleBridge_IdentityPersona_getDateCreated(void* wrapper) { return strdup(""); }
EXPORT char* NimbleBridge_IdentityPersona_getLastAuthenticated(void* wrapper) { return strdup(""); }
EXPORT int32_t NimbleBridge_IdentityPersona_getStatus(void* wrapper) { return 0; }
EXPORT int32_t NimbleBridge_IdentityPersona_getStatusReasonCode(void* wrapper) { return 0; }
EXPORT int32_t NimbleBridge_IdentityPersona_getShowPersona(void* wrapper) { return 0; }
EXPORT double NimbleBridge_IdentityPersona_getExpiryTime(void* wrapper) { return 0; }
EXPORT void NimbleBridge_IdentityPidInfo_dispose(void* wrapper) { }
EXPORT int32_t NimbleBridge_IdentityPidInfo_isNull(void* wrapper) { return wrapper == NULL; }
EXPORT char* NimbleBridge_IdentityPidInfo_getPid(void* wrapper) { return strdup(""); }
EXPORT char* NimbleBridge_IdentityPidInfo_getStrength(void* wrapper) { return strdup(""); }
EXPORT char* NimbleBridge_IdentityPidInfo_getDateOfBirth(void* wrapper) { return strdup(""); }
EXPORT char* NimbleBridge_IdentityPidInfo_getCountry(void* wrapper) { return strdup(""); }
EXPORT char* NimbleBridge_IdentityPidInfo_getLanguage(void* wrapper) { return strdup(""); }
EXPORT char* NimbleBridge_IdentityPidInfo_getLocale(void* wrapper) { return strdup(""); }
EXPORT char* NimbleBridge_IdentityPidInfo_getStatus(void* wrapper) { return strdup(""); }
EXPORT char* NimbleBridge_IdentityPidInfo_getReasonCode(void* wrapper) { return strdup(""); }
EXPORT char* NimbleBridge_IdentityPidInfo_getTermsOfServiceVersion(void* wrapper) { return strdup(""); }
EXPORT char* NimbleBridge_IdentityPidInfo_getDateCreated(void* wrapper) { return strdup(""); }
EXPORT char* NimbleBridge_IdentityPidInfo_getDateModified(void* wrapper) { return strdup(""); }
EXPORT char* NimbleBridge_IdentityPidInfo_getLastAuthenticationDate(void* wrapper) { return strdup(""); }
EXPORT char* NimbleBridge_IdentityPidInfo_getRegistrationSource(void* wrapper) { return strdup(""); }
EXPORT char* NimbleBridge_IdentityPidInfo_getAuthenticationSource(void* wrapper) { return strdup(""); }
EXPORT char* NimbleBridge_IdentityPidInfo_getAnonymousPid(void* wrapper) { return strdup(""); }
EXPORT double NimbleBridge_IdentityPidInfo_getExpiryTime(void* wrapper) { return 0; }
EXPORT void NimbleBridge_IdentityUserInfo_dispose(void* wrapper) { }
EXPORT int32_t NimbleBridge_IdentityUserInfo_isNull(void* wrapper) { return wrapper == NULL; }
EXPORT char* NimbleBridge_IdentityUserInfo_getPid(void* wrapper) { return strdup(""); }
EXPORT char* NimbleBridge_IdentityUserInfo_getUserId(void* wrapper) { return strdup(""); }
EXPORT char* NimbleBridge_IdentityUserInfo_getUsername(void* wrapper) { return strdup(""); }
EXPORT char* NimbleBridge_IdentityUserInfo_getDisplayName(void* wrapper) { return strdup(""); }
EXPORT char* NimbleBridge_IdentityUserInfo_getEmail(void* wrapper) { return strdup(""); }
EXPORT char* NimbleBridge_IdentityUserInfo_getDateOfBirth(void* wrapper) { return strdup(""); }
EXPORT char* NimbleBridge_IdentityUserInfo_getAvatarUrl(void* wrapper) { return strdup(""); }
EXPORT void NimbleBridge_IdentityAuthenticator_dispose(void* wrapper) { }
EXPORT char* NimbleBridge_IdentityAuthenticator_getAuthenticatorId(void* wrapper) { return strdup(""); }
EXPORT int32_t NimbleBridge_IdentityAuthenticator_getState(void* wrapper) { return 0; }
EXPORT void NimbleBridge_IdentityAuthenticator_login(void* wrapper, void* loginParams, Authenticator_BridgeCallback callback, void* callbackData) { callback(NULL, NULL, callbackData); }
EXPORT void NimbleBridge_IdentityAuthenticator_logout(void* wrapper, Authenticator_BridgeCallback callback, void* callbackData) { callback(NULL, NULL, callbackData); }
EXPORT void* NimbleBridge_IdentityAuthenticator_getUserInfo(void* wrapper) { return NULL; }
EXPORT void NimbleBridge_IdentityAuthenticator_refreshUserInfo(void* wrapper, Authenticator_BridgeCallback callback, void* callbackData) { callback(NULL, NULL, callbackData); }
EXPORT void* NimbleBridge_IdentityAuthenticator_getPidInfo(void* wrapper) { return NULL; }
EXPORT void NimbleBridge_IdentityAuthenticator_refreshPidInfo(void* wrapper, Authenticator_BridgeCallback callback, void* callbackData) { callback(NULL, NULL, callbackData); }
EXPORT void* NimbleBridge_IdentityAuthenticator_getPersonas(void* wrapper) { return NULL; }
EXPORT void NimbleBridge_IdentityAuthenticator_refreshPersonas(void* wrapper, Authenticator_BridgeCallback callback, void* callbackData) { callback(NULL, NULL, callbackData); }
EXPORT void* NimbleBridge_IdentityAuthenticator_getPersonaById(void* wrapper, const char* namespaceName, int64_t personaId) { return NULL; }
EXPORT void* NimbleBridge_IdentityAuthenticator_getPersonaByName(void* wrapper, const char* namespaceName, const char* name) { return NULL; }
EXPORT void NimbleBridge_IdentityAuthenticator_requestServerAuthCode(void* wrapper, const char* serverId, const char* scope, Authenticator_BridgeServerAuthCodeCallback callback, void* callbackData) { callback(NULL, NULL, serverId, scope, NULL, callbackData); }
EXPORT void NimbleBridge_IdentityAuthenticator_requestIdentityForFriends(void* wrapper, void* userIds, Authenticator_BridgeAuthenticatedAPICallback callback, void* callbackData) { free_list(userIds); callback(NULL, NULL, NULL, callbackData); }
EXPORT void NimbleBridge_IdentityAuthenticator_requestAccessToken(void* wrapper, Authenticator_BridgeAccessTokenCallback callback, void* callbackData) { callback(NULL, NULL, NULL, NULL, callbackData); }
EXPORT void NimbleBridge_FriendsList_dispose(void* wrapper) { }
EXPORT int32_t NimbleBridge_FriendsList_isNull(void* wrapper) { return wrapper == NULL; }
EXPORT void* NimbleBridge_FriendsList_getFriends(void* wrapper) { return NULL; }
EXPORT void* NimbleBridge_FriendsList_getFriendProfile(void* wrapper, const char* userId) { return NULL; }
EXPORT int32_t NimbleBridge_FriendsList_getTotalFriendCount(void* wrapper) { return 0; }
EXPORT void NimbleBridge_FriendsList_refreshFriendsList(void* friendsList, void* refreshScope, FriendsList_BridgeRefreshCallback callback, void* callbackData) { callback(NULL, NULL, NULL, callbackData); }
EXPORT int32_t NimbleBridge_FriendsList_getRefreshPageSize(void* wrapper) { return 0; }
EXPORT int32_t NimbleBridge_FriendsRangeRefreshResult_getRefreshStartIndex(void* wrapper) { return 0; }
EXPORT int32_t NimbleBridge_FriendsRangeRefreshResult_getRefreshSize(void* wrapper) { return 0; }
EXPORT int32_t NimbleBridge_FriendsRangeRefreshResult_getTotalFriendCount(void* wrapper) { return 0; }
EXPORT int32_t NimbleBridge_FriendsRangeRefreshResult_isFriendListEndInRefresh(void* wrapper) { return 0; }
EXPORT void* NimbleBridge_FriendsRefreshBasicInfo_FriendsRefreshBasicInfo(void) { return NULL; }
EXPORT void* NimbleBridge_FriendsRefreshBasicInfo_FriendsRefreshBasicInfo_Range(int32_t startIndex, int32_t size) { return NULL; }
EXPORT int32_t NimbleBridge_FriendsRefreshBasicInfo_getStartIndex(void* wrapper) { return 0; }
EXPORT int32_t NimbleBridge_FriendsRefreshBasicInfo_getRange(void* wrapper) { return 0; }
EXPORT int32_t NimbleBridge_FriendsRefreshBasicInfo_getNextPage(void* wrapper) { return 0; }
EXPORT void* NimbleBridge_FriendsRefreshIdentityInfo_FriendsRefreshIdentityInfo(void* userIds) { free_list(userIds); return NULL; }
EXPORT void* NimbleBridge_FriendsRefreshIdentityInfo_getTargetedFriendIds(void* wrapper) { return NULL; }
EXPORT void* NimbleBridge_FriendsRefreshImageUrl_FriendsRefreshImageUrl(void* userIds) { free_list(userIds); return NULL; }
EXPORT void* NimbleBridge_FriendsRefreshImageUrl_getTargetedFriendIds(void* wrapper) { return NULL; }
EXPORT void NimbleBridge_FriendsRefreshResult_dispose(void* wrapper) { }
EXPORT void* NimbleBridge_FriendsRefreshResult_getError(void* wrapper) { return NULL; }
EXPORT int32_t NimbleBridge_FriendsRefreshResult_isSuccess(void* wrapper) { return NimbleBridge_FriendsRefreshResult_getError(wrapper) == NULL; }
EXPORT void* NimbleBridge_FriendsRefreshResult_getUpdatedFriends(void* wrapper) { return NULL; }
EXPORT void NimbleBridge_FriendsRefreshScope_dispose(void* wrapper) { }
EXPORT void NimbleBridge_GenericLoginResolver_dispose(void* wrapper) { }
EXPORT void* NimbleBridge_GenericLoginResolver_getLoggedInAuthenticatorIds(void* wrapper) { return NULL; }
EXPORT char* NimbleBridge_GenericLoginResolver_getLoggingInAuthenticatorId(void* wrapper) { return strdup(""); }
EXPORT void NimbleBridge_GenericLoginResolver_highlight(void* wrapper) { }
EXPORT void NimbleBridge_GenericLoginResolver_switchAuthenticators(void* wrapper, Authenticator_BridgeCallback callback, void* callbackData) { callback(NULL, NULL, callbackData); }
EXPORT void NimbleBridge_GenericLoginResolver_ignore(void* wrapper) { }
EXPORT void NimbleBridge_GenericLogoutResolver_dispose(void* wrapper) { }
EXPORT void* NimbleBridge_GenericLogoutResolver_getStillLoggedInAuthenticatorIds(void* wrapper) { return NULL; }
EXPORT char* NimbleBridge_GenericLogoutResolver_getLoggingOutAuthenticatorId(void* wrapper) { return strdup(""); }
EXPORT void NimbleBridge_GenericLogoutResolver_resolve(void* wrapper, const char* mainAuthenticatorId) { }
EXPORT void* NimbleBridge_Identity_getAuthenticators(void) { return NULL; }
EXPORT void* NimbleBridge_Identity_getLoggedInAuthenticators(void) { return NULL; }
EXPORT void* NimbleBridge_Identity_getAuthenticatorById(const char* authenticatorId) { return NULL; }
EXPORT int32_t NimbleBridge_Identity_getState(void) { return 0; }
EXPORT void NimbleBridge_Identity_setAutoRefreshFlag(int32_t enable) { }
EXPORT int32_t NimbleBridge_Identity_getAutoRefreshFlag(void) { return 0; }
EXPORT void NimbleBridge_Identity_requestServerAuthCodeForLegacyOriginToken(const char* ocsToken, const char* serverId, const char* scope, Authenticator_BridgeServerAuthCodeCallback callback, void* callbackData) { callback(NULL, NULL, serverId, scope, NULL, callbackData); }
EXPORT NimbleBridge_Map NimbleBridge_Identity_getPidMap(void) { return (NimbleBridge_Map){0}; }
EXPORT void NimbleBridge_Identity_setAuthenticationConductor_plain(BridgePlainConductor conductor) { }
EXPORT void NimbleBridge_Identity_setAuthenticationConductor_generic(BridgeGenericConductor conductor) { }
EXPORT void NimbleBridge_Identity_setAuthenticationConductor_migration(BridgeAuthenticationConductor conductor) { }
EXPORT void NimbleBridge_IdentityLoginParams_dispose(void* wrapper) { }
EXPORT void* NimbleBridge_IdentityLoginParams_LoginParams(void) { return NULL; }
EXPORT void* NimbleBridge_IdentityLoginParams_LoginParamsOriginCredential(const char* username, const char* password) { return NULL; }
EXPORT void* NimbleBridge_IdentityLoginParams_LoginParamsOriginAuthCode(const char* authCode) { return NULL; }
EXPORT void* NimbleBridge_IdentityLoginParams_LoginParamsFacebookConnect(void) { return NULL; }
EXPORT void* NimbleBridge_IdentityLoginParams_LoginParamsFacebookConnect_permissions(void* permissions) { free_list(permissions); return NULL; }
EXPORT void* NimbleBridge_IdentityLoginParams_LoginParamsFacebookAccessToken(const char* fbAccessToken, double expiryDate) { return NULL; }
EXPORT void NimbleBridge_OriginFriendsService_searchUserByEmail(const char* email, OriginFriendsService_BridgeUserSearchCallback callback, void* callbackData) { callback(NULL, NULL, callbackData); }
EXPORT void NimbleBridge_OriginFriendsService_searchUserByDisplayName(const char* namePrefix, OriginFriendsService_BridgeUserSearchCallback callback, void* callbackData) { callback(NULL, NULL, callbackData); }
EXPORT void NimbleBridge_OriginFriendsService_listFriendInvitationsSent(OriginFriendsService_BridgeUserSearchCallback callback, void* callbackData) { callback(NULL, NULL, callbackData); }
EXPORT void NimbleBridge_OriginFriendsService_listFriendInvitationsReceived(OriginFriendsService_BridgeUserSearchCallback callback, void* callbackData) { callback(NULL, NULL, callbackData); }
EXPORT void NimbleBridge_OriginFriendsService_sendFriendInvitation(const char* pid, const char* comment, OriginFriendsService_BridgeFriendInvitationCallback callback, void* callbackData) { callback(0, NULL, callbackData); }
EXPORT void NimbleBridge_OriginFriendsService_acceptFriendInvitation(const char* pid, OriginFriendsService_BridgeFriendInvitationCallback callback, void* callbackData) { callback(0, NULL, callbackData); }
EXPORT void NimbleBridge_OriginFriendsService_declineFriendInvitation(const char* pid, OriginFriendsService_BridgeFriendInvitationCallback callback, void* callbackData) { callback(0, NULL, callbackData); }
EXPORT void NimbleBridge_OriginFriendsService_sendInvitationOverEmail(void* targets, const char* title, const char* message, OriginFriendsService_BridgeFriendInvitationCallback callback, void* callbackData) { free_list(targets); callback(0, NULL, callbackData); }
EXPORT void NimbleBridge_OriginFriendsService_sendInvitationOverSMS(void* targets, const char* message, OriginFriendsService_BridgeFriendInvitationCallback callback, void* callbackData) { free_list(targets); callback(0, NULL, callbackData); }
EXPORT void NimbleBridge_MigrationLoginResolver_dispose(void* wrapper) { }
EXPORT void* NimbleBridge_MigrationLoginResolver_getLoggedInAuthenticatorIds(void* wrapper) { return NULL; }
EXPORT char* NimbleBridge_MigrationLoginResolver_getLoggingInAuthenticatorId(void* wrapper) { return strdup(""); }
EXPORT void NimbleBridge_MigrationLoginResolver_migrate(void* wrapper, Authenticator_BridgeCallback callback, void* callbackData) { callback(NULL, NULL, callbackData); }
EXPORT void NimbleBridge_MigrationLoginResolver_switchAuthenticators(void* wrapper, Authenticator_BridgeCallback callback, void* callbackData) { callback(NULL, NULL, callbackData); }
EXPORT void NimbleBridge_MigrationLoginResolver_ignore(void* wrapper) { }
EXPORT void NimbleBridge_MigrationLogoutResolver_dispose(void* wrapper) { }
EXPORT void* NimbleBridge_MigrationLogoutResolver_getStillLoggedInAuthenticatorIds(void* wrapper) { return NULL; }
EXPORT char* NimbleBridge_MigrationLogoutResolver_getLoggingOutAuthenticatorId(void* wrapper) { return strdup(""); }
EXPORT void NimbleBridge_MigrationLogoutResolver_resolve(void* wrapper, const char* mainAuthenticatorId) { }
EXPORT void NimbleBridge_PendingMigrationResolver_dispose(void* wrapper) { }
EXPORT char* NimbleBridge_PendingMigrationResolver_getMigrationSourceAuthenticatorId(void* wrapper) { return strdup(""); }
EXPORT char* NimbleBridge_PendingMigrationResolver_getMigrationTargetAuthenticatorId(void* wrapper) { return strdup(""); }
EXPORT void NimbleBridge_PendingMigrationResolver_resume(void* wrapper, Authenticator_BridgeCallback callback, void* callbackData) { callback(NULL, NULL, callbackData); }
EXPORT void NimbleBridge_User_dispose(void* wrapper) { }
EXPORT char* NimbleBridge_User_getDisplayName(void* wrapper) { return strdup(""); }
EXPORT char* NimbleBridge_User_getAuthenticatorId(void* wrapper) { return strdup(""); }
EXPORT char* NimbleBridge_User_getUserId(void* wrapper) { return strdup(""); }
EXPORT char* NimbleBridge_User_getPid(void* wrapper) { return strdup(""); }
EXPORT char* NimbleBridge_User_getPersonaId(void* wrapper) { return strdup(""); }
EXPORT int32_t NimbleBridge_User_getPlayedCurrentGame(void* wrapper) { return 0; }
EXPORT char* NimbleBridge_User_getImageUrl(void* wrapper) { return strdup(""); }
EXPORT NimbleBridge_Map NimbleBridge_User_getExtraInfo(void* wrapper) { return (NimbleBridge_Map){0}; }
EXPORT double NimbleBridge_User_getRefreshTimestamp(void* wrapper) { return 0; }

/* ---- libNimbleCInterfaceKakao ---- */
EXPORT int32_t NimbleBridge_Kakao_getState(void) { return 0; }
EXPORT void* NimbleBridge_Kakao_initialize(const char* apiKey, const char* apiSecret, const char* redirectUrl) { return NULL; }
EXPORT void NimbleBridge_Kakao_login(Kakao_BridgeRequestCallback callback, void* callbackData) { callback(NULL, callbackData); }
EXPORT void NimbleBridge_Kakao_logout(void) { }
EXPORT char* NimbleBridge_Kakao_getAccessToken(void) { return strdup(""); }

/* ---- libNimbleCInterfaceLine ---- */
EXPORT int32_t NimbleBridge_Line_getState(void) { return 0; }
EXPORT void* NimbleBridge_Line_initialize(const char* apiKey, const char* apiSecret, const char* redirectUrl) { return NULL; }
EXPORT void NimbleBridge_Line_login(Line_BridgeRequestCallback callback, void* callbackData) { callback(NULL, callbackData); }
EXPORT void NimbleBridge_Line_logout(void) { }
EXPORT char* NimbleBridge_Line_getAccessToken(void) { return strdup(""); }

/* ---- libNimbleCInterfaceAruba ---- */
EXPORT void NimbleBridge_ArubaAction_Dispose(void* wrapper) { }
EXPORT char* NimbleBridge_ArubaAction_getRawData(void* wrapper) { return strdup(""); }
EXPORT char* NimbleBridge_ArubaAction_getTriggerId(void* wrapper) { return strdup(""); }
EXPORT char* NimbleBridge_ArubaAction_getGovId(void* wrapper) { return strdup(""); }
EXPORT char* NimbleBridge_ArubaAction_getActionId(void* wrapper) { return strdup(""); }
EXPORT char* NimbleBridge_ArubaAction_getType(void* wrapper) { return strdup(""); }
EXPORT char* NimbleBridge_ArubaAction_getSubType(void* wrapper) { return strdup(""); }
EXPORT void NimbleBridge_ArubaAction_Load(void* wrapper, ArubaAction_OnLoadDelegate callback, void* cbData) { callback(NULL, NULL, cbData); }
EXPORT void NimbleBridge_ArubaAction_Run(void* wrapper, ArubaAction_OnRunDelegate callback, void* cbData) { callback(NULL, 2 /* FINISHED */, NULL, cbData); }
EXPORT void NimbleBridge_ArubaTrigger_Dispose(void* wrapper) { free(wrapper); }
EXPORT char* NimbleBridge_ArubaTrigger_getTriggerId(void* wrapper) { return strdup(wrapper); }
EXPORT void* NimbleBridge_ArubaTrigger_getActions(void* wrapper) { return NULL; }
EXPORT void NimbleBridge_ArubaActionProvider_Dispose(void* wrapper) { }
EXPORT void NimbleBridge_ArubaActionProvider_CallLoadCallback(void* error, void* callbackPtr) { }
EXPORT void NimbleBridge_ArubaActionProvider_CallRunCallback(uint32_t evnt, void* error, void* callbackPtr) { }
EXPORT void NimbleBridge_ArubaActionProvider_TrackRun(void* action) { }
EXPORT void NimbleBridge_ArubaActionProvider_TrackInteraction(void* action) { }
EXPORT void NimbleBridge_ArubaActionProvider_TrackConversion(void* action) { }
EXPORT void NimbleBridge_ArubaOneClickPurchaseProvider_TrackInteraction(void* action, const char* sku, float price) { }
EXPORT void NimbleBridge_ArubaOneClickPurchaseProvider_TrackConversion(void* action, const char* sku, float price) { }
EXPORT void NimbleBridge_ArubaService_SetEnvironment(const char* env) { }
EXPORT void NimbleBridge_ArubaService_RequestTriggers(void* triggerNames, NimbleBridge_Map gameVariables, const AssetResolution* resolutions, int32_t resolutionSize, ArubaService_OnRequestDelegate callback, void* cbData)
{
    for (char** name = (char**)triggerNames; name != NULL && *name != NULL; name++) callback(strdup(*name), NULL, cbData);
    free_list(triggerNames);
    free_map(gameVariables);
}
EXPORT void NimbleBridge_ArubaService_SetGovernanceId(const char* governanceId) { }
EXPORT void NimbleBridge_ArubaService_RegisterProvider(const char* actionType, const char* actionSubType, ArubaActionProvider_BridgeLoadCallback loadCallback, void* loadCallbackData, ArubaActionProvider_BridgeRunCallback runCallback, void* showCallbackData) { }

/* ---- libNimbleCInterfaceNexus2 ---- */
EXPORT void* NimbleBridge_NexusService_addStatusUpdateListener(NexusService_BridgeStatusUpdateCallback callback, void* callbackData) { return NULL; }
EXPORT void NimbleBridge_NexusService_removeStatusUpdateListener(void* listener) { }
EXPORT StatusInfoImpl NimbleBridge_NexusService_getStatusInfo(void) { return (StatusInfoImpl){0}; }
EXPORT void* NimbleBridge_NexusService_getLoggedInAuthenticators(void) { return NULL; }
EXPORT char* NimbleBridge_NexusService_getAccessToken(void) { return strdup(""); }
EXPORT UnmanagedNexusPersona NimbleBridge_NexusService_getPersona(void) { return (UnmanagedNexusPersona){0}; }
EXPORT void NimbleBridge_NexusService_requestPersona(NexusService_BridgePersonaCallback callback, void* callbackData) { callback((UnmanagedNexusPersona){0}, NULL, callbackData); }
EXPORT char* NimbleBridge_NexusService_getDisplayName(void) { return strdup(""); }
EXPORT void NimbleBridge_NexusService_setDisplayName(const char* displayName, NexusService_BridgeDisplayNameCallback callback, void* callbackData) { callback(NULL, NULL, callbackData); }
EXPORT void NimbleBridge_NexusService_requestServerAuthCode(const char* serverClientId, const char* scope, NexusService_BridgeServerAuthCodeCallback callback, void* callbackData) { callback(NULL, NULL, callbackData); }
EXPORT void NimbleBridge_NexusService_requestPersonaForPersonaIds(void* personaIds, NexusService_BridgePersonasCallback callback, void* callbackData) { free_list(personaIds); callback((PersonaMap){0}, NULL, callbackData); }
EXPORT void NimbleBridge_NexusService_requestPersonaForFriends(const char* authenticatorType, void* friendIds, NexusService_BridgePersonasCallback callback, void* callbackData) { free_list(friendIds); callback((PersonaMap){0}, NULL, callbackData); }
EXPORT void NimbleBridge_NexusService_requestPersonaForDisplayName(const char* searchString, NexusService_BridgePersonaListCallback callback, void* callbackData) { callback((UnmanagedNexusPersonaArray){0}, NULL, callbackData); }
EXPORT void NimbleBridge_NexusService_requestPersonaForTagName(const char* searchString, NexusService_BridgePersonaCallback callback, void* callbackData) { callback((UnmanagedNexusPersona){0}, NULL, callbackData); }
EXPORT void NimbleBridge_NexusService_requestInactivePersonaLinks(const char* authenticatorType, uint32_t pageNumber, uint32_t pageSize, NexusService_BridgePersonaLinksCallback callback, void* callbackData) { callback(NULL, NULL, callbackData); }
EXPORT void NimbleBridge_NexusService_changeActivePersona(const char* personaId) { }
EXPORT void* NimbleBridge_NexusSocialSharing_addAttributionUpdateListener(NexusSocialSharing_BridgeAttributionUpdateCallback callback, void* callbackData) { return NULL; }
EXPORT void NimbleBridge_NexusSocialSharing_removeAttributionUpdateListener(void* listener) { }
EXPORT void NimbleBridge_NexusSocialSharing_requestURL(const char* targetApp, const char* data, NexusSocialSharing_BridgeRequestCallback requestCallback, void* callbackData) { requestCallback(NULL, NULL, callbackData); }
EXPORT char* NimbleBridge_NexusSocialSharing_getAttributionData(void) { return strdup(""); }
EXPORT void NimbleBridge_NexusSocialSharing_clearAttributionData(void) { }
EXPORT void* NimbleBridge_NexusDefaultService_initialize(const char* anonymousSecretKey, NexusDefaultService_BridgePersonaConflictCallback callback, void* callbackData) { return NULL; }
EXPORT int32_t NimbleBridge_NexusDrateDor_getState(void) { return 1; /* LOGGED_OUT */ }
EXPORT void NimbleBridge_NexusDrateDor_loginWithPasswordEmail(const char* email, const char* password, NexusDrateDorService_BridgeRequestCallback callback, void* callbackData) { callback(NULL, NULL, callbackData); }
EXPORT void NimbleBridge_NexusDrateDor_loginWithPasswordPhone(const char* phone, const char* regionCode, const char* password, NexusDrateDorService_BridgeRequestCallback callback, void* callbackData) { callback(NULL, NULL, callbackData); }
EXPORT void NimbleBridge_NexusDrateDor_loginWithCodeEmail(const char* email, const char* code, NexusDrateDorService_BridgeRequestCallback callback, void* callbackData) { callback(NULL, NULL, callbackData); }
EXPORT void NimbleBridge_NexusDrateDor_loginWithCodePhone(const char* phone, const char* regionCode, const char* code, NexusDrateDorService_BridgeRequestCallback callback, void* callbackData) { callback(NULL, NULL, callbackData); }
EXPORT void NimbleBridge_NexusDrateDor_logout(void) { }
EXPORT void NimbleBridge_NexusDrateDor_registerEmail(const char* email, const char* dob, const char* languageCode, const char* countryCode, NexusDrateDorService_BridgeRequestCallback callback, void* callbackData) { callback(NULL, NULL, callbackData); }
EXPORT void NimbleBridge_NexusDrateDor_registerPhone(const char* phone, const char* regionCode, const char* dob, const char* languageCode, const char* countryCode, NexusDrateDorService_BridgeRequestCallback callback, void* callbackData) { callback(NULL, NULL, callbackData); }
EXPORT void NimbleBridge_NexusDrateDor_resendRegistrationCodeEmail(const char* email, NexusDrateDorService_BridgeRequestCallback callback, void* callbackData) { callback(NULL, NULL, callbackData); }
EXPORT void NimbleBridge_NexusDrateDor_resendRegistrationCodePhone(const char* phone, const char* regionCode, NexusDrateDorService_BridgeRequestCallback callback, void* callbackData) { callback(NULL, NULL, callbackData); }
EXPORT void NimbleBridge_NexusEnvironment_setClientId(const char* clientId) { }
EXPORT void NimbleBridge_NexusEnvironment_setClientSecret(const char* clientSecret) { }
EXPORT void NimbleBridge_NexusPersonaConflictResolver_dispose(void* wrapper) { }
EXPORT void* NimbleBridge_NexusPersonaConflictResolver_getConflictedPersonaIds(void* wrapper) { return NULL; }
EXPORT char* NimbleBridge_NexusPersonaConflictResolver_getConflictedPersonaLinks(void* wrapper) { return strdup(""); }
EXPORT void NimbleBridge_NexusPersonaConflictResolver_resolveConflict(void* wrapper, const char* activePersonaId) { }
EXPORT void NimbleBridge_NexusPersonaConflictResolver_cancelConflictResolution(void* wrapper) { }

/* ---- libNimbleCInterfaceMessaging ---- */
EXPORT char* NimbleBridge_ChatMessage_getText(void* wrapper) { return strdup(((ChatMessage*)wrapper)->text); }
EXPORT void NimbleBridge_ChatMessage_setText(void* wrapper, const char* text) { free(((ChatMessage*)wrapper)->text); ((ChatMessage*)wrapper)->text = strdup(text); }
EXPORT char* NimbleBridge_ChatMessage_getOriginalText(void* wrapper) { return strdup(((ChatMessage*)wrapper)->originalText); }
EXPORT void* NimbleBridge_ChatMessage_ChatMessage(const char* text)
{
    ChatMessage* message = malloc(sizeof(ChatMessage));
    message->text = strdup(text);
    message->originalText = strdup(text);
    return message;
}
EXPORT char* NimbleBridge_CustomMessage_getRecipientUserId(void* wrapper) { return strdup(""); }
EXPORT char* NimbleBridge_CustomMessage_getCustomType(void* wrapper) { return strdup(""); }
EXPORT char* NimbleBridge_CustomMessage_getPayload(void* wrapper) { return strdup(""); }
EXPORT char* NimbleBridge_CustomMessage_getPayloadType(void* wrapper) { return strdup(""); }
EXPORT void* NimbleBridge_CustomMessage_CustomMessage(const char* recipientUserId, const char* customType, const char* payload, const char* payloadType) { return NULL; }
EXPORT void NimbleBridge_GroupNotificationService_connect(GroupNotificationService_BridgeConnectCallback callback, void* callbackData) { callback(NULL, callbackData); }
EXPORT void NimbleBridge_GroupNotificationService_disconnect(void) { }
EXPORT void NimbleBridge_GroupNotificationService_attach(void) { }
EXPORT void NimbleBridge_GroupNotificationService_detach(void) { }
EXPORT void* NimbleBridge_GroupNotificationService_addGroupNotificationListener(GroupNotificationService_BridgeNotificationCallback callback, void* callbackData) { return NULL; }
EXPORT void NimbleBridge_GroupNotificationService_removeGroupNotificationListener(void* listener) { }
EXPORT void* NimbleBridge_GroupNotificationService_addGroupDisconnectedListener(GroupNotificationService_BridgeDisconnectedCallback callback, void* callbackData) { return NULL; }
EXPORT void NimbleBridge_GroupNotificationService_removeGroupDisconnectedListener(void* listener) { }
EXPORT void NimbleBridge_Group_dispose(void* wrapper) { }
EXPORT GroupsGroupDetailsImpl NimbleBridge_DetailedGroup_getDetails(void* wrapper) { return (GroupsGroupDetailsImpl){0}; }
EXPORT void NimbleBridge_MessagingChannel_dispose(void* wrapper) { }
EXPORT char* NimbleBridge_MessagingChannel_getName(void* wrapper) { return strdup(""); }
EXPORT char* NimbleBridge_MessagingChannel_getId(void* wrapper) { return strdup(""); }
EXPORT int32_t NimbleBridge_MessagingChannel_getType(void* wrapper) { return 0; }
EXPORT void NimbleBridge_MessagingChannel_leave(void* wrapper, MessagingChannel_BridgeChannelCallback callback, void* callbackData) { callback(NULL, callbackData); }
EXPORT void NimbleBridge_MessagingChannel_fetchMessageHistory(void* channel, int32_t count, MessagingChannel_BridgeFetchMessagesCallback callback, void* callbackData) { callback(NULL, NULL, NULL, callbackData); }
EXPORT void NimbleBridge_MessagingChannel_fetchMessageHistoryWithTimestamp(void* channel, int32_t count, int64_t timestamp, MessagingChannel_BridgeFetchMessagesCallback callback, void* callbackData) { callback(NULL, NULL, NULL, callbackData); }
EXPORT void NimbleBridge_MessagingChannel_sendMessage(void* channel, void* message, MessagingChannel_BridgeSendMessageCallback callback, void* callbackData) { callback(NULL, NULL, NULL, callbackData); }
EXPORT void NimbleBridge_MessagingChannel_subscribe(void* channel, MessagingChannel_BridgeChannelCallback callback, void* callbackData, BridgeChannelListener listener) { callback(NULL, callbackData); }
EXPORT void NimbleBridge_MessagingChannel_subscribeWithDetails(void* channel, MessagingChannel_BridgeChannelDetailCallback callback, void* callbackData, BridgeChannelListener listener) { callback((ChannelDetailsImpl){0}, NULL, callbackData); }
EXPORT void NimbleBridge_MessagingChannel_unsubscribe(void* channel, MessagingChannel_BridgeChannelCallback callback, void* callbackData) { callback(NULL, callbackData); }
EXPORT void NimbleBridge_MessagingChannel_muteUser(void* channel, const char* userID, MessagingChannel_BridgeMuteUserCallback callback, void* callbackData) { callback(NULL, userID, NULL, callbackData); }
EXPORT void NimbleBridge_MessagingChannel_unmuteUser(void* channel, const char* userID, MessagingChannel_BridgeMuteUserCallback callback, void* callbackData) { callback(NULL, userID, NULL, callbackData); }
EXPORT void NimbleBridge_MessagingChannel_muteGroupUser(void* channel, const char* userID, MessagingChannel_BridgeMuteUserCallback callback, void* callbackData) { callback(NULL, userID, NULL, callbackData); }
EXPORT void NimbleBridge_MessagingChannel_unmuteGroupUser(void* channel, const char* userID, MessagingChannel_BridgeMuteUserCallback callback, void* callbackData) { callback(NULL, userID, NULL, callbackData); }
EXPORT void* NimbleBridge_MessagingChannel_getMutedUsers(void* channel) { return NULL; }
EXPORT void NimbleBridge_MessagingChannel_muteWorldChatUser(void* channel, const char* userID, MessagingChannel_BridgeMuteUserCallback callback, void* callbackData) { callback(NULL, userID, NULL, callbackData); }
EXPORT void NimbleBridge_MessagingChannel_unmuteWorldChatUser(void* channel, const char* userID, MessagingChannel_BridgeMuteUserCallback callback, void* callbackData) { callback(NULL, userID, NULL, callbackData); }
EXPORT void NimbleBridge_MessagingChannel_fetchWorldChatMutedUsers(void* channel, MessagingChannel_BridgeFetchWorldChatMutedUsersCallback callback, void* callbackData) { callback(NULL, NULL, NULL, callbackData); }
EXPORT void NimbleBridge_MessagingChannel_fetchMembers(void* channel, MessagingChannel_BridgeFetchMembersCallback callback, void* callbackData) { callback(NULL, NULL, NULL, callbackData); }
EXPORT void NimbleBridge_MessagingChannel_fetchMembersWithParams(void* channel, FetchMembersRequest request, MessagingChannel_BridgeFetchMembersWithParamsCallback callback, void* callbackData) { callback(NULL, (NativeFetchMembersResponse){0}, NULL, callbackData); }
EXPORT void NimbleBridge_MessagingChannel_stickMessage(void* channel, void* message, int32_t index, MessagingChannel_BridgeStickMessageCallback callback, void* callbackData) { callback(NULL, NULL, index, NULL, callbackData); }
EXPORT void NimbleBridge_MessagingChannel_unstickMessage(void* channel, int32_t index, MessagingChannel_BridgeUnstickMessageCallback callback, void* callbackData) { callback(NULL, index, NULL, callbackData); }
EXPORT void NimbleBridge_MessagingChannel_fetchStickyMessages(void* channel, MessagingChannel_BridgeFetchStickyMessagesCallback callback, void* callbackData) { callback(NULL, (NimbleBridge_StickyMessageInfoArray){0}, NULL, callbackData); }
EXPORT void NimbleBridge_MessagingChannel_sendStickyMessage(void* channel, void* message, int32_t index, MessagingChannel_BridgeSendMessageCallback callback, void* callbackData) { callback(NULL, NULL, NULL, callbackData); }
EXPORT void NimbleBridge_MessagingConnectionService_connect(MessagingConnectionService_BridgeConnectCallback callback, void* callbackData) { callback(NULL, callbackData); }
EXPORT void NimbleBridge_MessagingConnectionService_disconnect(void) { }
EXPORT void NimbleBridge_MessagingConnectionService_reconnect(MessagingConnectionService_BridgeConnectCallback callback, void* callbackData) { callback(NULL, callbackData); }
EXPORT void* NimbleBridge_MessagingConnectionService_addDisconnectedListener(MessagingConnectionService_BridgeDisconnectedCallback callback, void* callbackData) { return NULL; }
EXPORT void NimbleBridge_MessagingConnectionService_removeDisconnectedListener(void* listener) { }
/* Only chat messages are ever made here. */
EXPORT void NimbleBridge_MessagingMessage_Dispose(void* wrapper)
{
    if (wrapper == NULL) return;
    free(((ChatMessage*)wrapper)->text);
    free(((ChatMessage*)wrapper)->originalText);
    free(wrapper);
}
EXPORT int32_t NimbleBridge_MessagingMessage_getType(void* wrapper) { return 0; }
EXPORT char* NimbleBridge_MessagingMessage_getMessageId(void* wrapper) { return strdup(""); }
EXPORT char* NimbleBridge_MessagingMessage_getAuthorUserId(void* wrapper) { return strdup(""); }
EXPORT char* NimbleBridge_MessagingMessage_getAuthorDisplayName(void* wrapper) { return strdup(""); }
EXPORT int64_t NimbleBridge_MessagingMessage_getTimestamp(void* wrapper) { return 0; }
EXPORT void NimbleBridge_MessagingService_connect(MessagingService_BridgeConnectCallback callback, void* callbackData, BridgeMessagingNotificationListener listener) { callback(NULL, NULL, callbackData); }
EXPORT void NimbleBridge_MessagingService_disconnect(void) { }
EXPORT void NimbleBridge_MessagingService_attach(void) { }
EXPORT void NimbleBridge_MessagingService_detach(void) { }
EXPORT void NimbleBridge_MessagingService_fetchChannelList(MessagingService_BridgeConnectCallback callback, void* callbackData) { callback(NULL, NULL, callbackData); }
EXPORT void* NimbleBridge_MessagingService_addChatInvitationReceivedListener(MessagingService_BridgeChatInvitationReceivedCallback callback, void* callbackData) { return NULL; }
EXPORT void NimbleBridge_MessagingService_removeChatInvitationReceivedListener(void* listener) { }
EXPORT void NimbleBridge_MessagingService_initiateChat(void* userIds, MessagingService_BridgeGenericCallback callback, void* callbackData) { free_list(userIds); callback(NULL, callbackData); }
EXPORT void* NimbleBridge_MessagingService_addMessageReceivedListener(MessagingService_BridgeMessageReceivedCallback callback, void* callbackData) { return NULL; }
EXPORT void NimbleBridge_MessagingService_removeMessageReceivedListener(void* listener) { }
EXPORT void NimbleBridge_MessagingService_sendMessage(void* message, MessagingService_BridgeGenericCallback callback, void* callbackData) { callback(NULL, callbackData); }
EXPORT void NimbleBridge_MessagingService_assignWorldChat(WorldChatAssignRequest worldChatAssignRequest, MessagingService_BridgeWorldChatAssignCallback callback, void* callbackData) { callback((NativeWorldChatAssignResponse){0}, NULL, callbackData); }
EXPORT void NimbleBridge_MessagingService_fetchWorldChatConfig(MessagingService_BridgeWorldChatConfigCallback callback, void* callbackData) { callback((MessagingConfig){0}, NULL, callbackData); }
EXPORT void NimbleBridge_MessagingService_fetchWorldChatShards(const char* worldName, int32_t startIndex, int32_t count, MessagingService_BridgeFetchShardsCallback callback, void* callbackData) { callback(startIndex, count, worldName, (NimbleBridge_ShardArray){0}, 0, NULL, callbackData); }
EXPORT void NimbleBridge_MessagingService_fetchModerationRoles(MessagingService_BridgeModerationRolesCallback callback, void* callbackData) { callback((NimbleBridge_ModerationRoleDetailsArray){0}, NULL, callbackData); }
EXPORT void NimbleBridge_MessagingService_setAutoTranslate(int32_t autoTranslate, const char* language, MessagingService_BridgeGenericCallback callback, void* callbackData) { callback(NULL, callbackData); }
EXPORT void NimbleBridge_MessagingService_fetchPreferences(MessagingService_BridgePreferenceCallback callback, void* callbackData) { callback((Preference){0}, NULL, callbackData); }
EXPORT int32_t NimbleBridge_NotificationMessage_getNotificationType(void* wrapper) { return 0; }
EXPORT void* NimbleBridge_PresenceService_addPresenceUpdatedListener(PresenceService_BridgePresenceStatusCallback callback, void* callbackData) { return NULL; }
EXPORT void NimbleBridge_PresenceService_removePresenceUpdatedListener(void* listener) { }
EXPORT void* NimbleBridge_PresenceService_addPresenceErrorListener(PresenceService_BridgePresenceErrorCallback callback, void* callbackData) { return NULL; }
EXPORT void NimbleBridge_PresenceService_removePresenceErrorListener(void* listener) { }
EXPORT void* NimbleBridge_PresenceService_addPresenceDisconnectedListener(PresenceService_BridgePresenceDisconnectedCallback callback, void* callbackData) { return NULL; }
EXPORT void NimbleBridge_PresenceService_removePresenceDisconnectedListener(void* listener) { }
EXPORT void NimbleBridge_PresenceService_connect(PresenceService_BridgePresenceCallback callback, void* callbackData) { callback(NULL, callbackData); }
EXPORT void NimbleBridge_PresenceService_disconnect(void) { }
EXPORT void NimbleBridge_PresenceService_attach(void) { }
EXPORT void NimbleBridge_PresenceService_detach(void) { }
EXPORT void* NimbleBridge_PresenceService_updateStatus(const char* status) { return NULL; }
EXPORT void* NimbleBridge_PresenceService_subscribe(void* personaIds) { free_list(personaIds); return NULL; }
EXPORT void* NimbleBridge_PresenceService_unsubscribe(void* personaIds) { free_list(personaIds); return NULL; }
EXPORT int32_t NimbleBridge_StickyNotificationMessage_getStickyMessageChangeType(void* wrapper) { return 0; }
EXPORT char* NimbleBridge_StickyNotificationMessage_getText(void* wrapper) { return strdup(""); }
EXPORT char* NimbleBridge_StickyNotificationMessage_getStickyAuthorPersonaId(void* wrapper) { return strdup(""); }
EXPORT char* NimbleBridge_StickyNotificationMessage_getStickyAuthorDisplayName(void* wrapper) { return strdup(""); }
EXPORT char* NimbleBridge_StickyNotificationMessage_getStickyTimestamp(void* wrapper) { return strdup(""); }
EXPORT int32_t NimbleBridge_StickyNotificationMessage_getIndex(void* wrapper) { return 0; }
EXPORT char* NimbleBridge_UserMutedMessage_getMutedByUserId(void* wrapper) { return strdup(""); }
EXPORT char* NimbleBridge_UserMutedMessage_getMutedByUserDisplayName(void* wrapper) { return strdup(""); }
EXPORT char* NimbleBridge_UserUnmutedMessage_getUnmutedByUserId(void* wrapper) { return strdup(""); }
EXPORT char* NimbleBridge_UserUnmutedMessage_getUnmutedByUserDisplayName(void* wrapper) { return strdup(""); }

/* ---- libNimbleCInterfaceFriends2 ---- */
EXPORT void NimbleBridge_FriendsNotificationService_connect(FriendsNotificationService_BridgeConnectCallback callback, void* callbackData) { callback(NULL, callbackData); }
EXPORT void NimbleBridge_FriendsNotificationService_disconnect(void) { }
EXPORT void NimbleBridge_FriendsNotificationService_attach(void) { }
EXPORT void NimbleBridge_FriendsNotificationService_detach(void) { }
EXPORT void* NimbleBridge_FriendsNotificationService_addFriendsNotificationListener(FriendsNotificationService_BridgeNotificationCallback callback, void* callbackData) { return NULL; }
EXPORT void NimbleBridge_FriendsNotificationService_removeFriendsNotificationListener(void* listener) { }
EXPORT void* NimbleBridge_FriendsNotificationService_addFriendsDisconnectedListener(FriendsNotificationService_BridgeDisconnectedCallback callback, void* callbackData) { return NULL; }
EXPORT void NimbleBridge_FriendsNotificationService_removeFriendsDisconnectedListener(void* listener) { }
EXPORT void NimbleBridge_FriendsUser_dispose(void* wrapper) { }
EXPORT char* NimbleBridge_FriendsUser_getUserId(void* wrapper) { return strdup(""); }
EXPORT char* NimbleBridge_FriendsUser_getDisplayName(void* wrapper) { return strdup(""); }

/* ---- libNimbleCInterfaceTracking2 ---- */
EXPORT void* NimbleBridge_TrackingService_logEvent(const char* eventData) { append_tracking_log("pin", eventData); return NULL; }
EXPORT void* NimbleBridge_TrackingService_logFTEvent(const char* eventData) { append_tracking_log("pin_ft", eventData); return NULL; }
EXPORT int32_t NimbleBridge_TrackingService_isEnabled(void) { return 0; }
EXPORT void NimbleBridge_TrackingService_setEnable(int32_t enable) { }
EXPORT int32_t NimbleBridge_TrackingService_isPostEnabled(void) { return 0; }
EXPORT void NimbleBridge_TrackingService_setPostEnable(int32_t enable) { }
EXPORT char* NimbleBridge_TrackingService_getSessionId(void) { return strdup(""); }
EXPORT char* NimbleBridge_TrackingService_getGameSessionId(void) { return strdup(""); }
EXPORT void NimbleBridge_TrackingService_setContextAttribute(const char* jsonValue) { }
EXPORT void NimbleBridge_TrackingService_setPlayerId(const char* keyString, const char* valueString) { }

/* ---- libNimbleCInterfaceTwitch ---- */
EXPORT int32_t NimbleBridge_Twitch_getState(void) { return 0; }
EXPORT void* NimbleBridge_Twitch_initialize(const char* apiKey, const char* apiSecret, const char* redirectUrl) { return NULL; }
EXPORT void NimbleBridge_Twitch_login(Twitch_BridgeRequestCallback callback, void* callbackData) { callback(NULL, callbackData); }
EXPORT void NimbleBridge_Twitch_logout(void) { }
EXPORT char* NimbleBridge_Twitch_getAccessToken(void) { return strdup(""); }

/* ---- libNimbleCInterfaceTwitter ---- */
EXPORT int32_t NimbleBridge_Twitter_getState(void) { return 0; }
EXPORT void* NimbleBridge_Twitter_initialize(const char* apiKey, const char* apiSecret, const char* redirectUrl) { return NULL; }
EXPORT void NimbleBridge_Twitter_login(Twitter_BridgeRequestCallback callback, void* callbackData) { callback(NULL, callbackData); }
EXPORT void NimbleBridge_Twitter_logout(void) { }
EXPORT char* NimbleBridge_Twitter_getAccessToken(void) { return strdup(""); }
EXPORT char* NimbleBridge_Twitter_getAccessTokenSecret(void) { return strdup(""); }
