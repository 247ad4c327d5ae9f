// Stands in for the engine's MonoBehaviour: script messages found by reflection, coroutines and Invoke.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine {
	public class MonoBehaviour : Behaviour {
		[NonSerialized] internal bool _started;
		[NonSerialized] internal Action _update, _lateUpdate, _fixedUpdate, _onGUI;

		internal override void Awakened() {
			_update = Messages.Bind(this, "Update"); _lateUpdate = Messages.Bind(this, "LateUpdate"); _fixedUpdate = Messages.Bind(this, "FixedUpdate"); _onGUI = Messages.Bind(this, "OnGUI");
			EngineDriver._behaviours.Add(this);
			Messages.Send(this, "Awake", null);
		}
		internal override void Enabled() => Messages.Send(this, "OnEnable", null);
		internal override void Disabled() => Messages.Send(this, "OnDisable", null);
		internal override void ObjectDeactivated() => StopAllCoroutines();

		public Coroutine StartCoroutine(IEnumerator routine) => StartCoroutine(routine, null);
		public Coroutine StartCoroutine(string methodName) => StartCoroutine(methodName, null);
		public Coroutine StartCoroutine(string methodName, object value) {
			MethodInfo m = Messages.Find(GetType(), methodName, value);
			if (m == null) { Debug.LogError("Coroutine '" + methodName + "' couldn't be started!"); return null; }
			var routine = (IEnumerator)m.Invoke(this, m.GetParameters().Length == 1 ? new[] { value } : null);
			return StartCoroutine(routine, methodName);
		}
		Coroutine StartCoroutine(IEnumerator routine, string name) {
			if (routine == null) throw new NullReferenceException("routine is null");
			if (_go == null || !_go.activeInHierarchy) {
				// The quoted name here is the coroutine's method name, or empty when the coroutine
				// was started from an IEnumerator, whereas Unity's message names the game object.
				Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
				return null;
			}
			var c = new Coroutine(this, routine, name);
			EngineDriver._coroutines.Add(c);
			c.Advance();
			return c;
		}
		public void StopCoroutine(IEnumerator routine) { foreach (Coroutine c in EngineDriver._coroutines) if (c._owner == this && c._routine == routine) c._done = true; }
		public void StopCoroutine(Coroutine routine) { if (routine != null && routine._owner == this) routine._done = true; }
		public void StopCoroutine(string methodName) { foreach (Coroutine c in EngineDriver._coroutines) if (c._owner == this && c._name == methodName) c._done = true; }
		public void StopAllCoroutines() { foreach (Coroutine c in EngineDriver._coroutines) if (c._owner == this) c._done = true; }

		public void Invoke(string methodName, float time) =>
			EngineDriver._invokes.Add(new EngineDriver.Invocation { owner = this, name = methodName, due = Time._time + time, frame = Time.frameCount });
		public void CancelInvoke() => EngineDriver._invokes.RemoveAll(i => i.owner == this);
		public void CancelInvoke(string methodName) => EngineDriver._invokes.RemoveAll(i => i.owner == this && i.name == methodName);
	}

	// Finds script messages by name through the class chain, public or not.
	internal static class Messages {
		static readonly Dictionary<string, MethodInfo[]> _cache = new Dictionary<string, MethodInfo[]>();
		const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		static MethodInfo[] Candidates(Type type, string name) {
			string key = type.FullName + ":" + name;
			if (_cache.TryGetValue(key, out MethodInfo[] ms)) return ms;
			var l = new List<MethodInfo>();
			for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
				foreach (MethodInfo m in t.GetMethods(Flags))
					if (m.Name == name && m.GetParameters().Length <= 1 && !m.IsGenericMethodDefinition && !l.Exists(x => x.GetBaseDefinition() == m.GetBaseDefinition())) l.Add(m);
			return _cache[key] = l.ToArray();
		}

		internal static MethodInfo Find(Type type, string name, object arg) {
			MethodInfo none = null;
			foreach (MethodInfo m in Candidates(type, name)) {
				ParameterInfo[] ps = m.GetParameters();
				if (ps.Length == 0) { if (none == null) none = m; continue; }
				Type pt = ps[0].ParameterType;
				if (arg == null ? (!pt.IsValueType || Nullable.GetUnderlyingType(pt) != null) : pt.IsInstanceOfType(arg)) return m;
			}
			return none;
		}

		internal static Action Bind(MonoBehaviour mb, string name) {
			foreach (MethodInfo m in Candidates(mb.GetType(), name))
				if (m.GetParameters().Length == 0 && m.ReturnType == typeof(void)) {
					var d = (Action)Delegate.CreateDelegate(typeof(Action), mb, m);
					return () => { try { d(); } catch (Exception e) { Debug.LogException(e); } };
				}
			return null;
		}

		// Calls the message; a method returning IEnumerator runs as a coroutine.
		internal static bool Send(MonoBehaviour mb, string name, object arg) {
			MethodInfo m = Find(mb.GetType(), name, arg);
			if (m == null) return false;
			try {
				object r = m.Invoke(mb, m.GetParameters().Length == 1 ? new[] { arg } : null);
				if (r is IEnumerator e && mb.gameObject != null && mb.gameObject.activeInHierarchy) mb.StartCoroutine(e);
			} catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
			return true;
		}
	}
}
