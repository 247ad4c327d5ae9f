using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Metrics;
using Facebook.Unity;

/// <summary>
/// Handles Android and iOS Facebook connectivity
/// </summary>
public class FacebookManager : MonoBehaviour
{
	// id for our test Facebook app
    private const string APPID_TEST = "YOUR_FACEBOOK_TEST_APP_ID";

	// id for our live Facebook app
    private const string APPID_LIVE = "YOUR_FACEBOOK_LIVE_APP_ID";

    private const string MessageTextRequestLife = "FacebookMessageTextRequestLife";
    private const string MessageTextGrantLife = "FacebookMessageTextGrantLife";
    private const string MessageTextReturnLife = "FacebookMessageTextReturnLife";
    private const string MessageTextRequestCrew = "FacebookMessageTextRequestCrew";
    private const string MessageTextGrantCrew = "FacebookMessageTextGrantCrew";
    private const string ConnectErrorTitle = "ConnectionErrorTitle";
    private const string ConnectErrorText = "ConnectionErrorFacebookDown";
    
    // Facebook response constants
    public const string FB_USER_CURRENCY = "user_currency";
    public const string FB_CURRENCY_EXCHANGE = "currency_exchange";
    public const string FB_CURRENCY_EXCHANGE_INVERSE = "currency_exchange_inverse";
    public const string FB_USD_EXCHANGE = "usd_exchange";
    public const string FB_USD_EXCHANGE_INVERSE = "usd_exchange_inverse";
    public const string FB_CURRENCY_OFFSET = "currency_offset";

	// string used to set the name for the object this collection of utils is attached to
	public const string StaticInstanceName = "_facebookManager";

	// callback for package-side response to an App Request (otherwise known as a MessengerDialog)
    public const string FacebookCallbackName = "AndroidNativeAppRequestCallback";

	// Hack fix for number of failed retry attempts when downloading
    private const int MaxRetryAttempts = 3;

	public static string FakeBjornFacebookID = "FakeBjornFacebookID";

	// static instance of this object
	private static FacebookManager _instance = null;

	// flag to alert this object that facebook is already initialized
	private static bool _bInit = false;

	// telemetry location 
    private string _telemetryLocation = String.Empty;
	
    // Variables needed for static data
    private string fbUserId;
    private IDictionary<string, object> fbUserProfile;
    private Dictionary<string, object> fbUserFriends;
    private List<string> fbAllFriendIds;
    private List<string> fbAppFriendIds;
    private List<string> fbNonAppFriendIds;
    private bool fbUserFriendsReady;

    public delegate void FriendPictureLoadedCallback(string fbid,  Texture texture);

	// stores textures loaded in for fb invites
    private static Dictionary<string, Texture> _cachedFriendPictures = new Dictionary<string, Texture>();

	// events fired when were logged into facebook, data is confirmed and retrieved, and the application gets spun back up via an FB deeplink
    public event Action<bool> OnLoginChanged;
    public event Action<bool> OnLoggedSuccess;
    public event Action OnDeepLinkContainsRequests;
    public event Action OnFacebookInit;
    public event Action OnLoginFailed;
    public event Action OnFriendsDataAvailable;

    private bool _deeplinkFromRequest;

    /// <summary>
    /// Will be true when the player has set up incentivization in game
    /// </summary>
    public bool incentivisedLoginEnabled { get; set; }

    /// <summary>
    /// How many lives we get for connecting to FB
    /// </summary>
    public int incentivisedValue { get; set; }

    /// <summary>
    /// how long between polling FB for new messages, in minutes
    /// </summary>
	public int minutesBetweenRequestPolls = 5;

    /// <summary>
    /// The minimum interval between requests
    /// </summary>
    public float MinRequestMeUpdateInterval = 15.0f;
    
	// date/time the facebook messages last got polled
    private DateTime _lastMessagePollTime;

	// list of all messages grabbed from last poll from facebok
    private List<MessageData> _cachedMessages;

    private float _lastRequestMeCall = float.MinValue;

	public delegate void RequestMessagesCallback(List<MessageData> messages);
	private RequestMessagesCallback _requestMessagesCallback;

    public delegate void FBRequestCallback(string rawJSON, IDictionary<string, object> parsedJSON);
	private FBRequestCallback _appRequestCallback;
	private string _appRequestTelemetryLocation;
	private MessageData.RequestType _appRequestType;

	private int _requestMessagesRetryAttempts;
    private bool _isRequestInProgress;

	private FacebookManager()
	{
		incentivisedLoginEnabled = SharedManagers.GetSelf().defaultIncentivisedLoginEnabled;
		incentivisedValue = 0;
	}

	/// <summary>
	/// Returns the singleton for this manager, creates it if one doesn't already exist
	/// </summary>
	/// <returns></returns>
	public static FacebookManager GetInstance()
	{
		if (_instance == null) 
		{
			// create new game object
			GameObject utilityGameObject = new GameObject(StaticInstanceName);
			// set it to not be destroyed on the load of a new scene
			DontDestroyOnLoad(utilityGameObject);

			// add this FacebookManager script to the created game object
			_instance = utilityGameObject.AddComponent<FacebookManager>();
		}

		return _instance;
	}

	/// <summary>
	/// Whehter or not the SDK has been initialized
	/// </summary>
	/// <returns></returns>
	public bool IsFBInitialized()
	{
		return _bInit;
	}
	
