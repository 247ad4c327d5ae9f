/*
 * Wraps a native friend record from NimbleCInterfaceFriends2 in a SafeHandle; its properties call
 * the native getters on every read.
 */
using System;
using System.Runtime.InteropServices;

public class NimbleBridge_FriendsUser : SafeHandle
{
  internal NimbleBridge_FriendsUser(IntPtr handle)
      : base(IntPtr.Zero, true)
  {
    this.SetHandle(handle);
  }
  public override bool IsInvalid
  {
    get { return this.handle == IntPtr.Zero; }
  }

  [DllImport("NimbleCInterfaceFriends2")]
  private static extern void NimbleBridge_FriendsUser_dispose(IntPtr wrapper);
  /// <summary>
  /// Disposes the native friend once the handle is released; a zero handle counts as invalid and is
  /// never passed here.
  /// </summary>
  protected override bool ReleaseHandle()
  {
    NimbleBridge_FriendsUser_dispose(this.handle);
    return true;
  }

  [DllImport("NimbleCInterfaceFriends2")]
  private static extern System.String NimbleBridge_FriendsUser_getUserId(NimbleBridge_FriendsUser wrapper);
  public string UserId
  {
    get { return NimbleBridge_FriendsUser_getUserId(this); }
  }
  [DllImport("NimbleCInterfaceFriends2")]
  private static extern System.String NimbleBridge_FriendsUser_getDisplayName(NimbleBridge_FriendsUser wrapper);
  public string DisplayName
  {
    get { return NimbleBridge_FriendsUser_getDisplayName(this); }
  }
}
