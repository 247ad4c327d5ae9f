/*
 * One event of a broadcast message, read from the native event array.
 */
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential)]
public struct NimbleBridge_MessagingBroadcastEvent
{
}