	// Use this for initialization
	private void Start()
	{
		var appId = APPID_LIVE;

        if (!_bInit)
        {
			// initialize the SDK
            _bInit = true;
            fbUserFriendsReady = false;
            FB.Init(appId, null, true, true, true, false, true, null, Platform.GetCurrentLocale(), FBOnUnityPause, FBInit);
		}

        _cachedMessages = new List<MessageData>();
        _lastMessagePollTime = System.DateTime.MinValue;
        fbAllFriendIds = new List<string>();
        fbAppFriendIds = new List<string>();
        fbNonAppFriendIds = new List<string>();
	}

    /// <summary>
    /// Process logic for FB Init
    /// </summary>
    public void FBInit()
    {
        PDebug.Log("<Facebook> Facebook Init");
        if (FB.IsLoggedIn)
        {
            PDebug.Log("<Facebook> Facebook Already Logged In");
            if (OnLoggedSuccess != null)
            {
                OnLoggedSuccess(true);
            }
            RequestMe();
        }
        FB.GetAppLink(ProcessDeeplink);
        if (OnFacebookInit != null)
        {
            OnFacebookInit();
        }

        LifeManager.instance.OnFBInit();
    }

	/// <summary>
	/// applciation focus gained or lost
	/// </summary>
	/// <param name="paused"></param>
	private void OnApplicationPause(bool paused)
	{
        try
        {
            if (!paused)
            {
                FB.GetAppLink(ProcessDeeplink);
                ProcessDeepLinkText(null);
            }
        }
        catch
        {
            PDebug.LogError("Caught error in FacebookManager::OnApplicationPause");
        }
	}

    private void ProcessDeeplink(IAppLinkResult response)
    {
        _deeplinkFromRequest = false;
        if (response.Url != null)
        {
            ProcessDeepLinkText(response.Url);
        }
    }

    private void ProcessDeepLinkText(string input)
    {
        if (String.IsNullOrEmpty(input))
        {
            IPlatform platform = Platform.GetPlatform();
            AndroidPlatform androidPlatform = platform as AndroidPlatform;
            if (androidPlatform != null)
            {
                input = androidPlatform.GetDeepLink();
                PDebug.Log("Android Deep Link: " + input);
            }
        }
        
        PDebug.Log("Deep Link: " + input);
        Platform.LogToConsole("FacebookManager", "Deep Link: " + input);

        Uri uri = null;
        try
        {
             uri = new Uri(input);
        }
        catch (UriFormatException)
        {
            PDebug.Log("FB deeplink not a valid Uri. Response text: " + input);
            return;
        }

        if (uri != null)
        {
            if (!String.IsNullOrEmpty(uri.Fragment) || !String.IsNullOrEmpty(uri.Query))
            {
                if (OnDeepLinkContainsRequests != null)
                {
                    OnDeepLinkContainsRequests();
                }

				_deeplinkFromRequest = true;
            }
        }
    }

	/// <summary>
	/// Whether the request to unite/login/whatever with facebook came from a deeplink
	/// </summary>
	/// <returns></returns>
	public bool IsDeeplinkFromRequest()
	{
		return _deeplinkFromRequest;
	}

	/// <summary>
	/// Entry point for logging in to facebook, fires the LoginCallback function is done
	/// </summary>
    public void FBLogin(string location)
    {
        _telemetryLocation = location;

        if (!FB.IsLoggedIn)
        {
            if (NetworkHelper.CheckForActiveNetworkConnection(this.gameObject, showWarning: true))
            {
                FB.LogInWithReadPermissions(new List<string>() { "public_profile", "user_friends" }, LoginCallback);
            }
            else
            {
                StartCoroutine(ForceFailedLogin());
            }
        }
        else
        {
            RequestMe();
            if (OnLoggedSuccess != null)
            {
                OnLoggedSuccess(true);
            }
        }
    }

    private IEnumerator ForceFailedLogin()
    {
        yield return new WaitForSeconds(0.1f);
        if(!FB.IsLoggedIn)
        {
            if (OnLoginFailed != null)
            {
                OnLoginFailed();
            }
        }
    }

	/// <summary>
	/// Handles the callback after a facebook login attempt
	/// </summary>
	/// <param name="result"></param>
    public void LoginCallback(ILoginResult result)
    {
        if (FB.IsLoggedIn)
        {
            PDebug.Log("<Facebook> Facebook Logged In Successfully");
            OnLoggedIn();
            if (OnLoggedSuccess != null)
            {
                OnLoggedSuccess(true);
            }
            RequestMe();
        }
        else
        {
            PDebug.Log("<Facebook> Facebook Login Failed: " + result.Error);
            NativeAlertHelper.ShowNativeAlert(SharedManagers.localizationManager.GetLocalizedString(ConnectErrorTitle),
                                              SharedManagers.localizationManager.GetLocalizedString(ConnectErrorText),
                                              this.gameObject, 
                                              string.Empty, string.Empty);

            MetricsManager.SendPELBERIXCustomEvents("2645", _telemetryLocation, "CONNECT", "FAIL", string.Empty, string.Empty, string.Empty);
            MetricsManager.telemetry_rloc = _telemetryLocation;
            MetricsManager.telemetry_revt = "FBCONNECT";
            MetricsManager.telemetry_rsvt = "CONNECT";
            MetricsManager.telemetry_rslt = "FAIL";
            MetricsManager.telemetry_fbcr = "+1 Life";
            MetricsManager.telemetry_rtyp = string.Empty;
            MetricsManager.telemetry_rqid = string.Empty;
            MetricsManager.telemetry_rqrid = string.Empty;
            MetricsManager.SendCopernicusSocialData();
            _telemetryLocation = String.Empty;

            if (OnLoginFailed != null)
            {
                OnLoginFailed();
            }
        }
    }

    /// <summary>
    /// Logs out of the facebook Prequel application
    /// </summary>
    public void FBLogout()
    {
		fbUserId = null;
        FB.LogOut();
        OnLoggedOut();
    }
	
