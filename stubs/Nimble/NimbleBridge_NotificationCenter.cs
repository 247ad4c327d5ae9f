// Stands in for the native SDK's notification center: listeners registered under a name receive, in registration order, each notification posted under it.
using System.Collections.Generic;

public static class NimbleBridge_NotificationCenter
{
    private static readonly Dictionary<string, List<NimbleBridge_NotificationListener>> _listeners = new Dictionary<string, List<NimbleBridge_NotificationListener>>();

    public static void RegisterListener(string name, NimbleBridge_NotificationListener listener)
    {
        List<NimbleBridge_NotificationListener> listeners;
        if (!_listeners.TryGetValue(name, out listeners))
        {
            listeners = new List<NimbleBridge_NotificationListener>();
            _listeners[name] = listeners;
        }
        listeners.Add(listener);
    }

    internal static void Post(string name, Dictionary<string, object> userData)
    {
        List<NimbleBridge_NotificationListener> listeners;
        if (_listeners.TryGetValue(name, out listeners))
        {
            foreach (var listener in listeners.ToArray())
            {
                listener.Notify(name, userData);
            }
        }
    }
}
