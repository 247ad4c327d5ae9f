// Stands in for the native SDK's tracking component: while tracking is enabled, each event is appended as one JSON line to tracking.log under persistentDataPath.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using UnityEngine;

public class NimbleBridge_Tracking
{
    private static bool _enabled = true;

    private NimbleBridge_Tracking()
    {
    }

    public static NimbleBridge_Tracking GetComponent()
    {
        return new NimbleBridge_Tracking();
    }

    public bool IsEnabled()
    {
        return _enabled;
    }

    public void SetEnabled(bool enabled)
    {
        _enabled = enabled;
    }

    public void LogEvent(string eventType, Dictionary<string, string> parameters)
    {
        if (!_enabled)
        {
            return;
        }
        var trackedEvent = new Dictionary<string, object> { { "type", eventType }, { "parameters", parameters } };
        File.AppendAllText(Path.Combine(Application.persistentDataPath, "tracking.log"), JsonSerializer.Serialize(trackedEvent) + "\n");
    }
}
