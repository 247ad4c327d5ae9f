// Objects every scene has: the main camera and the sound engine.
using UnityEngine;

public static class Common {
	public static Camera Camera() {
		GameObject go = new GameObject("Main Camera") { tag = "MainCamera" };
		Camera cam = go.AddComponent<Camera>();
		cam.orthographicSize = 10f;
		go.transform.position = new Vector3(0f, 0f, -10f);
		return cam;
	}

	public static GameObject SoundEngine(Transform parent) {
		GameObject go = Prefabs.Object("SoundEngine", parent, typeof(MusicManager));
		go.tag = "SoundEngine";
		return go;
	}
}
