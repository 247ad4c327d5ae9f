/*
 * Fallback alert that shows nothing and only logs the title, text and callback details it
 * receives.
 */
using UnityEngine;

internal class NullAlert : Alert
{
	public void Show(string title, string text, string callbackClass, string callbackMethod, string callbackParam)
	{
		PDebug.Log("NullAlert::Show title: " + title + ", text: " + text +
					 ", callbackClass: " + callbackClass + ", callbackmethod: " + callbackMethod +
					 ", callbackParam: " + callbackParam);
	}
}
