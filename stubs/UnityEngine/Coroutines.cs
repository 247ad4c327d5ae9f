// Stands in for the engine's coroutine types: Coroutine, the yield instructions and AsyncOperation.
using System;
using System.Collections;

namespace UnityEngine {
	public class YieldInstruction { }

	public sealed class WaitForSeconds : YieldInstruction {
		internal float _seconds;
		public WaitForSeconds(float seconds) { _seconds = seconds; }
	}

	public abstract class CustomYieldInstruction : IEnumerator {
		public abstract bool keepWaiting { get; }
		public object Current => null;
		public bool MoveNext() => keepWaiting;
		public void Reset() { }
	}

	public class AsyncOperation : YieldInstruction {
		internal bool _done;
		/// <summary>
		/// Only isDone exists here; Unity's AsyncOperation also has progress, priority,
		/// allowSceneActivation and a completed event.
		/// </summary>
		public bool isDone => _done;
	}

	public sealed class Coroutine : YieldInstruction {
		internal enum Wait { Frame, Seconds, Child, Until }
		internal readonly MonoBehaviour _owner;
		internal readonly IEnumerator _routine;
		internal readonly string _name;
		internal bool _done;
		internal Wait _wait;
		internal int _yieldFrame;
		internal double _resumeAt;
		internal Coroutine _child;
		internal Func<bool> _until;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine, string name) { _owner = owner; _routine = routine; _name = name; }

		// Runs the routine to its next yield and records what it waits for.
		internal void Advance() {
			if (_done) return;
			bool more;
			try { more = _routine.MoveNext(); } catch (Exception e) { Debug.LogException(e); more = false; }
			if (_done) return;
			if (!more) { Finish(); return; }
			object y = _routine.Current;
			_yieldFrame = Time.frameCount;
			_until = null; _child = null;
			if (y is IEnumerator nested && !(y is CustomYieldInstruction) && _owner) y = _owner.StartCoroutine(nested);
			switch (y) {
				case WaitForSeconds w: _wait = Wait.Seconds; _resumeAt = Time._time + w._seconds; break;
				case Coroutine c: _wait = Wait.Child; _child = c; if (c._done) _wait = Wait.Frame; break;
				case AsyncOperation op: _wait = Wait.Until; _until = () => op.isDone; break;
				case CustomYieldInstruction cy: _wait = Wait.Until; _until = () => !cy.keepWaiting; break;
				default: _wait = Wait.Frame; break;
			}
		}

		void Finish() {
			_done = true;
			foreach (Coroutine c in EngineDriver._coroutines.ToArray())
				if (!c._done && c._wait == Wait.Child && c._child == this) c.Advance();
		}

		// Never in the frame of the yield; then at once, after the seconds (scaled time), or once the operation is done.
		internal bool Ready() {
			if (_done || _wait == Wait.Child || Time.frameCount <= _yieldFrame) return false;
			return _wait == Wait.Frame || (_wait == Wait.Seconds ? Time._time >= _resumeAt - 1e-6 : _until());
		}
	}
}
