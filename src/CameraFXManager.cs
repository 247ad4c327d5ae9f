/*
 * Drives the main camera's screen fitting, zoom, shake and full-screen tinting. Awake sizes the
 * orthographic view for the screen, records that starting view as a rectangle that later zoom
 * moves are clamped to, and prepares a hidden shade sprite. Saturation and zoom changes run as
 * iTween value tweens whose per-step callbacks are methods of this class, found by name, so
 * renaming them breaks the tweens. Zoom is tracked as a factor relative to the fitted size, and a
 * shake restores the position stored at the first board start only when no zoom is active.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CameraFXManager : MonoBehaviour {
	/// <summary>
	/// Reference portrait resolution; only its aspect ratio (0.5625) is used.
	/// </summary>
	public static readonly float DefaultScreenHeight = 1920;
	public static readonly float DefaultScreenWidth  = 1080;
	private static readonly float defaultCameraOrthographicSize = 10;

	public static float DefaultAspectRatio { get { return DefaultScreenWidth / DefaultScreenHeight; } }
	/// <summary>
	/// Above 1 when the screen is narrower than the reference aspect.
	/// </summary>
	public static float CurrentMultiplier { get { return DefaultAspectRatio / Camera.main.aspect; } }
	public static float CurrentCameraOrthographicSize {
		get {
			// Narrow screens get a taller view so the reference width still fits: aspect 0.45
			// gives multiplier 1.25 and size 12.5, while wider screens keep size 10.
			if (Camera.main.aspect <= 0.5) {
				var size = defaultCameraOrthographicSize * CurrentMultiplier;
				Debug.LogFormat("CurrentCameraOrthographicSize {0}", size); 
				return size;
			}
			Debug.LogFormat("CurrentCameraOrthographicSize {0}", DefaultAspectRatio); 
			return defaultCameraOrthographicSize;
		} 
	}

	private UnityStandardAssets.ImageEffects.ColorCorrectionCurves colorCorrect;
	public GameObject levelShadePrefab;
	private GameObject levelShade;

	#region Tweening/Camera Movement

	/// <summary>
	/// Maps a tween name (object name plus callback name) to the time that tween is due to finish.
	/// </summary>
	Hashtable activeTweens = new Hashtable();

	Vector3 _originalCameraPosition = Vector3.zero;
	bool _cameraPositionStored = false;

	/// <summary>
	/// Supplies the point the camera follows while zooming; null keeps the camera where it is.
	/// </summary>
	Func<Vector3> _cameraTargetGetter = null;
	/// <summary>
	/// Ratio of the fitted size to the camera's actual orthographic size, so 2 means the view is
	/// half as tall.
	/// </summary>
	float _currentCameraZoom = 1.0f;

	Rect _cameraConstraint;

	bool _isCameraShakeActive = false;

	#endregion

	void Awake() {
		colorCorrect = Camera.main.GetComponent<UnityStandardAssets.ImageEffects.ColorCorrectionCurves>();
		if (SystemInfo.graphicsDeviceName == "Adreno (TM) 225" || SystemInfo.graphicsDeviceName == "Adreno (TM) 305") {
			// Disable color correction for these devices since it can be slow sometimes... :(
			colorCorrect = null;
		}
		// This must run before the constraint below is measured, because the rectangle is taken
		// from this view.
		Camera.main.orthographicSize = CurrentCameraOrthographicSize; 
		levelShade = Instantiate(levelShadePrefab);
		levelShade.SetActive(false);
		levelShade.transform.position = new Vector3(0, 0, levelShade.transform.position.z); // works because tile map is top left

		float cameraOrthoSize = Camera.main.orthographicSize;
		float cameraOrthoMargin = cameraOrthoSize * Camera.main.aspect;
		// The rectangle is exactly the initial visible area, so at zoom 1 the camera cannot pan
		// and only a zoomed-in view has room to move.
		_cameraConstraint = new Rect(Camera.main.transform.position.x - cameraOrthoMargin, Camera.main.transform.position.y - cameraOrthoSize, cameraOrthoMargin * 2, cameraOrthoSize * 2);

		Managers.boardManager.OnBoardStart += () => {
			// Only the first board start records the position; later ones keep it, so shake
			// restores always return to that same view.
			_originalCameraPosition = _cameraPositionStored ? _originalCameraPosition : Camera.main.transform.localPosition;
			_cameraPositionStored = true;
		};
	} 

	public void SetSaturation(float value)
	{
		if (colorCorrect == null)
		{
			return;
		}
		colorCorrect.saturation = value;
		// Saturation within 0.01 of 1 is neutral, so the effect is switched off instead of running
		// with no visible change.
		colorCorrect.enabled = System.Math.Abs(value - 1) > 0.01f;
	}

	public void EaseSaturation(float toValue, float time = 0.3f)
	{
		if (colorCorrect == null)
		{
			return;
		}
		float fromValue = colorCorrect.saturation;
		// SetSaturation is the per-step callback, so it receives every intermediate value of the
		// ease.
		EaseValue(fromValue, toValue, "SetSaturation", time);
	}

	public void Flash(float duration, Color flashColor, float intensity = 1) {
		Color start = new Color(flashColor.r, flashColor.g, flashColor.b, 0); // all the way transparent
		Color end = new Color(flashColor.r, flashColor.g, flashColor.b, intensity);
		var flashShade = Instantiate(levelShadePrefab);
		flashShade.SetActive(true);
		// Offset 0.1 along the z axis from the level shade so the two never share a depth.
		flashShade.transform.position = new Vector3(0, 0, levelShade.transform.position.z) + 0.1f * Vector3.back;
		// FadeSprite takes the start colour then the end colour, as in UnshadeLevel, so the flash
		// starts at full intensity and fades to transparent.
		Managers.effectManager.FadeSprite(flashShade.GetComponent<tk2dSprite>(), duration, end, start);
		// The 10% margin lets the fade finish before the copy is destroyed.
		this.InvokeAsync(duration * 1.1f, () => Destroy(flashShade));
	}

	public void ShadeLevel(float easeDuration = 0.5f, Color? shadeColor = null) {
		if (shadeColor == null) {
			shadeColor = new Color(0, 0, 0, 1);
		}
		// The fade starts from the same colour at zero alpha, so only opacity changes.
		Color toShadeColor = new Color(shadeColor.Value.r, shadeColor.Value.g, shadeColor.Value.b, 0);
		levelShade.SetActive(true);
		Managers.effectManager.FadeSprite(levelShade.GetComponent<tk2dSprite>(), easeDuration, toShadeColor, shadeColor.Value);
	}

	public void UnshadeLevel(float easeDuration = 0.5f) {
		Color fromShadeColor = levelShade.GetComponent<tk2dSprite>().color;
		Color toShadeColor = new Color(fromShadeColor.r, fromShadeColor.g, fromShadeColor.b, 0);
		Managers.effectManager.FadeSprite(levelShade.GetComponent<tk2dSprite>(), easeDuration, fromShadeColor, toShadeColor);
		// Deactivation waits past the fade so the sprite is not hidden mid-fade.
		this.InvokeAsync(easeDuration * 1.1f, () => levelShade.SetActive(false));
	}

	#region Tweening / Camera Movement

	void EaseValue(float fromValue, float toValue, string callbackName, float time = 0.3f)
	{
		if (gameObject == null)
		{
			PDebug.Log("EaseValue found null gameObject");
			return;
		}

		// The key is also the iTween name set in DoEase, which lets StopByName find the running
		// tween.
		string callbackKey = gameObject.name + callbackName;
		// A tween still running for this key is stopped and the new one starts 0.1 s later, still
		// from the value read when this call was made.
		if (activeTweens.ContainsKey(callbackKey) && Time.time < (float)activeTweens[callbackKey])
		{
			iTween.StopByName(callbackKey);
			this.InvokeAsync(0.1f, () =>
			{
				DoEase(fromValue, toValue, callbackName, time);
				activeTweens[callbackKey] = Time.time + time;
			});
		}
		else
		{
			DoEase(fromValue, toValue, callbackName, time);
			// Records the expected finish time for the overlap check above.
			activeTweens[callbackKey] = Time.time + time;
		}
	}

	void DoEase(float fromValue, float toValue, string callbackName, float time)
	{
		if (gameObject == null)
		{
			PDebug.LogError("DoEase found null gameObject");
			return;
		}

		Hashtable storeDataToMove = new Hashtable();
		storeDataToMove.Add("name", gameObject.name + callbackName);
		storeDataToMove.Add("from", fromValue);
		storeDataToMove.Add("to", toValue);
		storeDataToMove.Add("time", time);
		// iTween sends each tweened float to this method name on this gameObject, so the target
		// method must take a single float.
		storeDataToMove.Add("onupdate", callbackName);
		storeDataToMove.Add("onupdatetarget", gameObject);
		iTween.ValueTo(gameObject, storeDataToMove);
	}

	public void DoCameraZoom(float zoomFactor, float zoomInTime, Func<Vector3> getTargetLocation) {
		var cam = Camera.main;

		// Example: fitted size 10 and current size 5 give a starting zoom of 2.
		_currentCameraZoom = CurrentCameraOrthographicSize / cam.orthographicSize;
		_cameraTargetGetter = getTargetLocation;

		Hashtable parameters2 = new Hashtable();
		parameters2.Add("from", _currentCameraZoom);
		parameters2.Add("to", zoomFactor);
		parameters2.Add("time", zoomInTime);
		parameters2.Add("onupdate", "OnZoomTweenUpdate_CameraFXManager");
		parameters2.Add("onupdatetarget", gameObject);
		iTween.ValueTo(gameObject, parameters2);
	}

	public void DoCameraZoomToDefault(float zoomTime) {
		// Clearing the getter keeps the camera in place while zooming back out, apart from the
		// constraint clamp.
		_cameraTargetGetter = null;
		Hashtable parameters2 = new Hashtable();
		// Starts from the last stored factor rather than measuring the camera again.
		parameters2.Add("from", _currentCameraZoom);
		parameters2.Add("to", 1f);
		parameters2.Add("time", zoomTime);
		parameters2.Add("onupdate", "OnZoomTweenUpdate_CameraFXManager");
		parameters2.Add("onupdatetarget", gameObject);
		iTween.ValueTo(gameObject, parameters2);
	}

	void OnZoomTweenUpdate_CameraFXManager(float newZoomFactor) {
		_currentCameraZoom = newZoomFactor;
		var cam = Camera.main;
		// Zoom 2 with fitted size 10 sets size 5.
		cam.GetComponent<Camera>().orthographicSize = CurrentCameraOrthographicSize / newZoomFactor;

		UpdateCameraTarget();
	}

	void UpdateCameraTarget() {
		var cam = Camera.main.transform;
		Vector3 target = _cameraTargetGetter == null ? cam.localPosition : _cameraTargetGetter();
		// Only x and y follow the target; z is kept so the camera keeps its depth.
		cam.localPosition = new Vector3(target.x, target.y, cam.localPosition.z);

		ApplyCameraConstraint();
	}

	// keep the camera view inside the screen bounds stored as a rect
	void ApplyCameraConstraint() {
		var cam = Camera.main.transform;
		Vector3 target = cam.localPosition;

		float cameraOrthoSize = Camera.main.orthographicSize;
		float cameraOrthoMargin = cameraOrthoSize * Camera.main.aspect;

		// Clamping the centre keeps every view edge inside the rectangle: at aspect 0.5625 and
		// size 10 the rectangle spans 5.625 either side of the start, so at zoom 2 (margin 2.8125)
		// the centre may move 2.8125 either way.
		float xMax = _cameraConstraint.xMax - cameraOrthoMargin;
		float xMin = _cameraConstraint.xMin + cameraOrthoMargin;

		float yMax = _cameraConstraint.yMax - cameraOrthoSize;
		float yMin = _cameraConstraint.yMin + cameraOrthoSize;

		target.x = Mathf.Clamp(target.x, xMin, xMax);
		target.y = Mathf.Clamp(target.y, yMin, yMax);

		cam.localPosition = target;
	}

	public void DoCameraShake(float startAmount, float endAmount, float duration, float secondsPerMove = 0.01f) {
		StartCoroutine(CameraShake(startAmount, endAmount, duration, secondsPerMove));
	}

	IEnumerator CameraShake(float startAmount, float endAmount, float duration, float secondsPerMove = 0.01f) {
		// A shake requested while another runs does nothing, so offsets from two shakes never
		// stack.
		if (!_isCameraShakeActive) {
			_isCameraShakeActive = true;

			Camera mainCamera = Camera.main;
			float initialTime = Time.time;

			Vector3 lastDisplacement = Vector3.zero;

			while (Time.time - initialTime < duration) {
				// Amplitude moves linearly from startAmount to endAmount over the duration.
				float amt = Mathf.Lerp(startAmount, endAmount, (Time.time - initialTime) / duration);
				Vector2 displacementFromBase = amt * UnityEngine.Random.insideUnitCircle;
				// Undoing the previous offset before adding the new one keeps the camera jittering
				// around its base instead of drifting.
				mainCamera.transform.position -= lastDisplacement;
				mainCamera.transform.position += (Vector3)displacementFromBase;
				lastDisplacement = displacementFromBase;

				yield return new WaitForSeconds(secondsPerMove);
			}

			// Removes the final offset so the camera is back at its base.
			mainCamera.transform.position -= lastDisplacement;

			// Snaps to the stored board-start position only when neither the fever zoom nor this
			// class's zoom is away from 1, since a zoomed camera's position comes from its target
			// instead.
			if (Mathf.Abs(Managers.feverManager.currentZoomFactor - 1) <= 0.01f && Mathf.Abs(_currentCameraZoom - 1) <= 0.01f) {
				PDebug.Log("Restoring camera position after shake to " + _originalCameraPosition);
				mainCamera.transform.localPosition = _originalCameraPosition;
			}

			_isCameraShakeActive = false;
		}
	}

	#endregion
}
