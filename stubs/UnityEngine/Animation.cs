// Stands in for the engine's legacy Animation: clips with lengths and play state on the engine's clock; nothing moves.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine {
	public enum WrapMode { Default = 0, Once = 1, Loop = 2, PingPong = 4, ClampForever = 8 }

	public class AnimationClip : Object {
		public float length;
		public WrapMode wrapMode;
	}

	public class AnimationState {
		public AnimationClip clip;
		public string name;
		public float length => clip != null ? clip.length : 0f;
		public float speed = 1f;
		public WrapMode wrapMode;
	}

	public class Animation : Behaviour, IEnumerable {
		public AnimationClip clip;
		public bool playAutomatically = true;
		public WrapMode wrapMode;
		public List<AnimationClip> clips = new List<AnimationClip>();
		[System.NonSerialized] readonly Dictionary<string, AnimationState> _states = new Dictionary<string, AnimationState>();
		[System.NonSerialized] readonly Dictionary<string, double> _startedAt = new Dictionary<string, double>();

		AnimationState State(string name) {
			if (name == null) return null;
			if (!_states.TryGetValue(name, out AnimationState s)) {
				AnimationClip c = clips.Find(x => x != null && x.name == name) ?? (clip != null && clip.name == name ? clip : null);
				if (c == null) return null;
				_states[name] = s = new AnimationState { clip = c, name = name, wrapMode = c.wrapMode };
			}
			return s;
		}
		public AnimationState this[string name] => State(name);

		internal override void Enabled() { if (playAutomatically && clip != null) Play(); }
		public bool Play() => Play(clip != null ? clip.name : null);
		public bool Play(string animation) {
			AnimationState s = State(animation);
			if (s == null) return false;
			// Playing only records the clock time and samples no pose, so nothing is animated,
			// unlike Unity, which moves the object by the clip.
			_startedAt.Clear(); _startedAt[animation] = Time._time;
			return true;
		}
		public void Stop() => _startedAt.Clear();
		public void Stop(string name) => _startedAt.Remove(name);

		// A clip plays for its length (scaled time, by its speed); a looping one plays until stopped.
		public bool IsPlaying(string name) {
			AnimationState s = State(name);
			if (s == null || !_startedAt.TryGetValue(name, out double t0)) return false;
			WrapMode w = s.wrapMode != WrapMode.Default ? s.wrapMode : wrapMode;
			return w == WrapMode.Loop || w == WrapMode.PingPong || w == WrapMode.ClampForever || (Time._time - t0) * s.speed < s.length;
		}
		public bool isPlaying { get { foreach (string n in _startedAt.Keys) if (IsPlaying(n)) return true; return false; } }
		public IEnumerator GetEnumerator() { foreach (AnimationClip c in clips) if (c != null) yield return State(c.name); }
	}
}
