/*
 * A managed copy of a group role, filled from NimbleBridge_GroupsGroupRoleImpl.
 */
public struct NimbleBridge_GroupsGroupRole
{
    public string maxICanBan;
    public string maxICanKick;
    public string maxICanPromote;
    public string maxICanDemote;
    public string name;
    public string[] activities;
    public bool obsoleted;
}
