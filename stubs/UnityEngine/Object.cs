// Stands in for the engine's base Object: names, instance ids, Instantiate, deferred Destroy and "destroyed equals null".
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine {
	public class Object {
		static int _nextId;
		[NonSerialized] internal int _id = ++_nextId;
		[NonSerialized] internal bool _destroyed;
		[NonSerialized] string _name = "";

		public virtual string name { get { return _name; } set { _name = value; } }
		public int GetInstanceID() => _id;
		public override int GetHashCode() => _id;
		public override bool Equals(object other) => other is Object o ? this == o : other == null && !Alive(this);
		public override string ToString() => name + " (" + GetType().FullName + ")";

		internal static bool Alive(Object o) => (object)o != null && !o._destroyed;
		public static implicit operator bool(Object o) => Alive(o);
		public static bool operator ==(Object a, Object b) {
			if ((object)a == null || (object)b == null) return !Alive(a) && !Alive(b);
			return ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) => !(a == b);

		public static void Destroy(Object obj) => Destroy(obj, 0f);
		public static void Destroy(Object obj, float t) { if (Alive(obj)) EngineDriver.QueueDestroy(obj, t); }
		public static void DestroyObject(Object obj) => Destroy(obj, 0f);
		public static void DestroyImmediate(Object obj) { if (Alive(obj)) EngineDriver.DestroyNow(obj); }
		public static void DontDestroyOnLoad(Object target) {
			GameObject go = target as GameObject ?? (target as Component)?.gameObject;
			if (go != null) go.transform.root.gameObject._dontDestroy = true;
		}

		public static Object Instantiate(Object original) => Clone(original, null, false, default(Vector3), default(Quaternion));
		public static Object Instantiate(Object original, Transform parent) => Clone(original, parent, false, default(Vector3), default(Quaternion));
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => Clone(original, null, true, position, rotation);
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) => Clone(original, parent, true, position, rotation);
		public static T Instantiate<T>(T original) where T : Object => (T)Instantiate((Object)original);
		public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Instantiate((Object)original, parent);
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Instantiate((Object)original, position, rotation);
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)Instantiate((Object)original, position, rotation, parent);

		static Object Clone(Object original, Transform parent, bool place, Vector3 position, Quaternion rotation) {
			if (!Alive(original)) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject srcGo = original as GameObject ?? (original as Component)?.gameObject;
			if (srcGo == null) {
				// Anything that is neither a GameObject nor a Component is copied with
				// MemberwiseClone, so its reference fields, such as a Material's property table,
				// are shared with the original, unlike Unity, which gives the copy its own data.
				Object copy = (Object)original.MemberwiseClone();
				copy._id = ++_nextId; copy.name = original.name + "(Clone)";
				return copy;
			}
			var map = new Dictionary<Object, Object>();
			GameObject root;
			EngineDriver._suspendLifecycle++;
			try {
				root = CloneTree(srcGo, map);
				root.name = srcGo.name + "(Clone)";
				foreach (KeyValuePair<Object, Object> kv in map)
					if (kv.Key is Component sc && !(sc is Transform)) CopyFields(sc, kv.Value, sc.GetType(), map, 0);
				if (parent != null) root.transform.SetParent(parent, false);
				if (place) { root.transform.position = position; root.transform.rotation = rotation; }
			} finally { EngineDriver._suspendLifecycle--; }
			if (root.activeInHierarchy) root.ActivateTree(true);
			return map[original];
		}

		static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map) {
			var go = new GameObject(src.name) { tag = src.tag, layer = src.layer };
			go._activeSelf = src._activeSelf;
			map[src] = go; map[src.transform] = go.transform;
			Transform st = src.transform, dt = go.transform;
			dt._localPosition = st._localPosition; dt._localRotation = st._localRotation; dt._localScale = st._localScale;
			foreach (Component c in src._components)
				if (!(c is Transform)) map[c] = go.AddComponent(c.GetType());
			foreach (Transform child in st._children) {
				GameObject cg = CloneTree(child.gameObject, map);
				cg.transform._parent = dt; dt._children.Add(cg.transform);
			}
			return go;
		}

		const BindingFlags AllFields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		static readonly object Skip = new object();

		// Copies what the engine serializes: public and [SerializeField] fields, remapping references into the copy.
		static void CopyFields(object src, object dst, Type t, Dictionary<Object, Object> map, int depth) {
			for (; t != null && t != typeof(Object); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(AllFields)) {
					if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false) || (!f.IsPublic && !f.IsDefined(typeof(SerializeField), false))) continue;
					object v = CopyValue(f.GetValue(src), f.FieldType, map, depth);
					if (v != Skip) f.SetValue(dst, v);
				}
		}

		static object CopyValue(object v, Type ft, Dictionary<Object, Object> map, int depth) {
			if (v == null) return typeof(Delegate).IsAssignableFrom(ft) ? Skip : null;
			Type vt = v.GetType();
			if (v is Object o) return o != null && map.TryGetValue(o, out Object m) ? m : v;
			if (vt.IsValueType || v is string) return v;
			if (depth > 8) return Skip;
			if (v is Array a) {
				Array na = Array.CreateInstance(vt.GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++) { object e = CopyValue(a.GetValue(i), vt.GetElementType(), map, depth + 1); na.SetValue(e == Skip ? null : e, i); }
				return na;
			}
			if (vt.IsGenericType && vt.GetGenericTypeDefinition() == typeof(List<>)) {
				var nl = (IList)Activator.CreateInstance(vt);
				foreach (object e in (IList)v) { object c = CopyValue(e, vt.GetGenericArguments()[0], map, depth + 1); nl.Add(c == Skip ? null : c); }
				return nl;
			}
			if (vt.IsDefined(typeof(SerializableAttribute), false) && !typeof(Delegate).IsAssignableFrom(vt) && !(v is IEnumerable)) {
				object n = System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(vt);
				ConstructorInfo ctor = vt.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
				if (ctor != null) ctor.Invoke(n, null);
				CopyFields(v, n, vt, map, depth + 1);
				return n;
			}
			return Skip;
		}
	}
}
