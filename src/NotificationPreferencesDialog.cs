/*
 * Mirrors two stored notification preferences in checkboxes; each toggle writes its preference,
 * then has the matching manager update its local notification.
 */
using UnityEngine;

public class NotificationPreferencesDialog : MonoBehaviour
{
	public UIToggle livesCheckbox;
	public UIToggle challengeCheckbox;

	void Start()
	{
		// The key strings used here must match the ones written in the toggle handlers.
		livesCheckbox.value = Preferences.GetPreference("Get full lives notifications");
		challengeCheckbox.value = Preferences.GetPreference("Get challenge notifications");
	}
	
	public void OnLivesToggle()
	{
		Preferences.SetPreference("Get full lives notifications", livesCheckbox.value);
		LifeManager.instance.UpdateLocalNotification();
	}
	
	public void OnChallengeToggle()
	{
		Preferences.SetPreference("Get challenge notifications", challengeCheckbox.value);
		SharedManagers.challengeManager.UpdateLocalNotification();
	}
	
	public void OnCloseButtonRelease()
	{
		Destroy(this.gameObject);
	}
}
