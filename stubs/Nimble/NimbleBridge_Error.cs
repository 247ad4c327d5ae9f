// Stands in for the native SDK's error: a native error handle (the bridge's externs return and take it as a SafeHandle) or an error made in managed code from a code, a reason and a cause.
using System;
using System.Runtime.InteropServices;

public class NimbleBridge_Error : SafeHandle
{
    public enum Code
    {
        INVALID_ARGUMENT = 100,
        MTX_PURCHASE_UNAVAILABLE = 20001,
        MTX_TRANSACTION_NOT_FOUND = 20002,
    }

    private readonly bool _managed;
    private readonly int _code;
    private readonly string _reason;
    private readonly NimbleBridge_Error _cause;

    /// <summary>
    /// No error; the interop marshaller also builds returned errors with it and then sets the handle.
    /// </summary>
    public NimbleBridge_Error() : base(IntPtr.Zero, true)
    {
    }

    /// <summary>
    /// Wraps a native error; a zero pointer means no error.
    /// </summary>
    public NimbleBridge_Error(IntPtr handle) : base(IntPtr.Zero, true)
    {
        SetHandle(handle);
    }

    public NimbleBridge_Error(Code code, string reason, NimbleBridge_Error cause = null) : base(IntPtr.Zero, true)
    {
        _managed = true;
        _code = (int)code;
        _reason = reason;
        _cause = cause;
    }

    public override bool IsInvalid
    {
        get { return handle == IntPtr.Zero; }
    }

    /// <summary>
    /// The native stand-in never creates errors, so there is nothing to free.
    /// </summary>
    protected override bool ReleaseHandle()
    {
        return true;
    }

    public bool IsNull()
    {
        return !_managed && handle == IntPtr.Zero;
    }

    public int GetCode()
    {
        return _code;
    }

    public string GetReason()
    {
        return _reason;
    }

    public NimbleBridge_Error GetCause()
    {
        return _cause;
    }

    public override string ToString()
    {
        return IsNull() ? "no error" : "error " + _code + ": " + _reason;
    }
}
