// Stand-in for the Wwise sound engine's Unity integration: no audio here, the calls are accepted and do nothing.
using UnityEngine;

public static class AkSoundEngine
{
	public static int WakeupFromSuspend() { return 1; }
}

public class AkInitializer : MonoBehaviour
{
	public static uint PostEvent(string eventName, GameObject gameObject) { return 0; }
}
