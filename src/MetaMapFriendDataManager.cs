using System.Collections.Generic;
using UnityEngine;

public class MetaMapFriendDataManager : MonoBehaviour
{	
	private Dictionary<string, GameObject> _pendingFriendIndicators = new Dictionary<string, GameObject> ();    //Stores the friend pictures that have not been loaded
    private Dictionary<string, MetaMapFriendData> _friendDataMap = new Dictionary<string, MetaMapFriendData>();
    private List<string> _friendsIndicators = new List<string>();
    private bool _destroyed;

    private void Awake()
    {
		SharedManagers.facebookManager.OnLoginChanged		+= OnFacebookLoginChanged;
		PersistedFriendDataManager.instance.OnFriendPublicDataAvailable += OnFriendDataAvailable;
    }

    // Friends are placed once the player's indicator stands on its node (MetaMapManager.Start), so it keeps its place there.
    private void Start()
    {
        LoadFriendProgressData();
    }

	private void OnDestroy()
	{
		_friendsIndicators.Clear ();
		_destroyed = true;
		SharedManagers.facebookManager.OnLoginChanged		-= OnFacebookLoginChanged;

		if (PersistedFriendDataManager.InstanceInitialized())	// This check is necessary, sometimes called when exiting app.
		{
			PersistedFriendDataManager.instance.OnFriendPublicDataAvailable -= OnFriendDataAvailable;
		}
	}

	private void OnFacebookLoginChanged(bool isLoggedIn)
	{
		if (isLoggedIn)
		{
			LoadFriendProgressData();
		}
		else
		{
			ClearFriendProgressData();
		}
	}

    private void LoadFriendProgressData()
    {
        if (Facebook.Unity.FB.IsLoggedIn)
        {
            PersistedFriendDataManager.instance.GetFriendPublicData();
        }
    }

    // Delegate callback for FB Loading friends data. We use this to update the meta map progress indicators for FB friends.
    private void OnFriendDataAvailable(IDictionary<string, PublicPersistedData> friendDataSet)
    {
        var selfFBID = SharedManagers.facebookManager.GetFBID();
        var levelManager = SharedManagers.levelManager;
        var facebookManager = SharedManagers.facebookManager;
        var metamapManager = MetaMapManager.instance;

        // Go through all of our facebook friends and see if we should create a metamap indicator for them
        foreach (var friendData in friendDataSet.Values)
        {
            if (_friendsIndicators.Contains(friendData.playerFBID))
                continue;

            // Either we don't have the friend's id or the friend data just represents ourself or we havent played past one level
            if (string.IsNullOrEmpty(friendData.playerFBID) || (friendData.playerFBID == selfFBID) || friendData.maxLevelPlayed <= 0)
                continue;

            _friendsIndicators.Add(friendData.playerFBID);

            // We roll through the friend's levels backwards until we find the most recent one that has a meta map node.
            MetaMapNode node = null;
            for (int i=Mathf.Min(friendData.maxLevelPlayed, levelManager.levelNames.Count)-1; i >= 0; --i)
            {
                var sceneName = levelManager.levelNames[i].sceneName;
                node = metamapManager.GetNodeForLevel(sceneName);
                if (node != null)
                {
                    break;
                }
            }

            // We found a meta map node to display the friend indicator over.
            if (node != null)
            {
                // Remove this friend entry if it already exists.
                MetaMapFriendData data = null;
                if(_friendDataMap.TryGetValue(friendData.playerFBID, out data))
                {
                    CleanupFriendData(data);
                    _friendDataMap.Remove(friendData.playerFBID);
                }

                // Create the map indicator object and start loading the friend's profile pic.
                var mapData = new MetaMapFriendData();
                mapData.fbid = friendData.playerFBID;
                mapData.mapNode = node;
                _friendDataMap.Add(friendData.playerFBID, mapData);

                //Set the indicator on the metagame map
                var friendIndicatorObject = node.CreateFriendIndicator();
                if (friendIndicatorObject != null)
                {
                    _pendingFriendIndicators[mapData.fbid] = friendIndicatorObject;
                    facebookManager.LoadFriendPicture(friendData.playerFBID, OnFriendPictureAvailable);
                }
            }
        }
    }

    private void OnFriendPictureAvailable(string fbid, Texture texture)
    {
        if (_destroyed)
        {
            return;
        }

        // If the friend data is gone, then they have been destroyed and we can return
		MetaMapFriendData friendData = null;
		if(!_friendDataMap.TryGetValue(fbid, out friendData))
		{
			return;
		}

        GameObject mapIndicatorObject = null;
        // Find the map object.
        if (_pendingFriendIndicators.ContainsKey(fbid))
        {
            mapIndicatorObject = _pendingFriendIndicators[fbid];
        }

        // If we found it, set the profile and reparent it.
        if (mapIndicatorObject != null)
        {
            MetaMapFriendIndicator indicator = mapIndicatorObject.GetComponent<MetaMapFriendIndicator>();
            indicator.SetTexture(texture);
            friendData.friendPic = mapIndicatorObject;

            _pendingFriendIndicators.Remove(fbid);
        }
    }

    private void ClearFriendProgressData()
    {
        foreach(MetaMapFriendData mapData in _friendDataMap.Values)
        {
            GameObject pending = null;
            if (_pendingFriendIndicators.TryGetValue(mapData.fbid, out pending) && pending != null)
            {
                mapData.friendPic = pending;
            }
            CleanupFriendData(mapData);
        }

        _pendingFriendIndicators.Clear();
        _friendDataMap.Clear();
		_friendsIndicators.Clear();
    }

    private void CleanupFriendData(MetaMapFriendData friendData)
    {
        if (friendData.friendPic != null)
        {
            friendData.mapNode.RemoveFriendPic(friendData.friendPic);
            Destroy(friendData.friendPic);
        }
    }
}

public class MetaMapFriendData
{
    public string fbid;
    public MetaMapNode mapNode;
    public GameObject friendPic;
}
