using UnityEngine;

public class AlertDecider
{
	private GameObject cachedGameObject;

	public AlertDecider(GameObject gameObject)
	{
		cachedGameObject = gameObject;
	}

	public Alert Decide()
	{
		Alert alert = new NullAlert();

#if !(ENABLE_PLATFORM_MOD) || (UNITY_EDITOR)
		alert = new EditorAlert(cachedGameObject);
#elif (UNITY_ANDROID)
		alert = new AndroidAlert();
#elif (UNITY_IPHONE)
		alert = new IOSAlert();
#endif

		return alert;
	}
}
