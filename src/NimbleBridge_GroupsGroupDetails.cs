/*
 * A managed copy of a group's details, filled from NimbleBridge_GroupsGroupDetailsImpl.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// Because this is a struct of plain fields, a copy duplicates the numbers, flags and strings but
/// shares the one attributes dictionary and roles array, so a change to their contents through any
/// copy shows in every copy.
/// </summary>
public struct NimbleBridge_GroupsGroupDetails
{
    public Int64 creator;
    public Int64 dateCreated;
    public Int64 size;
    public Int64 maxSize;
    public Int64 lastAccessDate;
    public string groupTypeId;
    public Dictionary<string, string> attributes;
    public NimbleBridge_GroupsGroupRole[] roles;
    public bool hasOverridenJoinOptions;
    public bool isFreeJoin;
    public bool canInviteToJoin;
    public bool isPasswordProtected;
    public bool canUserRequestMembership;
    public string shortName;
    public string inviteURLKey;
}