	/// <summary>
	/// Just an extra failsafe for facebook not dealing with minimized applications.
	/// </summary>
	/// <param name="isUnityShown"></param>
    public void FBOnUnityPause(bool isUnityShown)
    {
		PDebug.Log("<Facebook> OnUnityPause");
	}

	/// <summary>
	/// Whether we are currently logged in to facebook
	/// </summary>
	/// <returns></returns>
	public bool IsFBLoggedIn()
	{
        return FB.IsLoggedIn;
	}
	
	/// <summary>
	/// Returns the assigned facebook ID for this player if we are logged in, null if we are not
	/// </summary>
	/// <returns></returns>
	public string GetFBID()
	{
		return fbUserId;
	}

	/// <summary>
	/// Sets the UserID for this session 
	/// Sends metric events
	/// Fires OnLoginChanged event
	/// </summary>
    private void OnLoggedIn()
    {
        PDebug.Log("FacebookManager.OnLoggedIn");

        fbUserId = AccessToken.CurrentAccessToken.UserId;
        if (OnLoginChanged != null)
        {
            OnLoginChanged(true);
        }
        PDebug.Log("<Facebook> User ID: " + fbUserId);
        PDebug.Log("<Facebook> User First Name: " + GetFBUserProfileInfo("first_name"));

        MetricsManager.telemetry_fb = true;
        MetricsManager.SendPELBERIXCustomEvents("2645", _telemetryLocation, "CONNECT", "COMPLETE", string.Empty, "+1_Life", fbUserId);
        MetricsManager.telemetry_rloc = _telemetryLocation;
        MetricsManager.telemetry_revt = "FBCONNECT";
        MetricsManager.telemetry_rsvt = "CONNECT";
        MetricsManager.telemetry_rslt = "COMPLETE";
        MetricsManager.telemetry_fbcr = "+1 Life";
        MetricsManager.telemetry_rtyp = string.Empty;
        MetricsManager.telemetry_rqid = string.Empty;
        MetricsManager.telemetry_rqrid = string.Empty;
        MetricsManager.SendCopernicusSocialData();

        PersistedDataManager.instance.ClearEndureThrottles();
        PersistedDataManager.instance.SetFBID(fbUserId, AccessToken.CurrentAccessToken.TokenString);
        LifeManager.instance.OnFBLoginChanged(true);
	}

    private void OnLoggedOut()
    {
		fbUserId = null;
        fbUserFriends = null;
        fbUserFriendsReady = false;
        fbUserProfile = null;
        fbAllFriendIds.Clear();
        fbAppFriendIds.Clear();
        fbNonAppFriendIds.Clear();
        _cachedFriendPictures.Clear();
        LifeManager.instance.OnFBLoginChanged(false);
        if (OnLoginChanged != null)
        {
            OnLoginChanged(false);
        }
        if (OnLoggedSuccess != null)
        {
            OnLoggedSuccess(false);
        }
        MetricsManager.telemetry_fb = false;
        _telemetryLocation = String.Empty;

        _cachedMessages.Clear();
        _lastMessagePollTime = DateTime.MinValue;
    }

	/// <summary>
	/// Entry point for the process of authenticatiing the user with facebook
	/// I tried to make it as sequenential as possible but don't know if it worked or not
	/// Request Me -> Request Friends -> User Auth
	/// </summary>
    private void RequestMe()
    {
        if (Time.time - _lastRequestMeCall > MinRequestMeUpdateInterval)
        {
            PDebug.Log("<Facebook> Calling RequestMe");
            _lastRequestMeCall = Time.time;
            // basic information - Automatically authorized
            FB.API("/me?fields=first_name,picture", Facebook.Unity.HttpMethod.GET, ProcessMeData);
        }
        else
        {
            PDebug.Log("<Facebook> RequestMe call throttled due to rate limit");
        }
    }

	/// <summary>
	/// Parses the data retreived from FB after a Requst Me call, then kicks off the Request Friends process
	/// </summary>
	/// <param name="result"></param>
    private void ProcessMeData(IGraphResult result)
    {
        if (!String.IsNullOrEmpty(result.Error))
        {
            PDebug.LogError("ProcessMeData error: " + result.Error);
        }
        else
        {
            PDebug.Log("ProcessMeData text: " + result.RawResult);

            IDictionary<string, object> meProfile = result.ResultDictionary;
            if (meProfile == null)
            {
                PDebug.LogError("Bad data received from FB /me");
            }
            else
            {
                fbUserProfile = meProfile;
                if (OnLoggedSuccess != null)
                {
                    OnLoggedSuccess(true);
                }
            }
        }
        RequestFriends();
    }

	/// <summary>
	/// Requests all FB friends for the user that are playing endless run (Prequel)
	/// </summary>
    private void RequestFriends()
    {
        Debug.Log("FacebookManager.RequestFriends");
        FB.API("/me/friends?fields=id,name,picture,installed,currency,locale", Facebook.Unity.HttpMethod.GET, ProcessFriendsData); 
    }

