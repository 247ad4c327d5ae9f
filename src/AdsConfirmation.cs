/*
 * Shows a confirmation popup for one rewarded-video reward and runs a callback when it is
 * dismissed. Show activates the one icon that matches the reward type, localizes the label text
 * and stores the callback. The button handler then runs that callback and destroys the popup, so
 * each popup is used for a single confirmation.
 */
using System;
using UnityEngine;

public class AdsConfirmation : MonoBehaviour 
{	
	public GameObject extraBallsIcon;
	public GameObject livesIcon;
	public GameObject extraGreenPegsIcon;
	public GameObject superGuideIcon;
	public GameObject ringOfFireIcon;
	public GameObject timeBombExtenderIcon;

	private Action _action;

	public UILabel label;

	public void Show(AdsPopUpButton.RVRewardType type, string textId, Action action)
	{

		// Each case turns on exactly one of the six icons and turns off the other five, so an icon
		// left visible from an earlier call is hidden again.
		switch(type)
		{
		case AdsPopUpButton.RVRewardType.ExtraBalls:
			extraBallsIcon.SetActive(true);
			livesIcon.SetActive(false);
			extraGreenPegsIcon.SetActive(false);
			superGuideIcon.SetActive(false);
			ringOfFireIcon.SetActive(false);
			timeBombExtenderIcon.SetActive(false);
			break;
		case AdsPopUpButton.RVRewardType.Lives:
			extraBallsIcon.SetActive(false);
			livesIcon.SetActive(true);
			extraGreenPegsIcon.SetActive(false);
			superGuideIcon.SetActive(false);
			ringOfFireIcon.SetActive(false);
			timeBombExtenderIcon.SetActive(false);
			break;
		case AdsPopUpButton.RVRewardType.ExtraGreenPegs:
			extraBallsIcon.SetActive(false);
			livesIcon.SetActive(false);
			extraGreenPegsIcon.SetActive(true);
			superGuideIcon.SetActive(false);
			ringOfFireIcon.SetActive(false);
			timeBombExtenderIcon.SetActive(false);
			break;
		case AdsPopUpButton.RVRewardType.SuperGuide:
			extraBallsIcon.SetActive(false);
			livesIcon.SetActive(false);
			extraGreenPegsIcon.SetActive(false);
			superGuideIcon.SetActive(true);
			ringOfFireIcon.SetActive(false);
			timeBombExtenderIcon.SetActive(false);
			break;
		case AdsPopUpButton.RVRewardType.RingOfFire:
			extraBallsIcon.SetActive(false);
			livesIcon.SetActive(false);
			extraGreenPegsIcon.SetActive(false);
			superGuideIcon.SetActive(false);
			ringOfFireIcon.SetActive(true);
			timeBombExtenderIcon.SetActive(false);
			break;
		case AdsPopUpButton.RVRewardType.TimeBombExtender:
			extraBallsIcon.SetActive(false);
			livesIcon.SetActive(false);
			extraGreenPegsIcon.SetActive(false);
			superGuideIcon.SetActive(false);
			ringOfFireIcon.SetActive(false);
			timeBombExtenderIcon.SetActive(true);
			break;
		}

		// The callback is only stored here. It runs later from onButtonClicked, so the reward is
		// not granted until the player presses the button.
		_action = action;
		this.label.text = SharedManagers.localizationManager.GetLocalizedString( textId );
	}

	public void onButtonClicked()
	{
		// A null action is allowed. The button then only closes the popup.
		if (_action != null)
		{
			_action();
		}

		// Destroying the popup after the callback means the callback still runs while this object
		// exists, and the popup cannot fire a second time.
		GameObject.Destroy(gameObject);
	}
}
