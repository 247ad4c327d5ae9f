// What the screen shows, as text: the scene, the active dialogs, the labels' and text meshes' text, what OnGUI drew, and the counters.
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public static class ScreenPrint {
	public static string Text() {
		var sb = new StringBuilder();
		sb.AppendLine("scene: " + Application.loadedLevelName + "  frame: " + Time.frameCount);
		var dialogs = new List<string>();
		var texts = new List<string>();
		var nodes = new List<string>();
		foreach (GameObject go in EngineDriver.AllObjects()) {
			if (!go.activeInHierarchy) continue;
			foreach (MonoBehaviour mb in go.GetComponents<MonoBehaviour>()) {
				string type = mb.GetType().Name;
				if (type.EndsWith("Dialog") || type == "ObjectiveBanner" || type == "CoinStoreFront") dialogs.Add(type + " (" + go.name + ")");
				if (mb is UILabel label && label.enabled && !string.IsNullOrEmpty(label.text)) texts.Add(go.name + ": " + label.text);
				if (mb is MetaMapNode node) nodes.Add(node.levelSceneName + (node.unlockedSprite.activeSelf ? " " + new string('*', Array.FindAll(node.starSprites, s => s.activeSelf).Length) : " locked").TrimEnd());
				if (mb is tk2dTextMesh mesh && !string.IsNullOrEmpty(mesh.text)) texts.Add(go.name + ": " + mesh.text);
			}
		}
		sb.AppendLine("dialogs: " + (dialogs.Count > 0 ? string.Join(", ", dialogs) : "none"));
		if (nodes.Count > 0) sb.AppendLine("map: " + string.Join(", ", nodes));
		foreach (string t in texts) sb.AppendLine("  " + t.Replace("\n", " / "));
		foreach (string t in EngineDriver.GUIDrawn) sb.AppendLine("  gui: " + t);
		if (PersistedDataManager.InstanceInitialized()) {
			PersistedDataManager pdm = PersistedDataManager.instance;
			sb.Append("coins: " + pdm.GetCoinBalance());
			if (LifeManager.instance != null) sb.Append("  lives: " + LifeManager.instance.GetLifeCount());
			sb.AppendLine();
		}
		if (Managers.InstanceInitialized() && Managers.boardManager != null) {
			BoardManager bm = Managers.boardManager;
			sb.AppendLine("state: " + bm.state + "  score: " + Managers.scoreManager.score + "  balls: " + bm.ballCount);
		}
		return sb.ToString().TrimEnd();
	}
}
