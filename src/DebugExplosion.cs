using System.Collections;
using UnityEngine;

/// <summary>
/// Shows the reach of an explosion: the object grows to the explosion's diameter over expandTime, then
/// is destroyed after destructionDelay.
/// </summary>
public class DebugExplosion : MonoBehaviour {
	public void StartExplosion(float radius, float expandTime, float startDelay, float destructionDelay) {
		StartCoroutine(ExplosionCoroutine(radius, expandTime, startDelay, destructionDelay));
	}

	private IEnumerator ExplosionCoroutine(float radius, float expandTime, float startDelay, float destructionDelay) {
		Transform explosionTransform = transform;
		explosionTransform.localScale = Vector3.zero;
		if (startDelay > 0f) {
			yield return new WaitForSeconds(startDelay);
		}

		float diameter = radius * 2f;
		float elapsed = 0f;
		while (elapsed < expandTime) {
			float size = diameter * elapsed / expandTime;
			explosionTransform.localScale = new Vector3(size, size, 1f);
			elapsed += Time.deltaTime;
			yield return null;
		}
		explosionTransform.localScale = new Vector3(diameter, diameter, 1f);

		yield return new WaitForSeconds(destructionDelay);
		Destroy(gameObject);
	}
}
