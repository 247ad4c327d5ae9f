/*
 * Wraps native login-parameter objects as SafeHandles. The base class owns the native handle and
 * frees it with the single native dispose function. Each subclass only chooses which native
 * factory builds the handle and passes the result to the protected constructor. Callers pick the
 * subclass that matches the login method: default parameters, username and password, authorization
 * code, or a social connect request or access token.
 */
using System;
using System.Runtime.InteropServices;

public class NimbleBridge_LoginParams : SafeHandle
{
	#region P/invoke wrapper
	//
	// P/invoke wrapper
	//
	[DllImport("NimbleCInterface")]
	static extern void NimbleBridge_IdentityLoginParams_dispose(IntPtr wrapper);
	[DllImport("NimbleCInterface")]
	static extern IntPtr NimbleBridge_IdentityLoginParams_LoginParams();
	#endregion


	#region Constructor
	//
	// Constructor
	//
	protected NimbleBridge_LoginParams(IntPtr handle) : base(IntPtr.Zero, true)
	{
		SetHandle(handle);
	}

	public NimbleBridge_LoginParams() : this(NimbleBridge_IdentityLoginParams_LoginParams())
	{
	}
	#endregion // Constructor


	#region SafeHandle Implementation
	//
	// SafeHandle Implementation
	//
	public override bool IsInvalid
	{
		// A zero pointer counts as invalid, so ReleaseHandle is never called for it.
		get { return handle == IntPtr.Zero; }
	}

	protected override bool ReleaseHandle()
	{
		// Every subclass is freed here, because they all wrap the same native object type behind
		// this handle.
		NimbleBridge_IdentityLoginParams_dispose(handle);
		return true;
	}
	#endregion // SafeHandle Implementation
}

public class NimbleBridge_LoginParamsOriginCredential : NimbleBridge_LoginParams
{
	#region P/invoke wrapper
	//
	// P/invoke wrapper
	//
	[DllImport("NimbleCInterface")]
	static extern IntPtr NimbleBridge_IdentityLoginParams_LoginParamsOriginCredential(string username, string password);
	#endregion


	#region Constructor
	//
	// Constructor
	//
	public NimbleBridge_LoginParamsOriginCredential(string userName, string password) : base(NimbleBridge_IdentityLoginParams_LoginParamsOriginCredential(userName, password))
	{
	}
	#endregion // Constructor
}

public class NimbleBridge_LoginParamsOriginAuthCode : NimbleBridge_LoginParams
{
	#region P/invoke wrapper
	//
	// P/invoke wrapper
	//
	[DllImport("NimbleCInterface")]
	static extern IntPtr NimbleBridge_IdentityLoginParams_LoginParamsOriginAuthCode(string authCode);
	#endregion


	#region Constructor
	//
	// Constructor
	//
	public NimbleBridge_LoginParamsOriginAuthCode(string authCode) : base(NimbleBridge_IdentityLoginParams_LoginParamsOriginAuthCode(authCode))
	{
	}
	#endregion // Constructor
}

public class NimbleBridge_LoginParamsFacebookConnect : NimbleBridge_LoginParams
{
	#region P/invoke wrapper
	//
	// P/invoke wrapper
	//
	[DllImport("NimbleCInterface")]
	static extern IntPtr NimbleBridge_IdentityLoginParams_LoginParamsFacebookConnect();
	[DllImport("NimbleCInterface")]
	static extern IntPtr NimbleBridge_IdentityLoginParams_LoginParamsFacebookConnect_permissions(IntPtr permissions);
	#endregion


	#region Constructors
	//
	// Constructors
	//
	public NimbleBridge_LoginParamsFacebookConnect() : base(NimbleBridge_IdentityLoginParams_LoginParamsFacebookConnect())
	{
	}

	/// <summary>
	/// The object starts with a zero handle and takes the native handle only after the permission
	/// array has been converted to a native pointer. If the native call returns zero, the object
	/// stays invalid and nothing is disposed.
	/// </summary>
	public NimbleBridge_LoginParamsFacebookConnect(string[] permissions) : base(IntPtr.Zero)
	{
		var permsPtr = MarshalUtility.ConvertArrayToPtr(permissions);
		SetHandle(NimbleBridge_IdentityLoginParams_LoginParamsFacebookConnect_permissions(permsPtr));
	}
	#endregion // Constructors
}

public class NimbleBridge_LoginParamsFacebookAccessToken : NimbleBridge_LoginParams
{
	#region P/invoke wrapper
	//
	// P/invoke wrapper
	//
	[DllImport("NimbleCInterface")]
	static extern IntPtr NimbleBridge_IdentityLoginParams_LoginParamsFacebookAccessToken(string fbAccessToken, double expiryDate);
	#endregion


	#region Constructor
	//
	// Constructor
	//
	public NimbleBridge_LoginParamsFacebookAccessToken(string fbAccessToken, double expiryDate) : base(NimbleBridge_IdentityLoginParams_LoginParamsFacebookAccessToken(fbAccessToken, expiryDate))
	{
	}
	#endregion // Constructor
}
