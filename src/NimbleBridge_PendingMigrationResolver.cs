/*
 * Wraps the native resolver objects that a migration-aware conductor uses to answer login, logout
 * and pending-migration events. Each resolver is a SafeHandle that owns its native pointer and
 * frees it through its own dispose function, and its query and action methods pass the wrapper
 * itself to native code. Actions with an asynchronous result register the caller's callback with
 * the callback helper. They then pass NimbleBridge_Authenticator.OnCallback together with the
 * token, so the result returns through that shared static entry.
 */
using System;
using System.Runtime.InteropServices;
using UnityEngine;

public class NimbleBridge_MigrationLoginResolver : SafeHandle
{
	#region P/invoke wrappers
	//
	// P/invoke wrappers
	//
	[DllImport("NimbleCInterface")] static extern void NimbleBridge_MigrationLoginResolver_dispose(IntPtr wrapper);
	/// <summary>
	/// Passing the SafeHandle itself lets the interop marshaller supply the raw pointer and hold a
	/// reference on the handle for the length of the call, so the handle is not released during the
	/// call.
	/// </summary>
	[DllImport("NimbleCInterface")] static extern IntPtr NimbleBridge_MigrationLoginResolver_getLoggedInAuthenticatorIds(NimbleBridge_MigrationLoginResolver wrapper);
	[DllImport("NimbleCInterface")] static extern string NimbleBridge_MigrationLoginResolver_getLoggingInAuthenticatorId(NimbleBridge_MigrationLoginResolver wrapper);
	[DllImport("NimbleCInterface")] static extern void NimbleBridge_MigrationLoginResolver_migrate(NimbleBridge_MigrationLoginResolver wrapper, NimbleBridge_Authenticator.BridgeCallback callback, IntPtr callbackData);
	[DllImport("NimbleCInterface")] static extern void NimbleBridge_MigrationLoginResolver_switchAuthenticators(NimbleBridge_MigrationLoginResolver wrapper, NimbleBridge_Authenticator.BridgeCallback callback, IntPtr callbackData);
	[DllImport("NimbleCInterface")] static extern void NimbleBridge_MigrationLoginResolver_ignore(NimbleBridge_MigrationLoginResolver wrapper);
	#endregion


	#region Constructors
	//
	// Constructors
	//
	NimbleBridge_MigrationLoginResolver() : base(IntPtr.Zero, true)
	{
	}

	/// <summary>
	/// OnAuthenticationLoginCallback calls this constructor, and from then on this object owns the
	/// native resolver pointer.
	/// </summary>
	internal NimbleBridge_MigrationLoginResolver(IntPtr handle) : base(IntPtr.Zero, true)
	{
		SetHandle(handle);
	}
	#endregion // Constructors


	#region SafeHandle Implementation
	//
	// SafeHandle Implementation
	//
	public override bool IsInvalid
	{
		get { return handle == IntPtr.Zero; }
	}

	protected override bool ReleaseHandle()
	{
		NimbleBridge_MigrationLoginResolver_dispose(handle);
		return true;
	}
	#endregion // SafeHandle Implementation


	#region Authentication Conductor Methods
	//
	// Authentication Conductor Methods
	//
	public string[] GetLoggedInAuthenticatorIds()
	{
		// Native code returns a pointer to a string list, which is converted to a managed array
		// using the ReturnValue marshal type.
		return MarshalUtility.ConvertPtrToStringArray(NimbleBridge_MigrationLoginResolver_getLoggedInAuthenticatorIds(this), MarshalUtility.MarshalType.ReturnValue);
	}

	public string GetLoggingInAuthenticatorId()
	{
		return NimbleBridge_MigrationLoginResolver_getLoggingInAuthenticatorId(this);
	}

	/// <summary>
	/// Migrate and SwitchAuthenticators register a new token on every call and report back through
	/// NimbleBridge_Authenticator.OnCallback. Ignore takes no callback, so nothing reports when it
	/// completes.
	/// </summary>
	public void Migrate(NimbleBridge_Authenticator.Callback callback)
	{
		var callbackData = NimbleBridge_CallbackHelper.Get().MakeCallbackData(callback);
		NimbleBridge_MigrationLoginResolver_migrate(this, NimbleBridge_Authenticator.OnCallback, callbackData);
	}

	public void SwitchAuthenticators(NimbleBridge_Authenticator.Callback callback)
	{
		var callbackData = NimbleBridge_CallbackHelper.Get().MakeCallbackData(callback);
		NimbleBridge_MigrationLoginResolver_switchAuthenticators(this, NimbleBridge_Authenticator.OnCallback, callbackData);
	}

	public void Ignore()
	{
		NimbleBridge_MigrationLoginResolver_ignore(this);
	}
	#endregion // Authentication Conductor Methods
}

