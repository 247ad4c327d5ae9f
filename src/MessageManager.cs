/*
 * Keeps the player's incoming Facebook app-request messages and drives outgoing friend requests. A
 * polling coroutine, plus login, deep-link and resume events, call RequestMessages, whose callback
 * SetIncomingMessages stores the list, trims it through MessageLimitManager, raises
 * OnMessageCountUpdated and may start the return-user flow. That flow opens the message center
 * first, then the help-a-friend selector after it closes. Accepting messages applies grants at
 * once and batches replies to request messages, sent one request at a time. A/B test variables
 * choose between the native request dialog and an in-game selector, and how friend IDs are picked.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class MessageManager : MonoBehaviour, ABTestable
{
	/// <summary>
	/// These keys are matched in ApplyABTestVariables.
	/// </summary>
	private const string ABTestVariableUseIMFSAbsolute = "use_imfs";
	private const string ABTestVariableUseTargetedFriendListAbsolute = "use_targeted_friends_list";
	private const string ABTestVariableMaxMFSFriendsAbsolute = "max_mfs_friends_absolute";
	
	public GameObject msgCenterDialogPrefab;
	public GameObject selectorDialogPrefab;
	public GameObject selectorWithSearchDialogPrefab;
	
	private List<MessageData> _incomingMessages;	
	private bool _returnFlowInProgress;
	private bool _showReturnFlow;
	private bool _showFBRequestFlow;
	/// <summary>
	/// -1 means no override; any other value replaces the caller's limit in
	/// ShowFriendSelectorCoroutine before the clamp to friendSelectorMaxCount.
	/// </summary>
	private int _overrideDefaultFriendCount = -1;

    /// <summary>
    /// ShowHelpAFriend passes the default count; the max count caps every selector and also stands
    /// in when a limit of 0 is given.
    /// </summary>
    public int friendSelectorDefaultCount = 5;
    public int friendSelectorMaxCount = 25;
    public int hoursBetweenSessions = 24;
	
	FriendSelectorDialog _friendSelectorDialog;
	MessageCenterDialog _messageCenterDialog;
	
	/// <summary>
	/// Pending reply batches; the head entry is the one in flight, and the list empties on
	/// completion or on the first failure.
	/// </summary>
	List<BulkMessageBatch> _bulkMessageBatches;

	bool _useIMFS = false;
	bool _useTargetedFriendList = false;

	private bool _initialized;
	
	/// <summary>
	/// Non-player friends are offered by GetNaiveFriendIDList only when their currency or locale is
	/// listed here; Awake copies these into hash sets.
	/// </summary>
	private readonly string[] currencyWhitelist = new string[]{"AUD", "HKD", "SGD", "NZD", "PHP"};
	private readonly string[] localeWhitelist = new string[]{"zh_HK", "tl_PH"};

	const string localizationFormatTitle = "MessageTitle{0}";
	const string localizationFormatDesc = "MessageDescription{0}";
	
	public event Action OnMessageCountUpdated;	
	
	Dictionary<string, string> _textReplacements;
	HashSet<string> _whitelistedCurrencyHash;
	HashSet<string> _whitelistedLocaleHash;

	MessageLimitManager _msgLimitManager;
	
	/// <summary>
	/// Set by whichever instance last ran Awake; OnDestroy does not clear it.
	/// </summary>
	private static MessageManager _instance = null;
	
	public static MessageManager instance
	{
		get { return _instance; }
	}
	
	/// <summary>
	/// If Facebook is already initialized, the return-flow check runs here rather than waiting for
	/// an OnFacebookInit event.
	/// </summary>
	void Awake()
	{
		_instance = this;
		
		_textReplacements = new Dictionary<string, string>();

		_bulkMessageBatches = new List<BulkMessageBatch>();
		
		// set up whitelist HashSets from the whitelist arrays
		_whitelistedCurrencyHash = new HashSet<string>();
		for(int i=0, count=currencyWhitelist.Length; i<count; i++)
		{
			_whitelistedCurrencyHash.Add(currencyWhitelist[i]);
		}
		
		_whitelistedLocaleHash = new HashSet<string>();
		for(int i=0, count=localeWhitelist.Length; i<count; i++)
		{
			_whitelistedLocaleHash.Add(localeWhitelist[i]);
		}
		
		SharedManagers.abTestManager.RegisterTestable(this);
		
		SharedManagers.facebookManager.OnLoginChanged += OnFBLoginChanged;

		SharedManagers.facebookManager.OnFacebookInit += CheckForReturnFlow;
		SharedManagers.facebookManager.OnDeepLinkContainsRequests += OnDeepLinkRequests;
		if(SharedManagers.facebookManager.IsFBInitialized())
		{
			CheckForReturnFlow();
		}
		
		_msgLimitManager = GetComponent<MessageLimitManager>();
			
		_initialized = true;
	}

	void Start()
	{
		StartCoroutine(RequestMessagesCoroutine());
    }
	
	/// <summary>
	/// Loops for the object's lifetime, waiting the remaining poll time plus one second. Example:
	/// 30 seconds left waits 31; a negative value or a logged-out player waits 1 second before
	/// re-checking.
	/// </summary>
	IEnumerator RequestMessagesCoroutine()
	{
		FacebookManager fbm = FacebookManager.GetInstance();
		while (true)
		{
            float secondsToNextMessagesPollTime = fbm.GetSecondsToNextMessagesPollTime();
            if (fbm.IsFBLoggedIn() && (secondsToNextMessagesPollTime <= 0.0f))
            {
                fbm.RequestMessages(SetIncomingMessages, false);
                secondsToNextMessagesPollTime = fbm.GetSecondsToNextMessagesPollTime();
			}
            yield return new WaitForSeconds((float)Math.Max(0.0f, secondsToNextMessagesPollTime) + 1.0f);
		}
	}
	
	void OnDestroy()
	{
		// Removes the handlers Awake added so events stop reaching this object.
		SharedManagers.facebookManager.CancelRequestMessagesCallback();
		SharedManagers.facebookManager.OnFacebookInit -= CheckForReturnFlow;
		SharedManagers.facebookManager.OnLoginChanged -= OnFBLoginChanged;
		SharedManagers.facebookManager.OnDeepLinkContainsRequests -= OnDeepLinkRequests;
	}
	
	/// <summary>
	/// On resume in the "metamap" scene, the return flow is re-evaluated and messages are refetched
	/// only when it is due; any exception is logged and swallowed.
	/// </summary>
	void OnApplicationPause(bool paused)
	{
		try
		{
			FacebookManager manager = SharedManagers.facebookManager;
			
			if (!paused && _initialized && Application.loadedLevelName == "metamap")
			{
				CheckForReturnFlow();
				if (_showReturnFlow)
				{
					SharedManagers.facebookManager.RequestMessages(SetIncomingMessages, false);
				}
			}
		}
		catch
		{
			PDebug.LogError("Caught error in MessageManager::OnApplicationPause");
		}
	}
	
	/// <summary>
	/// The flag stays set even when logged out, so the next fetch (for example after login) shows
	/// the return flow.
	/// </summary>
	void OnDeepLinkRequests()
	{
        PDebug.Log("Deep Link: OnDeepLinkRequests()");
		if (Application.loadedLevelName == "metamap")
		{
			FacebookManager manager = SharedManagers.facebookManager;
			_showFBRequestFlow = true;

			if (manager.IsFBLoggedIn())
			{
                PDebug.Log("Deep Link: Facebook is logged in");
				manager.RequestMessages(SetIncomingMessages, true);
			}
		}
	}
	
	/// <summary>
	/// Nothing changes when logged out, so _showReturnFlow keeps its old value. A missing or
	/// unparsable saved time counts as due. Example: saved 10:00 yesterday with 24 hours means due
	/// after 10:00 today.
	/// </summary>
	void CheckForReturnFlow()
	{
		if (SharedManagers.facebookManager.IsFBLoggedIn())
		{
			DateTime lastTime = DateTime.MinValue;
			bool hasSavedTime = DateTime.TryParse(PersistedDataManager.instance.GetLastReturnFlowTime(), out lastTime);
			_showReturnFlow = !hasSavedTime || lastTime.AddHours(hoursBetweenSessions) < DateTime.Now;
		}
	}
	
	/// <summary>
	/// On logout the cached list is emptied in place, so GetIncomingMessageCount returns 0
	/// afterwards.
	/// </summary>
	void OnFBLoginChanged(bool isLoggedIn)
	{
		if (isLoggedIn)
		{
			FacebookManager manager = SharedManagers.facebookManager;
			_showFBRequestFlow = manager.IsDeeplinkFromRequest();
			PDebug.Log("Have deep link " + _showFBRequestFlow);
			manager.RequestMessages(SetIncomingMessages, true);
		}
		else if (_incomingMessages != null)
		{
			_incomingMessages.Clear();
		}
	}
	
	/// <summary>
	/// The list is replaced wholesale on every fetch.
	/// </summary>
	void SetIncomingMessages(List<MessageData> messages)
	{
		_incomingMessages = messages;
		
		RemoveOldAndExtraMessages();
		
		if (OnMessageCountUpdated != null)
		{
			OnMessageCountUpdated();
		}
		
		if (_showReturnFlow || _showFBRequestFlow)
		{
			ShowReturnUserFlow();
			// The flags are cleared only after ShowReturnUserFlow, which reads _showFBRequestFlow
			// to decide whether closing the message center chains to help-a-friend.
			_showReturnFlow = false;
			_showFBRequestFlow = false;
		}
	}
	
	public bool WillShowReturnUserFlow()
	{
		return _showReturnFlow;
	}
	
	public void ShowReturnUserFlow()
	{
		// The time is saved before anything is shown, so the flow is not due again within
		// hoursBetweenSessions even when there are no messages.
		PersistedDataManager.instance.SetLastReturnFlowTime(System.DateTime.Now.ToString());
		
		List<MessageData> filteredMessages = GetFilteredMessages();
		if (filteredMessages != null && filteredMessages.Count > 0)
		{
			if (!_showFBRequestFlow)
			{
				// indicate that this MessageCenter dialog is part of the return user flow only really
				// do that if we aren't coming in through a deeplink
				_returnFlowInProgress = true;
			}
			else
			{
				_returnFlowInProgress = false;
			}
			
			ShowMessageCenter("AUTO_STARTUP");
		}
		else
			ShowHelpAFriend();	
	}
	
	/// <summary>
	/// Sorts oldest first by sentTime before the hard filter. Each message the filter returns is
	/// deleted on Facebook and locally without a per-message event; SetIncomingMessages raises one
	/// event afterwards.
	/// </summary>
	private void RemoveOldAndExtraMessages()
	{
		int messageCount = _incomingMessages.Count;
		
		_incomingMessages.Sort(MessageComparison);
		
        List<MessageData> removedMessages = _msgLimitManager.ApplyHardMessageFilter(_incomingMessages);
		for(int i=0, count=removedMessages.Count; i<count; i++)
		{
			HandleDeleteMessage(removedMessages[i], false);
		}
	}

	int MessageComparison(MessageData a, MessageData b)
	{
		return a.sentTime.CompareTo(b.sentTime);
	}
	
    public List<MessageData> GetIncomingMessages()
	{
		return _incomingMessages;
	}
	
	public int GetIncomingMessageCount()
	{
		return (_incomingMessages == null) ? 0 : _incomingMessages.Count;
	}
	
	/// <summary>
	/// Example: a cap of 50 with 50 or 60 messages shows "50+", while 49 shows "49".
	/// </summary>
	public string GetMessageCountForDisplay()
	{
		int count = GetIncomingMessageCount();
		if (count >= _msgLimitManager.maxMessagesShown)
		{
			return _msgLimitManager.maxMessagesShown.ToString() + "+";
		}
		else
		{
			return count.ToString();
		}
	}
	
	/// <summary>
	/// Returns a soft-filtered copy re-sorted for display, or null before any fetch has completed,
	/// so callers must check for null.
	/// </summary>
	public List<MessageData> GetFilteredMessages()
	{
		if (_incomingMessages != null)
		{
            List<MessageData> filteredMessages = _msgLimitManager.ApplySoftMessageFilter(_incomingMessages);
			
			filteredMessages.Sort(CustomMessageSort);
			
			return filteredMessages;
		}
		else
		{
			Debug.LogWarning("_incomingMessages is null - player probably has a slow connection");
            return null;
		}
	}
	
	/// <summary>
	/// Higher priority sorts first: GrantCrew (2), then the other types (1), then GrantLife (0). At
	/// equal priority, when a is a grant type the newer sentTime comes first; otherwise the older
	/// one does.
	/// </summary>
	int CustomMessageSort(MessageData a, MessageData b)
	{
		int aPriority = GetMessageTypePriority(a.requestType);
		int bPriority = GetMessageTypePriority(b.requestType);
		
		if (aPriority != bPriority)
		{
			// Example: a GrantCrew (2) against b GrantLife (0) gives -2, so a sorts first.
			return bPriority - aPriority;
		}
		else
		{
			// in this case, we want a lower sent time to be higher in the return list
			if (IsMessageGrant(a.requestType))
			{
				return b.sentTime.CompareTo(a.sentTime);
			}
			else
			{
				return a.sentTime.CompareTo(b.sentTime);
			}
		}
	}
	
	int GetMessageTypePriority(MessageData.RequestType type)
	{
		if (type == MessageData.RequestType.GrantCrew)
		{
			return 2;
		}
		else if (type == MessageData.RequestType.GrantLife)
		{
			return 0;
		}
		else
		{
			return 1;
		}
	}
	
	public void ShowHelpAFriend()
	{
		ShowFriendSelector(MessageData.RequestType.GrantLife, "HelpAFriendDialogTitle", "2647", "HELP_FRIENDS", false, friendSelectorDefaultCount);
	}

	/// <summary>
	/// Returns up to numFriends IDs, with 0 meaning friendSelectorMaxCount: shuffled app friends
	/// first, then shuffled whitelisted non-app friends. Example: 3 app and 10 non-app friends with
	/// numFriends 5 gives the 3 app friends plus at most 2 whitelisted others, possibly fewer.
	/// </summary>
	public List<string> GetNaiveFriendIDList(int numFriends = 0)
	{
		string[] appFriends = FacebookManager.GetInstance().GetFBAppFriendsIds();
		int appFriendCount = (appFriends == null) ? 0 : appFriends.Length;
		string[] nonAppFriends = FacebookManager.GetInstance().GetFBNonAppFriendsIds();
		int nonAppFriendCount = (nonAppFriends == null) ? 0 : nonAppFriends.Length;

		if (appFriendCount + nonAppFriendCount == 0)
		{
			return new List<string>(0);
		}

		if (numFriends == 0)
		{
			numFriends = friendSelectorMaxCount;
		}

		// The result is clamped to the friends available, e.g. a request for 25 with 12 friends
		// becomes 12.
		numFriends = Math.Min(numFriends, appFriendCount + nonAppFriendCount);
		List<string> returnFriendIDs = new List<string>(numFriends);

		if (appFriendCount + nonAppFriendCount > 0)
		{
			if (appFriends != null)
				ShuffleFriendIDs(appFriends);
			if (nonAppFriends != null)
				ShuffleFriendIDs(nonAppFriends);

			// add friends who play the game first
			int i = 0;
			for (i=0; i<numFriends && i<appFriendCount; i++)
			{
				// this is a player, so add it immediately
				returnFriendIDs.Add(appFriends[i]);
			}
			
			// add other friends
			for (i=0; returnFriendIDs.Count<numFriends && i<nonAppFriendCount; i++)
			{
				// filter non-players based on locale - only show them if they're in a country where we already have a lot of monetization
				// this makes sure we're only getting requests from players who are likely to buy coins
				if (IsFriendInWhitelistedCountry(nonAppFriends[i]))
				{
					returnFriendIDs.Add(nonAppFriends[i]);
				}
			}
		}

		return returnFriendIDs;
	}
	
	public void ShowFriendSelector(MessageData.RequestType requestType, string titleLocalizationID, string telemetryGroup, string telemetryLocation, bool useSearch = true, int friendCountLimit = 0)
	{
		ABTestManager abtm = SharedManagers.abTestManager;

		// re-register self for testing while we're here
		abtm.UnregisterTestable(this);
		abtm.RegisterTestable(this);
		StartCoroutine(ShowFriendSelectorCoroutine(requestType, titleLocalizationID, telemetryGroup, telemetryLocation, useSearch, friendCountLimit));
	}

	IEnumerator ShowFriendSelectorCoroutine(MessageData.RequestType requestType, string titleLocalizationID, string telemetryGroup, string telemetryLocation, bool useSearch, int friendCountLimit)
	{
		iMFSManager mfs = SharedManagers.iMFSManager;
		FacebookManager facebookManager = SharedManagers.facebookManager;
		// Waits frame by frame, with no time limit, until the sorted friend source is idle and
		// Facebook friend data exists.
		while(mfs.IsRequestingDataFromServer() || !facebookManager.IsFBUserFriendsDataAvailable())
		{
			yield return null;
		}

		// Example with a max of 25: override 10 and caller 5 gives 10; caller 0 gives 25; caller
		// 40 gives 25.
		if(_overrideDefaultFriendCount != -1)
		{
			friendCountLimit = _overrideDefaultFriendCount;
		}
		
		if (friendCountLimit == 0)
		{
			friendCountLimit = friendSelectorMaxCount;
		}
		else
		{
			friendCountLimit = Math.Min(friendCountLimit, friendSelectorMaxCount);
		}
		
		bool usingiMFS = true;
		List<string> friendIDs = mfs.GetSortedFriendIDs(friendCountLimit);
		// The sorted list is used only when the targeted-list switch is on and the list is
		// non-empty; otherwise random picks are used.
		if(friendIDs == null || friendIDs.Count <= 0 || !_useTargetedFriendList)
		{
			friendIDs = GetNaiveFriendIDList(friendCountLimit);
			usingiMFS = false;
		}

		PDebug.Log("--- Showing friend selector - iMFS active: " + usingiMFS);

		// The native path opens Facebook's dialog with friends preselected. The in-game path
		// spawns the selector, with search if requested, and its choice returns through
		// OnMessageRecipientsSelected.
		if(!_useIMFS)
		{
			SharedManagers.facebookManager.ShowRequestDialogWithSpecificFriends(requestType, friendIDs.ToArray(), titleLocalizationID, telemetryLocation);
		}
		else
		{
			GameObject dialog = DialogManager.SpawnDialog((useSearch) ? selectorWithSearchDialogPrefab : selectorDialogPrefab);
			
			_friendSelectorDialog = dialog.GetComponent<FriendSelectorDialog>();
			_friendSelectorDialog.OnFriendsSelected += OnMessageRecipientsSelected;
			_friendSelectorDialog.telemetryGroup = telemetryGroup;
			_friendSelectorDialog.telemetryLocation = telemetryLocation;

			_friendSelectorDialog.ShowFriends(friendIDs, requestType, titleLocalizationID, useSearch);
		}

		yield break;
	}
	
	bool IsFriendInWhitelistedCountry(string friendID)
	{
		string currency = FacebookManager.GetInstance().GetFBFriendCurrency(friendID);
		string locale = FacebookManager.GetInstance().GetFBFriendLocale(friendID);

		return _whitelistedCurrencyHash.Contains(currency) || _whitelistedLocaleHash.Contains(locale);
	}

	/// <summary>
	/// Fisher–Yates shuffle in place. Random.Range's integer upper bound is exclusive, so i + 1
	/// lets position i keep its own item.
	/// </summary>
	private void ShuffleFriendIDs(string[] ids)
	{
		for (int i = ids.Length - 1; i > 0; i--)
		{
			int j = UnityEngine.Random.Range(0, i + 1);
			string tmp = ids[i];
			ids[i] = ids[j];
			ids[j] = tmp;
		}
	}
	
	/// <summary>
	/// Uses the dialog stored by the coroutine; the challenge count is recorded when sending,
	/// before the result is known.
	/// </summary>
	void OnMessageRecipientsSelected(List<string> friendIDs)
	{
		_friendSelectorDialog.ShowSendingState();
		FacebookManager.GetInstance().SendAppRequest(_friendSelectorDialog.requestType, _friendSelectorDialog.telemetryLocation, friendIDs.ToArray(), OnFBRequestResult);
		
		SharedManagers.challengeManager.OnMessageSent(_friendSelectorDialog.requestType, friendIDs.Count);
	}
	
	/// <summary>
	/// "to" plus "request" means success; "cancelled" or error 4201 destroys the dialog silently;
	/// anything else, including null json, shows the error state. The dialog reference is cleared
	/// in every case.
	/// </summary>
	void OnFBRequestResult(string rawText, IDictionary<string, object> json)
	{
		string resultID = "HelpAFriendError";
		bool cancelled = false;
		
		if (json != null)
		{
			if (json.ContainsKey("to") && json.ContainsKey("request"))
			{
				resultID = "HelpAFriendSuccess";
			}
			else if (json.ContainsKey("cancelled"))
			{
				cancelled = true;
			}
			else if (json.ContainsKey("error_code"))
			{
				string errorCode = (string)json["error_code"];
				string errorMessage = string.Empty;
                if(json.ContainsKey("error_message"))
                    errorMessage = (string)json["error_message"];
				
				switch(errorCode)
				{
					case "4201": // Facebook: "User canceled dialog"
						// don't log this one
						cancelled = true;
						break;
					default:
						PDebug.LogError("Help-A-Friend app request returned an error code: " + errorCode + " " + errorMessage);
						break;
				}
			}
			else
			{
				PDebug.LogError("Help-A-Friend app request returned an invalid response: " + ((rawText != null) ? rawText : "null"));
			}
		}
		
		if (cancelled)
		{
			Destroy(_friendSelectorDialog.gameObject);
		}
		else
		{
			_friendSelectorDialog.ShowResultState(resultID);
		}
		_friendSelectorDialog = null;
	}
	
	GameObject messageDialogObject;
	/// <summary>
	/// Only one message center exists at a time. The location given here is reused as telemetry for
	/// later accepts and deletes.
	/// </summary>
	public void ShowMessageCenter(string location)
	{
		if (messageDialogObject != null)
		{
			Destroy(messageDialogObject);
		}
        	messageDialogObject = DialogManager.SpawnDialog(msgCenterDialogPrefab);
        	_messageCenterDialog = messageDialogObject.GetComponent<MessageCenterDialog>();
		_messageCenterDialog.telemetryLocation = location;
		
		_messageCenterDialog.OnDialogClose += OnMessageCenterClose;
		
		MetricsManager.SendPELBERIXCustomEvents(
			"2648",
			location,
			"", // A_target
			"", // D_target_type
			"", // D_target_id
			"", // D_type
			"", // D_id
			false
		);
	}
	
	/// <summary>
	/// On a return-user flow, closing chains to help-a-friend once; the flag is cleared first so it
	/// cannot repeat.
	/// </summary>
	void OnMessageCenterClose()
	{
		_messageCenterDialog = null;
		
		if (_returnFlowInProgress)
		{
			_returnFlowInProgress = false;
			ShowHelpAFriend();
		}
	}
	
	/// <summary>
	/// ReturnLife counts as a grant here and in CustomMessageSort.
	/// </summary>
	public static bool IsMessageGrant(MessageData.RequestType requestType)
	{
		return requestType == MessageData.RequestType.GrantCrew || requestType == MessageData.RequestType.GrantLife
            || requestType == MessageData.RequestType.ReturnLife;
	}

	public static bool IsMessageRequest(MessageData.RequestType requestType)
	{
		return requestType == MessageData.RequestType.RequestCrew || requestType == MessageData.RequestType.RequestLife;
	}
	
	/// <summary>
	/// Grants are applied and deleted immediately. Life and crew requests from real senders are
	/// gathered so a grant goes back to each sender. Returns true when reply batches started, with
	/// the result shown when they finish, or false after saving limit data when there is nothing to
	/// send.
	/// </summary>
	public bool BulkAcceptMessages(List<MessageData> messages)
	{
		int messageCount = messages.Count;
		List<MessageData> lifeMessages = new List<MessageData>();
		List<MessageData> crewMessages = new List<MessageData>();
		
		for (int i = 0; i < messageCount; i++)
		{
			MessageData message = messages[i];
			
			MetricsManager.SendPELBERIXCustomEvents(
				"2648",
				_messageCenterDialog.telemetryLocation,
				"ACCEPT",	// A_target
				message.requestType.ToString(), // D_target_type
				message.messageID, // D_target_id
				message.senderID, // D_type
				string.Empty, // D_id
				false
			);
			
			switch (message.requestType)
			{
            case MessageData.RequestType.RequestLife:
                // Requests from FakeFriendID get no reply and are only deleted.
                if (message.senderID != FakeFriendID)
                {
                    lifeMessages.Add(message);
                }
                else
                {
                    this.HandleDeleteMessage(message);
                }
                break;
			case MessageData.RequestType.GrantLife:
				LifeManager.instance.AddLives(1);
				_msgLimitManager.RecordMessageAccepted(message);
				HandleDeleteMessage(message);
				break;
            case MessageData.RequestType.ReturnLife:
                LifeManager.instance.AddLives(1, float.NaN);
                _msgLimitManager.RecordMessageAccepted(message);
                HandleDeleteMessage(message);
                break;
            case MessageData.RequestType.RequestCrew:
                if (message.senderID != FakeFriendID)
                {
                    crewMessages.Add(message);
                }
                else
                {
                    this.HandleDeleteMessage(message);
                }
                break;
			case MessageData.RequestType.GrantCrew:
                // Fake-sender crew grants are still recorded and deleted but add no crew gate
                // entry.
                if (message.senderID != FakeFriendID)
                {
                    PersistedDataManager.instance.AddCrewGateFacebookID(message.senderID);
                    MetaMapManager.instance.UpdateCurrentCrewGate();
                }
				_msgLimitManager.RecordMessageAccepted(message);
				HandleDeleteMessage(message);
				break;

			}
		}
		


		// At most two batches exist, life before crew. Their messages are deleted only after their
		// own batch succeeds.
		_bulkMessageBatches.Clear();
		if (lifeMessages.Count > 0)
		{
			_bulkMessageBatches.Add(new BulkMessageBatch(MessageData.RequestType.GrantLife, GetSenderIDArray(lifeMessages), lifeMessages));
		}
		if (crewMessages.Count > 0)
		{
			_bulkMessageBatches.Add(new BulkMessageBatch(MessageData.RequestType.GrantCrew, GetSenderIDArray(crewMessages), crewMessages));
		}
		
		if (_bulkMessageBatches.Count > 0)
		{
			DoNextBulkMessageBatch();
			return true;
		}
		else
		{
			_msgLimitManager.SaveData();
			return false;
		}
	}
	
	/// <summary>
	/// Telemetry uses "null" as the location when no message center is open. The message is always
	/// removed locally, but the Facebook delete is skipped for the fake sender. Passing false lets
	/// bulk removals notify once.
	/// </summary>
	public void HandleDeleteMessage(MessageData message, bool sendUpdateEvent = true)
	{
		string location = (_messageCenterDialog == null) ? "null" : _messageCenterDialog.telemetryLocation;

		MetricsManager.SendPELBERIXCustomEvents(
			"2648",
			location,
			"DELETE",	// A_target
			message.requestType.ToString(), // D_target_type
			message.messageID, // D_target_id
			message.senderID, // D_type
			string.Empty, // D_id
			false
		);
		
        if (message.senderID != FakeFriendID)
        {
            SharedManagers.facebookManager.DeleteAppRequest(message.messageID);
        }
	
		_incomingMessages.Remove(message);
		
		if (sendUpdateEvent && OnMessageCountUpdated != null)
		{
			OnMessageCountUpdated();
		}
	}
	
	/// <summary>
	/// Sends only the head batch; OnBulkMessageResult removes it on success and schedules this
	/// method again. When none remain, limit data is saved and success is shown.
	/// </summary>
	void DoNextBulkMessageBatch()
	{
		if (_bulkMessageBatches.Count > 0)
		{
			BulkMessageBatch batch = _bulkMessageBatches[0];
			SharedManagers.facebookManager.SendAppRequest(batch.type, "MESSAGE_CENTER", batch.recipients, OnBulkMessageResult);
		}
		else
		{
			_msgLimitManager.SaveData();
			_messageCenterDialog.ShowResultState("HelpAFriendSuccess");
		}
	}
	
	/// <summary>
	/// On failure all remaining batches are dropped and their messages stay in the list; limit data
	/// is not saved here.
	/// </summary>
	void OnBulkMessageResult(string rawText, IDictionary<string, object> json)
	{
		bool success = false;
		if (json != null)
		{
			if (json.ContainsKey("to") && json.ContainsKey("request"))
			{
				success = true;
			}
		}
		
		if (success)
		{
			BulkMessageBatch batch = _bulkMessageBatches[0];
			_bulkMessageBatches.RemoveAt(0);
			for (int i=0, count=batch.messagesToClear.Count; i<count; i++)
			{
				MessageData message = batch.messagesToClear[i];
				_msgLimitManager.RecordMessageAccepted(message);
				HandleDeleteMessage(message);
			}
			
			// do just one request at a time, and space them out so we don't hit spam limits
			this.InvokeAsync(0.01f, DoNextBulkMessageBatch);
		}
		else
		{
			_messageCenterDialog.ShowResultState("HelpAFriendError");
			_bulkMessageBatches.Clear();
		}
	}
	
	/// <summary>
	/// The key comes from the enum name, e.g. GrantLife gives "MessageDescriptionGrantLife". The
	/// shared replacement dictionary is cleared on each call.
	/// </summary>
	public string GetDescriptionForMessage(MessageData message)
	{
		string key = string.Format(localizationFormatDesc, message.requestType.ToString());
		_textReplacements.Clear();
		_textReplacements["{FRIEND}"] = message.senderName;
		
		return SharedManagers.localizationManager.GetLocalizedString(key, _textReplacements);
	}
	
	public string GetIconSpriteNameForMessage(MessageData message)
	{
		string name = string.Empty;
		switch (message.requestType)
		{
		case MessageData.RequestType.GrantCrew:
		case MessageData.RequestType.RequestCrew:
			name = "crewGateIcon";
			break;
		default:
			name = "lifeIcon";
			break;
		}
		return name;
	}
	
	public string GetTitleForMessage(MessageData message)
	{
		// Same naming scheme, e.g. "MessageTitleRequestCrew", with no replacements.
		string key = string.Format(localizationFormatTitle, message.requestType.ToString());
		return SharedManagers.localizationManager.GetLocalizedString(key);
	}
	
	string[] GetSenderIDArray(List<MessageData> messages)
	{
		List<string> senderIDs = new List<string>();
		for (int i=0, count=messages.Count; i<count; i++)
		{
			senderIDs.Add(messages[i].senderID);
		}
		return senderIDs.ToArray();
	}
	
	public string GetABTestResourceID()
	{
		return "abtest_mfs";
	}
	
	/// <summary>
	/// Recognised keys set the friend-count override and the two switches read by
	/// ShowFriendSelectorCoroutine; unknown keys are ignored.
	/// </summary>
	public void ApplyABTestVariables(Dictionary<string, string> variables)
	{
        foreach (string key in variables.Keys)
		{
			string value = variables[key];
			PDebug.Log("Applying test variable " + key + " with value of " + value);
			switch(key)
			{
				case ABTestVariableMaxMFSFriendsAbsolute:
					ABTestManager.TryConvertValueAbsolute(value, ref _overrideDefaultFriendCount, -1);
					break;
				case ABTestVariableUseIMFSAbsolute:
					ABTestManager.TryConvertValueAbsolute(value, ref _useIMFS);
					break;
				case ABTestVariableUseTargetedFriendListAbsolute:
					ABTestManager.TryConvertValueAbsolute(value, ref _useTargetedFriendList);
					break;
				default:
					break;
			}
        }
    }

	/// <summary>
	/// Messages with this sender are never replied to or deleted on Facebook.
	/// </summary>
	public static string FakeFriendID = "FAKE_FRIEND";
}

/// <summary>
/// One app request of the given type sent to all recipients; messagesToClear are recorded and
/// deleted once it succeeds.
/// </summary>
public class BulkMessageBatch
{
	public MessageData.RequestType type;
	public string[] recipients;
	public List<MessageData> messagesToClear;
	
	public BulkMessageBatch(MessageData.RequestType type, string[] recipients, List<MessageData> messagesToClear = null)
	{
		this.type = type;
		this.recipients = recipients;
		this.messagesToClear = messagesToClear;
	}
}
