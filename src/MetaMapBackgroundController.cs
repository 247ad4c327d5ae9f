using System.Collections.Generic;
using TouchScript.Gestures;
using TouchScript.Gestures.TransformGestures;
using UnityEngine;

public class MetaMapBackgroundController : MonoBehaviour
{
		private const float DoubleTapTime = 1.0f / 3.0f; // Time within which the second mouse up must occur, in seconds
		private const float MinDeltaY = 0.025f; // Minimum momentum in delta Y to support, to better avoid "drifting"

		public GameObject mapRoot;

		public float initialScale = 1.0f;
		public float motionDecay = 0.7f;	// 0.0 means instantaneous, 1.0 means infinite (no velocity damping whatsoever)
		public float overscrollIndicatorScale = 3.0f;

		private BoxCollider _boxCollider;
		private float _scaleFactor = 1.0f;
		private float _minScaleFactor = 1.0f;

		private Vector3 _size = Vector3.zero;
		private Vector3 _scaledSize = Vector3.zero;
		private Rect _constraint = new Rect ();

		private Vector3 _cameraSize = Vector3.zero;

		private bool _hasMomentum = false;
		private float _lastTapTime = -1.0f;
		private Vector3 _lastPressPosition = Vector3.zero;

		private float _lastDeltaY; // Last delta Y for each pan event handled (len pan gesture finished) to maintain visual continuity of the pan gesture

		private List<Vector3> _boundsList = new List<Vector3>();
		
		private float _unclampedY;

		private void Start ()
		{
				// Immediately append the default metamap's bounds (there is only one during this time)
				_boxCollider = GetComponent<BoxCollider> ();
				_size = _boxCollider.size;
				_boundsList.Add (_size);
		
				Camera.main.orthographicSize = CameraFXManager.CurrentCameraOrthographicSize;
				_cameraSize = new Vector3 (Camera.main.orthographicSize * 2.0f * Camera.main.aspect,
						Camera.main.orthographicSize * 2.0f, 0.0f);
				_minScaleFactor = _cameraSize.x / _size.x; // The scale at which the full width of the background fits within the full screen width

				SetScaleFactor (initialScale, Vector3.zero);
				mapRoot.transform.localPosition = Vector3.zero;
				var panGesture = GetComponent<TransformGesture> (); // pan-only gets a bit confused when gestures actually overlap.
				panGesture.StateChanged += OnPanStateChanged;
		}

		private void Update ()
		{
				if (_hasMomentum) {
						float newDeltaY = _lastDeltaY * motionDecay;
						if (Mathf.Abs (newDeltaY) < MinDeltaY) {
								// We've achieved nearly-zero motion, stop now
								_lastDeltaY = 0.0f;
								_hasMomentum = false;
						} else {
								// Still further, constraint when needed
								Vector3 newPosition = mapRoot.transform.localPosition;
								SetMapRootY (newPosition.y + newDeltaY);
								_lastDeltaY = newDeltaY;
						}
				}
		}

		private void SetScaleFactor (float scaleFactor, Vector3 center)
		{
				// Because transformations occur from the origin, we need to perform some extra math if we
				// want to something to stay in place régardless of the change in scale
				Vector3 delta = center - mapRoot.transform.position;
				delta = new Vector3 (delta.x, delta.y, 0.0f);
				Vector3 offsetMovement = (1.0f - scaleFactor / _scaleFactor) * delta;

				_scaleFactor = Mathf.Clamp (scaleFactor, _minScaleFactor, 1.0f);
				_scaledSize = _size * _scaleFactor;

				Vector3 excessSize = (_scaledSize - _cameraSize) * 0.5f;
				float tapRootOffset = _boxCollider.center.y * _scaleFactor;

				_constraint.xMin = -excessSize.x;
				_constraint.xMax = excessSize.x;
				_constraint.yMax = (_boundsList [0].y * _scaleFactor - _cameraSize.y) * 0.5f - tapRootOffset;
				_constraint.yMin = _constraint.yMax - excessSize.y * 2.0f;

				Debug.DrawLine (mapRoot.transform.position, mapRoot.transform.position + offsetMovement, Color.blue, 10.0f);

				// Set scale values
				mapRoot.transform.localScale = new Vector3 (_scaleFactor, _scaleFactor, 1.0f);

				// Perform recalculations for the new scale
				Vector3 newPosition = mapRoot.transform.position + offsetMovement;
		
				SetMapRootY (newPosition.y);

		}

