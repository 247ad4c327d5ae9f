/*
 * Fills in an event reward dialog. SetBoostType looks up the boost by its enum value and shows its
 * localized name and icon. It then checks whether the current event's first max-reward item
 * matches one of the configured shard entries; if so, it shows that shard's icon with a plus sign.
 * Both shard icons are hidden when no entry matches or when the completed puzzle count already
 * exceeds the count needed for max reward, and the main icon then takes the plus icon's position.
 * OnDismiss tells the map's event icon the dialog is done, then destroys it.
 */
using UnityEngine;

public class EventRewardDialog : MonoBehaviour
{
    //
    // Fields
    //
    public UILabel description;
    public UISprite icon;

    public UISprite shardIcon;
    public UISprite shardPlusIcon;

    /// <summary>
    /// Inspector-set lookup from boost type to shard sprite; it is searched in order and the first
    /// matching entry wins.
    /// </summary>
    public ShardIconInfo[] shards;

    //
    // Methods
    //
    public void SetBoostType(Boost.BoostType boostType)
    {
        // The enum value is used directly as the index into the boost manager's list, so that
        // list's order must match the enum's numeric values.
        Boost boost = SharedManagers.boostManager.boosts[(int)boostType];
        description.text = SharedManagers.localizationManager.GetLocalizedString(boost.BoostNameStringKey);
        if (icon != null)
        {
            icon.atlas = boost.iconSpriteAtlas;
            // Uses the large sprite when one is named and falls back to the regular icon sprite
            // otherwise.
            if (string.IsNullOrEmpty(boost.largeIconSpriteName) == false)
            {
                icon.spriteName = boost.largeIconSpriteName;
            }
            else
            {
                icon.spriteName = boost.iconSpriteName;
            }
        }

        EventData currentEvent = SharedManagers.eventManager.GetCurrentEvent();
        // Only the first entry of the event's max reward contents decides which shard sprite is
        // looked up.
        Boost.BoostType shardType = currentEvent.maxRewardContents[0].GetItemAsBoost();

        bool shouldShowShardIcon = false;
        if (shards != null && shards.Length > 0)
        {
            // Stays -1 when no shard entry has the reward's type, which leaves the shard icons
            // hidden.
            int shardIndex = -1;
            for (int i = 0; i < shards.Length; ++i)
            {
                if (shards[i].type == shardType)
                {
                    shardIndex = i;
                    break;
                }
            }

            if (shardIndex >= 0)
            {
                shardIcon.atlas = shards[shardIndex].iconAltas;
                shardIcon.spriteName = shards[shardIndex].spriteName;
                shouldShowShardIcon = true;
            }
        }

        //we don't show the "+" if you've completed enough puzzles in this event already to max out rewards
        if (shouldShowShardIcon && currentEvent.GetCompletedPuzzleCount() > currentEvent.puzzlesNeededForMaxReward)
        {
            // The test is strictly greater: with 10 puzzles needed, 10 completed still shows the
            // plus, while 11 hides it.
            shouldShowShardIcon = false;
        }

        if (shouldShowShardIcon)
        {
            shardIcon.gameObject.SetActive(true);
            shardPlusIcon.gameObject.SetActive(true);
        }
        else
        {
            shardIcon.gameObject.SetActive(false);
            shardPlusIcon.gameObject.SetActive(false);
            // Move the icon to the middle
            icon.transform.localPosition = shardPlusIcon.transform.localPosition;
        }
    }

    public void OnDismiss()
    {
        // The event icon is notified before the dialog object is destroyed.
        MetaMapManager.instance.uiController.eventIcon.NotifyRewardDialogDone();
        Destroy(gameObject);
    }
}

/// <summary>
/// Serializable so the shards array can be edited in the Unity inspector.
/// </summary>
[System.Serializable]
public class ShardIconInfo
{
    public Boost.BoostType type;
    public UIAtlas iconAltas;
    public string spriteName;
}
