// What the screen shows, as text: the scene, the active dialogs, the labels' and text meshes' text, what OnGUI drew, and the counters.
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

/// <summary>
/// Builds a plain-text snapshot of the running game for the host to print after boot and after each
/// command.
/// </summary>
public static class ScreenPrint {
	/// <summary>
	/// One pass over all objects fills three lists (dialogs, texts, map nodes), which are then
	/// written in a fixed order, with the board section added only while a board manager exists.
	/// </summary>
	public static string Text() {
		var sb = new StringBuilder();
		sb.AppendLine("scene: " + Application.loadedLevelName + "  frame: " + Time.frameCount);
		var dialogs = new List<string>();
		var texts = new List<string>();
		var nodes = new List<string>();
		foreach (GameObject go in EngineDriver.AllObjects()) {
			// activeInHierarchy is false when any parent is inactive too, so hidden subtrees
			// contribute nothing.
			if (!go.activeInHierarchy) continue;
			foreach (MonoBehaviour mb in go.GetComponents<MonoBehaviour>()) {
				string type = mb.GetType().Name;
				// Matching is by type name, so an object with two matching components is listed
				// twice.
				if (type.EndsWith("Dialog") || type == "ObjectiveBanner" || type == "CoinStoreFront") dialogs.Add(type + " (" + go.name + ")");
				if (mb is UILabel label && label.enabled && !string.IsNullOrEmpty(label.text)) texts.Add(go.name + ": " + label.text);
				// An unlocked node shows one asterisk per active star sprite, e.g. "level **";
				// with zero stars the TrimEnd drops the lone space. A locked node shows "locked",
				// and a friend count is added only when above zero.
				if (mb is MetaMapNode node) nodes.Add(node.levelSceneName + (node.unlockedSprite.activeSelf ? " " + new string('*', Array.FindAll(node.starSprites, s => s.activeSelf).Length) : " locked").TrimEnd()
					+ (node.GetComponentsInChildren<MetaMapFriendIndicator>().Length is int friends && friends > 0 ? " (friends " + friends + ")" : ""));
				if (mb is tk2dTextMesh mesh && !string.IsNullOrEmpty(mesh.text)) texts.Add(go.name + ": " + mesh.text);
			}
		}
		sb.AppendLine("dialogs: " + (dialogs.Count > 0 ? string.Join(", ", dialogs) : "none"));
		if (nodes.Count > 0) sb.AppendLine("map: " + string.Join(", ", nodes));
		// Newlines become " / " so each label stays on one output line.
		foreach (string t in texts) sb.AppendLine("  " + t.Replace("\n", " / "));
		foreach (string t in EngineDriver.GUIDrawn) sb.AppendLine("  gui: " + t);
		if (EngineDriver.OpenedURLs.Count > 0) sb.AppendLine("opened: " + string.Join(", ", EngineDriver.OpenedURLs));
		// Percentages use invariant culture with at most one decimal, e.g. 12.0 prints "12%".
		if (AndroidJavaClass.PostedAchievements.Count > 0) sb.AppendLine("achievements: " + string.Join(", ", new List<KeyValuePair<string, float>>(AndroidJavaClass.PostedAchievements).ConvertAll(a => FormattableString.Invariant($"{a.Key} {a.Value:0.#}%"))));
		// Lives are appended only when a LifeManager exists, on the same line as coins.
		if (PersistedDataManager.InstanceInitialized()) {
			PersistedDataManager pdm = PersistedDataManager.instance;
			sb.Append("coins: " + pdm.GetCoinBalance());
			if (LifeManager.instance != null) sb.Append("  lives: " + LifeManager.instance.GetLifeCount());
			sb.AppendLine();
		}
		if (Managers.InstanceInitialized() && Managers.boardManager != null) {
			BoardManager bm = Managers.boardManager;
			sb.AppendLine("state: " + bm.state + "  score: " + Managers.scoreManager.score + "  balls: " + bm.ballCount);
			// What the board shows beside its labels: the cannon's angle, the master, the star meter, the fever and the balls in flight.
			Shooter shooter = Managers.objectRegistry.activeShooter;
			// eulerAngles.z lies in [0,360). Values above 180 are shown as negative, e.g. 350
			// prints -10.0.
			float angle = shooter.rotationPoint.transform.localRotation.eulerAngles.z % 360f;
			sb.Append(FormattableString.Invariant($"angle: {(angle > 180f ? angle - 360f : angle):0.0}  master: {Managers.masterPowersManager.currentMasterPower?.GetLocalizedName()}"));
			sb.Append("  lit: " + Managers.pegManager.allPegsAndBricks.FindAll(p => p.IsTouched()).Count + "/" + Managers.pegManager.allPegsAndBricks.Count);
			sb.Append("  stars: " + Managers.objectRegistry.starMeter.activeThresholds + "  fever: " + Managers.feverManager.state + (Managers.feverManager.IsFeverModeActive() ? " " + Managers.feverManager.feverMode : ""));
			foreach (Ball ball in bm.GetBallList()) sb.Append(FormattableString.Invariant($"  ball at {ball.transform.position.x:0.00},{ball.transform.position.y:0.00}"));
			sb.AppendLine();
			// How far the aim guide is drawn, along its path.
			List<SexyVector2> path = shooter.GetSimulationPath();
			float guide = 0f;
			// Sums the segment lengths. A null path or one with a single point gives 0, and the
			// guide line is then omitted.
			for (int i = 1; path != null && i < path.Count; i++) guide += (path[i] - path[i - 1]).Magnitude();
			if (guide > 0f) sb.AppendLine(FormattableString.Invariant($"guide: {guide:0.0}"));
		}
		// TrimEnd removes the final line break left by AppendLine.
		return sb.ToString().TrimEnd();
	}
}
