/*
 * Drives scripted board motion. Subclasses supply Init and ApplyMover, which moves the transform
 * and sets _isDirty. Each fixed step advances them by scaled time, then marks every living child
 * physics component dirty if the transform changed. The child list is rebuilt whenever a state
 * snapshot is restored.
 */
using System.Collections.Generic;
using UnityEngine;

public class Mover : MonoBehaviour
{
	public float time = 1f;

	public float phase;

	protected List<PegglePhysicsComponent> _childPhysics;

	protected List<PegglePhysicsComponent> _removedChildPhysics = new List<PegglePhysicsComponent>();

	protected bool _isDirty;

	protected bool _initialized;

	protected float _timeReciprocal;

	private void Start()
	{
		// Keeps the phase offset within one cycle, so 1.25 becomes 0.25, while a negative phase
		// stays negative.
		phase %= 1f;
		_timeReciprocal = 1f / time;
		FindChildPhysics();
		Managers.serializationManager.OnStateSnapshotRestored += FindChildPhysics;
	}

	private void OnDestroy()
	{
		Managers.serializationManager.OnStateSnapshotRestored -= FindChildPhysics;
	}

	private void FindChildPhysics()
	{
		PegglePhysicsComponent[] componentsInChildren = GetComponentsInChildren<PegglePhysicsComponent>();
		_childPhysics = new List<PegglePhysicsComponent>(componentsInChildren);
		foreach (PegglePhysicsComponent childPhysic in _childPhysics)
		{
			childPhysic.SetMoving(true);
		}
	}

	public void AddChildPhysics(PegglePhysicsComponent child)
	{
		_childPhysics.Add(child);
		child.SetMoving(true);
	}

	private void FixedUpdate()
	{
		if (!_initialized)
		{
			Init();
			_initialized = true;
			// Advances once by the phase offset before the first regular step, so phase 0.25 with
			// time 4 starts the motion one second in.
			ApplyMover(phase * time);
		}
		float dt = Time.deltaTime * (float)Managers.physLibManager.timeStepModifier;
		ApplyMover(dt);
		int count = _childPhysics.Count;
		for (int i = 0; i < count; i++)
		{
			PegglePhysicsComponent item = _childPhysics[i];
			if (item == null)
			{
				// Destroyed children compare equal to null. They are removed after the loop so the
				// list is not changed while it is being walked.
				_removedChildPhysics.Add(item);
			}
			else if (_isDirty)
			{
				item.MarkDirty();
			}
		}
		int count2 = _removedChildPhysics.Count;
		for (int j = 0; j < count2; j++)
		{
			_childPhysics.Remove(_removedChildPhysics[j]);
		}
		_removedChildPhysics.Clear();
		_isDirty = false;
	}

	protected virtual void Init()
	{
	}

	protected virtual void ApplyMover(float dt)
	{
	}
}