	/// <summary>
	/// Parses the data returned by FB after the Request Friends call, then populates both fbAppFriendIds and fbNonAppFriendIds 
	/// </summary>
	/// <param name="result"></param>
    private void ProcessFriendsData(IGraphResult result)
	{
        Debug.Log("FacebookManager.ProcessFriendsData");
        Debug.Log("----------------------------------------");
        Debug.Log(result.RawResult);
        Debug.Log("----------------------------------------");

        IDictionary<string, object> dict = result.ResultDictionary;
        if (dict == null)
        {
            PDebug.LogError("Bad data received from FB /me/friends");
        }
        else
        {
            fbUserFriends = new Dictionary<string, object>();
            object obj;
            dict.TryGetValue("data", out obj);
            List<object> ids = obj as List<object> ?? new List<object>();

            fbAllFriendIds.Clear();
            fbAppFriendIds.Clear();
            fbNonAppFriendIds.Clear();

            for (int i = 0; i < ids.Count; i++)
            {
                Dictionary<string, object> friendData = ids[i] as Dictionary<string, object>;

                object friendID;
                friendData.TryGetValue("id", out friendID);
                object installed;
                friendData.TryGetValue("installed", out installed);

                if (installed is bool && ((bool)installed) == true)
                {
                    fbAppFriendIds.Add((string)friendID);
                }
                else
                {
                    fbNonAppFriendIds.Add((string)friendID);
                }

                fbUserFriends.Add((string)friendID, friendData);

                fbAllFriendIds.Add((string)friendID);
            }

			MetricsManager.telemetry_gf = fbAppFriendIds.Count;
			MetricsManager.telemetry_fbf = fbUserFriends.Count;

            fbUserFriendsReady = true;
            if (OnFriendsDataAvailable != null)
            {
                OnFriendsDataAvailable();
            }
        }
        
    }

	/// <summary>
	/// Returns all the facebook IDs for the users friends that have the game installed
	/// </summary>
	/// <returns></returns>
    public string[] GetFBAppFriendsIds()
    {
        if (!fbUserFriendsReady)
        {
            return null;
        }
        string[] ret = new string[fbAppFriendIds.Count];
        fbAppFriendIds.CopyTo(ret, 0);
        return ret;
    }

	/// <summary>
	/// Returns all the facebook IDs for the users friends that do not have the game installed
	/// </summary>
	/// <returns></returns>
    public string[] GetFBNonAppFriendsIds()
    {
        if (!fbUserFriendsReady)
        {
            return null;
        }
        string[] ret = new string[fbNonAppFriendIds.Count];
        fbNonAppFriendIds.CopyTo(ret, 0);
        return ret;
    }

	/// <summary>
	/// Returns all facebookIDs for the users friends
	/// </summary>
	/// <returns></returns>
    public string[] GetFBAllFriendsIds()
    {
        if (!fbUserFriendsReady)
        {
            return null;
        }
        string[] ret = new string[fbAllFriendIds.Count];
        fbAllFriendIds.CopyTo(ret, 0);
        return ret;
    }

	/// <summary>
	/// Opens up a facebook messenger dialog to send a request to a friend
	/// </summary>
	/// <param name="title"></param>
	/// <param name="message"></param>
	/// <param name="data"></param>
	/// <param name="appFriends"></param>
	public void ShowRequestDialog(string title, string message, string data, bool appFriends)
    {
        string request;
        if (appFriends)
        {
            request = string.Join(",", GetFBAppFriendsIds() ?? new string[0]);
        }
        else
        {
            request = string.Join(",", GetFBNonAppFriendsIds() ?? new string[0]);
        }

        PDebug.Log("Facebook > " + title);
        PDebug.Log("Facebook > " + message);
        PDebug.Log("Facebook > " + data);
        PDebug.Log("Facebook > " + request);
        FB.AppRequest(message, null, null, null, null, data, title, OnFacebookRequestComplete_WebDialog);
    }

	/// <summary>
	/// Whether the FB friends list data is available to use
	/// </summary>
	/// <returns></returns>
    public bool IsFBUserFriendsDataAvailable()
    {
        return fbUserFriendsReady;
    }

	/// <summary>
	/// Gets a friend's name
	/// </summary>
	/// <param name="fbUserId"></param>
	/// <returns></returns>
    public string GetFBFriendName(string fbUserId)
    {
        string name;
        bool success;
        GetFBFriendData(fbUserId, "name", out name, out success);
        if (success)
        {
            return name;
        }
        else
        {
            return null;
        }
    }

	/// <summary>
	/// Friend having the game
	/// </summary>
	/// <param name="fbUserId"></param>
	/// <returns></returns>
    public bool DoesFBFriendHaveAppInstalled(string fbUserId)
    {
        bool isSilhouetteOut;
        string isInstalled;
        GetFBFriendData(fbUserId, "installed", out isInstalled, out isSilhouetteOut);
        return isSilhouetteOut && isInstalled == Boolean.TrueString;
    }

    public string GetFBFriendLocale(string fbUserId)
    {
        string locale;
        bool success;
        GetFBFriendData(fbUserId, "locale", out locale, out success);
        if (success)
        {
            return locale;
        }
        else
        {
            return null;
        }
    }

    public string GetFBFriendPictureURL(string fbUserId,  out bool isSilhouette)
    {
        string pictureFromFriendlist;
        GetFBFriendData(fbUserId, "picture", out pictureFromFriendlist, out isSilhouette);
        return pictureFromFriendlist;
    }

    public string GetFBFriendCurrency(string fbUserId)
    {
        object data = GetFBFriendDataObject(fbUserId, "currency");
        if (data == null)
        {
            return null; 
        }
        
        var friendBalance = data as Dictionary<string, object>;
        object currency;
        friendBalance.TryGetValue(FB_USER_CURRENCY, out currency);
        return (string)currency;
    }

    public object GetFBFriendDataObject(string fbUserId, string key)
    {
        if (IsFBUserFriendsDataAvailable() == false)
        {
            return null;
        }
        
        object friendDict;
        fbUserFriends.TryGetValue(fbUserId, out friendDict);
        if (friendDict == null)
        {
            return null;
        }
        
        object isSilhouetteObj = null;
        ((Dictionary<string, object>)friendDict).TryGetValue(key, out isSilhouetteObj);
        return isSilhouetteObj;
    }
    
