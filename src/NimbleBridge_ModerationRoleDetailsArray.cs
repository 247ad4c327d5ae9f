/*
 * A counted native array of moderation role details, each a roles int array with its length, passed by value.
 */
using System;
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential)]
public struct NimbleBridge_ModerationRoleDetailsArray
{
    public int Size;
    public IntPtr Details;
}
