using TouchScript.Gestures;
using TouchScript.Gestures.TransformGestures;
using UnityEngine;

/// <summary>
/// A touch target that is live during a shot and hands its tap, pan and release gestures to the master
/// power that activated it (tap to explode, the draggable bucket).
/// </summary>
public class MasterPowerInShotTouchTargetController : MonoBehaviour {
	private MasterPower _masterPower;

	void Awake() {
		TapGesture tapGesture = GetComponent<TapGesture>();
		if (tapGesture != null) {
			tapGesture.StateChanged += OnTapStateChanged;
		}
		TransformGesture panGesture = GetComponent<TransformGesture>();
		if (panGesture != null) {
			panGesture.StateChanged += OnPanStateChanged;
		}
		ReleaseGesture releaseGesture = GetComponent<ReleaseGesture>();
		if (releaseGesture != null) {
			releaseGesture.StateChanged += OnReleaseStateChanged;
		}
	}

	public void Activate(MasterPower masterPower) {
		_masterPower = masterPower;
	}

	public void Deactivate() {
		_masterPower = null;
	}

	private void OnTapStateChanged(object sender, GestureStateChangeEventArgs args) {
		if (_masterPower != null && args.State == Gesture.GestureState.Ended) {
			_masterPower.OnTapGesture((TapGesture)sender);
		}
	}

	private void OnPanStateChanged(object sender, GestureStateChangeEventArgs args) {
		if (_masterPower != null && (args.State == Gesture.GestureState.Began || args.State == Gesture.GestureState.Changed)) {
			_masterPower.OnPanGesture((TransformGesture)sender);
		}
	}

	private void OnReleaseStateChanged(object sender, GestureStateChangeEventArgs args) {
		if (_masterPower != null && args.State == Gesture.GestureState.Ended) {
			_masterPower.OnReleaseGesture((ReleaseGesture)sender);
		}
	}
}
