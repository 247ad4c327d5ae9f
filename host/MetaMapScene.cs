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
			MetaMapNode mapNode = node.AddComponent<MetaMapNode>();
			mapNode.levelSceneName = mapNode.text = level.sceneName;
			Prefabs.Fill(mapNode, 0);
			mapNode.nodeType = Levels.NodeType(level);
			foreach (GameObject star in mapNode.starSprites) star.SetActive(false);
		}
		Prefabs.Child(nodes, "FinalStageFX", typeof(FinalStageFX));
		// A crew gate before its level, and the stage backgrounds: the first stage's and one after each gate.
		Prefabs.Child(nodes, "Stage_level000", typeof(tk2dSprite), typeof(MetaMapStageBackground)).tag = "meta_map_background";
		foreach (CrewGateDefinition def in Levels.CrewGates) {
			GameObject gate = Prefabs.Child(nodes, "gate_" + def.unlockedLevelName, typeof(BoxCollider), typeof(TransformGesture), typeof(tk2dUIItem), typeof(MetaMapCrewGate));
			gate.tag = "meta_map_crew_gate";
			MetaMapCrewGate g = gate.GetComponent<MetaMapCrewGate>();
			g.requiredLevelName = def.requiredLevelName; g.unlockedLevelName = def.unlockedLevelName; g.isCrewGateFree = def.isCrewGateFree;
			GameObject stage = Prefabs.Child(nodes, "Stage_" + def.unlockedLevelName, typeof(tk2dSprite), typeof(MetaMapStageBackground));
			stage.tag = "meta_map_background";
			stage.GetComponent<MetaMapStageBackground>().firstLevelSceneName = def.unlockedLevelName;
		}
		GameObject manager = Prefabs.Child(root, "MetaMapManager", typeof(MetaMapUIController), typeof(Audio_MetaMapManager), typeof(CrewGateManager));
		MetaMapManager mmm = manager.AddComponent<MetaMapManager>();
		mmm.uiController = manager.GetComponent<MetaMapUIController>();
		// The background after the manager: its map root's friend data manager places cached friends on the manager's nodes as it wakes.
		GameObject background = Prefabs.Child(root, "Background", typeof(BoxCollider), typeof(TransformGesture), typeof(MetaMapBackgroundController));
		mmm.backgroundController = background.GetComponent<MetaMapBackgroundController>();
		Prefabs.Fill(mmm, 0);
		root.SetActive(true);
	}
}
