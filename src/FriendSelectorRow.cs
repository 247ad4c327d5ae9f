/*
 * One selectable friend entry: SetFriend stores the ID and owning dialog, requests the picture and
 * fills the name, and checkbox toggles are forwarded to the dialog's OnRowSelectChange.
 */
using UnityEngine;


public class FriendSelectorRow : MonoBehaviour
{
	public UILabel friendName;
	public UITexture friendPic;
	public UIToggle checkbox;

	public string friendID;
	public string lowercaseFriendName;

	private bool _destroyed;
	private FriendSelectorDialog _dialog;
	
	// Called when Destroy is called on this object.
	private void OnDestroy()
	{
		_destroyed = true;
	}

	public void SetFriend(string friendID, FriendSelectorDialog dialog)
	{
		this.friendID = friendID;
		_dialog = dialog;
		
		if (friendID != null)
		{
			SharedManagers.facebookManager.LoadFriendPicture(friendID, SetFriendPicTexture);
			string name = SharedManagers.facebookManager.GetFBFriendName(friendID);
			friendName.text = name;
			lowercaseFriendName = name.ToLower();
		}
	}

	public void SetFriendPicTexture(string fbid, Texture texture)
	{
		// The picture arrives through a callback that can come after this row was destroyed; the
		// flag set in OnDestroy makes such late calls do nothing.
		if (_destroyed)
		{
			return;
		}
		friendPic.mainTexture = texture;
	}

    public bool GetSelected()
    {
        return checkbox.value;
    }

    public void SetSelected(bool value)
    {
        checkbox.value = value;
    }

	public void OnToggle()
	{
		if (_dialog != null)
		{
			_dialog.OnRowSelectChange(this, checkbox.value);
		}
	}
}
