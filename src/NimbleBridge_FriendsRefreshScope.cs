/*
 * Base owning wrapper for a native refresh scope; the friends list dispatches on its concrete
 * subclass, and releasing it calls the scope dispose export.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using UnityEngine;


public class NimbleBridge_FriendsRefreshScope : SafeHandle
{
    [DllImport("NimbleCInterface", EntryPoint = "NimbleBridge_FriendsRefreshScope_dispose")]
    private static extern void NimbleBridge_FriendsRefreshScope_dispose(IntPtr wrapper);

    private NimbleBridge_FriendsRefreshScope() : base(IntPtr.Zero, true) {}
    internal NimbleBridge_FriendsRefreshScope(IntPtr handle) : base(IntPtr.Zero, true) {
        this.SetHandle(handle);
    }

    /// <summary>
    /// A zero handle is invalid, so disposal is skipped for it.
    /// </summary>
    public override bool IsInvalid {
        get { return handle == IntPtr.Zero; }
    }

    protected override bool ReleaseHandle() {
        NimbleBridge_FriendsRefreshScope_dispose(handle);
        return true;
    }
}
