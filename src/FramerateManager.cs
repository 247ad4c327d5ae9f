/*
 * Averages per-frame framerates over windows of windowLength seconds while the "Show framerate"
 * preference is on, raising OnAverageFramerateUpdated after each window. Toggling the preference
 * resets the accumulators, so a new window starts clean.
 */
using System;
using UnityEngine;

public class FramerateManager : MonoBehaviour
{
	public float windowLength;

	//Measured in frames per second
	private float _averageFramerate;

	private int _accumulatedFrames;

	//Measured in seconds
	private float _accumulatedTime;

	private float _accumulatedFramerate;

	private bool _enabled;

	public float averageFramerate
	{
		get { return _averageFramerate; }
	}

	public event Action OnAverageFramerateUpdated;

	private void Start()
	{
		Preferences.OnPreferenceSet += OnPreferenceSet;
		_enabled = Preferences.GetPreference("Show framerate");

		if (_enabled)
		{
			Reset();
		}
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

			if (_enabled != oldValue)
			{
				Reset();
			}
		}
	}

	private void Reset()
	{
		_accumulatedFrames = 0;
		_accumulatedTime = 0;
		_accumulatedFramerate = 0;
	}

	private void Update()
	{
		if (_enabled)
		{
			_accumulatedFrames++;
			var deltaTime = Time.deltaTime;
			_accumulatedTime += deltaTime;
			// Dividing timeScale by the scaled deltaTime gives the real-time rate: timeScale 0.5
			// and deltaTime 0.01 give 50. The window length, though, is counted in scaled time.
			_accumulatedFramerate += Time.timeScale / deltaTime;

			if (_accumulatedTime >= windowLength)
			{
				// This is the mean of the per-frame rates, not frames divided by elapsed time.
				_averageFramerate = _accumulatedFramerate / _accumulatedFrames;
				Reset();

				if (OnAverageFramerateUpdated != null)
				{
					OnAverageFramerateUpdated();
				}
			}
		}
	}
}
