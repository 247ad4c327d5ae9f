// Reads a level's layout file: one line per object, "KIND X Y [OPTION ...]", placed on the board (local units, the
// board is 12.4 wide and 23 high, x -6.2..6.2, y -11.5..11); and "set Type.field=VALUE ..." lines for the level's
// settings on the first component of that type in the scene (BoardManager.ballCount=12, PegManager.redPegsCount=5,
// BoardManager.stageRemixParams.isStageRemixLevel=true); "dialogs NAME ..." for the dialogs before the first shot (MasterPrefabs.Dialogs).
// KIND: a kind of LevelPrefabs.Kinds (peg, brick, wall, bumper) or any component type of the game (Warp, FirePit,
// PegPathCircle, ...), given a sprite, animator and renderer.
// OPTION: name=N, parent=NAME (placed under that object of the layout or the scene; a peg under a PegPath is on that path), z=Z, rot=DEG,
// scale=S or SX,SY, r=R (sphere collider radius), size=W,H (box collider; a peg with one is a brick), p0=X,Y p1=X,Y
// (wall ends), tag=T (pegs get "peg", bricks "brick"), inactive, +Type (another component), field=VALUE (on the
// kind's component), Type.field=VALUE (on that component of the object).
// VALUE: a number, true/false, an enum name, X,Y[,Z] for vectors, A|B|C for arrays and lists, @NAME for an object
// of the layout (or of the scene) or a component of it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;

public static class LevelLayout {
	const BindingFlags Any = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
	static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

	public static void Read(string path, GameObject sceneRoot, Transform board) {
		var named = new Dictionary<string, GameObject>();
		var late = new List<Action>();
		int n = 0;
		foreach (string raw in File.ReadAllLines(path)) {
			string line = raw.Trim();
			if (line.Length == 0 || line.StartsWith("#")) continue;
			string[] p = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
			try {
				if (p[0] == "set") {
					for (int i = 1; i < p.Length; i++) {
						string[] kv = p[i].Split(new[] { '=' }, 2);
						int dot = kv[0].IndexOf('.');
						Type t = GameType(kv[0].Substring(0, dot));
						Component c = Array.Find(sceneRoot.GetComponentsInChildren<Component>(true), x => t.IsInstanceOfType(x));
						if (c == null) throw new ArgumentException("no " + t.Name + " in the scene");
						late.Add(() => Assign(c, kv[0].Substring(dot + 1), kv[1], named, sceneRoot));
					}
					continue;
				}
				if (p[0] == "dialogs") MasterPrefabs.Dialogs(sceneRoot, p.Skip(1));
				else Place(p, board, named, late, sceneRoot, n++);
			} catch (Exception e) {
				throw new InvalidDataException(Path.GetFileName(path) + ": " + line + ": " + e.Message, e);
			}
		}
		foreach (Action a in late) a();
	}

	static void Place(string[] p, Transform board, Dictionary<string, GameObject> named, List<Action> late, GameObject sceneRoot, int index) {
		string kind = p[0];
		var opts = new List<string>();
		for (int i = 3; i < p.Length; i++) opts.Add(p[i]);
		string name = Opt(opts, "name") ?? kind + index;
		string parent = Opt(opts, "parent");
		var go = new GameObject(name);
		go.transform.SetParent(parent != null ? (named.TryGetValue(parent, out GameObject pg) ? pg : Find(sceneRoot.transform, parent)).transform : board, false);
		go.transform.localPosition = new Vector3(F(p[1]), F(p[2]), Opt(opts, "z") is string z ? F(z) : 0f);
		if (Opt(opts, "rot") is string rot) go.transform.localRotation = Quaternion.Euler(0f, 0f, F(rot));
		if (Opt(opts, "scale") is string sc) { float[] v = Floats(sc); go.transform.localScale = new Vector3(v[0], v.Length > 1 ? v[1] : v[0], 1f); }
		if (Opt(opts, "tag") is string tag) go.tag = tag;
		named[name] = go;

		var types = new List<Type>();
		if (LevelPrefabs.Kinds.TryGetValue(kind, out Type[] kindTypes)) types.AddRange(kindTypes);
		else types.Add(GameType(kind));
		Type main = types[0];
		string r = Opt(opts, "r"), size = Opt(opts, "size");
		if (r != null && !types.Contains(typeof(SphereCollider))) types.Add(typeof(SphereCollider));
		if (size != null && !types.Contains(typeof(BoxCollider))) { types.Remove(typeof(SphereCollider)); types.Add(typeof(BoxCollider)); }
		if (typeof(PegglePhysicsComponent).IsAssignableFrom(main) && !types.Contains(typeof(BoxCollider)) && !types.Contains(typeof(SphereCollider)))
			types.Add(typeof(SphereCollider));
		foreach (string o in opts.ToArray())
			if (o.StartsWith("+")) { types.Add(GameType(o.Substring(1))); opts.Remove(o); }
		if (typeof(PegglePhysicsComponent).IsAssignableFrom(main)) types.AddRange(LevelPrefabs.Visual);
		if (main == typeof(LinePhysics)) LevelScene.Wall(go, V(Opt(opts, "p0") ?? "0,-1"), V(Opt(opts, "p1") ?? "0,1"));
		bool inactive = opts.Remove("inactive");
		Prefabs.AddAll(go, types.ToArray());
		LevelPrefabs.Setup(go);
		if (r != null) go.GetComponent<SphereCollider>().radius = F(r);
		if (size != null) { float[] v = Floats(size); go.GetComponent<BoxCollider>().size = new Vector3(v[0], v[1], 1f); }
		if (inactive) go.SetActive(false);
		if (main == typeof(Peg) && go.transform.parent.GetComponent<PegPath>() is PegPath path) go.GetComponent<Peg>().path = path;
		if (main == typeof(Peg) && go.tag == "Untagged") go.tag = go.GetComponent<BoxCollider>() != null ? ObjectRegistry.BrickTag : ObjectRegistry.PegTag;
		Component mainComp = go.GetComponent(main);
		foreach (string o in opts) {
			string[] kv = o.Split(new[] { '=' }, 2);
			if (kv.Length < 2) throw new ArgumentException("unknown option " + o);
			string key = kv[0];
			Component target = mainComp;
			int dot = key.IndexOf('.');
			if (dot > 0 && GameType(key.Substring(0, dot), false) is Type t) { target = go.GetComponent(t); key = key.Substring(dot + 1); }
			Component tc = target;
			late.Add(() => Assign(tc, key, kv[1], named, sceneRoot));
		}
	}


