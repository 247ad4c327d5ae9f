/*
 * Adds coroutine helpers to MonoBehaviour for delayed calls, for waiting on a condition and for
 * repeating while a condition holds, each run on the given behaviour's coroutines. It also adds a
 * helper that snaps labelled objects to their secondary transforms.
 */
using UnityEngine;

public static class MonoBehaviourExtensions
{
	public static void ActivateSecondaryTransforms(this MonoBehaviour mb, SecondaryTransform.Label label)
	{
		SecondaryTransform[] componentsInChildren = Managers.objectRegistry.root.GetComponentsInChildren<SecondaryTransform>();
		// Searches the whole registry root on every call, and the behaviour passed in is not used.
		SecondaryTransform[] array = System.Array.FindAll(componentsInChildren, (SecondaryTransform trans) => trans.label == label);
		SecondaryTransform[] array2 = array;
		foreach (SecondaryTransform secondaryTransform in array2)
		{
			// Position and rotation are copied in world space, but scale is copied as local scale.
			secondaryTransform.gameObject.transform.position = secondaryTransform.secondaryTransform.position;
			secondaryTransform.gameObject.transform.rotation = secondaryTransform.secondaryTransform.rotation;
			secondaryTransform.gameObject.transform.localScale = secondaryTransform.secondaryTransform.localScale;
		}
	}

	public static void InvokeAsync(this MonoBehaviour mb, float waitTime, System.Action action)
	{
		// A wait of zero or less runs the action synchronously before this call returns.
		if (waitTime <= 0f)
		{
			action();
		}
		else
		{
			mb.StartCoroutine(InvokeAsync(waitTime, action));
		}
	}

	private static System.Collections.IEnumerator InvokeAsync(float waitTime, System.Action action)
	{
		yield return new WaitForSeconds(waitTime);
		action();
	}

	public static System.Collections.IEnumerator InvokeWhenConditionIsTrue(this MonoBehaviour mb, System.Action action, System.Func<bool> condition)
	{
		// The enumerator is returned so the caller can stop it. The condition is first checked
		// inside StartCoroutine, so a condition that is already true fires the action during this
		// call.
		System.Collections.IEnumerator enumerator = InvokeWhenConditionIsTrue(action, condition);
		mb.StartCoroutine(enumerator);
		return enumerator;
	}

	private static System.Collections.IEnumerator InvokeWhenConditionIsTrue(System.Action action, System.Func<bool> condition)
	{
		while (!condition())
		{
			yield return null;
		}
		action();
	}

	public static void InvokeWhileConditionIsTrue(this MonoBehaviour mb, System.Action action, System.Func<bool> condition, System.Action onComplete = null)
	{
		mb.StartCoroutine(InvokeWhileConditionIsTrue(action, condition, onComplete));
	}

	private static System.Collections.IEnumerator InvokeWhileConditionIsTrue(System.Action action, System.Func<bool> condition, System.Action onComplete)
	{
		while (condition())
		{
			action();
			yield return null;
		}
		// This also runs when the condition is false from the start, in which case the action is
		// never called.
		if (onComplete != null)
		{
			onComplete();
		}
	}
}
