/*
 * At start, turns on either the stage effects or the celebration effects, depending on whether the
 * last level is complete. Outside celebration mode, it also moves itself vertically to follow the
 * last unlocked map node.
 */
using UnityEngine;

public class FinalStageFX : MonoBehaviour
{
		public GameObject[] stageFX;
		public GameObject[] celebrationFX;

		private Transform _transform;
		private Transform _parentTransform;

		public float offsetY;		// Positive values are "up", the +y direction
		public float minimumY;

		public bool _celebrationMode;

		private void Start ()
		{
				_transform = transform;
				_parentTransform = _transform.parent;
				_celebrationMode = SharedManagers.levelManager.HasCompletedLastLevel ();	// Use celebration visual FX

				// Enable/disable FX as necessary
				int i;
				int max = stageFX.Length;
				for (i=0; i<max; i++) {
						stageFX [i].SetActive (!_celebrationMode);
				}

				max = celebrationFX.Length;
				for (i=0; i<max; i++) {
						celebrationFX [i].SetActive (_celebrationMode);
				}

				if (!_celebrationMode) {
						MetaMapNode lastUnlockedNode = MetaMapManager.instance.GetLastUnlockedNode ();

						if (lastUnlockedNode != null) {
								// Position halfway toward the target
								Vector3 nodePosition = lastUnlockedNode.transform.localPosition;
								Vector3 parentPosition = _parentTransform.localPosition;
								Vector3 finalPosition = _transform.localPosition;
								// The result is measured in the parent's local space and floored
								// at minimumY. For example, node y 40, parent y 10, minimumY 20
								// and offsetY 2 give max(20, 30) + 2 = 32, while node y 25 gives
								// max(20, 15) + 2 = 22.
								finalPosition.y = Mathf.Max (minimumY, nodePosition.y - parentPosition.y) + offsetY; 
								_transform.localPosition = finalPosition;
						}
				}
		}
}
