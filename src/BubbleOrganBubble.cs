/*
 * Moves a bubble each frame by its velocity times frame time in local space, and destroys it once
 * the next position would reach 20 units on either axis.
 */
using System;
using UnityEngine;

public class BubbleOrganBubble : MonoBehaviour
{
	private const float MaxDimension = 20f;

	private Vector3 _velocity = Vector3.zero;

	public void Activate(Vector3 velocity)
	{
		_velocity = velocity;
	}

	private void Update()
	{
		Vector3 vector = _velocity * Time.deltaTime;
		Vector3 localPosition = base.transform.localPosition + vector;
		if (Math.Abs(localPosition.x) < 20f && Math.Abs(localPosition.y) < 20f)
		{
			base.transform.localPosition = localPosition;
		}
		else
		{
			UnityEngine.Object.Destroy(base.gameObject);
		}
	}
}
