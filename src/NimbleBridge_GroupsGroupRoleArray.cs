/*
 * A counted native array of NimbleBridge_GroupsGroupRoleImpl, embedded by value in group details.
 */
using System;
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential)]
internal struct NimbleBridge_GroupsGroupRoleArray
{
    public int size;
    public IntPtr roles;
}
