using UnityEngine;

// The settings dialogs' music and sound buttons: a press switches the setting the button stands for.
public class SettingButton : MonoBehaviour
{
	void OnClick()
	{
		Preferences.Toggle(name == "musicBtn" ? Preferences.enableMusic : Preferences.enableSound);
	}
}
