/*
 * Pops up a fever banner whose visible lines depend on the fever mode. Start pins the banner to
 * the local origin, keeping its z, and hides it. Activate fills the text and, unless the banner
 * is already showing, shows it and runs an elastic scale-in. That scale-in chains to a delayed
 * scale-out, after which the object hides itself again. While active, Update centers it on the
 * main camera and counter-scales it by the fever zoom so its on-screen size stays constant.
 */
using System.Collections;

using UnityEngine;

public class UltraExtremeFeverText : MonoBehaviour
{
	private const string UltraLine1LocalizationID = "UltraExtremeFeverLine1";
	private const string UltraLine2LocalizationID = "UltraExtremeFeverLine2";
	private const string UltraLine3LocalizationID = "UltraExtremeFeverLine3";
	private const string ExtremeLine1LocalizationID = "ExtremeFeverLine1";
	private const string ExtremeLine2LocalizationID = "ExtremeFeverLine2";
	
	public tk2dTextMesh line1;
	public tk2dTextMesh line2;
	public tk2dTextMesh line3;
	
	public GameObject textParentObject;
	public float tweenTime;
	public float holdTime;

	private Transform _transform;
	private Transform _textTransform;
	
	/// <summary>
	/// Cleared when the banner hides, so calls to Activate while it is showing only refresh the text.
	/// </summary>
	private bool _activated;

	void Start()
	{
		_transform = transform;
		_textTransform = textParentObject.transform;
		
		Vector3 localPos = _transform.localPosition;
		_transform.localPosition = new Vector3(0, 0, localPos.z);
		
		gameObject.SetActive(false);
	}
	
	public void Activate(FeverManager.Mode feverMode)
	{
		// Text is set before the guard so a mode change while the banner is showing still updates
		// its lines.
		SetupText(feverMode);
		
		if (_activated)
			return;
		_activated = true;
		
		gameObject.SetActive(true);
		DoTweenIn();
		
		//Make sure we update the transform immediately
		Update();
	}
	
	private void SetupText(FeverManager.Mode feverMode)
	{
		LocalizationManager locManager = SharedManagers.localizationManager;
		
		if (feverMode == FeverManager.Mode.Extreme)
		{
			line1.gameObject.SetActive(false);
			line2.gameObject.SetActive(true);
			line3.gameObject.SetActive(true);
			
			line2.text = locManager.GetLocalizedString(ExtremeLine1LocalizationID);
			// tk2dTextMesh changes are applied to the mesh only on Commit.
			line2.Commit();
			line3.text = locManager.GetLocalizedString(ExtremeLine2LocalizationID);
			line3.Commit();
		}
		else if (feverMode == FeverManager.Mode.UltraExtreme)
		{
			line1.gameObject.SetActive(true);
			line2.gameObject.SetActive(true);
			line3.gameObject.SetActive(true);
			
			line1.text = locManager.GetLocalizedString(UltraLine1LocalizationID);
			line1.Commit();
			line2.text = locManager.GetLocalizedString(UltraLine2LocalizationID);
			line2.Commit();
			line3.text = locManager.GetLocalizedString(UltraLine3LocalizationID);
			line3.Commit();
		}
		else
		{
			line1.gameObject.SetActive(false);
			line2.gameObject.SetActive(false);
			line3.gameObject.SetActive(false);
		}
	}
	
	private void DoTweenIn()
	{
		//start at 0,0
		_textTransform.localScale = new Vector3(0, 0, 1);
		
		Hashtable tweenParams = new Hashtable();
		tweenParams.Add("x", 1f);
		tweenParams.Add("y", 1f);
		tweenParams.Add("time", tweenTime);
		tweenParams.Add("easetype", iTween.EaseType.easeOutElastic);
		// On completion iTween calls DoTweenOut by name, chaining the scale-out after the
		// scale-in.
		tweenParams.Add("oncomplete", "DoTweenOut");
		tweenParams.Add("oncompletetarget", gameObject);
		
		iTween.ScaleTo(textParentObject, tweenParams);
	}
	
	private void DoTweenOut()
	{
		Hashtable tweenParams = new Hashtable();
		tweenParams.Add("x", 0f);
		tweenParams.Add("y", 0f);
		tweenParams.Add("time", tweenTime);
		// The delay keeps the banner at full size for holdTime seconds before it shrinks.
		tweenParams.Add("delay", holdTime);
		tweenParams.Add("easetype", iTween.EaseType.easeInElastic);
		tweenParams.Add("oncomplete", "OnTweenOutComplete");
		tweenParams.Add("oncompletetarget", gameObject);
		
		iTween.ScaleTo(textParentObject, tweenParams);
	}
	
	private void OnTweenOutComplete()
	{
		_activated = false;
		gameObject.SetActive(false);
	}
	
	private void Update()
	{
		// Cancels the camera zoom. Example: a zoom factor of 2 gives a local scale of 0.5.
		float scaleFactor = 1f / Managers.feverManager.currentZoomFactor;
		_transform.localScale = new Vector3(scaleFactor, scaleFactor, 1f);
		
		Camera mainCamera = Camera.main;
		Vector3 cameraPos = mainCamera.transform.position;
		_transform.position = new Vector3(cameraPos.x, cameraPos.y, _transform.position.z);
	}
}
