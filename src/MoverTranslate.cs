/*
 * Moves the object between its start and start plus delta times board scale, with cosine easing.
 * It reaches the far end at half of each cycle of time seconds and returns by the cycle's end.
 */
using UnityEngine;

public class MoverTranslate : Mover
{
	public Vector2 delta = new Vector2(1f, 1f);

	private Vector3 _startPosition;

	private Vector3 _targetPosition;

	private float _accumulatedTime;

	protected override void Init()
	{
		_startPosition = base.transform.position;
		_targetPosition = _startPosition + (Vector3)delta * Managers.boardManager.boardScale;
	}

	protected override void ApplyMover(float dt)
	{
		_accumulatedTime += dt;
		float f = _accumulatedTime % time * _timeReciprocal;
		float num = 1f - Mathf.PingPong((float)System.Math.Cos(f * 3.1415927f * 2f) * 0.5f + 0.5f, 1f);
		Vector3 position = Vector3.Lerp(_startPosition, _targetPosition, num);
		base.transform.position = position;
		_isDirty = true;
	}
}
