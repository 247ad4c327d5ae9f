/*
 * Mirrors a native role record with sequential layout and converts it with ToRole. ToRole copies
 * the string and flag fields and turns the activities pointer into a string array using the
 * caller's marshal type.
 */
using System.Security;
using System.Runtime.InteropServices;
using System;

[StructLayout(LayoutKind.Sequential)]
internal struct NimbleBridge_GroupsGroupRoleImpl
{
    public string maxICanBan;
    public string maxICanKick;
    public string maxICanPromote;
    public string maxICanDemote;
    public string name;
    public IntPtr activities;
    /// <summary>
    /// Marshals the flag as a single byte instead of the default four-byte form.
    /// </summary>
    [MarshalAs(UnmanagedType.I1)]
    public bool obsoleted;

    public NimbleBridge_GroupsGroupRole ToRole(MarshalUtility.MarshalType marshalType)
    {
        return new NimbleBridge_GroupsGroupRole
        {
            maxICanBan = maxICanBan,
            maxICanKick = maxICanKick,
            maxICanPromote = maxICanPromote,
            maxICanDemote = maxICanDemote,
            name = name,
            activities = MarshalUtility.ConvertPtrToStringArray(activities, marshalType),
            obsoleted = obsoleted
        };
    }
}
