/*
 * Answers a friend invitation request of NimbleBridge_OriginFriendsService.
 */
public delegate void NimbleFriendInvitationCallback(bool sentSuccessfully, NimbleBridge_Error error);
