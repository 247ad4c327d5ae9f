/*
 * A counted native array of world chat shards (NimbleBridge_MessagingService.Shard), passed by value.
 */
using System;
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential)]
public struct NimbleBridge_ShardArray
{
    public int Size;
    public IntPtr Shards;
}
