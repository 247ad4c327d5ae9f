/*
 * Serializable record for one content bundle: its key, minimum app version, file names, loaded
 * manifest and availability flags.
 */
using System;
using UnityEngine;

[Serializable]
public class BundleInfo
{
	public string key;
	public string appMinVersion;
	public string manifestFile;
	public string levelsFile;
	public string metamapFile;
	public BundleManifest manifest;
	public int bundleVersion = -1;
	public bool levelsAvailable = false;
	public bool metamapAvailable = false;
}
