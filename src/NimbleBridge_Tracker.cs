/*
 * Keeps the trackers registered through NimbleBridge_TrackingService, each once, in registration order.
 */
using System.Collections.Generic;

/// <summary>
/// Get builds the single instance on its first call, and the private constructor stops others being
/// made; registerTracker skips a tracker the list already holds by an equality check, and
/// unregisterTracker does nothing when the tracker is absent.
/// </summary>
public class NimbleBridge_Tracker
{
    private static NimbleBridge_Tracker _instance;
    private readonly List<INimbleTracker> _trackers = new List<INimbleTracker>();

    private NimbleBridge_Tracker()
    {
    }

    public static NimbleBridge_Tracker Get()
    {
        if (_instance == null)
        {
            _instance = new NimbleBridge_Tracker();
        }
        return _instance;
    }

    public void registerTracker(INimbleTracker tracker)
    {
        if (!_trackers.Contains(tracker))
        {
            _trackers.Add(tracker);
        }
    }

    public void unregisterTracker(INimbleTracker tracker)
    {
        _trackers.Remove(tracker);
    }
}
