/*
 * Exposes the native identity service to C#. Instance methods forward to static native entry
 * points and turn the returned pointers and maps into managed arrays and dictionaries. Login and
 * logout decisions flow the other way. SetAuthenticationConductor registers the game's conductor
 * with the callback helper, then packs the returned token and function pointers into a sequential
 * struct that native code keeps. When native code calls one of those pointers, the matching static
 * callback looks the conductor up again from the token and wraps any resolver pointer. It then
 * queues the conductor's handler on the main thread.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using UnityEngine;

public class NimbleBridge_Identity
{
	/// <summary>
	/// Key string of the identity update notification, kept as a constant so senders and listeners
	/// use the same value.
	/// </summary>
	public const string NOTIFICATION_UPDATE = "nimble.notification.identity.update";


	#region Entry points
	//
	// Entry points
	//

	[DllImport("NimbleCInterface")]
	private static extern IntPtr NimbleBridge_Identity_getAuthenticators();

	[DllImport("NimbleCInterface")]
	private static extern IntPtr NimbleBridge_Identity_getLoggedInAuthenticators();

	/// <summary>
	/// Declared to return NimbleBridge_Authenticator itself, so the interop marshaller produces the
	/// result and GetAuthenticatorById hands it back unchanged.
	/// </summary>
	[DllImport("NimbleCInterface")]
	private static extern NimbleBridge_Authenticator NimbleBridge_Identity_getAuthenticatorById(string authenticatorId);

	[DllImport("NimbleCInterface")]
	private static extern int NimbleBridge_Identity_getState();

	[DllImport("NimbleCInterface")]
	private static extern void NimbleBridge_Identity_setAutoRefreshFlag(bool enable);

	[DllImport("NimbleCInterface")]
	private static extern bool NimbleBridge_Identity_getAutoRefreshFlag();

	/// <summary>
	/// The delegate type here is the bridge-level one. The public wrapper always passes
	/// NimbleBridge_Authenticator.OnServerAuthCodeCallback and carries the caller's own delegate
	/// inside callbackData.
	/// </summary>
	[DllImport("NimbleCInterface")]
	private static extern void NimbleBridge_Identity_requestServerAuthCodeForLegacyOriginToken(string ocsToken, string serverId, string scope, NimbleBridge_Authenticator.BridgeServerAuthCodeCallback callback, IntPtr callbackData);

	[DllImport("NimbleCInterface")]
	private static extern NimbleBridge_Map NimbleBridge_Identity_getPidMap();

	/// <summary>
	/// There is one setter per conductor struct layout, and SetAuthenticationConductor calls at
	/// most one of them per call.
	/// </summary>
	[DllImport("NimbleCInterface")]
	private static extern void NimbleBridge_Identity_setAuthenticationConductor_plain(BridgePlainConductor conductor);

	[DllImport("NimbleCInterface")]
	private static extern void NimbleBridge_Identity_setAuthenticationConductor_generic(BridgeGenericConductor conductor);

	[DllImport("NimbleCInterface")]
	private static extern void NimbleBridge_Identity_setAuthenticationConductor_migration(BridgeAuthenticationConductor conductor);
	#endregion


	#region Public API
	//
	// Public API
	//

	private NimbleBridge_Identity()
	{ }

	/// <summary>
	/// Returns a new wrapper on every call. The class has no instance fields and every method
	/// forwards to static native functions, so all instances see the same native identity state.
	/// </summary>
	public static NimbleBridge_Identity GetComponent()
	{
		return new NimbleBridge_Identity();
	}

	public NimbleBridge_Authenticator[] GetAuthenticators()
	{
		var authenticatorsPtr = NimbleBridge_Identity_getAuthenticators();
		// The native call returns a pointer to a list of authenticator pointers, and the lambda
		// wraps each element pointer in a NimbleBridge_Authenticator.
		return MarshalUtility.ConvertPtrToArray(authenticatorsPtr, ptr => new NimbleBridge_Authenticator(ptr));
	}

	public NimbleBridge_Authenticator[] GetLoggedInAuthenticators()
	{
		var authenticatorsPtr = NimbleBridge_Identity_getLoggedInAuthenticators();
		// This uses the same conversion as GetAuthenticators, applied to the native list of
		// logged-in authenticators.
		return MarshalUtility.ConvertPtrToArray(authenticatorsPtr, ptr => new NimbleBridge_Authenticator(ptr));
	}

	public NimbleBridge_Authenticator GetAuthenticatorById(string authenticatorId)
	{
		return NimbleBridge_Identity_getAuthenticatorById(authenticatorId);
	}

	public State GetState()
	{
		// The native int maps onto State by position: 0 is READY, 1 is AUTHENTICATING and 2 is
		// UNAVAILABLE. Any other value is not checked and comes back as an unnamed State value.
		return (State)NimbleBridge_Identity_getState();
	}

	public void SetAutoRefreshFlag(bool enable)
	{
		NimbleBridge_Identity_setAutoRefreshFlag(enable);
	}

	public bool GetAutoRefreshFlag()
	{
		return NimbleBridge_Identity_getAutoRefreshFlag();
	}

	public void RequestServerAuthCodeForLegacyOriginToken(string ocsToken, string serverId, string scope, NimbleBridge_Authenticator.ServerAuthCodeCallback callback)
	{
		// The managed callback is registered with the callback helper, and only the resulting
		// token crosses to native code. The shared static OnServerAuthCodeCallback receives that
		// token back and uses it to reach the caller's delegate.
		var callbackData = NimbleBridge_CallbackHelper.Get().MakeCallbackData(callback);
		NimbleBridge_Identity_requestServerAuthCodeForLegacyOriginToken(ocsToken, serverId, scope, NimbleBridge_Authenticator.OnServerAuthCodeCallback, callbackData);
	}

	public Dictionary<string, string> GetPidMap()
	{
		var bridegPidMap = NimbleBridge_Identity_getPidMap();

		return MarshalUtility.ConvertMapToDictionary(bridegPidMap, MarshalUtility.MarshalType.ReturnValue);
	}

	/// <summary>
	/// Checks the conductor against the three supported kinds in the order plain, generic,
	/// migration, and registers it through the first match. Each block returns, so only one native
	/// setter runs. A null conductor fails every cast and reaches the exception, as does a
	/// conductor of any other type.
	/// </summary>
	public void SetAuthenticationConductor(NimbleBridge_AuthenticationConductor conductor)
	{
		var callbackHelper = NimbleBridge_CallbackHelper.Get();

		{
			var cast = conductor as NimbleBridge_PlainAuthenticationConductor;
			if (cast != null)
			{
				// The token is stored in the struct's data field. It comes back as callbackData in
				// OnPlainLoginCallback and OnPlainLogoutCallback, where GetData turns it back into
				// this conductor.
				var data = callbackHelper.MakeCallbackData(cast);

				var bridgeConductor = new BridgePlainConductor(data);
				NimbleBridge_Identity_setAuthenticationConductor_plain(bridgeConductor);
				return;
			}
		}
		{
			var cast = conductor as NimbleBridge_GenericAuthenticationConductor;
			if (cast != null)
			{
				var data = callbackHelper.MakeCallbackData(cast);

				var bridgeConductor = new BridgeGenericConductor(data);
				NimbleBridge_Identity_setAuthenticationConductor_generic(bridgeConductor);
				return;
			}
		}
		{
			var cast = conductor as NimbleBridge_AuthenticationDrivenMigrationConductor;
			if (cast != null)
			{
				var data = callbackHelper.MakeCallbackData(cast);

				// Migration conductors get a struct with three function pointers, adding the
				// pending-migration callback to login and logout.
				var bridgeConductor = new BridgeAuthenticationConductor(data);
				NimbleBridge_Identity_setAuthenticationConductor_migration(bridgeConductor);
				return;
			}
		}

		throw new System.Exception("Invalid AuthenticationConductor type");
	}
	#endregion // Public API


	#region Types
	//
	// Types
	//

	public enum State
	{
		/// <summary>
		/// GetState casts the native integer straight to this enum, so these members must keep
		/// their positions 0, 1 and 2.
		/// </summary>
		NIMBLE_IDENTITY_READY,
		NIMBLE_IDENTITY_AUTHENTICATING,
		NIMBLE_IDENTITY_UNAVAILABLE,
	}
	#endregion // Types


	#region Authentication Conductors
	//
	// Authentication Conductors
	//

	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	private delegate void BridgePlainLoginCallback(IntPtr callbackDataPtr);
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	private delegate void BridgePlainLogoutCallback(IntPtr callbackDataPtr);

	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	private delegate void BridgeGenericLoginCallback(IntPtr resolverPtr, IntPtr callbackDataPtr);
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	private delegate void BridgeGenericLogoutCallback(IntPtr resolverPtr, IntPtr callbackDataPtr);

	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	private delegate void BridgeAuthenticationLoginCallback(IntPtr resolverPtr, IntPtr callbackDataPtr);
	/// <summary>
	/// Migration logout receives only the token; unlike generic logout, it is given no resolver.
	/// </summary>
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	private delegate void BridgeAuthenticationLogoutCallback(IntPtr callbackDataPtr);
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	private delegate void BridgePendingMigrationCallback(IntPtr resolverPtr, IntPtr callbackDataPtr);


	/// <summary>
	/// MonoPInvokeCallback marks these static methods so native code can call them under
	/// ahead-of-time compilation. Each one resolves the conductor from the token on the calling
	/// thread and defers only the handler call to the main thread through RunOnMainThread.
	/// </summary>
	[MonoPInvokeCallback(typeof(BridgePlainLoginCallback))]
	private static void OnPlainLoginCallback(IntPtr callbackData)
	{
		var callbackHelper = NimbleBridge_CallbackHelper.Get();
		// The cast cannot see another conductor kind here, because the plain struct is only ever
		// built with a plain conductor's token.
		var conductor = (NimbleBridge_PlainAuthenticationConductor)callbackHelper.GetData(callbackData);
		callbackHelper.RunOnMainThread(callbackData, () =>
		{
			conductor.HandleLogin();
		});
	}

	[MonoPInvokeCallback(typeof(BridgePlainLogoutCallback))]
	private static void OnPlainLogoutCallback(IntPtr callbackData)
	{
		var callbackHelper = NimbleBridge_CallbackHelper.Get();
		var conductor = (NimbleBridge_PlainAuthenticationConductor)callbackHelper.GetData(callbackData);
		callbackHelper.RunOnMainThread(callbackData, () =>
		{
			conductor.HandleLogout();
		});
	}

	[MonoPInvokeCallback(typeof(BridgeGenericLoginCallback))]
	private static void OnGenericLoginCallback(IntPtr resolverPtr, IntPtr callbackDataPtr)
	{
		var callbackHelper = NimbleBridge_CallbackHelper.Get();
		var resolver = new NimbleBridge_GenericLoginResolver(resolverPtr);
		var conductor = (NimbleBridge_GenericAuthenticationConductor)callbackHelper.GetData(callbackDataPtr);
		callbackHelper.RunOnMainThread(callbackDataPtr, () =>
		{
			conductor.HandleLogin(resolver);
		});
	}

	[MonoPInvokeCallback(typeof(BridgeGenericLogoutCallback))]
	private static void OnGenericLogoutCallback(IntPtr resolverPtr, IntPtr callbackDataPtr)
	{
		var callbackHelper = NimbleBridge_CallbackHelper.Get();
		var resolver = new NimbleBridge_GenericLogoutResolver(resolverPtr);
		var conductor = (NimbleBridge_GenericAuthenticationConductor)callbackHelper.GetData(callbackDataPtr);
		callbackHelper.RunOnMainThread(callbackDataPtr, () =>
		{
			conductor.HandleLogout(resolver);
		});
	}

	[MonoPInvokeCallback(typeof(BridgeAuthenticationLoginCallback))]
	private static void OnAuthenticationLoginCallback(IntPtr resolverPtr, IntPtr callbackDataPtr)
	{
		var callbackHelper = NimbleBridge_CallbackHelper.Get();
		// The resolver wrapper takes ownership of resolverPtr before the handler is queued. The
		// handler runs after this callback has returned and still holds a live resolver, which is
		// released through its dispose function once the wrapper is disposed or finalized.
		var resolver = new NimbleBridge_MigrationLoginResolver(resolverPtr);
		var conductor = (NimbleBridge_AuthenticationDrivenMigrationConductor)callbackHelper.GetData(callbackDataPtr);
		callbackHelper.RunOnMainThread(callbackDataPtr, () =>
		{
			conductor.HandleLogin(resolver);
		});
	}

	[MonoPInvokeCallback(typeof(BridgeAuthenticationLogoutCallback))]
	private static void OnAuthenticationLogoutCallback(IntPtr callbackDataPtr)
	{
		var callbackHelper = NimbleBridge_CallbackHelper.Get();
		var conductor = (NimbleBridge_AuthenticationDrivenMigrationConductor)callbackHelper.GetData(callbackDataPtr);
		callbackHelper.RunOnMainThread(callbackDataPtr, () =>
		{
			conductor.HandleLogout();
		});
	}

	[MonoPInvokeCallback(typeof(BridgePendingMigrationCallback))]
	private static void OnPendingMigrationCallback(IntPtr resolverPtr, IntPtr callbackDataPtr)
	{
		var callbackHelper = NimbleBridge_CallbackHelper.Get();
		// This follows the same pattern as login: the resolver is wrapped at once, and the
		// migration handler receives it later on the main thread.
		var resolver = new NimbleBridge_PendingMigrationResolver(resolverPtr);
		var conductor = (NimbleBridge_AuthenticationDrivenMigrationConductor)callbackHelper.GetData(callbackDataPtr);
		callbackHelper.RunOnMainThread(callbackDataPtr, () =>
		{
			conductor.HandlePendingMigration(resolver);
		});
	}



	/// <summary>
	/// Sequential layout fixes the field order as login, logout, data, which native code reads as
	/// its conductor struct. Reordering the fields would break the callback wiring.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	private struct BridgePlainConductor
	{
		public IntPtr loginCallback;
		public IntPtr logoutCallback;
		public IntPtr data;

		public BridgePlainConductor(IntPtr data)
		{
			// The function pointers come from delegates over the static callbacks, so the
			// conductor instance reaches them only through the data token.
			this.loginCallback = Marshal.GetFunctionPointerForDelegate((BridgePlainLoginCallback)NimbleBridge_Identity.OnPlainLoginCallback);
			this.logoutCallback = Marshal.GetFunctionPointerForDelegate((BridgePlainLogoutCallback)NimbleBridge_Identity.OnPlainLogoutCallback);
			this.data = data;
		}
	}

	[StructLayout(LayoutKind.Sequential)]
	private struct BridgeGenericConductor
	{
		public IntPtr loginCallback;
		public IntPtr logoutCallback;
		public IntPtr data;

		public BridgeGenericConductor(IntPtr data)
		{
			this.loginCallback = Marshal.GetFunctionPointerForDelegate((BridgeGenericLoginCallback)NimbleBridge_Identity.OnGenericLoginCallback);
			this.logoutCallback = Marshal.GetFunctionPointerForDelegate((BridgeGenericLogoutCallback)NimbleBridge_Identity.OnGenericLogoutCallback);
			this.data = data;
		}
	}

	[StructLayout(LayoutKind.Sequential)]
	private struct BridgeAuthenticationConductor
	{
		public IntPtr loginCallback;
		public IntPtr logoutCallback;
		/// <summary>
		/// This field sits between logout and data, so native code expects four pointer-sized
		/// fields in exactly this order.
		/// </summary>
		public IntPtr pendingMigrationCallback;
		public IntPtr data;

		public BridgeAuthenticationConductor(IntPtr data)
		{
			this.loginCallback = Marshal.GetFunctionPointerForDelegate((BridgeAuthenticationLoginCallback)NimbleBridge_Identity.OnAuthenticationLoginCallback);
			this.logoutCallback = Marshal.GetFunctionPointerForDelegate((BridgeAuthenticationLogoutCallback)NimbleBridge_Identity.OnAuthenticationLogoutCallback);
			this.pendingMigrationCallback = Marshal.GetFunctionPointerForDelegate((BridgePendingMigrationCallback)NimbleBridge_Identity.OnPendingMigrationCallback);
			this.data = data;
		}
	}
	#endregion // Authentication Conductors
}