    public void GetFBFriendData(string fbUserId, string key, out string param1, out bool param2)
    {
        if (IsFBUserFriendsDataAvailable() == false)
        {
            param1 = String.Empty;
            param2 = false;
            return;
        }

        object friendDict;
        fbUserFriends.TryGetValue(fbUserId, out friendDict);
        if (friendDict == null)
        {
            param1 = String.Empty;
            param2 = false;
            return;
        }

        object isSilhouetteObj = null;
        ((Dictionary<string, object>)friendDict).TryGetValue(key, out isSilhouetteObj);
        if (isSilhouetteObj == null)
        {
            param1 = String.Empty;
            param2 = false;
            return;
        }
        else
        {
            if (key == "picture")
            {
                Dictionary<string, object> pictureData = (Dictionary<string, object>)isSilhouetteObj;
                object data;
                pictureData.TryGetValue("data", out data);
                if (data == null)
                {
                    param1 = String.Empty;
                    param2 = false;
                    return;
                }

                object url;
                ((Dictionary<string, object>)data).TryGetValue("url", out url);
                object silhouette;
                ((Dictionary<string, object>)data).TryGetValue("is_silhouette", out silhouette);
                param1 = (string)url;
                param2 = (bool)silhouette;
            }
            else
            {
                param1 = isSilhouetteObj.ToString();
                param2 = true;
                return;
            }
        }
    }

    public object GetFBUserProfileInfo(string key)
    {
        if (fbUserProfile == null)
        {
            return null;
        }
        object ret;
        fbUserProfile.TryGetValue(key, out ret);
        return ret;
    }

    // Some overly specific facebook stuff
	/// <summary>
	/// Opens up an Facebook dialog to send a request to specific friends
	/// </summary>
	/// <param name="requestType"></param>
	/// <param name="friendsList"></param>
	/// <param name="titleLocalizationID"></param>
	/// <param name="telemetryLocation"></param>
    public void ShowRequestDialogWithSpecificFriends(MessageData.RequestType requestType, string[] friendsList, string titleLocalizationID, string telemetryLocation)
    {
        _appRequestTelemetryLocation = telemetryLocation;
        _appRequestType = requestType;
	
        string msg = GetMessageText(requestType);
	        
		string title = SharedManagers.localizationManager.GetLocalizedString(titleLocalizationID);

        FB.AppRequest(msg, friendsList, null, null, null, requestType.ToString(), title, OnFacebookRequestComplete_WebDialog); 
    }

	/// <summary>
	/// Opens the native facebook friend chooser UI to send a request to specific friends
	/// </summary>
	/// <param name="requestType"></param>
	/// <param name="telemetryLocation"></param>
	/// <param name="recipients"></param>
	/// <param name="callback"></param>
	public void SendAppRequest(MessageData.RequestType requestType, string telemetryLocation, string[] recipients = null, FBRequestCallback callback = null)
	{
		// Get the message text from the localization file:

		string msg = GetMessageText(requestType);

        string title = requestType.ToString();
        string passin = "Choose Friends";

		PDebug.Log ("Sending request of type " + requestType.ToString ());

		_appRequestCallback = callback;
        _appRequestTelemetryLocation = telemetryLocation;
        _appRequestType = requestType;

        // Only pop the UI. The callbacks will send the messages later:
        if (recipients == null || recipients.Length == 0)
        {
            ShowRequestDialog("Request", msg, title, true);
        }
        else
        {
            FB.AppRequest(msg, recipients, null, null, null, title, passin, OnFacebookRequestComplete); 
        }
		       
		// Metrics will be posted after the user has done something via the OnFacebookRequestComplete callback.
	}

    private void OnFacebookRequestComplete_WebDialog(IAppRequestResult result)
    {
        var dict = result.ResultDictionary;
        bool didNotSendInvite = dict == null || !(dict.ContainsKey("to") && dict.ContainsKey("request"));
        if (!String.IsNullOrEmpty(result.Error))
        {
            FBRequestFailed();
        }
        else if (result.Cancelled || didNotSendInvite)
        {
            FBRequestCanceled();
        }
        else
        {
            string request = (string)dict["request"];
            List<string> to = result.To != null ? new List<string>(result.To) : new List<string>();
            FBRequestSucceeded(request, to);
        }

        if (_appRequestCallback != null)
        {
            _appRequestCallback(result.RawResult, dict);
        }
        _appRequestCallback = null;
    }

