// Stands in for the engine's GameObject: components, activation, tags and Find.
using System;
using System.Collections.Generic;

namespace UnityEngine {
	public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

	public sealed class GameObject : Object {
		[NonSerialized] internal readonly List<Component> _components = new List<Component>();
		[NonSerialized] internal bool _activeSelf = true, _asset, _dontDestroy, _destroyQueued;
		[NonSerialized] readonly Transform _transform;
		/// <summary>
		/// Any string is accepted here, unlike Unity, whose tag setter throws for a tag that is not
		/// defined.
		/// </summary>
		public string tag = "Untagged";
		/// <summary>
		/// Any int is kept here, unlike Unity, which accepts only layers 0 to 31 and logs an error
		/// for others.
		/// </summary>
		public int layer;

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) {
			this.name = name;
			Component.s_owner = this; _transform = new Transform(); _components.Add(_transform);
			EngineDriver.Track(this);
		}

		public Transform transform => _transform;
		public GameObject gameObject => this;
		public bool activeSelf => _activeSelf;
		internal bool ActiveChain => _activeSelf && (_transform._parent == null || _transform._parent.gameObject.ActiveChain);
		public bool activeInHierarchy => !_asset && !_destroyed && ActiveChain;
		public bool active { get { return activeInHierarchy; } set { SetActive(value); } }

		public void SetActive(bool value) {
			if (_activeSelf == value) return;
			bool was = activeInHierarchy;
			_activeSelf = value;
			if (was != activeInHierarchy) ActivateTree(!was);
		}

		// Sends Awake/OnEnable (or OnDisable) to this object and the descendants whose activity follows it.
		internal void ActivateTree(bool on) {
			foreach (Component c in _components.ToArray())
				if (on) c.Activated(); else c.Deactivated();
			foreach (Transform child in _transform._children.ToArray())
				if (child.gameObject._activeSelf) child.gameObject.ActivateTree(on);
		}

		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
		public Component AddComponent(Type type) {
			foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
				foreach (Type t in new[] { r.m_Type0, r.m_Type1 })
					if (t != null && !t.IsAbstract && GetComponent(t) == null && EngineDriver._suspendLifecycle == 0) AddComponent(t);
			Component.s_owner = this;
			var c = (Component)Activator.CreateInstance(type, true);
			c._go = this;
			_components.Add(c);
			if (activeInHierarchy && EngineDriver._suspendLifecycle == 0) c.Activated();
			return c;
		}

		public T GetComponent<T>() { foreach (Component c in _components) if (c is T t) return t; return default(T); }
		public Component GetComponent(Type type) { foreach (Component c in _components) if (type.IsInstanceOfType(c)) return c; return null; }
		public T[] GetComponents<T>() { var l = new List<T>(); foreach (Component c in _components) if (c is T t) l.Add(t); return l.ToArray(); }
		public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
		public T GetComponentInChildren<T>(bool includeInactive) { T[] a = GetComponentsInChildren<T>(includeInactive); return a.Length > 0 ? a[0] : default(T); }
		public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
		public T[] GetComponentsInChildren<T>(bool includeInactive) { var l = new List<T>(); Collect(l, includeInactive); return l.ToArray(); }
		void Collect<T>(List<T> l, bool includeInactive) {
			if (!includeInactive && !ActiveChain) return;
			foreach (Component c in _components) if (c is T t) l.Add(t);
			foreach (Transform child in _transform._children) child.gameObject.Collect(l, includeInactive);
		}

		public void SendMessage(string methodName) => SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
		public void SendMessage(string methodName, object value) => SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
		public void SendMessage(string methodName, SendMessageOptions options) => SendMessage(methodName, null, options);
		public void SendMessage(string methodName, object value, SendMessageOptions options) {
			bool found = false;
			if (activeInHierarchy)
				foreach (Component c in _components.ToArray())
					if (c is MonoBehaviour mb && Messages.Send(mb, methodName, value)) found = true;
			if (!found && options == SendMessageOptions.RequireReceiver) Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}

		public static GameObject Find(string name) {
			if (name.StartsWith("/")) {
				string[] parts = name.Substring(1).Split(new[] { '/' }, 2);
				foreach (GameObject go in EngineDriver.Objects())
					if (go.transform._parent == null && go.name == parts[0]) {
						Transform t = parts.Length > 1 ? go.transform.Find(parts[1]) : go.transform;
						if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
					}
				return null;
			}
			string[] p = name.Split(new[] { '/' }, 2);
			foreach (GameObject go in EngineDriver.Objects())
				if (go.name == p[0] && go.activeInHierarchy) {
					Transform t = p.Length > 1 ? go.transform.Find(p[1]) : go.transform;
					if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
				}
			return null;
		}
		/// <summary>
		/// A tag that is not defined gives null here, unlike Unity, which throws;
		/// FindGameObjectsWithTag below likewise gives an empty array instead of throwing.
		/// </summary>
		public static GameObject FindGameObjectWithTag(string tag) { foreach (GameObject go in EngineDriver.Objects()) if (go.tag == tag && go.activeInHierarchy) return go; return null; }
		public static GameObject[] FindGameObjectsWithTag(string tag) {
			var l = new List<GameObject>();
			foreach (GameObject go in EngineDriver.Objects()) if (go.tag == tag && go.activeInHierarchy) l.Add(go);
			return l.ToArray();
		}
	}
}
