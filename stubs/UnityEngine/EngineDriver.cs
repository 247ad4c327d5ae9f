// The driver the host and tests use to run the engine stand-in (not an engine API): frames, scenes, resources, presses.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
	public static class EngineDriver {
		internal class Invocation { public MonoBehaviour owner; public string name; public double due; public int frame; }
		internal class Load { public string name; public bool additive; public AsyncOperation op; }

		static readonly List<GameObject> _objects = new List<GameObject>();
		internal static readonly List<MonoBehaviour> _behaviours = new List<MonoBehaviour>();
		internal static readonly List<Coroutine> _coroutines = new List<Coroutine>();
		internal static readonly List<Invocation> _invokes = new List<Invocation>();
		static readonly List<KeyValuePair<Object, double>> _destroys = new List<KeyValuePair<Object, double>>();
		internal static readonly Dictionary<string, Object> _resources = new Dictionary<string, Object>();
		static readonly List<string> _sceneNames = new List<string>();
		static readonly Dictionary<string, Action> _scenes = new Dictionary<string, Action>();
		internal static readonly List<Load> _pendingLoads = new List<Load>();
		internal static int _suspendLifecycle;
		static double _fixedAccumulator;

		// The URLs Application.OpenURL was asked to open, in order.
		public static readonly List<string> OpenedURLs = new List<string>();
		// What the scripts' OnGUI drew in the last frame: labels' text, and buttons' text as "[text]".
		public static readonly List<string> GUIDrawn = new List<string>();
		internal static string _guiPress;
		// The project's script execution order (a project setting the host gives): a lower number starts first; a class
		// without one takes its base class's, else 0.
		public static readonly Dictionary<Type, int> ExecutionOrder = new Dictionary<Type, int>();

		// Destroys every object (DontDestroyOnLoad ones too), clears the registries and sets the clock and Random back.
		public static void Reset() {
			foreach (GameObject go in _objects.ToArray()) if (!go._destroyed && go.transform._parent == null) DestroyNow(go);
			_objects.Clear(); _behaviours.Clear(); _coroutines.Clear(); _invokes.Clear(); _destroys.Clear();
			_resources.Clear(); _sceneNames.Clear(); _scenes.Clear(); _pendingLoads.Clear(); OpenedURLs.Clear(); GUIDrawn.Clear(); _guiPress = null;
			_suspendLifecycle = 0; _fixedAccumulator = 0; Input._pressed.Clear(); Input._down.Clear();
			SceneManagement.SceneManager._active = new SceneManagement.Scene { name = "", buildIndex = -1 };
			Time.Reset(); Random.InitState(Random.Seed());
			AndroidJavaClass.ScheduledNotifications.Clear();
			AndroidJavaClass.PostedAchievements.Clear();
		}

		public static void RegisterScene(string name, Action build) { if (!_scenes.ContainsKey(name)) _sceneNames.Add(name); _scenes[name] = build; }

		// A GameObject registered here becomes a prefab: out of the scene, no messages; build it after registering.
		public static void RegisterResource(string path, Object obj) {
			_resources[path] = obj;
			if (obj is GameObject go) Transform.MarkAsset(go.transform.root);
		}
		// A prefab (not in the scene) to build and hand to the game through fields.
		public static GameObject Prefab(string name) { var go = new GameObject(name); go._asset = true; return go; }

		public static GameObject[] AllObjects() => Objects().ToArray();

		public static void RunFrames(int n) { for (int i = 0; i < n; i++) Step(); }
		public static bool RunUntil(Func<bool> done, int maxFrames) {
			for (int i = 0; i < maxFrames; i++) { if (done()) return true; Step(); }
			return done();
		}

		// What a tap on a button does: OnPress(true), OnPress(false), OnClick. A 2D Toolkit item takes these itself and raises
		// its events; the object's other scripts hear of the tap only through them.
		public static void Press(GameObject go) {
			tk2dUIItem item = go.GetComponent<tk2dUIItem>();
			foreach ((string message, object arg) in new[] { ("OnPress", (object)true), ("OnPress", false), ("OnClick", null) })
				if (item != null) Messages.Send(item, message, arg);
				else go.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver);
		}

		// A tap on the GUI button with that text: its GUI.Button returns true in the next frame's OnGUI.
		public static void PressGUI(string text) => _guiPress = text;

		// Holds a key (e.g. KeyCode.Escape, the back button) down during the next frame.
		public static void PressKey(KeyCode key) => Input._pressed.Add(key);

		// Sends a message (e.g. OnApplicationPause, true) to every script of every active object.
		public static void SendToAll(string message, object arg) {
			foreach (MonoBehaviour mb in _behaviours.ToArray())
				if (!mb._destroyed && mb._go.activeInHierarchy) Messages.Send(mb, message, arg);
		}

		// The app quits: OnApplicationQuit to every script of every active object, then every object goes (OnDisable, OnDestroy).
		public static void Quit() {
			SendToAll("OnApplicationQuit", null);
			foreach (GameObject go in Objects()) if (!go._destroyed && go.transform._parent == null) DestroyNow(go);
		}

		// One frame: Start, FixedUpdate, Update, Invoke and coroutines, LateUpdate, OnGUI, then the destroys and scene loads of the frame.
		public static void Step() {
			Time.Advance();
			Input._down.Clear(); Input._down.UnionWith(Input._pressed); Input._pressed.Clear();
			RunStarts();
			_fixedAccumulator += Time._deltaTime;
			while (Time._deltaTime > 0f && _fixedAccumulator >= Time.fixedDeltaTime - 1e-6) {
				_fixedAccumulator -= Time.fixedDeltaTime; Time._fixedTime += Time.fixedDeltaTime;
				Time._inFixedStep = true;
				try {
					foreach (MonoBehaviour mb in _behaviours.ToArray()) if (mb._started && Running(mb)) mb._fixedUpdate?.Invoke();
					Rigidbody.FixedStep(Time.fixedDeltaTime);
				} finally { Time._inFixedStep = false; }
			}
			RunStarts();
			foreach (MonoBehaviour mb in _behaviours.ToArray()) if (mb._started && Running(mb)) mb._update?.Invoke();
			RunInvokes();
			ResumeCoroutines();
			foreach (MonoBehaviour mb in _behaviours.ToArray()) if (mb._started && Running(mb)) mb._lateUpdate?.Invoke();
			GUIDrawn.Clear();
			foreach (MonoBehaviour mb in _behaviours.ToArray()) if (mb._started && Running(mb)) mb._onGUI?.Invoke();
			_guiPress = null;
			RunDestroys();
			RunLoads();
			_coroutines.RemoveAll(c => c._done);
		}

		static bool Running(MonoBehaviour mb) => !mb._destroyed && mb._enabled && mb._go != null && mb._go.activeInHierarchy;
		static int Order(MonoBehaviour mb) {
			for (Type t = mb.GetType(); t != null; t = t.BaseType) if (ExecutionOrder.TryGetValue(t, out int order)) return order;
			return 0;
		}
		static void RunStarts() {
			foreach (MonoBehaviour mb in _behaviours.Where(b => !b._started).OrderBy(Order).ToArray())
				if (!mb._started && Running(mb)) { mb._started = true; Messages.Send(mb, "Start", null); }
		}
		static void ResumeCoroutines() {
			foreach (Coroutine c in _coroutines.ToArray())
				if (c.Ready()) {
					if (!c._owner || !c._owner._go.activeInHierarchy) c._done = true;
					else c.Advance();
				}
		}
		static void RunInvokes() {
			foreach (Invocation i in _invokes.ToArray()) {
				if (!_invokes.Contains(i) || Time.frameCount <= i.frame || Time._time < i.due - 1e-6) continue;
				_invokes.Remove(i);
				if (i.owner && !Messages.Send(i.owner, i.name, null)) Debug.LogError("Trying to Invoke method: " + i.owner.GetType().Name + "." + i.name + " couldn't be called.");
			}
		}

		internal static void Track(GameObject go) => _objects.Add(go);
		internal static List<GameObject> Objects() => _objects.FindAll(g => !g._asset && !g._destroyed);

		internal static void QueueDestroy(Object obj, float t) {
			if (obj is GameObject go) { if (go._destroyQueued && t <= 0f) return; if (t <= 0f) go._destroyQueued = true; }
			_destroys.Add(new KeyValuePair<Object, double>(obj, Time._time + t));
		}
		static void RunDestroys() {
			foreach (KeyValuePair<Object, double> d in _destroys.ToArray())
				if (d.Value <= Time._time + 1e-6) { _destroys.Remove(d); if (d.Key) DestroyNow(d.Key); }
		}

		// Destroys at once: OnDisable and OnDestroy for the scripts, then the object equals null.
		internal static void DestroyNow(Object obj) {
			if (obj is GameObject go) {
				if (go.activeInHierarchy) go.ActivateTree(false);
				DestroyTree(go);
				go.transform._parent?._children.Remove(go.transform);
				go.transform._parent = null;
			} else if (obj is Transform t) {
				DestroyNow(t.gameObject);
			} else if (obj is Component c) {
				if (c is Behaviour b && b._onEnabled) { b._onEnabled = false; b.Disabled(); }
				if (c is MonoBehaviour mb) { mb.StopAllCoroutines(); if (mb._awoken) Messages.Send(mb, "OnDestroy", null); }
				c._go?._components.Remove(c);
				Forget(c);
			} else obj._destroyed = true;
		}
		static void DestroyTree(GameObject go) {
			foreach (Component c in go._components.ToArray())
				if (c is MonoBehaviour mb) { mb.StopAllCoroutines(); if (mb._awoken && !mb._destroyed) Messages.Send(mb, "OnDestroy", null); }
			foreach (Transform child in go.transform._children.ToArray()) DestroyTree(child.gameObject);
			foreach (Component c in go._components) Forget(c);
			go._destroyed = true;
			_objects.Remove(go);
		}
		static void Forget(Component c) {
			c._destroyed = true;
			if (c is MonoBehaviour mb) { _behaviours.Remove(mb); _invokes.RemoveAll(i => i.owner == mb); }
		}

		internal static AsyncOperation QueueLoad(string name, bool additive) {
			var l = new Load { name = name, additive = additive, op = new AsyncOperation() };
			_pendingLoads.Add(l);
			return l.op;
		}
		static void RunLoads() {
			while (_pendingLoads.Count > 0) {
				Load l = _pendingLoads[0];
				if (!_scenes.TryGetValue(l.name, out Action build)) {
					_pendingLoads.RemoveAt(0);
					Debug.LogError("Scene '" + l.name + "' couldn't be loaded because it has not been added to the build settings");
					continue;
				}
				if (!l.additive) {
					foreach (GameObject go in Objects())
						if (!go._destroyed && go.transform._parent == null && !go._dontDestroy) DestroyNow(go);
					SceneManagement.SceneManager._active = new SceneManagement.Scene { name = l.name, buildIndex = _sceneNames.IndexOf(l.name) };
					Time._levelLoadTime = Time._time;
				}
				build();
				_pendingLoads.RemoveAt(0);
				l.op._done = true;
				if (!l.additive) SendToAll("OnLevelWasLoaded", _sceneNames.IndexOf(l.name));
			}
		}
	}
}
