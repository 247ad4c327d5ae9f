/*
 * Drives the button that offers a rewarded video ad for a chosen reward type. Show sets the icon
 * and the localized label for that reward. A click first passes the input gate and the network
 * check, then either plays an IronSource rewarded video or shows a native "no offers" alert. A
 * metrics event is sent whenever the click passes those two checks. Enable toggles both the input
 * gate and the child effect components. Hide destroys the button, and it is also the callback the
 * alert invokes.
 */
using UnityEngine;

public class AdsPopUpButton : MonoBehaviour
{
	public enum RVRewardType
	{
		Lives,
		ExtraBalls,
		ExtraGreenPegs,
		SuperGuide,
		RingOfFire,
		TimeBombExtender,
		EggNet,
	}

	public UIButton button;
	public const int EXTRA_BALLS_POL_NUM = 1;
	public const int TIME_BOMB_POL_TURNS = 2;

	public GameObject livesIcon;
	public GameObject extraBallsIcon;
	public GameObject extraGreenPegsIcon;
	public GameObject superGuideIcon;
	public GameObject ringOfFireIcon;
	public GameObject timeBombExtenderIcon;

	public UILabel label;

	/// <summary>
	/// Filled lazily on the first Enable call, so the child lookup runs once and later calls reuse
	/// the same array.
	/// </summary>
	private InstantiateAfterDelay[] uiEffects;
	/// <summary>
	/// Starts true, so clicks work until Enable(false) is called.
	/// </summary>
	private bool acceptInput = true;

	public Vector3 screenPosition = new Vector3(0f,0f,-5f);


	public void Start()
	{

	}

	public void NoMoreOffers(string param)
	{

		var LocalizationManagerInstance = SharedManagers.localizationManager;
		string title = LocalizationManagerInstance.GetLocalizedString("ADS_NETWORK_ERROR_TITLE");
		string body = LocalizationManagerInstance.GetLocalizedString("ADS_NETWORK_ERROR_BODY");
		// Passes this object and the method name "Hide" as the alert callback, so dismissing the
		// alert is expected to call Hide and destroy the button.
		NativeAlertHelper.ShowNativeAlert(title, body, gameObject, "Hide", string.Empty);
	}

	public void OnDestroy()
	{

	}

	public void OnButtonClicked()
	{
		if (!acceptInput)
		{
			return;
		}

		// If there is no connection, nothing further happens, and no video or metrics event is
		// triggered.
		if (!NetworkHelper.CheckForActiveNetworkConnection(gameObject, true))
		{
			return;
		}

		// The mediator is asked first so that showRewardedVideo is only called when a video is
		// ready. Otherwise the player gets the network-error alert instead.
		if( SharedManagers.adsMediatorManager.IsRVAvailable() )
		{
		    IronSource.Agent.showRewardedVideo();
		}
		else
		{
			NoMoreOffers(string.Empty);
		}

		// Sent after either branch, so the event is recorded whether or not a video actually
		// played.
		MetricsManager.SendPELBERIXCustomEvents("2654", string.Empty, "video_available", "click_watch", string.Empty, "ea_2_ad_start", string.Empty, false);
	}

	public void Enable(bool e)
	{
		acceptInput = e;

		// The children are gathered only on the first call. Effect components added to the
		// hierarchy later are not picked up.
		if (uiEffects == null)
		{
			uiEffects = GetComponentsInChildren<InstantiateAfterDelay>();
		}
		
		int len = uiEffects.Length;
		for (int i = 0; i < len; i++)
		{
			uiEffects[i].enabled = acceptInput;
		}

	}

	/// <summary>
	/// Convenience overload that forwards zero vectors to the full Show.
	/// </summary>
	public void Show(RVRewardType type, string textId)
	{
		Show(type, textId, Vector3.zero, Vector3.zero);
	}

	public void Show(RVRewardType type, string textId, Vector3 from, Vector3 to)
	{

		// Each case enables only the icon for the given reward and disables the other five.
		switch(type)
		{
		case RVRewardType.ExtraBalls:
			extraBallsIcon.SetActive(true);
			livesIcon.SetActive(false);
			extraGreenPegsIcon.SetActive(false);
			superGuideIcon.SetActive(false);
			ringOfFireIcon.SetActive(false);
			timeBombExtenderIcon.SetActive(false);
			break;
		case RVRewardType.Lives:
			extraBallsIcon.SetActive(false);
			livesIcon.SetActive(true);
			extraGreenPegsIcon.SetActive(false);
			superGuideIcon.SetActive(false);
			ringOfFireIcon.SetActive(false);
			timeBombExtenderIcon.SetActive(false);
			break;
		case RVRewardType.ExtraGreenPegs:
			extraBallsIcon.SetActive(false);
			livesIcon.SetActive(false);
			extraGreenPegsIcon.SetActive(true);
			superGuideIcon.SetActive(false);
			ringOfFireIcon.SetActive(false);
			timeBombExtenderIcon.SetActive(false);
			break;
		case RVRewardType.SuperGuide:
			extraBallsIcon.SetActive(false);
			livesIcon.SetActive(false);
			extraGreenPegsIcon.SetActive(false);
			superGuideIcon.SetActive(true);
			ringOfFireIcon.SetActive(false);
			timeBombExtenderIcon.SetActive(false);
			break;
		case RVRewardType.RingOfFire:
			extraBallsIcon.SetActive(false);
			livesIcon.SetActive(false);
			extraGreenPegsIcon.SetActive(false);
			superGuideIcon.SetActive(false);
			ringOfFireIcon.SetActive(true);
			timeBombExtenderIcon.SetActive(false);
			break;
		case RVRewardType.TimeBombExtender:
			extraBallsIcon.SetActive(false);
			livesIcon.SetActive(false);
			extraGreenPegsIcon.SetActive(false);
			superGuideIcon.SetActive(false);
			ringOfFireIcon.SetActive(false);
			timeBombExtenderIcon.SetActive(true);
			break;
		}

		UIAnchor anchor = this.gameObject.GetComponent<UIAnchor>();
		// Clearing runOnlyOnce keeps the NGUI anchor repositioning the button instead of placing
		// it a single time. This requires a UIAnchor on the same object.
		anchor.runOnlyOnce = false;

		this.label.text = SharedManagers.localizationManager.GetLocalizedString( textId );
	}

	public void Hide( string param = "" )
	{
		GameObject.Destroy(gameObject);
	}
}
