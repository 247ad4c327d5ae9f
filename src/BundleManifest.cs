/*
 * Component listing a bundle's scenes path, metamap scene and levels.
 */
using System.Collections.Generic;
using UnityEngine;

public class BundleManifest : MonoBehaviour {
	public string scenesPath;
	public string metamapScene;
	public string insertLevelsAfter;
	public List<LevelInfo> levelNames;
}
