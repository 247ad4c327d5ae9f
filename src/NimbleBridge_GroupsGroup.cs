/*
 * Owns one native group object through SafeHandle; the native object is disposed once when the wrapper
 * is released, and a zero handle is never disposed.
 */
using System;
using System.Runtime.InteropServices;

public class NimbleBridge_GroupsGroup : SafeHandle
{
    [DllImport("NimbleCInterfaceMessaging", EntryPoint = "NimbleBridge_Group_dispose")]
    private static extern void NimbleBridge_Group_dispose(IntPtr wrapper);

    internal NimbleBridge_GroupsGroup(IntPtr handle) : base(IntPtr.Zero, true)
    {
        this.SetHandle(handle);
    }

    public override bool IsInvalid
    {
        get { return handle == IntPtr.Zero; }
    }

    protected override bool ReleaseHandle()
    {
        NimbleBridge_Group_dispose(handle);
        return true;
    }
}
