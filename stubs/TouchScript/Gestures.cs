// Stand-in for the TouchScript input library: gestures hold their state and pointers and raise StateChanged; there is no touch screen, so the host raises them with Gesture.RaiseForHost.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace TouchScript
{
	public class TouchManager : MonoBehaviour
	{
	}
}

namespace TouchScript.Pointers
{
	public class Pointer
	{
		public Vector2 Position { get; set; }
		public Vector2 PreviousPosition { get; set; }
	}
}

namespace TouchScript.Gestures
{
	using TouchScript.Pointers;

	public class GestureStateChangeEventArgs : EventArgs
	{
		public Gesture.GestureState State { get; private set; }
		public Gesture.GestureState PreviousState { get; private set; }

		public GestureStateChangeEventArgs(Gesture.GestureState state, Gesture.GestureState previousState)
		{
			State = state;
			PreviousState = previousState;
		}
	}

	public class Gesture : MonoBehaviour
	{
		public enum GestureState { Idle, Possible, Began, Changed, Ended, Cancelled, Failed, Recognized = Ended }

		public event EventHandler<GestureStateChangeEventArgs> StateChanged;

		readonly List<Pointer> _activePointers = new List<Pointer>();

		public GestureState State { get; private set; }
		public IList<Pointer> ActivePointers { get { return _activePointers; } }
		public Vector2 ScreenPosition { get; private set; }
		public Vector2 PreviousScreenPosition { get; private set; }

		// The host's touch: moves the gesture to the given state with one pointer at screenPosition
		// (previousPosition defaults to it) and raises StateChanged. A disabled or inactive gesture
		// ignores it, as it would ignore a real touch.
		public bool RaiseForHost(GestureState state, Vector2 screenPosition, Vector2? previousPosition = null)
		{
			if (!enabled || !gameObject.activeInHierarchy) return false;
			PreviousScreenPosition = previousPosition ?? screenPosition;
			ScreenPosition = screenPosition;
			_activePointers.Clear();
			_activePointers.Add(new Pointer { Position = screenPosition, PreviousPosition = PreviousScreenPosition });
			OnRaised();
			GestureState previous = State;
			State = state;
			if (StateChanged != null) StateChanged(this, new GestureStateChangeEventArgs(state, previous));
			return true;
		}

		protected virtual void OnRaised() { }
	}

	public class TapGesture : Gesture { }

	public class PressGesture : Gesture { }

	public class ReleaseGesture : Gesture { }
}

namespace TouchScript.Gestures.TransformGestures
{
	public class TransformGesture : Gesture
	{
		// Movement since the previous position, in world units on the main camera's plane.
		public Vector3 DeltaPosition { get; private set; }

		protected override void OnRaised()
		{
			Camera cam = Camera.main;
			Vector3 now = ScreenPosition, before = PreviousScreenPosition;
			DeltaPosition = cam != null ? cam.ScreenToWorldPoint(now) - cam.ScreenToWorldPoint(before) : now - before;
		}
	}
}
