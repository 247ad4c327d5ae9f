using UnityEngine;

/// <summary>
/// Keeps this object over another one (x and y; its own depth stays).
/// </summary>
public class GameObjectFollower : MonoBehaviour {
	public GameObject objectToFollow;
	public Vector2 offset;

	protected virtual void FixedUpdate() {
		if (objectToFollow != null) {
			Vector3 target = objectToFollow.transform.position;
			transform.position = new Vector3(target.x + offset.x, target.y + offset.y, transform.position.z);
		}
	}
}
