/*
 * Answers a user search or invitation listing of NimbleBridge_OriginFriendsService.
 */
public delegate void NimbleUserSearchCallback(NimbleBridge_User[] users, NimbleBridge_Error error);
