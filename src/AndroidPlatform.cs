/*
 * Implements the platform interface on Android by forwarding almost every call to static methods
 * of two Java plugin classes. It passes the current Unity activity wherever the native side needs
 * it. Init must run first: it caches the activity and plugin classes that every other method uses,
 * initializes the native platform, then enables immersive mode on the UI thread. A few members
 * return fixed values without calling Java.
 */
using UnityEngine;
using PeggleMobile.Platform;

public class AndroidPlatform : IPlatform
{
	public const string PackageName = "com.ea.game.pegglex_row";
	private const string NativeAndroidPlatformPackageName = "com.ea.android_platform.AndroidPlatform"; //Important!!!
									 // please do not change without rebuild Plugins

	private AndroidJavaObject activityInstance = null;
	private AndroidJavaClass nativePlatformPluginClass = null;
	private AndroidJavaClass nativeDeepLinkControllerClass = null;
	private AndroidJavaClass nativeAndroidPermissionsManagerClass = null;

	/// <summary>
	/// Deep link registration goes through this separate class, and its calls take no activity.
	/// </summary>
	private const string NativeDeepLinkControllerPackageName = "com.ea.android_platform.DeepLinkController"; //Important!!!

	public const string HockeyAppAppID = "YOUR_HOCKEYAPP_APP_ID";

    /// <summary>
    /// Resolves the current activity from UnityPlayer and loads both plugin classes, caching them
    /// in the fields above.
    /// </summary>
    private void GetPeggleNaivePugins()
    {
	  AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");	
	  activityInstance = jc.GetStatic<AndroidJavaObject>("currentActivity");
	  PDebug.Assert(activityInstance != null, "Java currentActivity was null");
	  nativePlatformPluginClass = new AndroidJavaClass(NativeAndroidPlatformPackageName);
	  PDebug.Assert(nativePlatformPluginClass != null, "Java plugin classcom.ea.android_platform.AndroidPlatform not found");
	  
	  nativeDeepLinkControllerClass = new AndroidJavaClass(NativeDeepLinkControllerPackageName);
	  PDebug.Assert(nativeDeepLinkControllerClass != null, "Java plugin class " + nativeDeepLinkControllerClass + " not found");
    }

	public void Init()
	{
		GetPeggleNaivePugins();

		// Native initialization runs on the calling thread, while the immersive mode change is
		// posted to the UI thread, where Android requires window changes to happen.
		nativePlatformPluginClass.CallStatic("Initialize", activityInstance);

		activityInstance.Call("runOnUiThread", new AndroidJavaRunnable(()=>{
			nativePlatformPluginClass.CallStatic("EnableImmersiveMode", activityInstance);                                             
		}));
	}
	

	/// <summary>
	/// Re-applies immersive mode on the UI thread, repeating the last step of Init.
	/// </summary>
	public void Resume()
	{
		activityInstance.Call("runOnUiThread", new AndroidJavaRunnable(()=>{
			nativePlatformPluginClass.CallStatic("EnableImmersiveMode", activityInstance);                                             
		}));
	}
	
	public void CleanUp()
	{
		nativePlatformPluginClass.CallStatic("Cleanup", activityInstance);
	}

	public string GetMajorVersion() {
		return GetBundleVersion();
	}

	/// <summary>
	/// GetMajorVersion returns this same version name.
	/// </summary>
	public string GetBundleVersion()
	{
		return	nativePlatformPluginClass.CallStatic<string>("getVersionName", activityInstance);
	}

	/// <summary>
	/// Appending to an empty string turns a null result from Java into an empty string instead of
	/// null.
	/// </summary>
	public string GetFullBundleVersion()
	{
		string versionString = string.Empty;
		versionString += nativePlatformPluginClass.CallStatic<string>("getFullVersion", activityInstance, BuildConstants.BundleVersion);

		return versionString;
	}

	public void Crash()
	{
		nativePlatformPluginClass.CallStatic("Crash");
	}

	/// <summary>
	/// This and GetServerEnv never consult the device: debug is always off and the environment is
	/// always test.
	/// </summary>
	public bool IsServerDebugEnabled() 
	{
		return false;
	}
	
	public string GetCurrentLocale() {
		return nativePlatformPluginClass.CallStatic<string>("getCurrentLocale");
	}
	
	public EPlatform_Server_Environment GetServerEnv() {
		return EPlatform_Server_Environment.Server_Environment_Test;
	}

	private void PrintKeyHash()
	{
		nativePlatformPluginClass.CallStatic("PrintKeyHash", activityInstance, PackageName);
	}

	public bool IsOtherAudioPlaying()
	{
		return nativePlatformPluginClass.CallStatic<bool>("IsOtherAudioPlaying", activityInstance);
	}

	public void WriteDataToRegistry(string Key, string value)
	{
		nativePlatformPluginClass.CallStatic("WriteDataToRegistry", activityInstance, Key, value);
	}

	public string ReadDataFromRegistry(string key, string defaultValue)
	{
		return nativePlatformPluginClass.CallStatic<string>("ReadDataFromRegistry", activityInstance, key, defaultValue);
	}

	public void RegisterRemoteNotifications()
	{
	}

	/// <summary>
	/// objectName and callback name the Unity object and method that the native side reports audio
	/// changes to.
	/// </summary>
	public void RegisterAudioSourceChangeNotifications(string objectName, string callback)
	{
		nativePlatformPluginClass.CallStatic("RegisterAudioSourceChangeNotifications", activityInstance, objectName, callback);
	}
	
	public void UnregisterAudioSourceChangeNotifications()
	{
		nativePlatformPluginClass.CallStatic("UnregisterAudioSourceChangeNotifications", activityInstance);
	}

	public bool DeviceHasGoogleAccount()
	{
		PDebug.Log("Query Device Google Accounts");
		return nativePlatformPluginClass.CallStatic<bool>("deviceHasGoogleAccount", activityInstance);
	}

	public void MinimizeApplication()
	{
		nativePlatformPluginClass.CallStatic("minimizeActivity", activityInstance);
	}

	public void LogToConsole(string tag, string text)
	{
		//do nothing make the text has no effect
	}

	public void Vibrate(string text)
	{
		nativePlatformPluginClass.CallStatic("Vibrate", activityInstance, text);
	}

	/// <summary>
	/// These three pass strings straight to the deep link class with no activity, unlike
	/// GetDeepLink, which reads through the main plugin class.
	/// </summary>
	public void RegisterDeepLinkCommand(string command, string func)
	{
		nativeDeepLinkControllerClass.CallStatic("RegisterDeepLinkCommand", command, func);
	}
	
	public void RegisterDeepLinkObject(string name)
	{
		nativeDeepLinkControllerClass.CallStatic("RegisterDeepLinkObject", name);
	}

	public void RegisterDeepLinkScheme(string scheme)
	{
		nativeDeepLinkControllerClass.CallStatic("RegisterDeepLinkScheme", scheme);
	}

	public string GetDeepLink()
	{
		return nativePlatformPluginClass.CallStatic<string>("GetDeepLink", activityInstance);
	}

	/// <summary>
	/// Formatting happens in the Java plugin, not in C#, and no activity is passed.
	/// </summary>
	public string FormatNumber(double input)
	{
		return nativePlatformPluginClass.CallStatic<string>("FormatNumbers", input);
	}
}
