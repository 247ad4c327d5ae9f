using System;

/// <summary>
/// Level info.
/// </summary>
[Serializable]
public class LevelInfo
{
	public string sceneName; // name of Unity scene
	public string humanReadableName; // used for web service to get level data from spreadsheet (among other tools)
	public string seriesID; // if this level is part of a series, seriesID will be set to the series table
	public bool isBossLevel; // if true, then this is a boss level, separate from levels in the series
}
