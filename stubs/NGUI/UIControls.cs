// Stand-in for NGUI's input controls (UIButton, UIEventListener, UIToggle, UIProgressBar, UISlider, UIInput): they hold their values and call their handlers when the engine sends them "OnClick".
using System.Collections.Generic;
using UnityEngine;

public class UIButton : MonoBehaviour
{
	public List<EventDelegate> onClick = new List<EventDelegate>();

	bool _isEnabled = true;

	// False blocks clicks, as a button whose collider is off.
	public bool isEnabled {
		get { return enabled && _isEnabled; }
		set { _isEnabled = value; }
	}

	void OnClick()
	{
		if (isEnabled) EventDelegate.Execute(onClick);
	}
}

public class UIEventListener : MonoBehaviour
{
	public delegate void VoidDelegate(GameObject go);

	public VoidDelegate onClick;

	public static UIEventListener Get(GameObject go)
	{
		UIEventListener listener = go.GetComponent<UIEventListener>();
		return listener != null ? listener : go.AddComponent<UIEventListener>();
	}

	void OnClick()
	{
		if (onClick != null) onClick(gameObject);
	}
}

public class UIToggle : MonoBehaviour
{
	public List<EventDelegate> onChange = new List<EventDelegate>();

	bool _value;

	public bool value {
		get { return _value; }
		set {
			if (_value == value) return;
			_value = value;
			EventDelegate.Execute(onChange);
		}
	}

	void OnClick()
	{
		if (enabled) value = !value;
	}
}

public class UIProgressBar : MonoBehaviour
{
	public List<EventDelegate> onChange = new List<EventDelegate>();
	public int numberOfSteps;

	float _value = 1f;

	// Clamped to 0..1 and, with numberOfSteps above 1, snapped to the nearest step.
	public float value {
		get { return _value; }
		set {
			float v = Mathf.Clamp01(value);
			if (numberOfSteps > 1) v = Mathf.Round(v * (numberOfSteps - 1)) / (numberOfSteps - 1);
			if (v == _value) return;
			_value = v;
			EventDelegate.Execute(onChange);
		}
	}
}

public class UISlider : UIProgressBar
{
}

public class UIInput : MonoBehaviour
{
	public List<EventDelegate> onChange = new List<EventDelegate>();

	string _value = "";

	public string value {
		get { return _value; }
		set {
			value = value ?? "";
			if (_value == value) return;
			_value = value;
			EventDelegate.Execute(onChange);
		}
	}
}