	/// <summary>
	/// Callback function that is fired after the FB app request is completed
	/// </summary>
	/// <param name="result"></param>
    private void OnFacebookRequestComplete(IAppRequestResult result)
	{
        IDictionary<string, object> dict = null;
        if (result != null)
        {
            dict = result.ResultDictionary;
            if (dict == null)
            {
                PDebug.LogError("App Request returned invalid ResultDictionary: " + result.RawResult);
            }
            
            List<object> to = null;
            if (dict != null && dict.ContainsKey("to") && dict.ContainsKey("request"))
            {
                to = (List<object>)dict["to"];
            }
            
            if (to != null && to.Count > 0)
            {
				// Means that the user has sent requests to people. Send metrics.
				PersistedDataManager.instance.RecordUserHasSentFBRequest();
                string requestID = (string)dict["request"];
                string recipients = string.Join(",", to.ConvertAll<string>(element => element.ToString()).ToArray());
                
                MetricsManager.SendPELBERIXCustomEvents("2647", _appRequestTelemetryLocation, "SEND", "COMPLETE", _appRequestType.ToString(), requestID, recipients);
                MetricsManager.telemetry_rloc = _appRequestTelemetryLocation;
                MetricsManager.telemetry_revt = "SEND";
                MetricsManager.telemetry_rsvt = string.Empty;
                MetricsManager.telemetry_rslt = "COMPLETE";
                MetricsManager.telemetry_rtyp = _appRequestType.ToString();
                MetricsManager.telemetry_rqid = requestID;
                MetricsManager.telemetry_rqrid = recipients;
                MetricsManager.SendCopernicusSocialData();
			}
            else
            {
				//Means the user cancelled the SendAppRequest. Send metrics
                MetricsManager.SendPELBERIXCustomEvents("2647", _appRequestTelemetryLocation, "CANCEL", "COMPLETE", _appRequestType.ToString(), string.Empty, string.Empty);
                MetricsManager.telemetry_rloc = _appRequestTelemetryLocation;
                MetricsManager.telemetry_revt = "CANCEL";
                MetricsManager.telemetry_rsvt = string.Empty;
                MetricsManager.telemetry_rslt = "COMPLETE";
                MetricsManager.telemetry_rtyp = _appRequestType.ToString();
                MetricsManager.telemetry_rqid = string.Empty;
                MetricsManager.telemetry_rqrid = string.Empty;
                MetricsManager.SendCopernicusSocialData();
			}
		}
        else
        {
			//Means we got a failure message back... Most likely means connection issues. Send metrics.
			MetricsManager.SendPELBERIXCustomEvents("2647", _appRequestTelemetryLocation, "SEND", "FAIL", _appRequestType.ToString(), string.Empty, string.Empty);
            MetricsManager.telemetry_rloc = _appRequestTelemetryLocation;
            MetricsManager.telemetry_revt = "SEND";
            MetricsManager.telemetry_rsvt = string.Empty;
            MetricsManager.telemetry_rslt = "FAIL";
            MetricsManager.telemetry_rtyp = _appRequestType.ToString();
            MetricsManager.telemetry_rqid = string.Empty;
            MetricsManager.telemetry_rqrid = string.Empty;
            MetricsManager.SendCopernicusSocialData();
		}

		if (_appRequestCallback != null)
		{
            _appRequestCallback(result != null ? result.RawResult : null, dict);
		}

		_appRequestCallback = null;
		_appRequestTelemetryLocation = string.Empty;
    }

	/// <summary>
	/// Gets the time until facebook polling is offered
	/// </summary>
	/// <returns></returns>
	public float GetSecondsToNextMessagesPollTime()
	{
		return (float)((_lastMessagePollTime.AddMinutes(minutesBetweenRequestPolls) - System.DateTime.Now).TotalSeconds);
	}

	/// <summary>
	/// Request messages from FB
	/// Sets off the retreival of lives or crew bonus outfits from the player's friends
	/// </summary>
	/// <param name="callback"></param>
	public void RequestMessages(RequestMessagesCallback callback, bool ignoreThrottle = false)
	{
		// respect poll time
		if (GetSecondsToNextMessagesPollTime() <= 0 || ignoreThrottle == true)
		{
			// set callback
			// callback is also used as a flag to determine whether a request is still pending
			this._requestMessagesCallback = callback;
			// request all messages for this user
			FB.API("me/apprequests", Facebook.Unity.HttpMethod.GET, ProcessAppRequests);

			// save the last time these requests were made
			_lastMessagePollTime = System.DateTime.Now;

            _isRequestInProgress = true;
		}
		else
		{
            callback(this._cachedMessages);
		    if (!_isRequestInProgress)
		    {
				// not pending, so release the callback pointer
		        _requestMessagesCallback = null;
		    }
		}
	}

	/// <summary>
	/// Cancel this request to FB to grab messages
	/// </summary>
    public void CancelRequestMessagesCallback()
    {
        this._requestMessagesCallback = null;
    }

	/// <summary>
	/// Cancel this request to FB to send an FB Message
	/// </summary>
	public void CancelAppRequestCallback()
	{
		this._appRequestCallback = null;
	}

	/// <summary>
	/// Parses FB app requests, fires the appropriate callback methods if any are found
	/// </summary>
	/// <param name="result"></param>
    private void ProcessAppRequests(IGraphResult result)
	{
        _isRequestInProgress = false;
		if (!String.IsNullOrEmpty(result.Error))
		{
            if(_requestMessagesRetryAttempts < MaxRetryAttempts)
            {
                FB.API("me/apprequests", Facebook.Unity.HttpMethod.GET, ProcessAppRequests);
                this._lastMessagePollTime = DateTime.Now;
                _requestMessagesRetryAttempts++;
                _isRequestInProgress = true;
                PDebug.LogWarning("Error requesting messages: " + result.Error + ". Retrying...(attempt " 
                    + _requestMessagesRetryAttempts + " of " + MaxRetryAttempts + ")");
            }
            else
            {
                Debug.LogWarning("Error requesting messages: " + result.Error);
                _requestMessagesRetryAttempts = 0;
                if (_requestMessagesCallback != null)
                {
                    _requestMessagesCallback(_cachedMessages);
                    _requestMessagesCallback = null;
                }
            }
            return;
		}
        _requestMessagesRetryAttempts = 0;
        
		PDebug.Log(result.RawResult);

		IDictionary<string, object> dict = result.ResultDictionary;
		if (dict == null)
        {
            PDebug.LogError("Bad data received from FB /me/apprequests");
        }
        else
        {
            List<object> requests = (List<object>)dict["data"];
            int numRequests = requests.Count;
            
            List<MessageData> messages = new List<MessageData>();
            
            for (int i = 0; i < numRequests; i++)
            {
                try
                {
                    Dictionary<string, object> requestDict = (Dictionary<string, object>)requests[i];
                    string data = (string)requestDict["data"];
                    string timeStr = (string)requestDict["created_time"];
                    DateTime timeCreated = DateTime.Parse(timeStr);
                    
                    MessageData.RequestType requestType = (MessageData.RequestType)Enum.Parse(typeof(MessageData.RequestType), data);
                    
                    Dictionary<string, object> from = (Dictionary<string, object>)requestDict["from"];
                    
                    MessageData m = new MessageData((string)requestDict["id"], requestType, (string)from["name"], (string)from["id"], timeCreated); 
                    
                    messages.Add(m);
                }
                catch (Exception e)
                {
                    PDebug.LogWarning("Skipping unreadable app request: " + e.Message);
                }
            }
            
            _cachedMessages = messages;
            
            if(_requestMessagesCallback != null)
            {
                _requestMessagesCallback(messages);
                _requestMessagesCallback = null;
            }
        }
    }

