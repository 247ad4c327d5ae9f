/*
 * Shows FramerateManager's averaged framerate in a tinted text mesh kept at the top-left corner of
 * the orthographic main camera. The object hides itself at Start. On each board start it reads the
 * "Show framerate" preference, listens for preference changes and, while enabled, listens to the
 * manager's average-updated event. UpdateDisplay activates or deactivates the object, and Update
 * repositions it every frame.
 */
using System;
using UnityEngine;

public class FramerateDisplay : MonoBehaviour
{
	private Vector3 _colliderSize = Vector3.zero;
	private bool _enabled;
	private tk2dSprite _sprite;

	public FramerateDisplayThreshold[] thresholds;
	public tk2dTextMesh text;

	private void Start()
	{
		gameObject.SetActive(false);

	    Managers.boardManager.OnBoardStart += OnBoardStart;
	}

	private void OnBoardStart()
	{
		_enabled = Preferences.GetPreference("Show framerate");
		_sprite = GetComponent<tk2dSprite>();

		_colliderSize = GetComponent<BoxCollider>().size;
	    
        // Unsubscribing first keeps repeated board starts from stacking handlers.
        Preferences.OnPreferenceSet -= OnPreferenceSet;
        Managers.framerateManager.OnAverageFramerateUpdated -= UpdateDisplay;
        Preferences.OnPreferenceSet += OnPreferenceSet;
		UpdateDisplay();
		UpdateCallback();
	}

	private void OnDestroy()
	{
		Preferences.OnPreferenceSet -= OnPreferenceSet;
	}

	private void OnPreferenceSet(string key, bool value)
	{
		if (key == "Show framerate")
		{
			var oldValue = _enabled;
			_enabled = value;

			// Acting only on a real change keeps UpdateCallback from subscribing UpdateDisplay
			// twice.
			if (_enabled != oldValue)
			{
				UpdateDisplay();
				UpdateCallback();
			}
		}
	}

	private void UpdateCallback()
	{
		if (_enabled)
			Managers.framerateManager.OnAverageFramerateUpdated += UpdateDisplay;
		else
			Managers.framerateManager.OnAverageFramerateUpdated -= UpdateDisplay;
	}

	private void UpdateDisplay()
	{
		if (_enabled)
		{
			gameObject.SetActive(true);

			var framerate = Managers.framerateManager.averageFramerate;
			// The first threshold whose minimum the framerate reaches wins, so order them highest
			// first: with 50, 30 and 0, a rate of 42 takes the second color. If none match, the
			// sprite and text stay unchanged.
			for (int i = 0, e = thresholds.Length; i < e; ++i)
			{
				var threshold = thresholds[i];
				if (framerate >= threshold.minFramerate)
				{
					_sprite.color = threshold.color;

					text.text = ((int) framerate).ToString();
					text.Commit();

					break;
				}
			}
		}
		else
		{
			gameObject.SetActive(false);
		}
	}

	void Update()
	{
		//Since we want the text to always appear at the same point from the screen, we need to update its position accordingly
		var cam = Camera.main;
		var camPos = cam.transform.position;
		var camSize = cam.orthographicSize;
		var origin = transform.position;
		var originZCopy = origin.z;

        //Generate the new position without modifying Z
		origin.x = _colliderSize.x - camSize * cam.aspect + camPos.x;
		origin.y = camSize - _colliderSize.y + camPos.y;
		origin.z = originZCopy;

		//Set the new position
		transform.position = origin;
	}
}

[Serializable]
public class FramerateDisplayThreshold
{
	public float minFramerate;
	public Color color;
}
