using System.Collections.Generic;
using Endure;
using System;
using LanroNix;
using LanroNix.Localization;
using UnityEngine;

public class iMFSManager : MonoBehaviour
{
	public event Action OnSortedFriendIDsAvailable;
	public const string iMFSServerURL_Stage = "https://stage.gameserver.example/iMFS/";
	public const string iMFSServerURL_Live = "https://live.gameserver.example/iMFS/";

	private bool _requestingDataFromServer;
    private List<string> _sortedFriendIDs = new List<string>();

	
	void Awake()
	{
		// Facebook Events
		SharedManagers.facebookManager.OnLoginChanged += OnFBLoginChanged;
		SharedManagers.facebookManager.OnFriendsDataAvailable += OnFBFriendsDataAvailable;
	}

	// Facebook login status has changed: clear data and reset state
	void OnFBLoginChanged( bool isLoggedIn )
	{
        _sortedFriendIDs.Clear();
	}

	// FB friend data is complete. Retrieve the sorted friends list from server so we see friends who've played Pegglelish
	void OnFBFriendsDataAvailable()
	{
		string[] sourceFacebookAccountIDs = SharedManagers.facebookManager.GetFBAllFriendsIds();

        // Really happens, but no pertinent comparison is possible & system cannot suggest ANYBODY
		if ( sourceFacebookAccountIDs == null || sourceFacebookAccountIDs.Length <= 0 )
		{
			_requestingDataFromServer = false;
			return;
		}

        _requestingDataFromServer = true;

		// Build executable object that will tell server what to do and with what data
		iMFSServerExecutable executable = new iMFSServerExecutable();
		executable.accounts = sourceFacebookAccountIDs;

        // Send list of friends to server and ask for back the sorted list of accounts who've played Pegglelish
        string jsonData = Endure.Json.Serialize( Endure.ObjectParser.toJsonDictionary( executable ));
		string url = Platform.GetServerEnv() == EPlatform_Server_Environment.Server_Environment_Live ? iMFSServerURL_Live : iMFSServerURL_Stage;

		UnityHttpStringPoster.GetInstance().UploadString( url, jsonData, OnServerResponse, OnServerError );
	}

	void OnServerError( string error )
	{
		_requestingDataFromServer = false;
        _sortedFriendIDs.Clear();

		PDebug.Log( "Error getting iMFS data: " + error );
	}

	// Returned list is a list of top friends ids (sorted by score) who've played Pegglelish
	void OnServerResponse( string response )
	{
		_requestingDataFromServer = false;

		// Parse returned list of account IDs
		if ( SharedManagers.facebookManager.IsFBLoggedIn() )
		{
			List<object> sortedFriendIDs = Endure.Json.Deserialize( response ) as List<object>;
			if ( sortedFriendIDs != null )
			{
                _sortedFriendIDs.Clear();
				int count = sortedFriendIDs.Count;
				for ( int i = 0; i < count; ++ i )
				{
                    _sortedFriendIDs.Add( sortedFriendIDs[ i ].ToString() );
				}
			}
		}
		else
		{
            _sortedFriendIDs.Clear();
		}

		if ( OnSortedFriendIDsAvailable != null )
		{
			OnSortedFriendIDsAvailable();
		}
	}

    public List<string> GetSortedFriendIDs( int friendCountLimit = 0 )
    {
        // Guard
	    if ( !SharedManagers.facebookManager.IsFBLoggedIn() )
	    {
	        return null;
	    }

        int listCount = _sortedFriendIDs.Count;
	    if ( friendCountLimit <= 0 )
	    {
            friendCountLimit = listCount;
	    }

        List<string> idList = new List<string>( friendCountLimit );
        for ( int i = 0; i < listCount && i < friendCountLimit; ++ i )
        {
            idList.Add( _sortedFriendIDs[ i ] );
        }
        return idList;
    }

	public bool IsRequestingDataFromServer()
	{
		return _requestingDataFromServer;
	}
}
