/*
 * Each frame, points this object at wallTarget and stretches its particle systems' lifetime so
 * particles reach the target, recomputing only when either end moves.
 */
using UnityEngine;

/// <summary>
/// Reorients a group of particle systems on movement of the target
/// </summary>
public class OffTheWallEffect : MonoBehaviour
{
	#region Public Serialized Fields

	public GameObject wallTarget;
	public ParticleSystem[] particleSystems;

	#endregion Public Serialized Fields

	#region Private Data

	public Quaternion _initialRotation;
	public Vector3 _wallTargetPosition;
	public Vector3 _lastPosition;

	#endregion Private Data

	#region Unity Lifecycle

	private void Start()
	{
		_wallTargetPosition = wallTarget.transform.position;
		_lastPosition = transform.position;
		_initialRotation = transform.rotation;
	}

	private void Update()
	{
		Vector3 position = transform.position;
		Vector3 targetPosition = wallTarget.transform.position;
		// Start seeds both cached positions, so nothing is recomputed until one of them changes.
		if (_lastPosition != position || _wallTargetPosition != targetPosition)
		{
			_wallTargetPosition = targetPosition;
			_lastPosition = position;

			Vector3 targetVector = targetPosition - position;
			float maxDistance = targetVector.magnitude;
			Vector3 directionVector = targetVector / maxDistance;

			float angle = MeshUtil.GetAngle(Vector3.up, directionVector) * Mathf.Rad2Deg;

			// The angle from up to the target is applied as a turn around Z on top of the rotation
			// captured in Start.
			transform.rotation = Quaternion.AngleAxis(angle, Vector3.forward) * _initialRotation;

			for (int i = 0, count = particleSystems.Length; i < count; ++i)
			{
				ParticleSystem particleSystem = particleSystems[i];
				// Lifetime is distance over start speed, so 6 units at speed 3 gives 2 seconds.
				particleSystem.startLifetime = maxDistance / particleSystem.startSpeed;
			}
		}
	}

	#endregion Unity Lifecycle
}