		private float SetMapRootY (float newY) // Returned value represents the *CLAMPED* Y
		{
				Vector3 adjustedPosition = mapRoot.transform.position;
				adjustedPosition.y = Mathf.Clamp (newY, _constraint.yMin, _constraint.yMax);
				mapRoot.transform.position = adjustedPosition;
				return adjustedPosition.y;
		}

		public void OnPanStateChanged (object sender, GestureStateChangeEventArgs e)
		{
				TransformGesture panGesture = (TransformGesture)sender;
				if (e.State == Gesture.GestureState.Changed && panGesture.ActivePointers.Count >= 1) {
						// If there's pointers still down, we're still panning. Adjust accordingly.
						ApplyPan (panGesture);

						_hasMomentum = false;
				} else if (e.State == Gesture.GestureState.Ended) {
						// We stopped panning, apply motion momentum
						_hasMomentum = true;
						_unclampedY = mapRoot.transform.localPosition.y;

						// Remove any overscrolling indicator we might have had.
						MetaMapManager.instance.uiController.SetOverscrollIndicatorAlpha (0.0f, 0.0f);
				}
		}

		private void ApplyPan (TransformGesture panGesture) // calls from OnPanStatehanged event callback
		{
				TouchScript.Pointers.Pointer platformIndependentPointer = panGesture.ActivePointers [0];

				Vector3 currentPressPosition = Camera.main.ScreenToWorldPoint (platformIndependentPointer.Position);
				Vector3 previousPressPosition = Camera.main.ScreenToWorldPoint (platformIndependentPointer.PreviousPosition);
				Vector3 rootPosition = mapRoot.transform.localPosition;

				float deltaY = (currentPressPosition.y - previousPressPosition.y);
				_lastDeltaY = deltaY; // Keepsakes.
				float finalY = SetMapRootY (rootPosition.y + deltaY);

				// Handle overscrolling UI indicator
				float unclampedNewY = rootPosition.y + deltaY;
				if (!_hasMomentum) {
						// If we're not in the middle of the impulse application, we should check to see if we should
						// indicate overscrolling.
						if (unclampedNewY >= _constraint.yMax || unclampedNewY <= _constraint.yMin) {
								// Overscrolling!
								_unclampedY += deltaY;

								// The overscroll "delta" should then be the raw unclamped new Y minus the finally applied Y
								float overscrollDelta = (finalY - _unclampedY);

								if (unclampedNewY > _constraint.yMax) {
										float bottomScale = Mathf.Min (1.0f, overscrollDelta * -1.0f / overscrollIndicatorScale);
										MetaMapManager.instance.uiController.SetOverscrollIndicatorAlpha (0.0f, bottomScale);
								} else if (unclampedNewY < _constraint.yMin) {
										float topScale = Mathf.Min (1.0f, overscrollDelta / overscrollIndicatorScale);
										MetaMapManager.instance.uiController.SetOverscrollIndicatorAlpha (topScale, 0.0f);
								} else {
										MetaMapManager.instance.uiController.SetOverscrollIndicatorAlpha (0.0f, 0.0f);
								}
						} else {
								MetaMapManager.instance.uiController.SetOverscrollIndicatorAlpha (0.0f, 0.0f);
								_unclampedY = finalY;
						}
				} else {
						MetaMapManager.instance.uiController.SetOverscrollIndicatorAlpha (0.0f, 0.0f);
						_unclampedY = finalY;
				}
		}

		// Use this instead of the tk2dUIItem event to center on a node
		public void FocusOnNode (MetaMapClickable mapNode)
		{
				Vector3 nodePosition = mapNode.transform.position;
				Vector3 rootPosition = mapRoot.transform.localPosition;
				Vector3 distance = rootPosition - nodePosition;

				_unclampedY = SetMapRootY (distance.y);
		}

		public void ApplyNewMetamapBounds (GameObject metamapObject)
		{
				// MetaMapBackgroundController drags in MetaMapA (since this is a total hack anyways until we fix scaling)
				BoxCollider metamapCollider = metamapObject.GetComponent<BoxCollider> ();
				if (metamapCollider != null) {
						_boundsList.Add (metamapCollider.size); // Append list so we can keep track of metamap consistency when scaling.

						_size = _boundsList [0];
						float totalSize = _boxCollider.size.y;
						for (int i = 1, max = _boundsList.Count; i < max; i++) {
								_size.y += _boundsList [i].y;
						}

						_boxCollider.size = _size;
						Vector3 newCenter = _boxCollider.center;
						newCenter.y += (_size.y - totalSize) * 0.5f;
						_boxCollider.center = newCenter;

						// Context-sensitive scaling
						SetScaleFactor (_scaleFactor, mapRoot.transform.position);
				}
		}
}
