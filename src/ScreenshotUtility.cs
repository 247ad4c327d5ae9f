using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Represents a mapping between a level directory resource path and a Stage ID.
/// Used for associating the level screenshots with their corresponding stage in the data set.
/// </summary>
[Serializable]
public class LevelDirectoryStageIDMapping
{
    public string LevelDirectory;
    public int StageID;
}

[ExecuteInEditMode]
public class ScreenshotUtility : MonoBehaviour
{
    public static bool IsWaitingToTakeScreenshot()
    {
        return false;
    }

    public static void StartTakingScreenshotOfCurrentLevel()
    {
    }

    public static void StartTakeScreenshotsOfLevelFlow()
    {
    }

    public static void TakeScreenshotOfCurrentLevel()
    {
    }

    public int ScreenshotWidth = 505;

    public int ScreenshotHeight = 900;

    public bool UseWhiteBackground = true;

    public UnityEngine.Object FirstLevel;

    public List<LevelDirectoryStageIDMapping> LevelDirectoryToStageMappings = new List<LevelDirectoryStageIDMapping>();

    private string _firstLevelPath = string.Empty;
    private string _firstLevelName = string.Empty;

    private int _currentLevelIndex = -1;

    [HideInInspector]
    public bool IsSingleScreenshot = true;

    private const string _screenshotUtilityObjectName = "_ScreenshotUtility";

    private static ScreenshotUtility _screenshotUtilityInstance = null;
}
