// Stands in for the engine's Component and Behaviour: the parts attached to a GameObject.
using System;

namespace UnityEngine {
	public class Component : Object {
		[ThreadStatic] internal static GameObject s_owner;
		[NonSerialized] internal GameObject _go;
		/// <summary>
		/// The owning GameObject comes only from s_owner, which is read and then cleared here; a
		/// component made any other way has no GameObject.
		/// </summary>
		protected Component() { _go = s_owner; s_owner = null; }

		public GameObject gameObject => _go;
		public Transform transform => _go?.transform;
		public string tag { get { return _go.tag; } set { _go.tag = value; } }
		public override string name { get { return _go != null ? _go.name : base.name; } set { if (_go != null) _go.name = value; else base.name = value; } }
		internal virtual void Activated() { }
		internal virtual void Deactivated() { }
		public T GetComponent<T>() => _go.GetComponent<T>();
		public T[] GetComponents<T>() => _go.GetComponents<T>();
		public T GetComponentInChildren<T>() => _go.GetComponentInChildren<T>(false);
		public T GetComponentInChildren<T>(bool includeInactive) => _go.GetComponentInChildren<T>(includeInactive);
		public T[] GetComponentsInChildren<T>() => _go.GetComponentsInChildren<T>(false);
		public T[] GetComponentsInChildren<T>(bool includeInactive) => _go.GetComponentsInChildren<T>(includeInactive);
		public void SendMessage(string methodName) => _go.SendMessage(methodName);
		public void SendMessage(string methodName, object value) => _go.SendMessage(methodName, value);
		public void SendMessage(string methodName, SendMessageOptions options) => _go.SendMessage(methodName, options);
		public void SendMessage(string methodName, object value, SendMessageOptions options) => _go.SendMessage(methodName, value, options);
	}

	public class Behaviour : Component {
		[SerializeField] internal bool _enabled = true;
		[NonSerialized] internal bool _awoken, _onEnabled;

		public bool enabled {
			get { return _enabled; }
			set {
				if (_enabled == value) return;
				_enabled = value;
				if (value) Activated(); else if (_onEnabled) { _onEnabled = false; Disabled(); }
			}
		}

		// Awake once, then OnEnable, when the object is active in the scene.
		internal override void Activated() {
			// A positive _suspendLifecycle holds back Awake and OnEnable; Unity has no such
			// switch.
			if (_destroyed || _go == null || !_go.activeInHierarchy || EngineDriver._suspendLifecycle > 0) return;
			if (!_awoken) { _awoken = true; Awakened(); if (_destroyed || !_go.activeInHierarchy) return; }
			if (_enabled && !_onEnabled) { _onEnabled = true; Enabled(); }
		}
		internal override void Deactivated() { if (_onEnabled) { _onEnabled = false; Disabled(); } ObjectDeactivated(); }
		internal virtual void Awakened() { }
		internal virtual void Enabled() { }
		internal virtual void Disabled() { }
		internal virtual void ObjectDeactivated() { }
	}
}
