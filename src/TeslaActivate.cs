using UnityEngine;

// Stand-in for the help desk plug-in's entry point: opens the game's help page instead of the in-app help desk.
public static class TeslaActivate {
	public static void OpenHelp() {
		PDebug.Log("Opening help");
		Application.OpenURL(GUIMetaMapPauseMenuDialog.GetLocalizedHelpURL(PersistedDataManager.instance.GetPlayerID()));
	}
}
