/*
 * Wraps a native detailed-group handle; GetDetails asks the native messaging library for the
 * group's details as a struct and converts it into the managed details type.
 */
using System;
using System.Runtime.InteropServices;

public class NimbleBridge_GroupsDetailedGroup : NimbleBridge_GroupsGroup
{

    internal NimbleBridge_GroupsDetailedGroup(System.IntPtr handle): base(handle)
    {
    }

    [DllImport("NimbleCInterfaceMessaging", EntryPoint = "NimbleBridge_DetailedGroup_getDetails")]
    private static extern NimbleBridge_GroupsGroupDetailsImpl NimbleBridge_DetailedGroup_getDetails(NimbleBridge_GroupsDetailedGroup wrapper);

    public NimbleBridge_GroupsGroupDetails GetDetails()
    {
        var implValue = NimbleBridge_DetailedGroup_getDetails(this);

        // The return-value mode is passed on to the map and role conversions.
        return implValue.ToGroupDetails(MarshalUtility.MarshalType.ReturnValue);
    }

}
