/*
 * Swings the object back and forth through degreeRange degrees once per cycle of time seconds. It
 * eases with a cosine and rotates clockwise by the change in angle at each step.
 */
using UnityEngine;

public class MoverConstrainedRotate : Mover
{
	public float degreeRange = 180f;

	private float _degreesPerSecond;

	private float _accumulatedTime;

	private float _currentRotation;

	protected override void Init()
	{
		if ((double)time != 0.0)
		{
			_degreesPerSecond = 360f / time;
		}
		_currentRotation = 0f;
	}

	protected override void ApplyMover(float dt)
	{
		_accumulatedTime += dt;
		float f = _accumulatedTime % time * _timeReciprocal;
		// Gives (1 - cos 2πf) / 2, which is 0 at the start of the cycle and 1 at half cycle. With
		// degreeRange 180, f 0.25 gives 90 degrees.
		float value = 1f - Mathf.PingPong((float)System.Math.Cos(f * 3.1415927f * 2f) * 0.5f + 0.5f, 1f);
		float num = Mathf.Lerp(0f, degreeRange, value);
		float num2 = num - _currentRotation;
		_currentRotation = num;
		if (num2 != 0f)
		{
			base.transform.Rotate(0f, 0f, 0f - num2);
			_isDirty = true;
		}
	}
}
