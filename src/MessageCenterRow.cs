/*
 * Shows one message in the message center list. SetMessageData sets the title, description and
 * icon from the message manager and requests the sender's picture unless the sender is the fake
 * friend id. Checkbox changes are reported back to the dialog that filled the row.
 */
using System;
using UnityEngine;

public class MessageCenterRow : MonoBehaviour {
    public UILabel titleText;
    public UILabel descriptionText;
    public UISprite icon;
    public UITexture friendPic;
    public UIToggle checkbox;

    [NonSerialized]
    public MessageData messageData;

    private MessageCenterDialog _dialog;
    /// <summary>
    /// Set on destroy so that a picture arriving after the row is gone is dropped.
    /// </summary>
    private bool _destroyed = false;

    void OnDestroy()
    {
        _destroyed = true;
    }
    
    public void SetMessageData(MessageData data, MessageCenterDialog dialog) {
        messageData = data;
        _dialog = dialog;

        if (data.senderID != MessageManager.FakeFriendID)
        {
            SharedManagers.facebookManager.LoadFriendPicture(data.senderID, SetFriendPicTexture);
        }

        titleText.text = MessageManager.instance.GetTitleForMessage(data);
        descriptionText.text = MessageManager.instance.GetDescriptionForMessage(data);
        
        icon.spriteName = MessageManager.instance.GetIconSpriteNameForMessage(data);
    }
    
    public void SetFriendPicTexture(string fbid, Texture texture)
	{
        if (_destroyed)
        {
            return;
        }
        friendPic.mainTexture = texture;
	}

    public bool GetSelected() {
        return checkbox.value;
    }

    public void SetSelected(bool value) {
        checkbox.value = value;
    }

    public void OnToggle() {
		// A row not yet given a dialog ignores toggles.
		if(_dialog != null)
			_dialog.OnRowSelectChange(this, checkbox.value);
    }
}
