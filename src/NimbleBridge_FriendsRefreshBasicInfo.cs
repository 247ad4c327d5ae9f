/*
 * Describes a basic-info refresh scope that the native library builds either with its own defaults
 * or for a window given by a start index and size. Both public constructors create the native
 * object inside the base-constructor argument, so the handle is set before any getter can run. The
 * getters read back whatever the native object holds.
 */
using System;
using System.Runtime.InteropServices;

public class NimbleBridge_FriendsRefreshBasicInfo : NimbleBridge_FriendsRefreshScope
{
    /// <summary>
    /// Native constructor with no arguments; the window it covers is decided on the native side.
    /// </summary>
    [DllImport("NimbleCInterface", EntryPoint = "NimbleBridge_FriendsRefreshBasicInfo_FriendsRefreshBasicInfo")]
    static extern IntPtr NimbleBridge_FriendsRefreshBasicInfo_FriendsRefreshBasicInfo();

    /// <summary>
    /// Native constructor for an explicit window; startIndex and size are passed through unchecked,
    /// so negative or zero values reach native as given.
    /// </summary>
    [DllImport("NimbleCInterface", EntryPoint = "NimbleBridge_FriendsRefreshBasicInfo_FriendsRefreshBasicInfo_Range")]
    static extern IntPtr NimbleBridge_FriendsRefreshBasicInfo_FriendsRefreshBasicInfo_Range(int startIndex, int size);

    [DllImport("NimbleCInterface", EntryPoint = "NimbleBridge_FriendsRefreshBasicInfo_getStartIndex")]
    static extern int NimbleBridge_FriendsRefreshBasicInfo_getStartIndex(NimbleBridge_FriendsRefreshBasicInfo wrapper);

    [DllImport("NimbleCInterface", EntryPoint = "NimbleBridge_FriendsRefreshBasicInfo_getRange")]
    static extern int NimbleBridge_FriendsRefreshBasicInfo_getRange(NimbleBridge_FriendsRefreshBasicInfo wrapper);
   
    [DllImport("NimbleCInterface", EntryPoint = "NimbleBridge_FriendsRefreshBasicInfo_getNextPage")]
    static extern Boolean NimbleBridge_FriendsRefreshBasicInfo_getNextPage(NimbleBridge_FriendsRefreshBasicInfo wrapper);
   
    /// <summary>
    /// Uses the native default scope.
    /// </summary>
    public NimbleBridge_FriendsRefreshBasicInfo() : base(NimbleBridge_FriendsRefreshBasicInfo_FriendsRefreshBasicInfo())
    {
    }

    /// <summary>
    /// Example: (20, 10) asks the native side for a window starting at index 20 with size 10.
    /// </summary>
    public NimbleBridge_FriendsRefreshBasicInfo(int startIndex, int size) : base(NimbleBridge_FriendsRefreshBasicInfo_FriendsRefreshBasicInfo_Range(startIndex, size))
    {
    }
    
    /// <summary>
    /// Wraps an existing native scope instead of creating one.
    /// </summary>
    internal NimbleBridge_FriendsRefreshBasicInfo(IntPtr handle) : base(handle)
    {
    }

    public int GetStartIndex()
    {
        return NimbleBridge_FriendsRefreshBasicInfo_getStartIndex(this);
    }

    /// <summary>
    /// Native value read back through the getRange export; compare it with the size passed to the
    /// range constructor.
    /// </summary>
    public int GetRange()
    {
        return NimbleBridge_FriendsRefreshBasicInfo_getRange(this);
    }

    /// <summary>
    /// Flag read from the native object through getNextPage; nothing on the managed side sets it.
    /// </summary>
    public bool GetNextPage()
    {
        return NimbleBridge_FriendsRefreshBasicInfo_getNextPage(this);
    }
}
