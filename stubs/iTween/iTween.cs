// Stand-in for the iTween tweening library: each tween is an iTween component on its target, stepped in Update on the engine's scaled clock, with callbacks by method name (SendMessage) or as delegates.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class iTween : MonoBehaviour
{
	public enum EaseType {
		easeInQuad, easeOutQuad, easeInOutQuad, easeInCubic, easeOutCubic, easeInOutCubic,
		easeInQuart, easeOutQuart, easeInOutQuart, easeInQuint, easeOutQuint, easeInOutQuint,
		easeInSine, easeOutSine, easeInOutSine, easeInExpo, easeOutExpo, easeInOutExpo,
		easeInCirc, easeOutCirc, easeInOutCirc, linear, spring, bounce, easeInBounce, easeOutBounce,
		easeInOutBounce, easeInBack, easeOutBack, easeInOutBack, elastic, easeInElastic, easeOutElastic,
		easeInOutElastic, punch
	}

	public enum LoopType { none, loop, pingPong }

	enum Kind { Value, Move, MoveBy, Scale, PunchScale, PunchPosition, ShakeScale }

	static readonly List<iTween> _tweens = new List<iTween>();

	Kind _kind;
	Dictionary<string, object> _args;
	string _name;
	float _time, _delay, _percent;
	EaseType _ease;
	LoopType _loop;
	bool _started, _done, _reverse, _isLocal, _isVector;
	Space _space;
	Vector3 _from, _to, _applied;

	#region Public API
	public static Hashtable Hash(params object[] args)
	{
		var table = new Hashtable(args.Length / 2);
		// With an odd argument count the last argument is silently dropped, whereas iTween logs an
		// error and returns null.
		for (int i = 0; i + 1 < args.Length; i += 2) table[args[i]] = args[i + 1];
		return table;
	}

	public static void ValueTo(GameObject target, Hashtable args) { Launch(target, args, Kind.Value); }
	public static void MoveTo(GameObject target, Hashtable args) { Launch(target, args, Kind.Move); }
	public static void MoveTo(GameObject target, Vector3 position, float time) { MoveTo(target, Hash("position", position, "time", time)); }
	public static void MoveBy(GameObject target, Hashtable args) { Launch(target, args, Kind.MoveBy); }
	public static void ScaleTo(GameObject target, Hashtable args) { Launch(target, args, Kind.Scale); }
	public static void ScaleTo(GameObject target, Vector3 scale, float time) { ScaleTo(target, Hash("scale", scale, "time", time)); }
	public static void PunchScale(GameObject target, Hashtable args) { Launch(target, args, Kind.PunchScale); }
	public static void PunchScale(GameObject target, Vector3 amount, float time) { PunchScale(target, Hash("amount", amount, "time", time)); }
	public static void PunchPosition(GameObject target, Hashtable args) { Launch(target, args, Kind.PunchPosition); }
	public static void ShakeScale(GameObject target, Hashtable args) { Launch(target, args, Kind.ShakeScale); }

	// The "from" forms put the object at the given place or scale at once and tween it back.
	public static void MoveFrom(GameObject target, Hashtable args)
	{
		var a = Normalize(args);
		bool isLocal = a.ContainsKey("islocal") ? Convert.ToBoolean(a["islocal"]) : false;
		Transform t = target.transform;
		Vector3 original = isLocal ? t.localPosition : t.position;
		Vector3 from = ReadVector(a, "position", original, true);
		if (isLocal) t.localPosition = from; else t.position = from;
		args = new Hashtable(args);
		RemoveKeys(args, "position", "x", "y", "z");
		args["position"] = original;
		MoveTo(target, args);
	}

	public static void ScaleFrom(GameObject target, Vector3 scale, float time)
	{
		Vector3 original = target.transform.localScale;
		target.transform.localScale = scale;
		ScaleTo(target, original, time);
	}

	public static void Stop(GameObject target)
	{
		foreach (iTween tween in _tweens.ToArray())
			if (tween != null && tween.gameObject == target) tween.Finish();
	}

	public static void StopByName(string name)
	{
		foreach (iTween tween in _tweens.ToArray())
			if (tween != null && tween._name == name) tween.Finish();
	}

	public static void StopByName(GameObject target, string name)
	{
		foreach (iTween tween in _tweens.ToArray())
			if (tween != null && tween._name == name && tween.gameObject == target) tween.Finish();
	}
	#endregion

	static Dictionary<string, object> Normalize(Hashtable args)
	{
		var a = new Dictionary<string, object>();
		foreach (DictionaryEntry e in args) a[e.Key.ToString().ToLowerInvariant()] = e.Value;
		return a;
	}

	static void RemoveKeys(Hashtable args, params string[] keys)
	{
		foreach (object key in new ArrayList(args.Keys))
			if (Array.IndexOf(keys, key.ToString().ToLowerInvariant()) >= 0) args.Remove(key);
	}

	static void Launch(GameObject target, Hashtable args, Kind kind)
	{
		if (target == null) return;
		// Each call adds a new component, and earlier tweens on the object keep running beside it;
		// iTween instead removes a running tween of the same type on that object.
		iTween tween = target.AddComponent<iTween>();
		var a = Normalize(args);
		tween._kind = kind;
		tween._args = a;
		tween._name = a.ContainsKey("name") ? a["name"] as string : null;
		// Only "time" sets the length; the "speed" key that iTween accepts as an alternative is
		// ignored, as are keys like "path" and "orienttopath".
		tween._time = a.ContainsKey("time") ? Convert.ToSingle(a["time"]) : 1f;
		tween._delay = a.ContainsKey("delay") ? Convert.ToSingle(a["delay"]) : 0f;
		tween._ease = kind == Kind.Value || kind == Kind.Move || kind == Kind.MoveBy || kind == Kind.Scale ? EaseType.easeOutExpo : EaseType.linear;
		if (a.ContainsKey("easetype")) tween._ease = a["easetype"] is string es ? (EaseType)Enum.Parse(typeof(EaseType), es, true) : (EaseType)a["easetype"];
		if (a.ContainsKey("looptype")) tween._loop = a["looptype"] is string ls ? (LoopType)Enum.Parse(typeof(LoopType), ls, true) : (LoopType)a["looptype"];
		tween._isLocal = a.ContainsKey("islocal") && Convert.ToBoolean(a["islocal"]);
		tween._space = a.ContainsKey("space") ? (Space)a["space"] : Space.Self;
		_tweens.Add(tween);
	}

	void OnDestroy()
	{
		_tweens.Remove(this);
	}

	void Finish()
	{
		_done = true;
		_tweens.Remove(this);
		Destroy(this);
	}

	void Update()
	{
		if (_done) return;
		if (!_started) {
			if (_delay > 0f) {
				// The delay and all steps always use scaled time; iTween's "ignoretimescale"
				// option has no effect here.
				_delay -= Time.deltaTime;
				if (_delay > 0f) return;
			}
			_started = true;
			Begin();
			// The start callback gets no argument; iTween would pass the "onstartparams" value,
			// which is ignored here.
			Callback("onstart", null);
			if (_done) return;
		}
		_percent += _time > 0f ? Time.deltaTime / _time : 1f;
		if (_percent < 1f) {
			Apply(_reverse ? 1f - _percent : _percent);
			return;
		}
		Apply(_reverse ? 0f : 1f);
		if (_loop == LoopType.none) {
			Finish();
		} else {
			_percent = 0f;
			if (_loop == LoopType.pingPong) _reverse = !_reverse;
		}
		Callback("oncomplete", _args.ContainsKey("oncompleteparams") ? _args["oncompleteparams"] : null);
	}

	// Reads the start and end of the tween when it starts, after any delay.
	void Begin()
	{
		Transform t = transform;
		_applied = Vector3.zero;
		switch (_kind) {
		case Kind.Value:
			object from = _args["from"], to = _args["to"];
			_isVector = from is Vector3;
			if (_isVector) { _from = (Vector3)from; _to = (Vector3)to; }
			else { _from = new Vector3(Convert.ToSingle(from), 0f, 0f); _to = new Vector3(Convert.ToSingle(to), 0f, 0f); }
			break;
		case Kind.Move:
			_from = _isLocal ? t.localPosition : t.position;
			_to = ReadVector(_args, "position", _from, !_isLocal);
			break;
		case Kind.MoveBy:
			_from = Vector3.zero;
			_to = ReadVector(_args, "amount", Vector3.zero, false);
			break;
		case Kind.Scale:
			_from = t.localScale;
			_to = ReadVector(_args, "scale", _from, false);
			break;
		default:
			_from = t.localScale;
			_to = ReadVector(_args, "amount", Vector3.zero, false);
			break;
		}
	}

	// A Vector3 or Transform under key, else the x/y/z keys over the given defaults.
	static Vector3 ReadVector(Dictionary<string, object> a, string key, Vector3 defaults, bool world)
	{
		if (a.ContainsKey(key)) {
			object o = a[key];
			if (o is Transform tr) return key == "scale" ? tr.localScale : (world ? tr.position : tr.localPosition);
			return (Vector3)o;
		}
		Vector3 v = defaults;
		if (a.ContainsKey("x")) v.x = Convert.ToSingle(a["x"]);
		if (a.ContainsKey("y")) v.y = Convert.ToSingle(a["y"]);
		if (a.ContainsKey("z")) v.z = Convert.ToSingle(a["z"]);
		return v;
	}

	void Apply(float p)
	{
		Transform t = transform;
		float e = Ease(_ease, p);
		switch (_kind) {
		case Kind.Value:
			Callback("onupdate", _isVector ? (object)Lerp(_from, _to, e) : _from.x + (_to.x - _from.x) * e);
			return;
		case Kind.Move:
			if (_isLocal) t.localPosition = Lerp(_from, _to, e); else t.position = Lerp(_from, _to, e);
			break;
		case Kind.MoveBy:
			Translate(Lerp(_from, _to, e));
			break;
		case Kind.Scale:
			t.localScale = Lerp(_from, _to, e);
			break;
		case Kind.PunchScale:
			t.localScale = _from + new Vector3(Punch(_to.x, p), Punch(_to.y, p), Punch(_to.z, p));
			break;
		case Kind.PunchPosition:
			Translate(new Vector3(Punch(_to.x, p), Punch(_to.y, p), Punch(_to.z, p)));
			break;
		case Kind.ShakeScale:
			float left = p >= 1f ? 0f : 1f - p;
			t.localScale = _from + new Vector3(Shake(_to.x) * left, Shake(_to.y) * left, Shake(_to.z) * left);
			break;
		}
		// Except for value tweens, the update callback gets null; iTween would pass
		// "onupdateparams", which this stub never reads.
		Callback("onupdate", null);
	}

	// Moves by the change of a relative offset since the last step, in world or local axes.
	void Translate(Vector3 offset)
	{
		Vector3 delta = offset - _applied;
		_applied = offset;
		Transform t = transform;
		t.position = t.position + (_space == Space.World ? delta : t.rotation * delta);
	}

	static Vector3 Lerp(Vector3 a, Vector3 b, float e) { return a + (b - a) * e; }

	static float Shake(float amount) { return UnityEngine.Random.Range(-amount, amount); }

	// A decaying oscillation that starts and ends at 0.
	static float Punch(float amplitude, float p)
	{
		if (p <= 0f || p >= 1f) return 0f;
		const float period = 0.3f;
		return amplitude * Mathf.Pow(2f, -10f * p) * Mathf.Sin(p * 2f * Mathf.PI / period);
	}

	void Callback(string key, object arg)
	{
		if (!_args.ContainsKey(key)) return;
		object callback = _args[key];
		if (callback is Action<object> action) { action(arg); return; }
		if (callback is string method) {
			GameObject target = _args.ContainsKey(key + "target") ? _args[key + "target"] as GameObject : gameObject;
			if (target != null) target.SendMessage(method, arg, SendMessageOptions.DontRequireReceiver);
		}
	}

	#region Easing
	// Each "in" curve maps 0..1 onto 0..1; the out and in-out forms are built from it.
	static float In(EaseType ease, float t)
	{
		switch (ease) {
		case EaseType.easeInQuad: return t * t;
		case EaseType.easeInCubic: return t * t * t;
		case EaseType.easeInQuart: return t * t * t * t;
		case EaseType.easeInQuint: return t * t * t * t * t;
		case EaseType.easeInSine: return 1f - Mathf.Cos(t * Mathf.PI / 2f);
		case EaseType.easeInExpo: return t <= 0f ? 0f : Mathf.Pow(2f, 10f * (t - 1f));
		case EaseType.easeInCirc: return 1f - Mathf.Sqrt(1f - t * t);
		case EaseType.easeInBounce: return 1f - BounceOut(1f - t);
		case EaseType.easeInBack: return t * t * (2.70158f * t - 1.70158f);
		case EaseType.easeInElastic:
			if (t <= 0f || t >= 1f) return t;
			return -Mathf.Pow(2f, 10f * (t - 1f)) * Mathf.Sin((t - 1.075f) * 2f * Mathf.PI / 0.3f);
		default: return t;
		}
	}

	static float BounceOut(float t)
	{
		if (t < 1f / 2.75f) return 7.5625f * t * t;
		if (t < 2f / 2.75f) { t -= 1.5f / 2.75f; return 7.5625f * t * t + 0.75f; }
		if (t < 2.5f / 2.75f) { t -= 2.25f / 2.75f; return 7.5625f * t * t + 0.9375f; }
		t -= 2.625f / 2.75f;
		return 7.5625f * t * t + 0.984375f;
	}

	static float Ease(EaseType ease, float t)
	{
		switch (ease) {
		case EaseType.linear: return t;
		case EaseType.spring:
			t = Mathf.Clamp01(t);
			return (Mathf.Sin(t * Mathf.PI * (0.2f + 2.5f * t * t * t)) * Mathf.Pow(1f - t, 2.2f) + t) * (1f + 1.2f * (1f - t));
		case EaseType.bounce: return BounceOut(t);
		case EaseType.elastic: ease = EaseType.easeOutElastic; break;
		case EaseType.punch: return Punch(1f, t);
		}
		string name = ease.ToString();
		bool inOut = name.StartsWith("easeInOut"), outOnly = name.StartsWith("easeOut");
		EaseType inCurve = (EaseType)Enum.Parse(typeof(EaseType), "easeIn" + name.Substring(inOut ? 9 : outOnly ? 7 : 6));
		if (inOut) return t < 0.5f ? In(inCurve, 2f * t) / 2f : 1f - In(inCurve, 2f - 2f * t) / 2f;
		if (outOnly) return 1f - In(inCurve, 1f - t);
		return In(inCurve, t);
	}
	#endregion
}
