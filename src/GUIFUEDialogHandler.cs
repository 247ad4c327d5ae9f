/*
 * Forwards a close press to OnRelease and sends the back button to the meta map.
 */
using System;
using UnityEngine;

public class GUIFUEDialogHandler : MonoBehaviour
{
	public Action OnRelease;

	public void OnCloseRelease()
	{
		if(OnRelease != null)
		{
			OnRelease();
		}
	}
	
	public void OnBackButtonClicked()
	{
		Managers.boardManager.ReturnToMetaMap(false, false);
	}
}
