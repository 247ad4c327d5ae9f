/*
 * Drives a float value through iTween and reports every step to a callback. Punch tweens from an
 * initial value to a punched value, and on completion tweens back over a separate duration and
 * ease. Tween runs a single one-way tween. SetGameObject and SetUpdateCallback must be called
 * first, because iTween needs a host object and every step invokes the callback. Each tween gets a
 * unique name, so Cancel stops only the latest one and can snap the value back to the initial
 * value.
 */
using UnityEngine;
using System.Collections;
using System;

public class TweenHelper
{
	private float _fadeTime;
	private float _initialValue;
	private float _punchedValue;
	private iTween.EaseType _easeOutType;
	private Action<float> _onUpdateCallback;
	private string _tweenHandle;
	private int _counter;
	private GameObject _gameObject;

	public TweenHelper()
	{

	}

	public void SetUpdateCallback(Action<float> cb){
		_onUpdateCallback = cb;
	}

	public void SetGameObject(GameObject obj){
		_gameObject = obj;
	}

	public void Punch(float initialValue, float punchedValue, float durationIn = 0.2f, float durationOut = 1f, iTween.EaseType easeIn = iTween.EaseType.easeInOutSine, iTween.EaseType easeOut = iTween.EaseType.easeOutExpo)
	{
		_fadeTime = durationOut;

		Hashtable ht = new Hashtable();
		// A fresh name per call means Cancel stops only the most recent tween on the shared
		// object.
		_tweenHandle = GenerateTweenHandle();
		ht.Add("name", _tweenHandle);
		ht.Add("from", initialValue);
		ht.Add("to", punchedValue);
		ht.Add("time", durationIn);
		ht.Add("easetype", easeIn);
		ht.Add("onUpdate", (Action<object>)((value)=>{
			OnUpdate((float)value);
		}));
		// The return tween starts only after the rise completes. For example, Punch(1, 1.3) rises
		// from 1 to 1.3 over 0.2 seconds, then falls back to 1 over 1 second.
		ht.Add("oncomplete", (Action<object>)((value)=>{
			OnFullValue();
		}));

		iTween.ValueTo(_gameObject,ht);

		_initialValue = initialValue;
		_punchedValue = punchedValue;
		_easeOutType = easeOut;
	}

	public void Tween(float initialValue, float finalValue, float durationIn = 0.2f, iTween.EaseType easeIn = iTween.EaseType.easeInOutSine)
	{
		Hashtable ht = new Hashtable();
		_tweenHandle = GenerateTweenHandle();
		ht.Add("name", _tweenHandle);
		ht.Add("from", initialValue);
		ht.Add("to", finalValue);
		ht.Add("time", durationIn);
		ht.Add("easetype", easeIn);
		ht.Add("onUpdate", (Action<object>)((value)=>{
			OnUpdate((float)value);
		}));
		iTween.ValueTo(_gameObject,ht);

		_initialValue = initialValue;
		_punchedValue = finalValue;
	}

	public void Cancel(bool revertToInitialValue = true)
	{
		iTween.StopByName(_gameObject, _tweenHandle);
		
		if (revertToInitialValue)
		{
			OnUpdate(_initialValue);
		}
	}
	
	string GenerateTweenHandle()
	{
		// The counter is per instance, so names are tween-0, tween-1, and so on.
		return "tween-" + _counter++;
	}

	protected void OnFullValue()
	{
		float timeDown = _fadeTime;
		Hashtable ht = new Hashtable();
		// Reuses the Punch handle, so Cancel also stops the return phase.
		ht.Add("name", _tweenHandle);
		ht.Add("from", _punchedValue);
		ht.Add("to", _initialValue);
		ht.Add("time", timeDown);
		ht.Add("easetype", _easeOutType);
		ht.Add("onupdate", (Action<object>)((value)=>{
			OnUpdate((float)value);
		}));
		iTween.ValueTo(_gameObject,ht);
	}

	protected void OnUpdate(float value)
	{
		// Invoke on a null callback throws, so SetUpdateCallback must be called before any tween
		// or Cancel.
		_onUpdateCallback.Invoke(value);
	}

}
