using UnityEngine;

/// <summary>
/// The sunburst behind the ball of the tap-to-explode power; it follows the ball on the board's plane.
/// </summary>
public class SunburstBG : MonoBehaviour {
	public void UpdatePosition(Vector3 position) {
		Vector3 newPosition = transform.position;
		newPosition.x = position.x;
		newPosition.y = position.y;
		transform.position = newPosition;
	}
}
