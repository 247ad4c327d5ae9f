// Stands in for the engine's scene manager: scenes are built by the builders the host registers with EngineDriver.
namespace UnityEngine.SceneManagement {

	public struct Scene {
		public string name { get; internal set; }
		public int buildIndex { get; internal set; }
		public override string ToString() => name;
	}

	public static class SceneManager {
		internal static Scene _active = new Scene { name = "", buildIndex = -1 };
		public static Scene GetActiveScene() => _active;
		public static AsyncOperation LoadSceneAsync(string sceneName) => EngineDriver.QueueLoad(sceneName, false);
	}
}
namespace UnityEngine.UI { }
namespace UnityEngine.Android { }
namespace UnityEngine.Networking { }
namespace UnityEngine.Scripting { }
