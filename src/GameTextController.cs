/*
 * Shows one pooled floating text. Activate resets scale, text and full alpha, then schedules
 * Deactivate after displayTime. Deactivate stops the tweens and returns the object to the pool it
 * was taken from. An activation counter keeps an old timer from ending a later reuse. LateUpdate
 * holds x and y on followTransform, which both calls clear.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// A pooled floating text on the board (score, free ball, last ball...). GameTextManager shows it;
/// it returns itself to its pool when its display time is over or it is deactivated.
/// </summary>
public class GameTextController : MonoBehaviour {
	public Transform followTransform;

	private tk2dTextMesh _textMesh;
	private ObjectPoolManager.PoolType _poolType;
	/// <summary>
	/// Read once from the object's x scale at first activation, so a scale tween left from an
	/// earlier use never becomes the new baseline.
	/// </summary>
	private float _initialScale = 1f;
	private bool _initialScaleRead;
	private bool _active;
	private int _activation;

	public float initialScale {
		get { return _initialScale; }
	}

	public void Activate(string text, float displayTime, ObjectPoolManager.PoolType poolType) {
		if (!_initialScaleRead) {
			_initialScaleRead = true;
			_initialScale = transform.localScale.x;
		}
		transform.localScale = new Vector3(_initialScale, _initialScale, _initialScale);
		_poolType = poolType;
		_active = true;
		_activation++;
		followTransform = null;

		_textMesh = GetComponentInChildren<tk2dTextMesh>();
		if (_textMesh != null) {
			_textMesh.text = text;
			Color color = _textMesh.color;
			color.a = 1f;
			_textMesh.color = color;
			_textMesh.Commit();
		}

		// Example: activation 3 schedules, Deactivate makes 4, reuse makes 5; the old timer sees 3
		// against 5 and does nothing.
		int activation = _activation;
		this.InvokeAsync(displayTime, () => {
			if (activation == _activation) {
				Deactivate();
			}
		});
	}

	public void SetPositionTween(Vector3 start, Vector3 end, float time) {
		transform.position = start;
		iTween.MoveTo(gameObject, end, time);
	}

	public void SetScaleTween(float startScale, float endScale, float time) {
		transform.localScale = new Vector3(startScale, startScale, startScale);
		iTween.ScaleTo(gameObject, new Vector3(endScale, endScale, endScale), time);
	}

	public void SetFadeOut(float time) {
		if (_textMesh != null && _active) {
			Managers.effectManager.FadeTextMesh(_textMesh, time);
		}
	}

	public void Deactivate() {
		// Stops a second Deactivate from putting the same object into its pool twice.
		if (!_active) {
			return;
		}
		_active = false;
		_activation++;
		followTransform = null;
		iTween.Stop(gameObject);
		Managers.objectPoolManager.PutObject(_poolType, gameObject);
	}

	private void LateUpdate() {
		if (followTransform != null) {
			Vector3 position = followTransform.position;
			transform.position = new Vector3(position.x, position.y, transform.position.z);
		}
	}
}
