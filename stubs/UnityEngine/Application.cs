// Stands in for the engine's Application: scene loading through the driver, the data folder and device facts.
using System;
using System.IO;

namespace UnityEngine {
	public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13 }
	public enum SystemLanguage { English = 10, French = 14, German = 15, Italian = 21, Japanese = 22, Spanish = 34, Unknown = 42 }
	public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

	public static class Application {
		public delegate void LogCallback(string condition, string stackTrace, LogType type);
		public static event LogCallback logMessageReceived;
		internal static void RaiseLog(string message, string stackTrace, LogType type) => logMessageReceived?.Invoke(message, stackTrace, type);

		public static string persistentDataPath {
			get {
				string dir = Environment.GetEnvironmentVariable("GAME_DATA_DIR");
				// The folder is GAME_DATA_DIR, else gamedata under the working directory, created
				// on every read; Unity uses the app's own data folder.
				if (string.IsNullOrEmpty(dir)) dir = Path.Combine(Directory.GetCurrentDirectory(), "gamedata");
				Directory.CreateDirectory(dir);
				return dir;
			}
		}
		/// <summary>
		/// Each of these device facts is fixed here, whatever machine runs it.
		/// </summary>
		public static RuntimePlatform platform => RuntimePlatform.Android;
		public static bool isPlaying => true;
		public static bool isEditor => false;
		public static SystemLanguage systemLanguage => SystemLanguage.English;
		public static NetworkReachability internetReachability => NetworkReachability.ReachableViaLocalAreaNetwork;
		public static int targetFrameRate { get; set; } = -1;

		/// <summary>
		/// The address is only recorded; Unity opens it on the device.
		/// </summary>
		public static void OpenURL(string url) => EngineDriver.OpenedURLs.Add(url);

		public static string loadedLevelName => SceneManagement.SceneManager._active.name;
		public static int loadedLevel => SceneManagement.SceneManager._active.buildIndex;
		public static bool isLoadingLevel => EngineDriver._pendingLoads.Count > 0;
		public static void LoadLevel(string name) => EngineDriver.QueueLoad(name, false);
		public static AsyncOperation LoadLevelAsync(string name) => EngineDriver.QueueLoad(name, false);
		public static AsyncOperation LoadLevelAdditiveAsync(string name) => EngineDriver.QueueLoad(name, true);
	}
}
