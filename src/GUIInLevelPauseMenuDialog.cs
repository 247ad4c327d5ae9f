using System;
using UnityEngine;

public class GUIInLevelPauseMenuDialog : MonoBehaviour 
{
	#region Ui components
	public UIButton musicBtn;
	public UIButton sfxBtn;
	public UILabel headerText;

	public GameObject facebookButton;

	public GameObject musicOnIcon;
	public GameObject musicOffIcon;
	
	public GameObject soundFXOnIcon;
	public GameObject soundFXOffIcon;
	#endregion
	
	#region State control
	private System.Action _resumeCallback;
	private System.Action _replayCallback;
	private System.Action _quitCallback;

	private bool _hasResult;
	#endregion
	
	#region Lifecycle
	void Start()
	{
		// Hide the FB button if we're logged in
		if (SharedManagers.facebookManager.IsFBLoggedIn())
			facebookButton.SetActive(false);

		// Register event
		SharedManagers.facebookManager.OnLoginChanged += OnFBLoginChanged;

		SharedManagers.audioSourceMonitor.OnOtherSourcePlaybackChanged += OnOtherSourcePlaybackChanged;

		bool isOtherSourcePlaying = SharedManagers.audioSourceMonitor.IsOtherAudioPlaying();

		if(!isOtherSourcePlaying != musicBtn.isEnabled)
		{
			if(isOtherSourcePlaying)
				musicBtn.isEnabled = false;
			else 
				musicBtn.isEnabled = true;
		}

		if(!isOtherSourcePlaying != sfxBtn.isEnabled)
		{
			if (isOtherSourcePlaying)
				sfxBtn.isEnabled = false;
			else
				sfxBtn.isEnabled = true;
		}
	}

	void OnDestroy()
	{
		SharedManagers.audioSourceMonitor.OnOtherSourcePlaybackChanged -= OnOtherSourcePlaybackChanged;
		SharedManagers.facebookManager.OnLoginChanged -= OnFBLoginChanged;
	}

	void OnOtherSourcePlaybackChanged(bool othersPlaying)
	{
		if(!othersPlaying != musicBtn.isEnabled)
		{
			if(othersPlaying)
				musicBtn.isEnabled = false;
			else 
				musicBtn.isEnabled = true;
		}
		
		if(!othersPlaying != sfxBtn.isEnabled)
		{
			if(othersPlaying)
				sfxBtn.isEnabled = false;
			else
				sfxBtn.isEnabled = true;
		}
	}
	#endregion
	
	#region Public API
	public void Activate(System.Action resumeCallback, System.Action replayCallback, System.Action quitCallback)
	{
		_resumeCallback = resumeCallback;
		_replayCallback = replayCallback;
		_quitCallback = quitCallback;
		
		// Initialise sound icons to current setting value
		updateMusic();
		updateSoundFX();

		// Pause gestures on the touch target while the dialog is visible
		Managers.objectRegistry.touchTarget.SetGesturesEnabled(false);
	}
	#endregion
	
	#region GUI callbacks
	public void OnHomeButtonRelease()
	{
		// Ignore if we already have a result
		if (_hasResult)
			return;

		_hasResult = true;

		// Will be null if no callback is required.
		if (_quitCallback != null)
			_quitCallback();

		CloseDialog();
	}

	public void OnReplayButtonRelease()
	{
		// Ignore if we already have a result
		if (_hasResult)
			return;

		_hasResult = true;
		
		if (_replayCallback != null)
			_replayCallback();

		CloseDialog();
	}
	
	public void OnResumeButtonRelease()
	{
		// Ignore if we already have a result
		if (_hasResult)
			return;

		_hasResult = true;
		
		if (_resumeCallback != null)
			_resumeCallback();

		CloseDialog();
	}
	
	/// <summary>
	/// On music icon clicked, the sound event should have already be played by the GenericButton class
	/// </summary>
	public void OnToggleMusicButtonRelease()
	{
	}
	
	void updateMusic()
	{
		bool musicEnabled = Preferences.GetPreference("Enable music");
		
		musicOnIcon.SetActive(musicEnabled);
		musicOffIcon.SetActive(!musicEnabled);
	}
	
	/// <summary>
	/// On sfx icon clicked, the sound event should have already be played by the GenericButton class
	/// </summary>
	public void OnToggleSoundFXButtonRelease()
	{
	}

	void updateSoundFX()
	{
		bool sfxEnabled = Preferences.GetPreference("Enable sound");
		
		soundFXOnIcon.SetActive(sfxEnabled);
		soundFXOffIcon.SetActive(!sfxEnabled);

		if (!sfxEnabled)
			Managers.soundManager.StopAllSoundFX();
	}

	/// <summary>
	/// When FB login state changes, some menu items may change.
	/// </summary>
	/// <param name="loggedIn"></param>
	public void OnFBLoginChanged(bool loggedIn)
	{
		if (loggedIn) {
			facebookButton.SetActive(false);
		}
		else {
			facebookButton.SetActive(true);
		}
	}

	public void OnFacebookButtonRelease()
	{
		SharedManagers.facebookManager.FBLogin("IN_SESSION");
	}

	public void OnHelpButtonRelease()
	{
		// Check for Tesla
		if (GameDataTunables.IsTeslaEnabled())
		{
			// Use Tesla
			TeslaActivate.OpenHelp();
			return;
		}

		string playerID = string.Empty;
		if (Facebook.Unity.FB.IsLoggedIn)
		{
			playerID = PersistedDataManager.instance.GetFBID();
		}
		else
		{
			playerID = PersistedDataManager.instance.GetPlayerID();
		}

		string helpURL = GUIMetaMapPauseMenuDialog.GetLocalizedHelpURL(playerID);
		Application.OpenURL(helpURL);
	}

	void CloseDialog()
	{
		Managers.objectRegistry.touchTarget.SetGesturesEnabled(true);

		// Remove the callback
		SharedManagers.facebookManager.OnLoginChanged -= OnFBLoginChanged;
		
		Destroy(gameObject);
	}
	#endregion

	void Update()
	{
		updateMusic();
		updateSoundFX();
	}
}
