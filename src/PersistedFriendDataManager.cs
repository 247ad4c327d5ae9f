/*
 * Gathers public data for the signed-in user's app friends and raises OnFriendPublicDataAvailable
 * with one combined dictionary. It first uses local file cache entries younger than 40 minutes and
 * fetches the remaining friends through a Loader. GetFriendPublicData waits for login and the
 * friends list. If the last query was under an hour ago it replays _lastServerQueryResult;
 * otherwise it runs QueryForFriendData. Cache reads and cache writes are spread across frames in
 * batches of ten. _lastServerQueryResult is the shared store that both cache hits and loader
 * responses fill and that listeners receive.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Endure;
using UnityEngine;
using Facebook.Unity;


/// <summary>
/// Manages the public persisted data of the user's Facebook friends.
/// Data is loaded from the server using a Loader
/// and cached in local file storage.
/// </summary>
public class PersistedFriendDataManager : MonoBehaviour
{
	public const string StaticInstanceName = "_PersistedFriendDataManager";
	public event Action<IDictionary<string, PublicPersistedData>> OnFriendPublicDataAvailable;

    static PersistedFriendDataManager _instance = null;
    /// <summary>
    /// Lazily creates a GameObject that persists across scene loads and carries this component.
    /// PersistedDataManager.instance is touched first so that it exists before this object does.
    /// </summary>
    public static PersistedFriendDataManager instance
    {
        get
        {
            if (_instance == null)
            {
                // Instantiate a base object
                // Ensure that PersistedDataManager is already instantiated
                // so it will be cleaned up last
                PersistedDataManager dataManager = PersistedDataManager.instance;

                GameObject obj = new GameObject(StaticInstanceName);
                DontDestroyOnLoad(obj);
                _instance = obj.AddComponent<PersistedFriendDataManager>();
            }
            return _instance;
        }
    }
    public static bool InstanceInitialized()
    {
        return _instance != null;
    }

    const float ServerQueryIntervalSeconds = 60*60.0f;//refresh every 60 minutes for now
    const float MaxCachedFriendDataAgeSeconds = 40*60.0f;//use local cached version only if it's within 40 minutes
    const float FriendsDataCheckIntervalSeconds = 300.0f;//5 minutes
    const string FileCacheKeyPrefix = "friend_data_";
    const int MaxFriendsToProcessPerFrame = 10;

    Loader<PublicPersistedData> _publicDataLoader = null;
    string[] _lastFBFriendsList = null;
    DateTime _lastQueryTime = DateTime.MinValue;
    Dictionary<string, PublicPersistedData> _lastServerQueryResult = new Dictionary<string, PublicPersistedData>();
    List<string> _friendsToLoad = new List<string>();

    void Start()
    {
        // The loader posts to the same server URL that PersistedDataManager uses.
        _publicDataLoader = Loader<PublicPersistedData>.Create(UnityHttpStringPoster.GetInstance(),PersistedDataManager.GetServerURL());
    }

    /// <summary>
    /// Get the public data
    /// </summary>
    public void GetFriendPublicData()
    {
        StartCoroutine(GetFriendPublicDataCoroutine());
    }

    IEnumerator GetFriendPublicDataCoroutine()
    {
        //wait for login status to be known
        while ( !FB.IsLoggedIn )
            yield return null;

        while (!SharedManagers.facebookManager.IsFBUserFriendsDataAvailable())
            yield return null; // waiting in while loop as there is a race between setting up the list vs. facebook manager's processing

        var fbManager = SharedManagers.facebookManager;
        var friendIDs = fbManager.GetFBAppFriendsIds();

        // _lastQueryTime starts at DateTime.MinValue, so the first call takes the query path. It
        // is only updated inside the batch branch of QueryForFriendData.
        double timeSinceLastQuery = (System.DateTime.Now - _lastQueryTime).TotalSeconds;
        if(timeSinceLastQuery < ServerQueryIntervalSeconds)
        {
            ProcessFriendPublicData(_lastServerQueryResult);
        }
        else
        {
            yield return StartCoroutine(QueryForFriendData(friendIDs));
        }
    }

    IEnumerator QueryForFriendData(string[] friendIDs)
    {
        // Cleared so that friends from an earlier query are not reported again.
        _lastServerQueryResult.Clear();

        if (friendIDs.Length > 0)
        {
            _friendsToLoad.Clear();

            int friendsLoadedThisFrame = 0;
            int friendIDsCount = friendIDs.Length;
            // Each friend either fills _lastServerQueryResult from the cache or joins
            // _friendsToLoad. After every tenth friend the loop waits a frame, sends the pending
            // misses, clears them and waits again. With 25 friends, batches go out after friends
            // 10 and 20, and the call after the loop sends the last 5.
            for (int i = 0; i < friendIDsCount; ++i)
            {
                var friendID = friendIDs[i];
                if (!LoadCachedFriendData(friendID))
                {
                    _friendsToLoad.Add(friendID);
                }
                ++friendsLoadedThisFrame;

                if( friendsLoadedThisFrame >= MaxFriendsToProcessPerFrame )
                {
                    friendsLoadedThisFrame = 0;
                    yield return null;//wait a frame

                    _lastQueryTime = DateTime.Now;
                    _lastFBFriendsList = friendIDs;

                    _QueryForFriendData();
                    _friendsToLoad.Clear();
                    
                    yield return null;//wait a frame
                }
            }

            // Sends any leftover misses. If none remain, it notifies listeners directly with the
            // cached results.
            _QueryForFriendData();
        }
    }

    private void _QueryForFriendData()
    {
        if(_friendsToLoad.Count > 0)
        {
            // Each batch gets its own callback, and each callback ends by notifying listeners, so
            // listeners may be called once per batch.
            _publicDataLoader.load(_friendsToLoad.ToArray(),CacheAndProcessFriendPublicData);
        }
        else
        {
            ProcessFriendPublicData(_lastServerQueryResult);
        }
    }

	private bool LoadCachedFriendData(string friendID)
	{
        bool loaded = false;
		
        // One cache entry per friend. TryLoad only succeeds for entries within
        // MaxCachedFriendDataAgeSeconds.
        string key = FileCacheKeyPrefix+friendID;
		string data;
		if(LocalFileCache.TryLoad(key,MaxCachedFriendDataAgeSeconds,out data))
		{
			PublicPersistedData publicData = PublicPersistedData.Deserialize(data);
			// Data that fails to deserialize counts as a miss, so that friend is fetched from the
			// server.
			if(publicData != null)
			{
				_lastServerQueryResult[friendID] = publicData;
                loaded = true;
			}
		}

        return loaded;
	}

    private void CacheAndProcessFriendPublicData(EndureResponseStatus status, IDictionary<string, PublicPersistedData> publicFriendData)
    {
        StartCoroutine(CacheAndProcessFriendPublicDataCoroutine(publicFriendData));
    }

    /// <summary>
    /// Entries without playerFBID are skipped because that ID is both the dictionary key and the
    /// cache key. The loop yields a frame after every tenth stored entry.
    /// </summary>
    IEnumerator CacheAndProcessFriendPublicDataCoroutine(IDictionary<string, PublicPersistedData> publicFriendData)
    {
        int friendsCachedThisFrame = 0;
        foreach (PublicPersistedData friendData in publicFriendData.Values)
        {
            if ( friendData.playerFBID == null )
                continue;
            
            _lastServerQueryResult[friendData.playerFBID] = friendData;

            var cacheKey = FileCacheKeyPrefix+friendData.playerFBID;
            LocalFileCache.Store(cacheKey,friendData.Serialize());

            ++friendsCachedThisFrame;
            if(friendsCachedThisFrame >= MaxFriendsToProcessPerFrame)
            {
                friendsCachedThisFrame = 0;
                yield return null;
            }
        }

        ProcessFriendPublicData(_lastServerQueryResult);
    }

    private void ProcessFriendPublicData(IDictionary<string, PublicPersistedData> publicFriendData)
    {
        // Skipped when no listener is subscribed.
        if (this.OnFriendPublicDataAvailable != null)
        {
            this.OnFriendPublicDataAvailable(publicFriendData);
        }
    }
}
