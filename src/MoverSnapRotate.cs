/*
 * Rotates the object in discrete jumps of degreeStep so that a full turn takes time seconds,
 * playing a sound and marking children dirty on each jump.
 */
using UnityEngine;

public class MoverSnapRotate : Mover
{
	[Range(-360f, 360f)]
	public float degreeStep = 45f;

	private Transform _transform;

	private float _secondsPerAngle;

	private float _rotation;

	private float _elapsedTime;

	protected override void Init()
	{
		_transform = base.transform;
		time = Mathf.Abs(time);
		phase = Mathf.Abs(phase);
		if (degreeStep != 0f)
		{
			float num = Mathf.Abs(360f / degreeStep);
			// Time 8 with a 45 degree step makes 8 steps per turn, one per second. A zero step
			// leaves the interval at 0, so the object never turns.
			_secondsPerAngle = time / num;
		}
	}

	protected override void ApplyMover(float dt)
	{
		_elapsedTime += dt;
		float num = _rotation;
		while (_secondsPerAngle > 0f && _elapsedTime > _secondsPerAngle)
		{
			num += degreeStep;
			_elapsedTime -= _secondsPerAngle;
		}
		if (_rotation != num)
		{
			if (num > 180f)
			{
				num -= 360f;
			}
			else if (num < -180f)
			{
				num += 360f;
			}
			_rotation = num;
			_transform.localRotation = Quaternion.Euler(0f, 0f, 0f - _rotation);
			Managers.soundManager.MoverSnapRotate(base.gameObject);
			_isDirty = true;
		}
	}
}
