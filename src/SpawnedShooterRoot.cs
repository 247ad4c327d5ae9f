using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The spots where the spawn-shooters power places its extra shooters: one shooter is created at each
/// child of this object and kept until the power ends.
/// </summary>
public class SpawnedShooterRoot : MonoBehaviour {
	private List<GameObject> _shooters = new List<GameObject>();

	public void CreateShooters(GameObject shooterPrefab) {
		if (_shooters.Count > 0) {
			return;
		}

		Transform root = transform;
		for (int i = 0; i < root.childCount; i++) {
			Transform spot = root.GetChild(i);
			GameObject shooter = (GameObject)Instantiate(shooterPrefab);
			Transform shooterTransform = shooter.transform;
			shooterTransform.parent = Managers.objectRegistry.levelObjectsTransform;
			shooterTransform.position = spot.position;
			shooterTransform.rotation = spot.rotation;
			_shooters.Add(shooter);
		}
	}

	public void DestroyShooters() {
		for (int i = 0; i < _shooters.Count; i++) {
			if (Managers.objectRegistry.secondaryShooter != null && Managers.objectRegistry.secondaryShooter.gameObject == _shooters[i]) {
				Managers.objectRegistry.secondaryShooter = null;
			}
			Destroy(_shooters[i]);
		}
		_shooters.Clear();
	}
}
