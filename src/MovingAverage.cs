/*
 * Averages the last nSamples values over a fixed window seeded with startingValue. The mean is
 * recomputed in double only when a sample has arrived since the last read.
 */
using System.Collections.Generic;

public class MovingAverage
{
	private LinkedList<float> _samples;

	private bool _dirty;

	private float _cachedAverage;

	public MovingAverage(int nSamples, float startingValue = 0f)
	{
		_samples = new LinkedList<float>();
		for (int i = 0; i < nSamples; i++)
		{
			_samples.AddLast(startingValue);
		}
		_cachedAverage = startingValue;
	}

	public float GetAverage()
	{
		if (_dirty)
		{
			double num = 0.0;
			foreach (float sample in _samples)
			{
				num += (double)sample;
			}
			num /= (double)_samples.Count;
			_cachedAverage = (float)num;
			_dirty = false;
		}
		return _cachedAverage;
	}

	public void AddSample(float sample)
	{
		_samples.AddLast(sample);
		// The window length stays fixed. With nSamples 0, RemoveFirst throws on the empty list. A
		// window of three zeros plus a sample of 6 averages to 2.
		_samples.RemoveFirst();
		_dirty = true;
	}
}
