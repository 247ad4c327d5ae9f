// The engine's part of the start: resources, the "GlobalObjects" prefab, the scenes, then the first scene.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public static class Game {
	// The first scene: the map; GAME_START=obb starts with the expansion-file check, as the real program does, or names a level.
	public static string StartScene => Environment.GetEnvironmentVariable("GAME_START") ?? "metamap";

	public static string DataDir {
		get {
			foreach (string start in new[] { AppContext.BaseDirectory, Directory.GetCurrentDirectory() })
				for (var dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
					if (File.Exists(Path.Combine(dir.FullName, "data", "defaultTunableData.json"))) return Path.Combine(dir.FullName, "data");
			throw new DirectoryNotFoundException("data/ not found");
		}
	}

	// Builds and registers everything, loads the first scene and runs its first frame.
	public static void Boot(string startScene = null) {
		EngineDriver.Reset();
		Prefabs.Clear();
		Server.StartIfAsked();
		EngineDriver.ExecutionOrder[typeof(LevelObjective)] = -1; // the objectives know their goal before the board shows it
		EngineDriver.ExecutionOrder[typeof(MetaMapFriendDataManager)] = 1; // the player's indicator is on its node before friends join it
		foreach (string file in Directory.GetFiles(DataDir))
			EngineDriver.RegisterResource(Path.GetFileNameWithoutExtension(file), new TextAsset(File.ReadAllBytes(file)));
		Dialogs.Declare();
		BoostPrefabs.Declare();
		EngineDriver.RegisterResource("GlobalObjects", GlobalObjects.Build());
		EngineDriver.RegisterScene("obb", ObbScene.Build);
		EngineDriver.RegisterScene("metamap", MetaMapScene.Build);
		foreach (LevelInfo level in Levels.All) {
			string name = level.sceneName;
			EngineDriver.RegisterScene(name, () => LevelScene.Build(name));
		}
		LevelScene.RegisterOthers();
		// The global objects' services (Facebook's init among them) start in the first frame, before the first scene, loaded at its end, wakes.
		LevelMonitor.CreateGlobalObjects();
		Application.LoadLevel(startScene ?? StartScene);
		EngineDriver.Step();
	}
}
