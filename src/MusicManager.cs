using UnityEngine;

/// <summary>
/// The music states of the sound engine object (tagged "SoundEngine"). Music is not played here.
/// </summary>
public class MusicManager : MonoBehaviour {
	public void UpdateMusicState(SoundManager.AudioStates state) {
	}

	public void BossBattleMusicState(SoundManager.AudioStates state) {
	}
}