	/// <summary>
	/// Deletes the app request if the player uses it (accepting lives from their friends)
	/// </summary>
	/// <param name="requestID"></param>
    public void DeleteAppRequest(string requestID)
	{
        FB.API(requestID, Facebook.Unity.HttpMethod.DELETE, OnRequestDeleted);
	}

	/// <summary>
	/// Callback fired when an app request (or message) is deleted. Empty because there's nothing we need to actually do once it is deleted
	/// </summary>
	/// <param name="result"></param>
    private void OnRequestDeleted(IGraphResult result)
    {
    }

	/// <summary>
	/// Says that an FB messaging session has failed
	/// </summary>
    public void FBRequestFailed()
	{
        MetricsManager.SendPELBERIXCustomEvents("2647", _appRequestTelemetryLocation, "SEND", "FAIL", _appRequestType.ToString(), string.Empty, string.Empty);
        MetricsManager.telemetry_rloc = _appRequestTelemetryLocation;
        MetricsManager.telemetry_revt = "SEND";
        MetricsManager.telemetry_rsvt = string.Empty;
        MetricsManager.telemetry_rslt = "FAIL";
        MetricsManager.telemetry_rtyp = _appRequestType.ToString();
        MetricsManager.telemetry_rqid = string.Empty;
        MetricsManager.telemetry_rqrid = string.Empty;
        MetricsManager.SendCopernicusSocialData();
    }

	/// <summary>
	/// Fires whe the user cancels an FB messaging session
	/// </summary>
    public void FBRequestCanceled()
	{
        MetricsManager.SendPELBERIXCustomEvents("2647", _appRequestTelemetryLocation, "CANCEL", "COMPLETE", _appRequestType.ToString(), string.Empty, string.Empty);
        MetricsManager.telemetry_rloc = _appRequestTelemetryLocation;
        MetricsManager.telemetry_revt = "CANCEL";
        MetricsManager.telemetry_rsvt = string.Empty;
        MetricsManager.telemetry_rslt = "COMPLETE";
        MetricsManager.telemetry_rtyp = _appRequestType.ToString();
        MetricsManager.telemetry_rqid = string.Empty;
        MetricsManager.telemetry_rqrid = string.Empty;
        MetricsManager.SendCopernicusSocialData();
    }

	/// <summary>
	/// Fires after an FB messagin session succeeds
	/// </summary>
	/// <param name="requestID"></param>
	/// <param name="recipients"></param>
	public void FBRequestSucceeded(string requestID, List<string> recipients)
	{
		// Means that the user has sent requests to people. Send metrics.
		PersistedDataManager.instance.RecordUserHasSentFBRequest();
        for (int i = 0; i < recipients.Count; i++)
        {
            if (String.IsNullOrEmpty(recipients[i]))
            {
                continue;
            }
            MetricsManager.SendPELBERIXCustomEvents("2647", _appRequestTelemetryLocation, "SEND", "COMPLETE", String.Empty + _appRequestType.ToString(), requestID, recipients[i]);
            MetricsManager.telemetry_rloc = _appRequestTelemetryLocation;
            MetricsManager.telemetry_revt = "SEND";
            MetricsManager.telemetry_rsvt = string.Empty;
            MetricsManager.telemetry_rslt = "COMPLETE";
            MetricsManager.telemetry_rtyp = (String.Empty + _appRequestType.ToString());
            MetricsManager.telemetry_rqid = requestID;
            MetricsManager.telemetry_rqrid = recipients[i];
            MetricsManager.SendCopernicusSocialData();

            SharedManagers.challengeManager.OnMessageSent(_appRequestType, 1);
        }
    }

    private string GetMessageText(MessageData.RequestType requestType)
    {
        string msg = string.Empty;

        switch (requestType)
        {
        case MessageData.RequestType.RequestLife:
            msg = MessageTextRequestLife;
            break;
        case MessageData.RequestType.GrantLife:
            msg = MessageTextGrantLife;
            break;
        case MessageData.RequestType.ReturnLife:
            msg = MessageTextReturnLife;
            break;
        case MessageData.RequestType.RequestCrew:
            msg = MessageTextRequestCrew;
            break;
        case MessageData.RequestType.GrantCrew:
            msg = MessageTextGrantCrew;
            break;
        default:
            PDebug.LogError("Invalid FB app request type " + requestType);
            break;
        }

        return SharedManagers.localizationManager.GetLocalizedString(msg);
    }

