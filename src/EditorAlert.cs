/*
 * Editor alert that shows no dialog and, when a callback method is named, invokes it directly on
 * the cached object.
 */
using UnityEngine;

public class EditorAlert : Alert
{
	private GameObject cachedGameObject;

	public EditorAlert(GameObject gameObject)
	{
		cachedGameObject = gameObject;
	}

	public void Show(string title, string text, string callbackClass, string callbackMethod, string callbackParam)
	{
		if(!string.IsNullOrEmpty(callbackMethod))
		{
			cachedGameObject.SendMessage(callbackMethod, callbackParam);
		}
	}
}
