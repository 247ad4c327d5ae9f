/*
 * Warning dialog whose close and give-up buttons each run their optional callback and then destroy
 * the dialog; ShowLoseLifeText reveals an extra label.
 */
using UnityEngine;
using System;

public class PointOfLossWarningDialog : MonoBehaviour
{
	public GameObject loseLifeLabel;
	
	[HideInInspector] public Action declineWawrningCallback;
	[HideInInspector] public Action dlgCloseCallback;
	
	public void OnCloseButtonClicked()
	{		
		if(dlgCloseCallback != null)
		{
			dlgCloseCallback();
		}
		
		DestroyObject(this.gameObject);
	}
	
	public void OnGiveUpButtonClicked()
	{		
		if(declineWawrningCallback != null)
		{
			declineWawrningCallback();
		}
		
		DestroyObject(this.gameObject);
	}
	
	public void ShowLoseLifeText()
	{
		loseLifeLabel.SetActive(true);
	}
}
