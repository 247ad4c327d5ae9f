/*
 * Shows the icon of an event's grand-prize boost; when dismissed, it tells the metamap event icon
 * the dialog is done and destroys itself.
 */
using UnityEngine;

public class EventMaxRewardDialog : MonoBehaviour
{
	public UISprite icon;

	public void SetBoostType(Boost.BoostType boostType)
	{
		Boost boost = SharedManagers.boostManager.boosts[(int) boostType];
		icon.atlas = boost.iconSpriteAtlas;

		if (!string.IsNullOrEmpty(boost.largeIconSpriteName))
		{
			icon.spriteName = boost.largeIconSpriteName;
		}
		else
		{
			icon.spriteName = boost.iconSpriteName;
		}
	}

	public void OnDismiss()
	{
		MetaMapManager.instance.uiController.eventIcon.NotifyMaxRewardDialogDone();
		Destroy(gameObject);
	}
}
