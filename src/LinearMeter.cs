/*
 * Drives a segmented progress bar whose fill and markers follow an integer value measured against
 * ascending thresholds supplied by a subclass. On its first frame, Update loads the thresholds.
 * While auto-update is on, it then polls GetCurrentValue and calls SetMeterForValue only when the
 * value changes. SetMeterForValue advances the fill one threshold segment at a time and lights a
 * marker as each threshold is crossed. If the value falls back, it restarts from empty through
 * Start.
 */
using System;
using UnityEngine;

public abstract class LinearMeter : MonoBehaviour
{
	public int activeThresholds
	{
		get
		{
			return this._nActiveThresholds;
		}
	}

	public void SetAutoUpdate(bool autoUpdate)
	{
		this._autoUpdate = autoUpdate;
	}

	protected virtual void Start()
	{
		this._lastValue = 0;
		this._nActiveThresholds = 0;
		this._activeMarkers = new bool[this.markers.Length];
		for (int i = 0; i < this.markers.Length; i++)
		{
			this._activeMarkers[i] = false;
			this.SetMarkerStateByIndex(i, false);
		}
		if (this.clippedFill != null)
		{
			// The fill is opened fully before measuring so the mesh bounds span the whole sprite,
			// then closed to empty.
			this.SetClippedFillFraction(1f);
			this._clippedFillWidth = 2f * this.clippedFill.GetComponent<MeshFilter>().mesh.bounds.extents.x;
			this.SetClippedFillFraction(0f);
		}
	}

	protected virtual void Reset()
	{
		this.Start();
	}

	protected virtual void SetMarkerStateByIndex(int index, bool active)
	{
	}

	protected virtual void Update()
	{
		if (this._thresholds == null)
		{
			this._thresholds = this.GetThresholds();
		}
		if (this._autoUpdate)
		{
			int currentValue = this.GetCurrentValue();
			if (currentValue != this._lastValue)
			{
				this.SetMeterForValue(currentValue);
				this._lastValue = currentValue;
			}
		}
	}

	protected virtual void SetClippedFillFraction(float fraction)
	{
		tk2dClippedSprite component = this.clippedFill.GetComponent<tk2dClippedSprite>();
		component.clipTopRight = new Vector2(fraction, 1f);
	}

	protected virtual float GetClippedFillAmountForMarker(int index)
	{
		// -1 means there are no markers; SetMeterForValue turns it into 0 at the lower end and 1
		// at the upper end, giving a plain 0-to-1 fill.
		if (this.markers.Length == 0)
		{
			return -1f;
		}
		if (index <= 0)
		{
			return 0f;
		}
		if (index > this.markers.Length)
		{
			return 1f;
		}
		// Marker index i is markers[i-1]; its fill amount is its local x over the full fill width,
		// capped at 1.
		float x = this.markers[index - 1].transform.localPosition.x;
		return Math.Min(x / this._clippedFillWidth, 1f);
	}

	private void ActivateAllMarkers()
	{
		for (int i = 0; i < this._activeMarkers.Length; i++)
		{
			if (!this._activeMarkers[i])
			{
				this._activeMarkers[i] = true;
				this.SetMarkerStateByIndex(i, true);
			}
		}
	}

	public abstract int[] GetThresholds();

	public abstract int GetCurrentValue();

	public void SetMeterForValue(int points)
	{
		if (points > this._thresholds[this._thresholds.Length - 1])
		{
			this._nActiveThresholds = this.GetNumberOfActivatedThresholds(points);
			this.ActivateAllMarkers();
			this.SetClippedFillFraction(1f);
			return;
		}
		// Expects _thresholds to have been loaded by Update. Example with thresholds
		// {0,100,250,500} from zero: 120 exceeds 100, so the meter is first set to 100, lighting
		// marker 0, and then to 120, filling 20/150 of the way between the fill amounts for
		// markers 1 and 2.
		int numberOfActivatedThresholds = this.GetNumberOfActivatedThresholds(points);
		if (numberOfActivatedThresholds < this._nActiveThresholds)
		{
			// A drop below the lit count restarts from empty, clearing all markers and the fill,
			// before climbing back up.
			this.Reset();
		}
		int num = this._thresholds[this._nActiveThresholds];
		int num2 = this._thresholds[this._nActiveThresholds + 1];
		if (points > num2)
		{
			this.SetMeterForValue(num2);
			this.SetMeterForValue(points);
			return;
		}
		float num3 = Mathf.InverseLerp((float)num, (float)num2, (float)points);
		float num4 = this.GetClippedFillAmountForMarker(this._nActiveThresholds);
		float num5 = this.GetClippedFillAmountForMarker(this._nActiveThresholds + 1);
		if (num4 < 0f)
		{
			num4 = 0f;
		}
		if (num5 < 0f)
		{
			num5 = 1f;
		}
		float fraction = Mathf.Lerp(num4, num5, num3);
		this.SetClippedFillFraction(fraction);
		if (this._nActiveThresholds != numberOfActivatedThresholds)
		{
			// Only the marker just reached is lit here; earlier ones were lit by the stepwise
			// recursive calls.
			if (this._activeMarkers.Length > numberOfActivatedThresholds - 1)
			{
				this._activeMarkers[numberOfActivatedThresholds - 1] = true;
			}
			this.SetMarkerStateByIndex(numberOfActivatedThresholds - 1, true);
		}
		this._nActiveThresholds = numberOfActivatedThresholds;
	}

	private int GetNumberOfActivatedThresholds(int points)
	{
		// Returns the highest index whose threshold is at most points, or 0 when none is; for
		// example, 120 against {0,100,250} gives 1.
		int result = 0;
		int num = this._thresholds.Length;
		for (int i = 0; i < num; i++)
		{
			if (this._thresholds[i] > points)
			{
				break;
			}
			result = i;
		}
		return result;
	}

	public GameObject[] markers;

	public GameObject clippedFill;

	protected int _lastValue;

	protected int _nActiveThresholds;

	protected int[] _thresholds;

	private float _clippedFillWidth;

	private bool[] _activeMarkers;

	private bool _autoUpdate = true;
}
