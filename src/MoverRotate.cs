/*
 * Spins the object clockwise at 360/time degrees per second, so time 4 gives 90 degrees per second
 * and time 0 gives no spin.
 */
using UnityEngine;

public class MoverRotate : Mover
{
	private float _degreesPerSecond;

	protected override void Init()
	{
		if ((double)time != 0.0)
		{
			_degreesPerSecond = 360f / time;
		}
	}

	protected override void ApplyMover(float dt)
	{
		float num = _degreesPerSecond * dt;
		if (num != 0f)
		{
			base.transform.Rotate(0f, 0f, 0f - num);
			_isDirty = true;
		}
	}
}
