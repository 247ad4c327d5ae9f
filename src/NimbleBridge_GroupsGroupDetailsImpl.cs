/*
 * Mirrors, field by field, the details struct that the native messaging library returns for a
 * group, and converts it into the managed details type. Scalar and string fields are copied
 * directly. The attribute map and the role array go through MarshalUtility with the caller's
 * marshal type, and each role's own conversion receives that mode too.
 */
using System;
using System.Runtime.InteropServices;

internal struct NimbleBridge_GroupsGroupDetailsImpl
{
    public Int64 creator;

    public Int64 dateCreated;

    public Int64 size;

    public Int64 maxSize;

    public Int64 lastAccessDate;

    public string groupTypeId;

    public NimbleBridge_Map attributes;

    public NimbleBridge_GroupsGroupRoleArray rolesArray;

    /// <summary>
    /// Each boolean is marshalled as a single byte, so the field layout must match the native
    /// struct exactly.
    /// </summary>
    [MarshalAs(UnmanagedType.I1)]
    public Boolean hasOverriddenJoinOptions;

    [MarshalAs(UnmanagedType.I1)]
    public Boolean isFreeJoin;

    [MarshalAs(UnmanagedType.I1)]
    public Boolean canInviteToJoin;

    [MarshalAs(UnmanagedType.I1)]
    public Boolean isPasswordProtected;

    [MarshalAs(UnmanagedType.I1)]
    public Boolean canUserRequestMembership;

    public string shortName;

    public string inviteURLKey;

    /**
     * Convert from [Type]Impl to [Type]
     * The impl struct contains maps and other data that cannot easily be passed to Unity
     *
     * @param marshalType: This changes how dictionary types are deallocated/reclaimed
     */
    public NimbleBridge_GroupsGroupDetails ToGroupDetails(MarshalUtility.MarshalType marshalType)
    {
        var res = new NimbleBridge_GroupsGroupDetails();

        res.creator = creator;

        res.dateCreated = dateCreated;

        res.size = size;

        res.maxSize = maxSize;

        res.lastAccessDate = lastAccessDate;

        res.groupTypeId = groupTypeId;

        res.attributes = MarshalUtility.ConvertMapToDictionary(attributes, marshalType);

        // Reads rolesArray.size role structs from the native pointer rolesArray.roles.
        var roleImplArray = MarshalUtility.ConvertPtrToArray<NimbleBridge_GroupsGroupRoleImpl>(rolesArray.size, rolesArray.roles, marshalType);

        // The result array is sized from rolesArray.size and filled by index, so the converted
        // array must not yield more elements than that count.
        res.roles = new NimbleBridge_GroupsGroupRole[rolesArray.size];

        var iterator = 0;

        foreach (NimbleBridge_GroupsGroupRoleImpl impl in roleImplArray)
        {
            res.roles[iterator] = impl.ToRole(marshalType);

            iterator++;
        }

        res.hasOverridenJoinOptions = hasOverriddenJoinOptions;

        res.isFreeJoin = isFreeJoin;

        res.canInviteToJoin = canInviteToJoin;

        res.isPasswordProtected = isPasswordProtected;

        res.canUserRequestMembership = canUserRequestMembership ;

        res.shortName = shortName;

        res.inviteURLKey = inviteURLKey;

        return res;
    }

}