	// Takes out the option "key=value" and returns its value.
	static string Opt(List<string> opts, string key) {
		foreach (string o in opts)
			if (o.StartsWith(key + "=")) { opts.Remove(o); return o.Substring(key.Length + 1); }
		return null;
	}

	static Type GameType(string name, bool required = true) {
		Type t = typeof(Managers).Assembly.GetType(name) ?? typeof(Component).Assembly.GetType("UnityEngine." + name);
		if (t == null) foreach (Type c in typeof(Managers).Assembly.GetTypes()) if (c.Name == name) { t = c; break; }
		if (t == null && required) throw new ArgumentException("unknown kind or type " + name);
		return t;
	}

	// Sets a field (or a field of a field: "stageRemixParams.isStageRemixLevel") from its text.
	public static void Assign(object target, string path, string value, Dictionary<string, GameObject> named, GameObject sceneRoot) {
		string[] parts = path.Split('.');
		var chain = new List<(object obj, FieldInfo f)>();
		object cur = target;
		for (int i = 0; i < parts.Length; i++) {
			FieldInfo f = Field(cur.GetType(), parts[i]);
			if (f == null) throw new ArgumentException(cur.GetType().Name + " has no field " + parts[i]);
			chain.Add((cur, f));
			if (i < parts.Length - 1) cur = f.GetValue(cur) ?? Activator.CreateInstance(f.FieldType, true);
		}
		object v = Parse(chain[chain.Count - 1].f.FieldType, value, named, sceneRoot);
		for (int i = chain.Count - 1; i >= 0; i--) {
			chain[i].f.SetValue(chain[i].obj, v);
			v = chain[i].obj;
		}
	}

	static FieldInfo Field(Type t, string name) {
		for (; t != null; t = t.BaseType) { FieldInfo f = t.GetField(name, Any | BindingFlags.DeclaredOnly); if (f != null) return f; }
		return null;
	}

	static object Parse(Type t, string s, Dictionary<string, GameObject> named, GameObject sceneRoot) {
		if (t.IsArray || (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))) {
			Type e = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
			string[] items = s.Length == 0 ? new string[0] : s.Split('|');
			Array a = Array.CreateInstance(e, items.Length);
			for (int i = 0; i < items.Length; i++) a.SetValue(Parse(e, items[i], named, sceneRoot), i);
			if (t.IsArray) return a;
			var list = (IList)Activator.CreateInstance(t);
			foreach (object o in a) list.Add(o);
			return list;
		}
		if (s.StartsWith("@")) {
			string n = s.Substring(1);
			GameObject go = named.TryGetValue(n, out GameObject g) ? g : Find(sceneRoot.transform, n);
			if (go == null) throw new ArgumentException("no object " + n);
			if (t == typeof(GameObject)) return go;
			if (t == typeof(Transform)) return go.transform;
			return go.GetComponent(t) ?? throw new ArgumentException(n + " has no " + t.Name);
		}
		if (t == typeof(string)) return s;
		if (t == typeof(bool)) return bool.Parse(s);
		if (t == typeof(int)) return int.Parse(s, Inv);
		if (t == typeof(float)) return F(s);
		if (t.IsEnum) return Enum.Parse(t, s);
		if (t == typeof(Vector2)) return V(s);
		if (t == typeof(Vector3)) { float[] v = Floats(s); return new Vector3(v[0], v[1], v.Length > 2 ? v[2] : 0f); }
		if (t == typeof(Color)) { float[] v = Floats(s); return new Color(v[0], v[1], v[2], v.Length > 3 ? v[3] : 1f); }
		return Convert.ChangeType(s, t, Inv);
	}

	static GameObject Find(Transform t, string name) {
		if (t.name == name) return t.gameObject;
		for (int i = 0; i < t.childCount; i++) { GameObject f = Find(t.GetChild(i), name); if (f != null) return f; }
		return null;
	}

	static float F(string s) => float.Parse(s, Inv);
	static float[] Floats(string s) => Array.ConvertAll(s.Split(','), F);
	static Vector2 V(string s) { float[] v = Floats(s); return new Vector2(v[0], v[1]); }
}
