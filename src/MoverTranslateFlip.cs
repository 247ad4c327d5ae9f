/*
 * Translates the object back and forth with cosine easing and mirrors it horizontally whenever the
 * direction of travel reverses. Each flip pushes the sign of the scale down the hierarchy instead
 * of leaving a negative scale on it. Nodes are reset to unit scale and their children's positions
 * and rotations are mirrored. This recurses through intermediate nodes until it reaches pegs or
 * leaves.
 */
using UnityEngine;

public class MoverTranslateFlip : Mover
{
	public Vector2 delta = new Vector2(1f, 1f);

	private Vector3 _startPosition;

	private Vector3 _targetPosition;

	private float _accumulatedTime;

	private float _previousInterpolationTime;

	private bool _flipped;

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
		// The eased value rises in the first half cycle and falls in the second. A fall while
		// unflipped, or a rise while flipped, therefore marks a turn.
		if (_flipped && num > _previousInterpolationTime)
		{
			doFlip();
		}
		else if (!_flipped && num < _previousInterpolationTime)
		{
			doFlip();
		}
		_previousInterpolationTime = num;
		Vector3 position = Vector3.Lerp(_startPosition, _targetPosition, num);
		base.transform.position = position;
		_isDirty = true;
	}

	private void doFlip()
	{
		_flipped = !_flipped;
		Vector3 localScale = base.transform.localScale;
		localScale.x *= -1f;
		base.transform.localScale = localScale;
		pushScaleToLeafNodesRecursive(base.gameObject);
	}

	private void pushScaleToLeafNodesRecursive(GameObject parent)
	{
		Transform transform = parent.transform;
		Vector3 localScale = transform.localScale;
		bool flag = false;
		if (localScale.x < 0f)
		{
			flag = true;
			localScale.x = 0f - localScale.x;
		}
		bool flag2 = false;
		if (localScale.y < 0f)
		{
			flag2 = true;
			localScale.y = 0f - localScale.y;
		}
		float num = (!flag) ? 1 : (-1);
		float num2 = (!flag2) ? 1 : (-1);
		// The node's scale is set to one, and its sign survives only in the mirrored child
		// transforms below it.
		transform.localScale = Vector3.one;
		for (int i = 0; i < transform.childCount; i++)
		{
			Transform child = transform.GetChild(i);
			GameObject gameObject = child.gameObject;
			Vector3 localPosition = child.localPosition;
			Quaternion localRotation = child.localRotation;
			if (flag)
			{
				localPosition.x = 0f - localPosition.x;
				Vector3 eulerAngles = localRotation.eulerAngles;
				eulerAngles.z = 0f - eulerAngles.z;
				localRotation.eulerAngles = eulerAngles;
			}
			if (flag2)
			{
				localPosition.y = 0f - localPosition.y;
				Vector3 eulerAngles2 = localRotation.eulerAngles;
				// A y mirror turns a z angle of 30 into 150.
				eulerAngles2.z = 180f - eulerAngles2.z;
				localRotation.eulerAngles = eulerAngles2;
			}
			child.localPosition = localPosition;
			bool flag3 = gameObject.GetComponent<Peg>() != null;
			// Pegs and childless nodes keep their scale and take only the mirrored position and
			// rotation. Other nodes absorb the sign into their scale and are processed in turn.
			if (!flag3 && child.childCount > 0)
			{
				float x = (!flag) ? child.localScale.x : (0f - child.localScale.x);
				float y = (!flag2) ? child.localScale.y : (0f - child.localScale.y);
				float z = child.localScale.z;
				child.localScale = new Vector3(x, y, z);
				pushScaleToLeafNodesRecursive(gameObject);
			}
			child.localRotation = localRotation;
		}
	}
}
