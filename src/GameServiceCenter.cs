using UnityEngine;
using System.Collections.Generic;
using System;

public class GameServiceCenter : MonoBehaviour {
	
	public enum DataType
	{
		LEADER_BOARD_TYPE,
		ACHIEVEMENT_TYPE
	}
	
	public enum ViewType
	{
		ALL,
		LEADER_BOARDS_VIEW,
		ACHIEVEMENTS_VIEW,
		CHALLENGES_VIEW,
	}
	
	public enum GameCenterCallBackCode
	{
		ERROR = -1,
		AUTHENTICATING = 0,
		AUTHENTICATION_SUCCESS = 1,
		AUTHENTICATION_FAILED = 2,
		AUTHENTICATION_AUTO_LOGIN = 3,
		GAME_CENTER_VIEW_DISMISSED = 4,
		GAME_CENTER_VIEW_PRESENTED = 5,
		GAME_CENTER_VIEW_FAILED = 6,
		GAME_CENTER_LEADERBOARD_REPORTING_FAILED = 7,
		GAME_CENTER_LEADERBOARD_REPORTING_SUCCESS = 8,
		GAME_CENTER_REPORTING_WITHOUT_USER = 9,
		GAME_CENTER_ACHIEVEMENT_REPORTING_SUCCESS = 10,
		GAME_CENTER_ACHIEVEMENT_REPORTING_FAILED = 11,
		GAME_CENTER_ACHIEVEMENT_RESET_FAILED = 12,
		GAME_CENTER_ACHIEVEMENT_RESET_SUCCESS = 13,
		GAME_CENTER_BANNER_FAILED = 14,
		GAME_CENTER_BANNER_DISMISSED = 15,
		GAME_CENTER_USER_INFO_REQUEST_IN_PROGRESS = 16,
		GAME_CENTER_USER_INFO_REQUEST_SUCCESS = 17,
		GAME_CENTER_USER_INFO_REQUEST_FAILED = 18
	}
	
	public enum LicenseStatus
	{
		LICENSE_STATUS_UNKNOWN = -1,
		LEGITIMATE_COPY = 0,
		PIRATED_COPY = 1
	}
	
	public enum AgeType
	{
		UNDER_AGE = -1,
		UNKNOWN = 0,
		AGE_VERIFIED = 1
	}

	private const string IdentifierKey = "identifier";
	private const string PercentCompleteKey = "percentComplete";
	private const string ShowCompletionBannerKey = "showsCompletionBanner";
	private const string ResetKey = "reset";
	
	public event System.Action<GameServiceCenter.GameCenterCallBackCode> gameServiceCenterCallback;

#if UNITY_ANDROID
	private AndroidJavaObject activityInstance = null;
    private AndroidJavaClass nativeGameServiceImplClass = null;
	private const string NativeNativeGameServiceImplPackageName = "com.ea.gpgs.GameServiceImpl"; //Important!!!
#endif

	private Dictionary<string, object> _postHelperDict = new Dictionary<string, object>();
	
	public void GameServiceCenterCallback(string param)
	{
		int code = -1;
		bool result = Int32.TryParse (param, out code);
		if (!result) {
			code = -1;
		}
		GameServiceCenter.GameCenterCallBackCode callbackCode = (GameServiceCenter.GameCenterCallBackCode)code;
		PDebug.Log("Game Service Callback: " + callbackCode);
		PDebug.Log("Game Service GetLicenseStatus " + GetLicenseStatus());
		if (gameServiceCenterCallback != null)
		{
			gameServiceCenterCallback(callbackCode);
		}
	}
	
	// Use this for initialization
	void Start () {
#if UNITY_ANDROID
			AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");	
			activityInstance = jc.GetStatic<AndroidJavaObject>("currentActivity");
			PDebug.Assert(activityInstance != null, "Java currentActivity was null");
			nativeGameServiceImplClass = new AndroidJavaClass(NativeNativeGameServiceImplPackageName);
			PDebug.Assert(nativeGameServiceImplClass != null, "Java plugin classcom.ea.gpgs.GameServiceImpl not found");

			nativeGameServiceImplClass.CallStatic("GMSetupCallback", activityInstance, this.gameObject.name, "GameServiceCenterCallback");
			nativeGameServiceImplClass.CallStatic("GSAutoConnect"); //auto sign in for user 
#endif
	}

	void OnDestroy()
	{
#if UNITY_ANDROID
		nativeGameServiceImplClass.CallStatic("GSCleanUp");
#endif
	}

	public void Authenticate()
	{
#if UNITY_ANDROID
		nativeGameServiceImplClass.CallStatic("GSAuthenticate");
#endif

	}
		
	public bool IsAuthenticated()
	{

#if UNITY_ANDROID
		return nativeGameServiceImplClass.CallStatic<bool>("GSIsAuthenticated");
#else
		return true;
#endif
	}
	
	public void Post(DataType dataType, string identifier, string data)
	{
#if UNITY_ANDROID
		nativeGameServiceImplClass.CallStatic("GSPost", (int)dataType, identifier, data);
#endif

	}
	
	public void Show(ViewType viewType, string leaderboard)
	{
#if UNITY_ANDROID
		nativeGameServiceImplClass.CallStatic("GSShow", activityInstance, (int)viewType, leaderboard);
#endif
	}
	
	public AgeType IsUserUnderAge()
	{
		//not required on android
		return AgeType.UNKNOWN;
	}
	
	public void SendMessage(string title, string message)
	{

		PDebug.LogWarning("SendMessage is not supported on Android platform");

	}

	public void LoadUserFriends()
	{
		PDebug.LogWarning("LoadUserFriends is not supported on Android platform");
	}

	public int GetUserFriendsCount()
	{
		PDebug.LogWarning("GetUserFriendsCount is not supported on Android platform");
		return -1;
	}

	public string GetUserId(int index)
	{
		PDebug.LogWarning("GetUserId is not supported on Android platform");
		return null;
	}

	public string GetUserDisplayName(int index)
	{
		PDebug.LogWarning("GetUserDisplayName is not supported on Android platform");
		return null;
	}

	public string GetUserAlias(int index)
	{
		PDebug.LogWarning("GetUserAlias is not supported on Android platform");
		return null;
	}
	
	public LicenseStatus GetLicenseStatus()
	{
#if UNITY_ANDROID
		LicenseStatus licenseStatus = (LicenseStatus)nativeGameServiceImplClass.CallStatic<int>("GSGetLicenseStatus");
		return licenseStatus;
#else
		return LicenseStatus.LICENSE_STATUS_UNKNOWN;
#endif
	}

	public void SignOut()
	{
#if UNITY_ANDROID
		nativeGameServiceImplClass.CallStatic("GSSignOut");
#endif
	}

	public void PostAchievement(string identifier, float percentComplete)
	{
		_postHelperDict.Clear();
		_postHelperDict.Add(IdentifierKey, identifier);
		_postHelperDict.Add(PercentCompleteKey, percentComplete);
		_postHelperDict.Add(ShowCompletionBannerKey, true);
		
		var achievementData = Endure.Json.Serialize(_postHelperDict);
		Post(DataType.ACHIEVEMENT_TYPE, identifier, achievementData);
	}

	public void ResetAchievements()
	{
		_postHelperDict.Clear();
		_postHelperDict.Add(ResetKey, true);
		
		var resetData = Endure.Json.Serialize(_postHelperDict);
		
		Post(DataType.ACHIEVEMENT_TYPE, string.Empty, resetData);
	}
}
