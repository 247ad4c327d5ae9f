/*
 * Static entry point that lets AlertDecider pick the platform alert, then shows it with the given
 * object's name as the callback target.
 */
using UnityEngine;

public class NativeAlertHelper
{
   
	public static void ShowNativeAlert(string title, string text, GameObject gameObject, string callbackMethod="", string callbackParam="")
	{
		string callbackClass = gameObject != null ? gameObject.name : null;
		AlertDecider decider = new AlertDecider(gameObject);
		Alert alert = decider.Decide();
		alert.Show(title, text, callbackClass, callbackMethod, callbackParam);
	}
}