	/// <summary>
	/// Callback fired when an Android FB call is completed
	/// </summary>
	/// <param name="message"></param>
    public void AndroidNativeAppRequestCallback(string message)
    {
        PDebug.Log("Facebook > " + message);
        
        if (message.StartsWith("request_cancelled") || message.StartsWith("network_error"))
        {
            MetricsManager.SendPELBERIXCustomEvents("2647", _appRequestTelemetryLocation , "failed", "failed", String.Empty + _appRequestType, String.Empty, String.Empty);
            MetricsManager.telemetry_rloc = _appRequestTelemetryLocation;
            MetricsManager.telemetry_revt = "FAILED";
            MetricsManager.telemetry_rsvt = string.Empty;
            MetricsManager.telemetry_rslt = "FAILED";
            MetricsManager.telemetry_rtyp = (String.Empty + _appRequestType);
            MetricsManager.telemetry_rqid = string.Empty;
            MetricsManager.telemetry_rqrid = string.Empty;
            MetricsManager.SendCopernicusSocialData();
        }
        else if (message.StartsWith("sent"))
        {
            PersistedDataManager.instance.RecordUserHasSentFBRequest();
            string requestID = message.Substring(5);
            string[] requestIDAndRecipients = requestID.Split(new [] { ';' });
            if (requestIDAndRecipients.Length >= 2)
            {
                string[] recipients = requestIDAndRecipients[1].Split(new [] { ',' });
                for (int i = 0; i < recipients.Length; i++)
                {
                    if (String.IsNullOrEmpty(recipients[i]))
                    {
                        continue;
                    }
                    MetricsManager.SendPELBERIXCustomEvents("2647", _appRequestTelemetryLocation, "send", "complete", String.Empty + _appRequestType, requestIDAndRecipients[0], recipients[i]);
                    MetricsManager.telemetry_rloc = _appRequestTelemetryLocation;
                    MetricsManager.telemetry_revt = "SEND";
                    MetricsManager.telemetry_rsvt = string.Empty;
                    MetricsManager.telemetry_rslt = "COMPLETE";
                    MetricsManager.telemetry_rtyp = (String.Empty + _appRequestType);
                    MetricsManager.telemetry_rqid = requestIDAndRecipients[0];
                    MetricsManager.telemetry_rqrid = recipients[i];
                    MetricsManager.SendCopernicusSocialData();
                    
                    SharedManagers.challengeManager.OnMessageSent(_appRequestType, 1);
                }
            }
        }
    }

	/// <summary>
	/// Sets off the load of a friend's FB picture, uses the passed-in ID to do so
	/// </summary>
	/// <param name="facebookID"></param>
	/// <param name="callback"></param>
    public void LoadFriendPicture(string facebookID, FriendPictureLoadedCallback callback)
    {
        if (_cachedFriendPictures.ContainsKey(facebookID))
        {
            callback(facebookID, _cachedFriendPictures[facebookID]);
        }
        else
        {
            string url;
            bool isSilhouette;
            GetFBFriendData(facebookID, "picture", out url, out isSilhouette);

            if(string.IsNullOrEmpty(url))
            {
                Debug.LogWarning("No picture url for id " + facebookID + ". Player probably has a slow connection.");
                return;
            }

            StartCoroutine(LoadPictureEnumerator(url, facebookID, callback));
        }
    }

	/// <summary>
	/// sets off the load of the user's FB profile picture
	/// </summary>
	/// <param name="callback"></param>
    public void LoadSelfPicture(FriendPictureLoadedCallback callback)
    {
        if(fbUserId != null)
        {
            if (_cachedFriendPictures.ContainsKey(fbUserId))
            {
                callback(fbUserId, _cachedFriendPictures[fbUserId]);
            }
            else
            {
                object infoContainsPicture = GetFBUserProfileInfo("picture");

                if (infoContainsPicture != null)
                {
                    object dataContainsUrl;
                    ((Dictionary<string, object>)infoContainsPicture).TryGetValue("data", out dataContainsUrl);

                    if (dataContainsUrl != null)
                    {
                        object urlContainer;
                        ((Dictionary<string, object>)dataContainsUrl).TryGetValue("url", out urlContainer);

                        string url = (string)urlContainer;
                        if (String.IsNullOrEmpty(url) == false)
                        {
                            StartCoroutine(LoadPictureEnumerator(url, fbUserId, callback));
                        }
                        else
                        {
                            Debug.LogWarning("url is null or empty: " + infoContainsPicture);
                        }
                    }
                    else
                    {
                        Debug.LogWarning("Info does not contain data: " + infoContainsPicture);
                    }
                }
                else
                {
                    Debug.LogWarning("Info does not contain picture");
                }
            }
        }
    }
    
	/// <summary>
	/// Loads a FB image (user or friend)
	/// </summary>
	/// <param name="url"></param>
	/// <param name="fbid"></param>
	/// <param name="callback"></param>
	/// <param name="retryAttempts"></param>
	/// <returns></returns>
    private IEnumerator LoadPictureEnumerator(string url, string fbid, FriendPictureLoadedCallback callback, int retryAttempts = 0)
    {
        WWW www = new WWW(url);
        yield return www;
        if(String.IsNullOrEmpty(www.error))
        {
            Texture2D texture = www.texture;
            if (!_cachedFriendPictures.ContainsKey(fbid))
            {
                _cachedFriendPictures.Add(fbid, texture);
            }
            
            callback(fbid, texture);
        }
        else if(retryAttempts < MaxRetryAttempts)
        {
            PDebug.LogWarning("Error downloading picture for " + fbid + ": " + www.error + ". Retrying...(attempt " 
                + (retryAttempts + 1) + " of " + MaxRetryAttempts + ")");
            StartCoroutine(LoadPictureEnumerator(url, fbid, callback, retryAttempts + 1));
        }
        else
        {
            PDebug.LogWarning("Error downloading " + url + ": " + www.error);
        }
        www.Dispose();
    }
}
