// A level scene, built from its layout file in levels/.
using UnityEngine;

public static class LevelScene {
	public static void Build(string name) {
		Common.Camera();
	}
}
