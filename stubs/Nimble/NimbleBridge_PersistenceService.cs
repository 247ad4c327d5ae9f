// Stands in for the native SDK's persistence service: one app persistence per storage kind.
using System.Collections.Generic;

public static class NimbleBridge_PersistenceService
{
    private static readonly Dictionary<NimbleBridge_Persistence.Storage, NimbleBridge_Persistence> _appPersistences = new Dictionary<NimbleBridge_Persistence.Storage, NimbleBridge_Persistence>();

    public static NimbleBridge_Persistence GetAppPersistence(NimbleBridge_Persistence.Storage storage)
    {
        NimbleBridge_Persistence persistence;
        if (!_appPersistences.TryGetValue(storage, out persistence))
        {
            persistence = new NimbleBridge_Persistence();
            _appPersistences[storage] = persistence;
        }
        return persistence;
    }
}
