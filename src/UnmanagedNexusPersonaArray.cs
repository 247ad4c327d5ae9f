/*
 * A counted native array of UnmanagedNexusPersona, passed by value.
 */
using System;
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential)]
public struct UnmanagedNexusPersonaArray
{
    public int Size;
    public IntPtr Personas;
}
