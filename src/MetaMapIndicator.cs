/*
 * Shows the player's own map marker, with "you" text until a logged-in profile picture loads. The
 * picture is kept in a static texture, and the ID it belongs to is kept per instance, to avoid
 * reloading on a repeated login. SetCurrentNode moves the marker between nodes' lists, and a click
 * on the picture goes to the current node.
 */
using Facebook.Unity;
using UnityEngine;

public class MetaMapIndicator : MonoBehaviour
{	
	public GameObject profilePicPlaceholder;
	public GameObject youText;
	
	private string _fbid;
	private MetaMapNode _currentNode;
	private static Texture _profilePicTexture = null;

	private void Start()
	{
		youText.SetActive (true);
        profilePicPlaceholder.SetActive(false);
		
		FacebookManager facebookManager = SharedManagers.facebookManager;
		facebookManager.OnLoginChanged += OnFBLoginChanged;
		
		if(facebookManager.IsFBLoggedIn())
		{
			OnFBLoginChanged(true);
		}

		tk2dUIItem uiItem = profilePicPlaceholder.GetComponent<tk2dUIItem>();
		uiItem.OnClick += OnIndicatorClicked;
	}

	private void OnDestroy()
	{
		SharedManagers.facebookManager.OnLoginChanged -= OnFBLoginChanged;
    }

    private void OnIndicatorClicked()
    {
        if (_currentNode != null)
        {
			_currentNode.OnFriendPicClick();
        }
    }
	
	private void OnFBLoginChanged(bool isLoggedIn)
	{
		if(isLoggedIn)
		{
			FacebookManager facebookManager = SharedManagers.facebookManager;
			string newFBID = facebookManager.GetFBID();
			
			// Reloads when nothing is cached or the account differs from the ID this instance last
			// applied.
			if((_profilePicTexture == null) || (newFBID != _fbid))
			{
				facebookManager.LoadSelfPicture(OnProfilePictureAvailable);
			}
			else
			{
				OnProfilePictureAvailable(newFBID, _profilePicTexture);
			}
		}
	}
	
	private void OnProfilePictureAvailable(string fbid, Texture texture)
	{
		if((_profilePicTexture != null) && (fbid == _fbid))
		{
			return;	// We already have this picture for this player.
		}
		
		_fbid = fbid;
		_profilePicTexture = texture;
		profilePicPlaceholder.GetComponent<Renderer>().material.mainTexture = texture;
		profilePicPlaceholder.SetActive(true);
        youText.SetActive(false);
	}
	
	public void SetCurrentNode(MetaMapNode newNode)
    {
        // Leaves the old node only when the node changes; passing null detaches the marker from
        // every node.
        if(_currentNode != null && _currentNode != newNode)
        {
            _currentNode.RemovePlayerIndicatorFromList(gameObject);
        }

        _currentNode = newNode;

        if(_currentNode != null)
        {
            _currentNode.AddPlayerIndicatorToList(gameObject);
        }
	}
}
