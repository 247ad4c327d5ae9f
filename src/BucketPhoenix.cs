using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The rocket the draggable bucket fires when a ball lands in it: it flies from the bucket straight up
/// to the ceiling, lighting every peg within hitRadius of its path, then reports the end of its flight.
/// </summary>
public class BucketPhoenix : MonoBehaviour {
	public event Action OnPhoenixMoveComplete;

	public float speed = 12f;
	public float hitRadius = 0.75f;

	private bool _moving;
	private HashSet<Peg> _hitPegs = new HashSet<Peg>();

	public void Activate(Vector3 startPosition) {
		transform.position = startPosition;
		_hitPegs.Clear();
		_moving = true;
	}

	void Update() {
		if (!_moving) {
			return;
		}

		Vector3 position = transform.position;
		position.y += speed * Time.deltaTime;
		transform.position = position;

		List<Peg> pegs = Managers.pegManager.FindPegsInRadius(position, hitRadius);
		List<Peg> newPegs = new List<Peg>();
		for (int i = 0; i < pegs.Count; i++) {
			if (_hitPegs.Add(pegs[i])) {
				newPegs.Add(pegs[i]);
			}
		}
		if (newPegs.Count > 0) {
			Managers.effectManager.ExplodePegs(newPegs);
		}

		if (position.y >= Managers.objectRegistry.ceiling.transform.position.y) {
			_moving = false;
			if (OnPhoenixMoveComplete != null) {
				OnPhoenixMoveComplete();
			}
			Destroy(gameObject);
		}
	}
}
