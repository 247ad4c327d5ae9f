/*
 * Opens the board manager's pause menu dialog when this object's tk2dUIItem is pressed down.
 */
using UnityEngine;

public class SettingsButton : MonoBehaviour {

	void Start () 
	{
		tk2dUIItem item = GetComponent<tk2dUIItem>();
		item.OnDown += OnDown;
	}
		
	void OnDown()
	{
		Managers.boardManager.ShowPauseMenuDialog();
	}
}
