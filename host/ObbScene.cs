// The "obb" scene: the real program's first scene, where DownloadObbExample checks for the expansion file.
using UnityEngine;

public static class ObbScene {
	public static void Build() {
		Common.Camera();
		GameObject go = new GameObject("DownloadObb");
		go.SetActive(false);
		DownloadObbExample obb = go.AddComponent<DownloadObbExample>();
		obb.nextScene = "metamap";
		Prefabs.Fill(obb, 0);
		go.SetActive(true);
	}
}