public class NimbleBridge_MigrationLogoutResolver : SafeHandle
{
	#region P/invoke wrappers
	//
	// P/invoke wrappers
	//
	[DllImport("NimbleCInterface")] static extern void NimbleBridge_MigrationLogoutResolver_dispose(IntPtr wrapper);
	[DllImport("NimbleCInterface")] static extern IntPtr NimbleBridge_MigrationLogoutResolver_getStillLoggedInAuthenticatorIds(NimbleBridge_MigrationLogoutResolver wrapper);
	[DllImport("NimbleCInterface")] static extern string NimbleBridge_MigrationLogoutResolver_getLoggingOutAuthenticatorId(NimbleBridge_MigrationLogoutResolver wrapper);
	/// <summary>
	/// The main authenticator id is passed through as given; it is not checked against
	/// GetStillLoggedInAuthenticatorIds.
	/// </summary>
	[DllImport("NimbleCInterface")] static extern void NimbleBridge_MigrationLogoutResolver_resolve(NimbleBridge_MigrationLogoutResolver wrapper, string mainAuthenticatorId);
	#endregion


	#region Constructors
	//
	// Constructors
	//
	NimbleBridge_MigrationLogoutResolver() : base(IntPtr.Zero, true)
	{
	}

	/// <summary>
	/// This object takes ownership of the pointer and frees it through
	/// NimbleBridge_MigrationLogoutResolver_dispose.
	/// </summary>
	internal NimbleBridge_MigrationLogoutResolver(IntPtr handle) : base(IntPtr.Zero, true)
	{
		SetHandle(handle);
	}
	#endregion // Constructors


	#region SafeHandle Implementation
	//
	// SafeHandle Implementation
	//
	public override bool IsInvalid
	{
		get { return handle == IntPtr.Zero; }
	}

	protected override bool ReleaseHandle()
	{
		NimbleBridge_MigrationLogoutResolver_dispose(handle);
		return true;
	}
	#endregion // SafeHandle Implementation


	#region Authentication Conductor Methods
	//
	// Authentication Conductor Methods
	//
	public string[] GetStillLoggedInAuthenticatorIds()
	{
		// Same conversion as in the login resolver: a native string list becomes a managed array
		// with the ReturnValue marshal type.
		return MarshalUtility.ConvertPtrToStringArray(NimbleBridge_MigrationLogoutResolver_getStillLoggedInAuthenticatorIds(this), MarshalUtility.MarshalType.ReturnValue);
	}

	public string GetLoggingOutAuthenticatorId()
	{
		return NimbleBridge_MigrationLogoutResolver_getLoggingOutAuthenticatorId(this);
	}

	public void Resolve(string mainAuthenticatorId)
	{
		NimbleBridge_MigrationLogoutResolver_resolve(this, mainAuthenticatorId);
	}
	#endregion // Authentication Conductor Methods
}

public class NimbleBridge_PendingMigrationResolver : SafeHandle
{
	#region P/invoke wrappers
	//
	// P/invoke wrappers
	//
	[DllImport("NimbleCInterface")] static extern void NimbleBridge_PendingMigrationResolver_dispose(IntPtr wrapper);
	[DllImport("NimbleCInterface")] static extern string NimbleBridge_PendingMigrationResolver_getMigrationSourceAuthenticatorId(NimbleBridge_PendingMigrationResolver wrapper);
	[DllImport("NimbleCInterface")] static extern string NimbleBridge_PendingMigrationResolver_getMigrationTargetAuthenticatorId(NimbleBridge_PendingMigrationResolver wrapper);
	[DllImport("NimbleCInterface")] static extern void NimbleBridge_PendingMigrationResolver_resume(NimbleBridge_PendingMigrationResolver wrapper, NimbleBridge_Authenticator.BridgeCallback callback, IntPtr callbackData);
	#endregion


	#region Constructors
	//
	// Constructors
	//
	NimbleBridge_PendingMigrationResolver() : base(IntPtr.Zero, true)
	{
	}

	/// <summary>
	/// OnPendingMigrationCallback calls this constructor, and the wrapper then owns the native
	/// resolver.
	/// </summary>
	internal NimbleBridge_PendingMigrationResolver(IntPtr handle) : base(IntPtr.Zero, true)
	{
		SetHandle(handle);
	}
	#endregion // Constructors


	#region SafeHandle Implementation
	//
	// SafeHandle Implementation
	//
	public override bool IsInvalid
	{
		get { return handle == IntPtr.Zero; }
	}

	protected override bool ReleaseHandle()
	{
		NimbleBridge_PendingMigrationResolver_dispose(handle);
		return true;
	}
	#endregion // SafeHandle Implementation

	#region Authentication Conductor Methods
	//
	// Authentication Conductor Methods
	//
	string NimbleBridge_PendingMigrationResolver_getMigrationSourceAuthenticatorId()
	{
		// This method shares the extern's name but takes no parameters, so the call with this
		// resolves to the extern overload instead of recursing.
		return NimbleBridge_PendingMigrationResolver_getMigrationSourceAuthenticatorId(this);
	}

	string NimbleBridge_PendingMigrationResolver_getMigrationTargetAuthenticatorId()
	{
		return NimbleBridge_PendingMigrationResolver_getMigrationTargetAuthenticatorId(this);
	}

	void NimbleBridge_PendingMigrationResolver_resume(NimbleBridge_Authenticator.Callback callback)
	{
		// The callback is registered before the native resume call, so the token already maps to
		// it when the result arrives through OnCallback.
		var callbackData = NimbleBridge_CallbackHelper.Get().MakeCallbackData(callback);
		NimbleBridge_PendingMigrationResolver_resume(this, NimbleBridge_Authenticator.OnCallback, callbackData);
	}
	#endregion // Authentication Conductor Methods
}
