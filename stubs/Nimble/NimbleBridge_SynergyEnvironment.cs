// Stands in for the native SDK's environment component: its data is local, so it is always available, and the install's id is made once and kept in synergyId.txt under persistentDataPath.
using System;
using System.IO;
using UnityEngine;

public class NimbleBridge_SynergyEnvironment
{
    private NimbleBridge_SynergyEnvironment()
    {
    }

    public static NimbleBridge_SynergyEnvironment GetComponent()
    {
        return new NimbleBridge_SynergyEnvironment();
    }

    public string GetSynergyId()
    {
        string path = Path.Combine(Application.persistentDataPath, "synergyId.txt");
        if (!File.Exists(path))
        {
            File.WriteAllText(path, Guid.NewGuid().ToString("N"));
        }
        return File.ReadAllText(path);
    }

    public bool IsDataAvailable()
    {
        return true;
    }
}
