/*
 * Wraps a native logout-resolver handle that reports which authenticator is signing out and which
 * ones remain signed in. It lets the game settle the conflict by naming one main authenticator.
 * The wrapper owns the native object and disposes it through SafeHandle.
 */
using System.Runtime.InteropServices;

public class NimbleBridge_GenericLogoutResolver : SafeHandle
{
    [DllImport("NimbleCInterface", EntryPoint = "NimbleBridge_GenericLogoutResolver_dispose")]
    private static extern void NimbleBridge_GenericLogoutResolver_dispose(System.IntPtr wrapper);

    [DllImport("NimbleCInterface", EntryPoint = "NimbleBridge_GenericLogoutResolver_getStillLoggedInAuthenticatorIds")]
    private static extern System.IntPtr NimbleBridge_GenericLogoutResolver_getStillLoggedInAuthenticatorIds(NimbleBridge_GenericLogoutResolver wrapper);

    [DllImport("NimbleCInterface", EntryPoint = "NimbleBridge_GenericLogoutResolver_getLoggingOutAuthenticatorId")]
    private static extern string NimbleBridge_GenericLogoutResolver_getLoggingOutAuthenticatorId(NimbleBridge_GenericLogoutResolver wrapper);

    [DllImport("NimbleCInterface", EntryPoint = "NimbleBridge_GenericLogoutResolver_resolve")]
    private static extern void NimbleBridge_GenericLogoutResolver_resolve(NimbleBridge_GenericLogoutResolver wrapper, string mainAuthenticatorId);

    private NimbleBridge_GenericLogoutResolver() : base(System.IntPtr.Zero, true)
    {
    }

    internal NimbleBridge_GenericLogoutResolver(System.IntPtr handle) : base(System.IntPtr.Zero, true)
    {
        this.SetHandle(handle);
    }

    public override bool IsInvalid
    {
        get { return this.handle == System.IntPtr.Zero; }
    }

    /// <summary>
    /// SafeHandle runs this at most once, and only when the handle is non-zero.
    /// </summary>
    protected override bool ReleaseHandle()
    {
        NimbleBridge_GenericLogoutResolver_dispose(handle);
        return true;
    }

    /// <summary>
    /// The marshal helper converts the native string list into a managed array.
    /// </summary>
    public string[] GetStillLoggedInAuthenticatorIds()
    {
        System.IntPtr returnPtr = NimbleBridge_GenericLogoutResolver_getStillLoggedInAuthenticatorIds(this);
        return MarshalUtility.ConvertPtrToStringArray(returnPtr, MarshalUtility.MarshalType.ReturnValue);
    }

    public string GetLoggingOutAuthenticatorId()
    {
        return NimbleBridge_GenericLogoutResolver_getLoggingOutAuthenticatorId(this);
    }

    /// <summary>
    /// Synchronous and without a callback: the chosen id goes straight to native code, and no
    /// result or error comes back to managed code.
    /// </summary>
    public void Resolve(string mainAuthenticatorId)
    {
        NimbleBridge_GenericLogoutResolver_resolve(this, mainAuthenticatorId);
    }
}
