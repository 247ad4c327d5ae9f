/*
 * Holds group creation settings. Assigning JoinOptions also sets a private flag, so HasJoinOptions
 * reports whether options were ever assigned, even default ones, and a fresh struct reports false.
 */
using System.Collections.Generic;

public struct NimbleBridge_GroupCreateParams
{
    public string name;
    public string shortName;
    public string groupType;
    public string password;
    private bool joinOptionsSet;
    private NimbleBridge_GroupJoinOptions joinOptions;
    public Dictionary<string, string> Attributes;
    
    public bool HasJoinOptions
    {
        get{ return joinOptionsSet; }
    }

    public NimbleBridge_GroupJoinOptions JoinOptions
    {
        get { return joinOptions; }
        set
        {
            joinOptionsSet = true;
            joinOptions = value;
        }
    }
}
