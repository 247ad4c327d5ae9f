/*
 * Shows native Android alerts and yes/no dialogs by getting the current Unity activity through
 * Java interop and calling static methods on plugin classes. Each call looks up the activity and
 * plugin class again. Each call then posts the actual Show to the UI thread with runOnUiThread,
 * because Android dialogs must be created there. The yes/no dialog registers its callback target
 * before posting, so the callback is set before the dialog can appear.
 */
using UnityEngine;

public class AndroidAlert : Alert
{
	/// <summary>
	/// These must match the fully qualified Java class names in the Android plugins, or the lookups
	/// below fail.
	/// </summary>
	private const string NativeAlertPackageName = "com.ea.android_alert.NativeAlert";
	private const string NativeDialogPackageName = "com.ea.android_alert.YesNoDialog";

	public void Show(string title, string text, string callbackClass, string callbackMethod, string callbackParam)
	{
		AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");	
		AndroidJavaObject activityInstance = jc.GetStatic<AndroidJavaObject>("currentActivity");

		PDebug.Assert(activityInstance != null, "Java currentActivity was null");

		AndroidJavaClass nativePlatformPluginClass = new AndroidJavaClass(NativeAlertPackageName); //Important!!!
        PDebug.Assert(nativePlatformPluginClass != null, "Java plugin classcom.ea.android_alert.NativeAlert not found");
		
		activityInstance.Call("runOnUiThread", new AndroidJavaRunnable(()=>{
			nativePlatformPluginClass.CallStatic("Show", activityInstance, title, text, callbackClass, callbackMethod, callbackParam);                                             
		}));
	}

	public void ShowYesNoDialog(string text, string yes, string no, string callbackClass, string callbackMethod)
	{
		AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");	
		AndroidJavaObject activityInstance = jc.GetStatic<AndroidJavaObject>("currentActivity");

		PDebug.Assert(activityInstance != null, "Java currentActivity was null");

		AndroidJavaClass nativePlatformPluginClass = new AndroidJavaClass(NativeDialogPackageName); //Important!!!
		PDebug.Assert(nativePlatformPluginClass != null, "Java plugin classcom.ea.android_alert.YesNoDialog not found");

		nativePlatformPluginClass.CallStatic("RegisterLocalNotificationCallback",callbackClass, callbackMethod);

		activityInstance.Call("runOnUiThread", new AndroidJavaRunnable(()=>{
			nativePlatformPluginClass.CallStatic("Show", activityInstance, text, yes, no);                                             
		}));
	}
}
