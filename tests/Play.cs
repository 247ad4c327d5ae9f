// Starts the game as the host does, in a fresh save folder, with the game's statics as a new process has them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Loader;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public static class Play {
	static List<KeyValuePair<FieldInfo, object>> _statics;
	static string _home;
	public static readonly List<string> Errors = new List<string>();
	public static string DataDir { get; private set; }

	static Play() {
		Application.logMessageReceived += (message, stack, type) => {
			if (type == LogType.Exception) Errors.Add(message + "\n" + stack);
		};
	}

	// Boots into a scene (default: the map) with a new save folder, or the given one to play on from an earlier run.
	public static string Start(string scene = "metamap", string dataDir = null, int frames = 60) {
		EngineDriver.Reset(); // the last run's objects go while the statics they reach are still theirs
		DataDir = dataDir ?? Path.Combine(Path.GetTempPath(), "gametest-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(DataDir);
		Environment.SetEnvironmentVariable("GAME_DATA_DIR", DataDir);
		RestoreStatics();
		Errors.Clear();
		Game.Boot(scene);
		EngineDriver.RunFrames(frames);
		return ScreenPrint.Text();
	}

	// A player who already passed the age gate (the device registry keeps the age).
	public static void VerifiedAge(int age = 30) => Platform.WriteDataToRegistry("AgeGateFlag", age.ToString());

	public static string Do(string command) => Commands.Run(command);

	// Closes the first level's dialogs as a new player does: the master's word, the aim and fire tutorials, the instructions.
	public static void FirstLevelDialogs() { foreach (string button in new[] { "button", "closeButton", "closeButton", "button" }) Do("press " + button); }

	// A tutorial on the screen (the intro dialog's, on a level's first attempt) is read and closed by its next button.
	public static void ReadTutorial() { if (Get<TutorialText>() != null) Do("press nextButton"); }

	public static T Get<T>() where T : Component {
		foreach (GameObject go in EngineDriver.AllObjects())
			if (go.activeInHierarchy && go.GetComponent<T>() is T t) return t;
		return null;
	}

	// Puts every static field of the game's own and stand-in types back to what a new process holds: the values are read
	// once from a throwaway load of the same assemblies (whose type initializers may run there without harm).
	static void RestoreStatics() {
		if (_statics == null) {
			// read with a scratch save folder, so that they hold nothing of the prepared save of the first run
			Environment.SetEnvironmentVariable("GAME_DATA_DIR", Path.Combine(Path.GetTempPath(), "gametest-" + Guid.NewGuid().ToString("N")));
			_home = Application.persistentDataPath;
			_statics = new List<KeyValuePair<FieldInfo, object>>();
			var context = new AssemblyLoadContext("statics", true);
			string dir = Path.GetDirectoryName(typeof(Play).Assembly.Location);
			context.Resolving += (c, name) => File.Exists(Path.Combine(dir, name.Name + ".dll")) ? c.LoadFromAssemblyPath(Path.Combine(dir, name.Name + ".dll")) : null;
			foreach (Assembly a in new[] { typeof(SharedManagers).Assembly, typeof(Game).Assembly })
				foreach (Type copy in context.LoadFromAssemblyPath(a.Location).GetTypes()) {
					Type t = a.GetType(copy.FullName);
					if (t == null || t == typeof(Play) || t.Namespace != null && t.Namespace.StartsWith("UnityEngine") || t.IsGenericTypeDefinition) continue;
					try { RuntimeHelpers.RunClassConstructor(copy.TypeHandle); } catch (Exception) { continue; }
					foreach (FieldInfo f in copy.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
						FieldInfo mine = t.GetField(f.Name, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
						if (f.IsLiteral || f.IsInitOnly || mine == null) continue;
						object v = f.GetValue(null);
						if (v == null || v is string || v.GetType().IsPrimitive) _statics.Add(new KeyValuePair<FieldInfo, object>(mine, v));
						else if (v.GetType().IsEnum) _statics.Add(new KeyValuePair<FieldInfo, object>(mine, Enum.ToObject(mine.FieldType, Convert.ToInt64(v))));
						// A collection starts empty again; one its type initializer fills (a constant table) is kept.
						else if (v is System.Collections.IEnumerable e && !e.GetEnumerator().MoveNext() && mine.FieldType.GetConstructor(Type.EmptyTypes) != null)
							_statics.Add(new KeyValuePair<FieldInfo, object>(mine, mine.FieldType));
					}
				}
			context.Unload();
			Environment.SetEnvironmentVariable("GAME_DATA_DIR", DataDir);
		}
		// A path under the save folder of the run the values were read in (a cache folder) moves to this run's.
		foreach (KeyValuePair<FieldInfo, object> s in _statics)
			s.Key.SetValue(null, s.Value is Type collection ? Activator.CreateInstance(collection)
				: s.Value is string path && path.StartsWith(_home) ? DataDir + path.Substring(_home.Length) : s.Value);
	}
}
