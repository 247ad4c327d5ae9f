// Stands in for the native SDK's key-value persistence: the values are kept in memory for the run.
using System.Collections.Generic;

public class NimbleBridge_Persistence
{
    public enum Storage
    {
        STORAGE_CACHE,
    }

    private readonly Dictionary<string, string> _values = new Dictionary<string, string>();

    internal NimbleBridge_Persistence()
    {
    }

    public void SetValue(string key, string value)
    {
        _values[key] = value;
    }
}
