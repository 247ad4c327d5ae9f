/*
 * Wraps a native user object in a SafeHandle so the game can query it from C#. Each public getter
 * passes the handle itself to a matching NimbleCInterface export, which keeps the handle alive
 * during the call. The native object is disposed once, when the handle is released.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

public class NimbleBridge_User : SafeHandle
{
  /// <summary>
  /// The interop marshaller needs this parameterless constructor to build the wrapper when a native
  /// call returns a NimbleBridge_User.
  /// </summary>
  private NimbleBridge_User() : base(IntPtr.Zero, true) { }

  /// <summary>
  /// Takes ownership of an existing native pointer; a zero pointer leaves the wrapper invalid, so
  /// ReleaseHandle never runs for it.
  /// </summary>
  internal NimbleBridge_User(IntPtr handle) : base(IntPtr.Zero, true)
  {
    SetHandle(handle);
  }

  public override bool IsInvalid
  {
    get { return handle == IntPtr.Zero; }
  }

  [DllImport("NimbleCInterface")]
  private static extern void NimbleBridge_User_dispose(IntPtr wrapper);
  /// <summary>
  /// Runs at most once, after all calls using the handle have finished, and always reports success.
  /// </summary>
  protected override bool ReleaseHandle()
  {
    NimbleBridge_User_dispose(handle);
    return true;
  }

  [DllImport("NimbleCInterface")]
  private static extern System.String NimbleBridge_User_getDisplayName(NimbleBridge_User wrapper);
  public string GetDisplayName()
  {
    return NimbleBridge_User_getDisplayName(this);
  }
  [DllImport("NimbleCInterface")]
  private static extern System.String NimbleBridge_User_getAuthenticatorId(NimbleBridge_User wrapper);
  public string GetAuthenticatorId()
  {
    return NimbleBridge_User_getAuthenticatorId(this);
  }
  [DllImport("NimbleCInterface")]
  private static extern System.String NimbleBridge_User_getUserId(NimbleBridge_User wrapper);
  public string GetUserId()
  {
    return NimbleBridge_User_getUserId(this);
  }
  [DllImport("NimbleCInterface")]
  private static extern System.String NimbleBridge_User_getPid(NimbleBridge_User wrapper);
  public string GetPid()
  {
    return NimbleBridge_User_getPid(this);
  }
  [DllImport("NimbleCInterface")]
  private static extern System.String NimbleBridge_User_getPersonaId(NimbleBridge_User wrapper);
  public string GetPersonaId()
  {
    return NimbleBridge_User_getPersonaId(this);
  }
  /// <summary>
  /// Members map to the native integer result by position (0 to 2), so reordering them changes what
  /// each native value means.
  /// </summary>
  public enum PlayedCurrentGame {
    NOT_AVAILABLE,
    PLAYED,
    NOT_PLAYED
  };
  [DllImport("NimbleCInterface")]
  private static extern PlayedCurrentGame NimbleBridge_User_getPlayedCurrentGame(NimbleBridge_User wrapper);
  public PlayedCurrentGame GetPlayedCurrentGame()
  {
    return NimbleBridge_User_getPlayedCurrentGame(this);
  }
  [DllImport("NimbleCInterface")]
  private static extern System.String NimbleBridge_User_getImageUrl(NimbleBridge_User wrapper);
  public string GetImageUrl()
  {
    return NimbleBridge_User_getImageUrl(this);
  }
  [DllImport("NimbleCInterface")]
  private static extern NimbleBridge_Map NimbleBridge_User_getExtraInfo(NimbleBridge_User wrapper);
  public Dictionary<string, string> GetExtraInfo()
  {
    // The native map comes back as a return value and is converted into a managed dictionary of
    // string pairs.
    NimbleBridge_Map nimbleMapObject = NimbleBridge_User_getExtraInfo(this);
    return MarshalUtility.ConvertMapToDictionary<string, string>(
        nimbleMapObject,
        MarshalUtility.MarshalType.ReturnValue);
  }
  [DllImport("NimbleCInterface")]
  private static extern double NimbleBridge_User_getRefreshTimestamp(NimbleBridge_User wrapper);
  public double GetRefreshTimestamp()
  {
    return NimbleBridge_User_getRefreshTimestamp(this);
  }
}
