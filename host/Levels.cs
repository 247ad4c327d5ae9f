// The level list (LevelManager.levelNames, crewGateLevels) read from levels/levels.txt: one level per line,
// "sceneName [series=ID] [boss] [node=TYPE]" (TYPE: the map node's MetaMapNodeType), or a crew gate, "gate requiredLevel unlockedLevel [free] [remix]".
using System;
using System.Collections.Generic;
using System.IO;

public static class Levels {
	public static string Dir => Path.Combine(Path.GetDirectoryName(Game.DataDir), "host", "levels") is string d && Directory.Exists(d) ? d : Path.Combine(AppContext.BaseDirectory, "levels");

	static IEnumerable<string[]> Lines() {
		foreach (string line in File.ReadAllLines(Path.Combine(Dir, "levels.txt"))) {
			string l = line.Trim();
			if (l.Length > 0 && !l.StartsWith("#")) yield return l.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
		}
	}

	public static List<LevelInfo> All {
		get {
			var list = new List<LevelInfo>();
			foreach (string[] p in Lines()) {
				if (p[0] == "gate") continue;
				var info = new LevelInfo { sceneName = p[0], humanReadableName = p[0] };
				foreach (string o in p) {
					if (o.StartsWith("series=")) info.seriesID = o.Substring(7);
					if (o == "boss") info.isBossLevel = true;
				}
				list.Add(info);
			}
			return list;
		}
	}

	// The level's map node type: its line's node=TYPE, else BossBattle for a boss level, else OrangePeg.
	public static MetaMapNodeType NodeType(LevelInfo level) {
		foreach (string[] p in Lines())
			if (p[0] == level.sceneName)
				foreach (string o in p) if (o.StartsWith("node=")) return (MetaMapNodeType)Enum.Parse(typeof(MetaMapNodeType), o.Substring(5));
		return level.isBossLevel ? MetaMapNodeType.BossBattle : MetaMapNodeType.OrangePeg;
	}

	public static CrewGateDefinition[] CrewGates {
		get {
			var list = new List<CrewGateDefinition>();
			foreach (string[] p in Lines())
				if (p[0] == "gate")
					list.Add(new CrewGateDefinition { requiredLevelName = p[1], unlockedLevelName = p[2], isCrewGateFree = Array.IndexOf(p, "free") > 0, isRemixStage = Array.IndexOf(p, "remix") > 0, masterNameID = "" });
			return list.ToArray();
		}
	}
}
