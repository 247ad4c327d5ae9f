// Stands in for the native SDK's notification listener: it hands each notification it is registered for to its callback.
using System.Collections.Generic;

public class NimbleBridge_NotificationListener
{
    public delegate void Callback(string name, Dictionary<string, object> userData, NimbleBridge_NotificationListener listener);

    private readonly Callback _callback;

    public NimbleBridge_NotificationListener(Callback callback)
    {
        _callback = callback;
    }

    internal void Notify(string name, Dictionary<string, object> userData)
    {
        _callback(name, userData, this);
    }
}
