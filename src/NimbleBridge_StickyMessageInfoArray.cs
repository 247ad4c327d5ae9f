/*
 * A counted native array of sticky message infos, each a message pointer with its author and time, passed by value.
 */
using System;
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential)]
public struct NimbleBridge_StickyMessageInfoArray
{
    public int Size;
    public IntPtr StickyMessageInfos;
}
