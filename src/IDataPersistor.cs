/*
 * Contract for saving, loading and deleting persisted data; Save and Load report success.
 */
using UnityEngine;

public interface IDataPersistor
{
    bool Save();
    bool Load();
    void Delete();
}
