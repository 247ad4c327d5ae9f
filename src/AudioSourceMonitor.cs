/*
 * Tells whether audio from another app is playing. Start asks the platform to report changes to
 * this object's OnAudioSourceChanged, which raises OnOtherSourcePlaybackChanged.
 */
using System;
using UnityEngine;

public class AudioSourceMonitor : MonoBehaviour
{
	public event Action<bool> OnOtherSourcePlaybackChanged;

	void Start()
	{
		Platform.RegisterAudioSourceChangeNotifications(gameObject.name, "OnAudioSourceChanged");
	}

	public bool IsOtherAudioPlaying()
	{
		return Platform.IsOtherAudioPlaying();
	}

	void OnAudioSourceChanged(string otherAudioPlaying)
	{
		bool playing;
		bool.TryParse(otherAudioPlaying, out playing);
		if (OnOtherSourcePlaybackChanged != null)
		{
			OnOtherSourcePlaybackChanged(playing);
		}
	}
}
