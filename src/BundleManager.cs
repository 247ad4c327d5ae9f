using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// Knows the downloadable level bundles: their manifests (which levels each adds), whether their levels and
// meta map parts are on the device, and reports their downloads. Levels that ship with the game belong to
// no bundle and are always available. No downloadable bundle ships with the game, and the bundle server
// is not part of it, so the list stays empty and a download request fails.
public class BundleManager : MonoBehaviour {
	public const string StaticInstanceName = "_bundleManager";

	private static BundleManager _instance = null;

	private List<BundleInfo> _bundles = new List<BundleInfo>();

	public event Action<string, BundleManifest> OnManifestDownloaded;
	public event Action<string> OnLevelsDownloaded;
	public event Action<string> OnMetamapDownloaded;
	public event Action<string, string> OnMetamapLoaded;
	public event Action<string> OnBundleDownloadFailure;

	public static BundleManager GetInstance() {
		if (_instance == null) {
			GameObject singleton = new GameObject(StaticInstanceName);
			DontDestroyOnLoad(singleton);
			_instance = singleton.AddComponent<BundleManager>();
		}
		return _instance;
	}

	private BundleInfo GetBundle(string key) {
		return _bundles.Find(x => x.key == key);
	}

	public void VisitAllManifests(Action<string, BundleManifest> visitor) {
		for (int i = 0; i < _bundles.Count; i++) {
			if (_bundles[i].manifest != null) {
				visitor(_bundles[i].key, _bundles[i].manifest);
			}
		}
	}

	public void LoadAllMetamapData() {
		for (int i = 0; i < _bundles.Count; i++) {
			LoadMetamapData(_bundles[i].key);
		}
	}

	// Adds a bundle's part of the meta map to the open map.
	public void LoadMetamapData(string key) {
		BundleInfo bundle = GetBundle(key);
		if (bundle == null || !bundle.metamapAvailable || bundle.manifest == null) {
			return;
		}
		StartCoroutine(LoadMetamapCoroutine(key, bundle.manifest.metamapScene));
	}

	// The scene's root object is named after the scene.
	private IEnumerator LoadMetamapCoroutine(string key, string metamapScene) {
		yield return Application.LoadLevelAdditiveAsync(metamapScene);
		if (OnMetamapLoaded != null) {
			OnMetamapLoaded(key, metamapScene);
		}
	}

	// The key of the bundle that adds the level, or null for a level that ships with the game.
	public string GetBundleKeyForLevel(string levelSceneName) {
		for (int i = 0; i < _bundles.Count; i++) {
			BundleManifest manifest = _bundles[i].manifest;
			if (manifest != null && manifest.levelNames != null && manifest.levelNames.Exists(x => x.sceneName == levelSceneName)) {
				return _bundles[i].key;
			}
		}
		return null;
	}

	public bool AreLevelsAvailable(string key) {
		BundleInfo bundle = GetBundle(key);
		return bundle == null || bundle.levelsAvailable;
	}

	public bool IsDownloadingLevels(string key) {
		return false;
	}

	public bool CanAutoDownload() {
		return Application.internetReachability == NetworkReachability.ReachableViaLocalAreaNetwork;
	}

	public void PrioritizeBundleDownload(string key) {
		PDebug.LogWarning("No download source for bundle " + key);
		if (OnBundleDownloadFailure != null) {
			OnBundleDownloadFailure(key);
		}
	}

	public void SuspendDownload() {
	}
}
