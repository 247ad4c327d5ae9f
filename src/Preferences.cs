/*
 * Exposes boolean user settings keyed by display strings and stored through PersistedDataManager.
 * The static constructor seeds defaults and saves when no preferences are stored yet.
 * SetPreference saves immediately and then raises OnPreferenceSet. Should and GetPreference read
 * the same stored value.
 */
using System;
using System.Collections.Generic;

using UnityEngine;


public class Preferences
{
    public const string tapToShoot = "Tap to shoot";
    public const string zoomOnHold = "Zoom on hold";
    public const string showFullGuide = "Show full guide";
    public const string useSmallerBall = "Use smaller ball";
    public const string decelerateOnSlowPan = "Decelerate on slow pan";
    public const string decelerateOnSlowWheelPan = "Decelerate on slow wheel pan";
    public const string enableSound = "Enable sound";
    public const string enableMusic = "Enable music";
    public const string showFramerate = "Show framerate";
    public const string showDebugDisplay = "Show debug display";
    public const string autoCompleteTransactions = "Auto-complete transactions";
    public const string detailedScoreInfoLogs = "Detailed score info logs";
    public const string drawHitBoxes = "Draw hit boxes";
    public const string getLivesNotifications = "Get full lives notifications";
    public const string getChallengeNotifications = "Get challenge notifications";

    public static event Action<string, bool> OnPreferenceSet;

    /// <summary>
    /// Runs on the first access to any member of Preferences, which also forces
    /// PersistedDataManager.instance into existence at that point.
    /// </summary>
    static Preferences()
    {
        // Set defaults if not using any stored preferences
        if (PersistedDataManager.instance.GetPreferencesCount() <= 0)
        {
            SetDefaultPreferences();
            PersistedDataManager.instance.Save();
        }
    }

    /// <summary>
    /// Writes values without saving; the static constructor saves after calling it.
    /// getChallengeNotifications is not given a default here.
    /// </summary>
    public static void SetDefaultPreferences()
    {
        PersistedDataManager pdm = PersistedDataManager.instance;

        pdm.SetPreference(Preferences.tapToShoot, true);
        pdm.SetPreference(Preferences.zoomOnHold, true);
        pdm.SetPreference(Preferences.enableSound, true);
        pdm.SetPreference(Preferences.enableMusic, true);
        pdm.SetPreference(Preferences.showFullGuide, false);
        pdm.SetPreference(Preferences.decelerateOnSlowPan, true);
        pdm.SetPreference(Preferences.decelerateOnSlowWheelPan, true);
        pdm.SetPreference(Preferences.useSmallerBall, false);
        pdm.SetPreference(Preferences.showFramerate, false);
        pdm.SetPreference(Preferences.showDebugDisplay, false);
        pdm.SetPreference(Preferences.autoCompleteTransactions, false);
        pdm.SetPreference(Preferences.detailedScoreInfoLogs, false);
        pdm.SetPreference(Preferences.drawHitBoxes, false);
        pdm.SetPreference(Preferences.getLivesNotifications, false);
    }

    public static bool Should(string key)
    {
        return PersistedDataManager.instance.GetPreference(key);
    }

    public static bool GetPreference(string key)
    {
        return PersistedDataManager.instance.GetPreference(key);
    }

    /// <summary>
    /// The value is stored and saved before listeners are notified, so a listener that reads it
    /// back through GetPreference sees the new value.
    /// </summary>
    public static void SetPreference(string key, bool value)
    {
        PersistedDataManager.instance.SetPreference(key, value);
        PersistedDataManager.instance.Save();

        if (OnPreferenceSet != null)
            OnPreferenceSet(key, value);
    }

    /// <summary>
    /// Reads the current value and writes its negation through SetPreference, so the flip is saved
    /// and broadcast; true becomes false.
    /// </summary>
    public static void Toggle(string key)
    {
        SetPreference(key, !GetPreference(key));
    }

    public static Dictionary<string, bool> GetPreferences()
    {
        return PersistedDataManager.instance.GetPreferences();
    }
}
