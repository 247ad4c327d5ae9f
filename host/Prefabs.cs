// Builds the objects that the real program's scenes and prefabs hold: each component gets, for every field the
// game reads and the scene left empty, what the engine's serializer would give it (empty arrays, lists and strings,
// new serializable objects) and a child object carrying the component or prefab the field names. Missing art is blank.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public static class Prefabs {
	const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
	static readonly Dictionary<string, GameObject> _built = new Dictionary<string, GameObject>();

	// Prefab fields (by field name) and the components their prefab carries; "Type.field" for one class only.
	public static readonly Dictionary<string, Type[]> ByField = new Dictionary<string, Type[]>();
	// Plain object fields ("Type.field" or "field") whose object must carry components the game gets from it.
	public static readonly Dictionary<string, Type[]> Parts = new Dictionary<string, Type[]>();
	// Values set on a component of a built prefab or object, by "Type.field" (the component's own type first, for inherited fields).
	public static readonly Dictionary<string, object> Values = new Dictionary<string, object>();
	// Buttons whose click calls a handler of the owner that the name rule (field "xButton" -> "OnXButtonRelease"...) misses: "Type.field" -> method.
	public static readonly Dictionary<string, string> Clicks = new Dictionary<string, string>();
	// Sliders, toggles and inputs whose change calls a handler of the owner: "Type.field" -> method.
	public static readonly Dictionary<string, string> Changes = new Dictionary<string, string>();
	// Array and list fields ("Type.field") the prefab fills with that many elements, each made as a single field is.
	public static readonly Dictionary<string, int> Counts = new Dictionary<string, int>();
	// Prefabs built by code, by field name.
	public static readonly Dictionary<string, Func<GameObject>> Builders = new Dictionary<string, Func<GameObject>>();

	public static void Clear() { _built.Clear(); }

	// A prefab: out of the scene, never awake; Instantiate copies it.
	public static GameObject Make(string name, params Type[] components) {
		GameObject go = EngineDriver.Prefab(name);
		AddAll(go, components);
		return go;
	}

	// A live object under parent (null: at the root), with the components filled before they wake.
	public static GameObject Object(string name, Transform parent, params Type[] components) {
		var go = new GameObject(name);
		if (parent != null) go.transform.SetParent(parent, false);
		AddAll(go, components);
		return go;
	}

	public static void AddAll(GameObject go, Type[] components) {
		var added = new List<Component>();
		foreach (Type t in components) added.Add(go.GetComponent(t) ?? go.AddComponent(t));
		foreach (Component c in added) Fill(c, 0);
	}

	public static GameObject Child(GameObject parent, string name, params Type[] components) => Object(name, parent.transform, components);

	// Fills what the scene would have given the component.
	public static void Fill(Component c, int depth) {
		for (Type t = c.GetType(); t != null && t.Assembly == c.GetType().Assembly && t != typeof(MonoBehaviour); t = t.BaseType) {
			foreach (FieldInfo f in t.GetFields(Fields)) {
				if (f.IsInitOnly || f.IsLiteral || f.IsDefined(typeof(NonSerializedAttribute), false)) continue;
				if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), false)) continue;
				if (Values.TryGetValue(c.GetType().Name + "." + f.Name, out object v) || Values.TryGetValue(t.Name + "." + f.Name, out v)) { f.SetValue(c, v); continue; }
				object cur = f.GetValue(c);
				if (!(cur is UnityEngine.Object o ? o : cur != null)) {
					cur = Make(f.FieldType, t.Name, f.Name, c.gameObject, depth);
					if (cur != null) f.SetValue(c, cur);
				}
				Wire(c, t.Name, f.Name, cur);
			}
		}
	}

	static readonly string[] Handlers = { "ButtonRelease", "ButtonClicked", "ButtonClick", "ButtonPressed", "ButtonPress", "ButtonTapped", "Clicked", "Click", "Pressed", "Release", "Tapped", "" };

	// A button field gets a UIButton whose click calls its owner's handler, as the prefab wired it.
	static void Wire(Component owner, string type, string field, object value) {
		GameObject go = value as GameObject ?? (value as Component)?.gameObject;
		if (go == null || go == owner.gameObject) return;
		if (Changes.TryGetValue(type + "." + field, out string change)) {
			var list = (List<EventDelegate>)(value as Component)?.GetType().GetField("onChange")?.GetValue(value);
			if (list != null && list.Count == 0) list.Add(new EventDelegate((MonoBehaviour)owner, change));
			return;
		}
		string method = null;
		if (!Clicks.TryGetValue(type + "." + field, out method)) {
			string b = field.EndsWith("Button") ? field.Substring(0, field.Length - 6) : field.EndsWith("Btn") ? field.Substring(0, field.Length - 3) : null;
			if (b == null || b.Length == 0) return;
			b = char.ToUpper(b[0]) + b.Substring(1);
			foreach (string h in Handlers) {
				string name = "On" + b + h;
				if (h.Length == 0 && !b.EndsWith("Button")) continue;
				if (owner.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null) { method = name; break; }
			}
		}
		if (method == null) return;
		UIButton button = go.GetComponent<UIButton>() ?? go.AddComponent<UIButton>();
		if (button.onClick.Count == 0) button.onClick.Add(new EventDelegate((MonoBehaviour)owner, method));
	}

	static object Make(Type ft, string owner, string field, GameObject go, int depth) {
		if (ft == typeof(string)) return "";
		if (ft == typeof(GameObject)) {
			GameObject p = PrefabFor(owner, field);
			if (p != null) return p;
			if (field.EndsWith("Prefab") || field.EndsWith("prefab")) return EngineDriver.Prefab(field);
			if (depth > 2) return null;
			Parts.TryGetValue(owner + "." + field, out Type[] parts);
			if (parts == null) Parts.TryGetValue(field, out parts);
			return Child(go, field, parts ?? Type.EmptyTypes);
		}
		if (typeof(Component).IsAssignableFrom(ft)) {
			if (ft.IsAbstract || depth > 2) return null;
			Parts.TryGetValue(owner + "." + field, out Type[] parts);
			GameObject child = Object(field, go.transform, parts ?? Type.EmptyTypes);
			Component comp = ft == typeof(Transform) ? child.transform : child.GetComponent(ft) ?? child.AddComponent(ft);
			if (!(comp is Transform)) Fill(comp, depth + 1);
			return comp;
		}
		if (typeof(UnityEngine.Object).IsAssignableFrom(ft)) {
			if (ft.IsAbstract) return null;
			foreach (ConstructorInfo ctor in ft.GetConstructors())
				if (ctor.GetParameters().Length <= 1 && (ctor.GetParameters().Length == 0 || !ctor.GetParameters()[0].ParameterType.IsValueType))
					return ctor.Invoke(ctor.GetParameters().Length == 0 ? null : new object[] { null });
			return null;
		}
		bool list = ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>);
		if ((ft.IsArray || list) && Counts.TryGetValue(owner + "." + field, out int count)) {
			Type e = list ? ft.GetGenericArguments()[0] : ft.GetElementType();
			IList items = list ? (IList)Activator.CreateInstance(ft) : Array.CreateInstance(e, count);
			for (int i = 0; i < count; i++) {
				object item = Make(e, owner, field, go, depth);
				if (((item as Component)?.gameObject ?? item as GameObject) is GameObject g && g.transform.parent == go.transform) g.name = field + i;
				else if (item != null && !(item is UnityEngine.Object)) {
					// A plain element's objects sit under a child of its own; "Owner.field[i].x" in Clicks wires its buttons.
					GameObject holder = Child(go, field + i);
					Component ownerComp = Array.Find(go.GetComponents<MonoBehaviour>(), m => m.GetType().Name == owner);
					foreach (FieldInfo pf in e.GetFields(BindingFlags.Instance | BindingFlags.Public))
						if (typeof(UnityEngine.Object).IsAssignableFrom(pf.FieldType) && pf.GetValue(item) == null) {
							object v = Make(pf.FieldType, e.Name, pf.Name, holder, depth + 1);
							pf.SetValue(item, v);
							if (ownerComp != null) Wire(ownerComp, owner, field + "[" + i + "]." + pf.Name, v);
						}
				}
				if (list) items.Add(item); else items[i] = item;
			}
			return items;
		}
		if (ft.IsArray) return Array.CreateInstance(ft.GetElementType(), 0);
		if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) return Activator.CreateInstance(ft);
		if (ft.IsClass && !ft.IsAbstract && ft.IsDefined(typeof(SerializableAttribute), false) && !typeof(Delegate).IsAssignableFrom(ft)
			&& ft.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null) {
			object n = Activator.CreateInstance(ft, true);
			FillPlain(n, depth + 1);
			return n;
		}
		return null;
	}

	static void FillPlain(object n, int depth) {
		if (depth > 4) return;
		foreach (FieldInfo f in n.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public)) {
			if (f.IsInitOnly || f.GetValue(n) != null) continue;
			Type ft = f.FieldType;
			if (ft == typeof(string)) f.SetValue(n, "");
			else if (ft.IsArray) f.SetValue(n, Array.CreateInstance(ft.GetElementType(), 0));
			else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) f.SetValue(n, Activator.CreateInstance(ft));
		}
	}

	// The prefab a field names, built once.
	public static GameObject PrefabFor(string owner, string field) {
		string key = owner + "." + field;
		if (!Builders.ContainsKey(key) && !ByField.ContainsKey(key)) key = field;
		if (_built.TryGetValue(key, out GameObject built) && built) return built;
		GameObject go = null;
		if (Builders.TryGetValue(key, out Func<GameObject> build)) go = build();
		else if (ByField.TryGetValue(key, out Type[] comps)) {
			go = EngineDriver.Prefab(field);
			_built[key] = go;
			AddAll(go, comps);
		}
		if (go != null) _built[key] = go;
		return go;
	}
}
