/*
 * A counted native array of NimbleBridge_MessagingBroadcastEvent, passed by value.
 */
using System;
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential)]
public struct NimbleBridge_MessagingBroadcastEventArray
{
    public int Size;
    public IntPtr Events;
}
