/*
 * A native key/value map as the bridge passes it by value: the pair count and two zero-terminated
 * string lists of that many keys and values, in matching order. MarshalUtility builds and reads it.
 */
using System;
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential)]
public struct NimbleBridge_Map
{
    public int length;
    public IntPtr keys;
    public IntPtr values;
}
