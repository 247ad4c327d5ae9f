// The "metamap" scene: camera, sound engine, the map's managers and UI, and one node per level.
using System;
using TouchScript.Gestures;
using TouchScript.Gestures.TransformGestures;
using UnityEngine;

public static class MetaMapScene {
	public static void Build() {
		Common.Camera();
		GameObject root = new GameObject("MetaMap");
		root.SetActive(false);
		Prefabs.Child(root, "MetaMapMonitor", typeof(MetaMapMonitor));
		Common.SoundEngine(root.transform);
		GameObject nodes = Prefabs.Child(root, "Nodes");
		foreach (LevelInfo level in Levels.All) {
			GameObject node = new GameObject("node_" + level.sceneName) { tag = "meta_map_node" };
			node.transform.SetParent(nodes.transform, false);
			node.AddComponent<MetaMapNode>().levelSceneName = level.sceneName;
			Prefabs.Fill(node.GetComponent<MetaMapNode>(), 0);
		}
		GameObject background = Prefabs.Child(root, "Background", typeof(BoxCollider), typeof(TransformGesture), typeof(MetaMapBackgroundController));
		GameObject manager = Prefabs.Child(root, "MetaMapManager", typeof(MetaMapUIController), typeof(Audio_MetaMapManager), typeof(CrewGateManager));
		MetaMapManager mmm = manager.AddComponent<MetaMapManager>();
		mmm.uiController = manager.GetComponent<MetaMapUIController>();
		mmm.backgroundController = background.GetComponent<MetaMapBackgroundController>();
		Prefabs.Fill(mmm, 0);
		root.SetActive(true);
	}
}
