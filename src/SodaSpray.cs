using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// The soda splash of the growing ball when it lands in the bucket: it sprays for sprayDuration, then
/// calls onCompleteCallback and removes itself.
/// </summary>
public class SodaSpray : MonoBehaviour {
	public float sprayDuration = 1.5f;
	public Action onCompleteCallback;

	void Start() {
		StartCoroutine(SprayCoroutine());
	}

	private IEnumerator SprayCoroutine() {
		yield return new WaitForSeconds(sprayDuration);
		if (onCompleteCallback != null) {
			onCompleteCallback();
		}
		Destroy(gameObject);
	}
}
