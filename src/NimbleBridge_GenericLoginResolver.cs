/*
 * Wraps a native login-resolver handle that reports which authenticators are signed in and which
 * one is signing in, and lets the game act on that conflict. Highlight and Ignore are
 * fire-and-forget calls. SwitchAuthenticators reports back asynchronously through the
 * authenticator's shared callback path. The native object is disposed through SafeHandle.
 */
using System.Runtime.InteropServices;
using AOT;

public class NimbleBridge_GenericLoginResolver : SafeHandle
{
    [DllImport("NimbleCInterface", EntryPoint = "NimbleBridge_GenericLoginResolver_dispose")]
    private static extern void NimbleBridge_GenericLoginResolver_dispose(System.IntPtr wrapper);

    [DllImport("NimbleCInterface", EntryPoint = "NimbleBridge_GenericLoginResolver_getLoggedInAuthenticatorIds")]
    private static extern System.IntPtr NimbleBridge_GenericLoginResolver_getLoggedInAuthenticatorIds(NimbleBridge_GenericLoginResolver wrapper);

    [DllImport("NimbleCInterface", EntryPoint = "NimbleBridge_GenericLoginResolver_getLoggingInAuthenticatorId")]
    private static extern string NimbleBridge_GenericLoginResolver_getLoggingInAuthenticatorId(NimbleBridge_GenericLoginResolver wrapper);

    [DllImport("NimbleCInterface", EntryPoint = "NimbleBridge_GenericLoginResolver_highlight")]
    private static extern void NimbleBridge_GenericLoginResolver_highlight(NimbleBridge_GenericLoginResolver wrapper);

    [DllImport("NimbleCInterface", EntryPoint = "NimbleBridge_GenericLoginResolver_switchAuthenticators")]
    private static extern void NimbleBridge_GenericLoginResolver_switchAuthenticators(NimbleBridge_GenericLoginResolver wrapper, NimbleBridge_Authenticator.BridgeCallback callback, System.IntPtr callbackData);

    [DllImport("NimbleCInterface", EntryPoint = "NimbleBridge_GenericLoginResolver_ignore")]
    private static extern void NimbleBridge_GenericLoginResolver_ignore(NimbleBridge_GenericLoginResolver wrapper);

    private NimbleBridge_GenericLoginResolver() : base(System.IntPtr.Zero, true)
    {
    }

    /// <summary>
    /// Takes ownership of the native pointer; ReleaseHandle disposes it unless the pointer is zero.
    /// </summary>
    internal NimbleBridge_GenericLoginResolver(System.IntPtr handle) : base(System.IntPtr.Zero, true)
    {
        this.SetHandle(handle);
    }

    public override bool IsInvalid
    {
        get { return this.handle == System.IntPtr.Zero; }
    }

    protected override bool ReleaseHandle()
    {
        NimbleBridge_GenericLoginResolver_dispose(handle);
        return true;
    }

    public string[] GetLoggedInAuthenticatorIds()
    {
        System.IntPtr returnPtr = NimbleBridge_GenericLoginResolver_getLoggedInAuthenticatorIds(this);
        // The native result is a pointer to a string list, which the marshal helper converts into
        // a managed array, flagged as a return value.
        return MarshalUtility.ConvertPtrToStringArray(returnPtr, MarshalUtility.MarshalType.ReturnValue);
    }

    public string GetLoggingInAuthenticatorId()
    {
        return NimbleBridge_GenericLoginResolver_getLoggingInAuthenticatorId(this);
    }

    public void Highlight()
    {
        NimbleBridge_GenericLoginResolver_highlight(this);
    }

    /// <summary>
    /// Registers a NimbleBridge_Authenticator.Callback and reuses OnCallback, whose cast expects
    /// exactly that delegate type. The callback later runs on the main thread with the
    /// authenticator that native code reports.
    /// </summary>
    public void SwitchAuthenticators(NimbleBridge_Authenticator.Callback callback)
    {
        System.IntPtr callbackDataPtr = NimbleBridge_CallbackHelper.Get().MakeCallbackData(callback);
        NimbleBridge_GenericLoginResolver_switchAuthenticators(this, NimbleBridge_Authenticator.OnCallback, callbackDataPtr);
    }

    /// <summary>
    /// Like Highlight, this takes no callback, so no result or error reaches managed code.
    /// </summary>
    public void Ignore()
    {
        NimbleBridge_GenericLoginResolver_ignore(this);
    }

}
