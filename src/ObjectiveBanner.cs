/*
 * Slides an objective banner in over a shaded level, showing the objective text, its icon and, for
 * levels in a series, a boss battle caption. It then slides the banner out and destroys it. Show
 * must run first: it subscribes to taps, records the start time and schedules Dismiss after
 * autoDismissTime. Dismiss acts only once, whether from the timer or a tap; it unsubscribes,
 * unshades, starts the slide-out whose completion destroys the object, and raises OnDismiss.
 */
using System;
using TouchScript.Gestures;
using UnityEngine;
using System.Collections;

public class ObjectiveBanner : MonoBehaviour
{
	public event Action OnDismiss;

    private const string BossBattleTextFormat = "BossBattleTextFormatID";
	public iTween.EaseType easeInType;
	public iTween.EaseType easeOutType;

	public UI2DSprite icon;
	public UILabel text;
    public UILabel bossBattleText;
	
	private bool _dismissed;
	private float _startTime;
    private Vector3 _startPosition;
	
	/// <summary>
	/// Taps that end within this many seconds of Show are ignored.
	/// </summary>
	public float minimumTimeOnScreen = 1.0f;
	public float slideInTime = 0.5f;
	public float slideOutTime = 1.0f;
	public float autoDismissTime = 1.5f;
	public Color shadeColor = new Color(0, 0, 0, 0.5f);
	
	public void Show()
	{
		TapGesture tapGesture = gameObject.GetComponent<TapGesture>();
		tapGesture.StateChanged += OnTapGesture;
		_startTime = Time.time;
		
		text.text = Managers.objectivesManager.GetObjectiveDescriptionForDisplay();
		
		LevelManager levelManager = SharedManagers.levelManager;
        if (levelManager.isLevelInSeries())
        {
			bossBattleText.gameObject.SetActive(true);
			string bossBattleFormat = SharedManagers.localizationManager.GetLocalizedString(BossBattleTextFormat);
			// The series index is zero-based, so the first level of a three-level series shows as
			// 1 of 3.
			bossBattleText.text = string.Format(bossBattleFormat, (levelManager.GetLevelSeriesIndex() + 1), levelManager.GetSeriesLevelCount());
		}
		
        Sprite sprite = Managers.objectivesManager.GetObjectiveIconForDisplay();
		icon.sprite2D = sprite;

        Rect rect = sprite.textureRect;

        // Keeps the texture's aspect with the icon's longer side fixed: a 200 by 100 texture on a
        // 100-wide icon gives ratio 2 and height 50.
        icon.aspectRatio = rect.width / rect.height;
        if (rect.width > rect.height) {
            icon.SetDimensions(icon.width, (int)(icon.width / icon.aspectRatio));
        }
        else {
            icon.SetDimensions((int)(icon.height * icon.aspectRatio), icon.height);
        }
		
		Managers.cameraFXManager.ShadeLevel(slideInTime, shadeColor);
        DoSlideIn(gameObject);

		this.InvokeAsync(autoDismissTime, Dismiss);
	}
	
	public void Dismiss()
	{
		// Stops a second call from the timer or a tap from repeating the dismissal.
		if (_dismissed)
		{
			return;
		}
		_dismissed = true;
		
		TapGesture tapGesture = gameObject.GetComponent<TapGesture>();
		tapGesture.StateChanged -= OnTapGesture;
		
		Managers.cameraFXManager.UnshadeLevel(0.5f);
		
        DoSlideOut(gameObject);
		
		if(OnDismiss != null)
		{
			OnDismiss();
		}
	}
	
	private void DoSlideOut(GameObject target)
	{
        float distance = 20f;

		Hashtable h = new Hashtable();
		// Moves further right by 20 board-scaled units, the same direction as the slide-in.
		h.Add("x", distance * Managers.boardManager.boardScale);
		
		h.Add("time", slideOutTime);
		h.Add("easetype", easeOutType);
		h.Add("oncomplete", "OnSlideOutComplete");
		h.Add("oncompletetarget", target);
		iTween.MoveBy(target.gameObject, h);
	}

    private void OnSlideOutComplete()
    {
        Destroy(gameObject);
    }

    private void DoSlideIn(GameObject target)
    {
		float distance = 20f;
        Vector3 pos = target.transform.localPosition;
		// The backward shift is unscaled, while the following move is scaled by boardScale.
		pos.x -= distance;
        target.transform.localPosition = pos;

		Hashtable h = new Hashtable();
		h.Add("x", distance * Managers.boardManager.boardScale);
		
		h.Add("time", slideInTime);
		h.Add("easetype", easeInType);
		iTween.MoveBy(target.gameObject, h);
    }
	
	private void OnTapGesture(object sender, GestureStateChangeEventArgs args)
	{
		if (args.State == TouchScript.Gestures.Gesture.GestureState.Ended && 
			(Time.time - _startTime) > minimumTimeOnScreen)
		{
			Dismiss();
		}
	}
}
