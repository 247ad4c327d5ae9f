/*
 * Schedules, cancels and receives local notifications through an Android Java plugin reached by
 * static AndroidJavaClass calls. One instance lives on a persistent GameObject. Its constructor
 * looks up the current activity and the plugin class, and Awake registers this object's name and
 * LocalNotificationReceived as the plugin's callback. Scheduling honors an on/off flag kept in
 * PersistedDataManager. On pause it queues reactivation reminders at 3, 7 and 21 days, and on
 * resume it cancels that category, so those reminders stay pending only while the app is in the
 * background.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using MiniJSON;
using UnityEngine;

public class LocalNotificationManager : MonoBehaviour
{
	public static LocalNotificationManager GetInstance()
	{
		if (LocalNotificationManager._instance == null)
		{
			// The object name is what RegisterForEvents hands to the plugin as the callback
			// target; DontDestroyOnLoad keeps the receiver alive across scenes.
			GameObject gameObject = new GameObject("_localNotificationManager");
			UnityEngine.Object.DontDestroyOnLoad(gameObject);
			LocalNotificationManager._instance = gameObject.AddComponent<LocalNotificationManager>();
		}
		return LocalNotificationManager._instance;
	}

	private LocalNotificationManager()
	{
		// Runs before Awake, so the plugin class is already set when RegisterForEvents uses it.
		this.GetAndroidLocalNotificationPlugin();
	}

	private void Awake()
	{
		this.RegisterForEvents();
	}

	public bool IsLocalNotificationEnabled()
	{
		return PersistedDataManager.instance.IsLocalNotificationEnabled();
	}

	public void EnableLocalNotfication(bool enabled)
	{
		PersistedDataManager.instance.SetLocalNotificationEnabled(enabled);
	}

	public int GetLocalNotificationCount()
	{
		return this.localNotificationPluginClass.CallStatic<int>("GetNotificationCount", new object[]
		{
			this.activityInstance
		});
	}

	public void ScheduleLocalNotification(LocalNotificationManager.LocalNotificationData localNotif, int timeOffsetInSeconds = 0)
	{
		// Returns silently when the user has turned notifications off.
		if (!this.IsLocalNotificationEnabled())
		{
			return;
		}
		if (localNotif == null)
		{
			PDebug.LogError("Notification couldn't be scheduled. Input localNotif was NULL.");
			return;
		}
		if (localNotif is LocalNotificationManager.iOSNotificationData)
		{
			LocalNotificationManager.iOSNotificationData iOSNotificationData = localNotif as LocalNotificationManager.iOSNotificationData;
			// iOS data is only logged as an error here, and nothing is scheduled.
			PDebug.LogError("iOSLocalNotificationData is used on non-iOS platform");
		}
		else if (localNotif is LocalNotificationManager.AndroidNotificationData)
		{
			LocalNotificationManager.AndroidNotificationData androidNotificationData = localNotif as LocalNotificationManager.AndroidNotificationData;
			// Negative waits are clamped to 0 on the caller's own object, so the change stays in
			// it.
			if (androidNotificationData.waitTimeInSeconds < 0)
			{
				PDebug.Log("A notitication cannot have a negative wait time, setting it to Zero");
				androidNotificationData.waitTimeInSeconds = 0;
			}
			// The plugin receives the total delay and the category both as text and as an int; for
			// example, a wait of 60 with an offset of 30 gives 90 seconds.
			int num = this.localNotificationPluginClass.CallStatic<int>("ScheduleLocalNotification", new object[]
			{
				this.activityInstance,
				androidNotificationData.waitTimeInSeconds + timeOffsetInSeconds,
				androidNotificationData.title,
				androidNotificationData.subtitle,
				androidNotificationData.ticker,
				androidNotificationData.numericCategory.ToString(),
				androidNotificationData.numericCategory
			});
			// -1 is the plugin's failure result; otherwise the returned id must equal the
			// requested category, except when the category is 0, where any id is accepted.
			if (num == -1)
			{
				PDebug.LogWarning("Notification couldn't be scheduled, likely you are playing on a platform that doesn't support notifications.");
			}
			else if (androidNotificationData.numericCategory != 0 && num != androidNotificationData.numericCategory)
			{
				PDebug.LogError(string.Concat(new object[]
				{
					"Android ScheduleLocalNotification returned invalid notification ID. Input: ",
					androidNotificationData.numericCategory,
					" output: ",
					num
				}));
			}
			else
			{
				PDebug.Log("Created notification, ID: " + num);
			}
		}
		else
		{
			PDebug.LogError("Notification couldn't be scheduled. Input localNotif was neither iOS Data nor Android Data.");
		}
	}

	public void CancelAllLocalNotifications()
	{
		// Cancels every pending notification the plugin holds, regardless of category.
		this.localNotificationPluginClass.CallStatic("CancelAllNotifications", new object[]
		{
			this.activityInstance
		});
	}

	public void CancelLocalNotficationCategory(int numericCategory)
	{
		// The plugin returns how many pending notifications matched the category, which is only
		// logged.
		int num = this.localNotificationPluginClass.CallStatic<int>("CancelNotification", new object[]
		{
			this.activityInstance,
			numericCategory
		});
		PDebug.Log(string.Concat(new object[]
		{
			"Found ",
			num,
			" notifications to cancel for category ",
			numericCategory
		}));
	}

	public void ClearReceivedNotifications()
	{
		// Clears notifications already delivered, as opposed to the pending ones cancelled above.
		this.localNotificationPluginClass.CallStatic("ClearReceivedNotifications", new object[]
		{
			this.activityInstance
		});
	}

	private void GetAndroidLocalNotificationPlugin()
	{
		AndroidJavaClass androidJavaClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		this.activityInstance = androidJavaClass.GetStatic<AndroidJavaObject>("currentActivity");
		PDebug.Assert(this.activityInstance != null, "Java currentActivity was null");
		this.localNotificationPluginClass = new AndroidJavaClass("com.ea.local_notification_scheduler.LocalNotificationScheduler");
		// Every later plugin call goes through these two fields, so both lookups must succeed.
		PDebug.Assert(this.localNotificationPluginClass != null, "Java plugin classcom.ea.local_notification_scheduler.LocalNotificationScheduler not found");
	}

	private void RegisterForEvents()
	{
		// The plugin is given this object's name and the method name to invoke with a JSON payload
		// when a notification arrives.
		this.localNotificationPluginClass.CallStatic("RegisterLocalNotificationCallback", new object[]
		{
			base.gameObject.name,
			"LocalNotificationReceived"
		});
	}

	private void LocalNotificationReceived(string jsonData)
	{
		PDebug.Log("Got a Local Notfication Callback: " + jsonData);
		Dictionary<string, string> dictionary = new Dictionary<string, string>();
		// Payloads that are not a JSON object are ignored without raising the event.
		Dictionary<string, object> dictionary2 = Json.Deserialize(jsonData) as Dictionary<string, object>;
		if (dictionary2 != null)
		{
			LocalNotificationManager.LocalNotificationData localNotificationData = new LocalNotificationManager.LocalNotificationData();
			if (dictionary2.ContainsKey("userData"))
			{
				// The cast expects userData to be a JSON string.
				dictionary.Add("userData", (string)dictionary2["userData"]);
			}
			else
			{
				PDebug.LogError("Received local notification witho no \"userData\" field.");
			}
			if (dictionary2.ContainsKey("category"))
			{
				dictionary.Add("category", dictionary2["category"].ToString());
				int parsedCategory;
				// A category that is not an integer, such as "abc", yields 0, while its raw text
				// is still kept in userInfo.
				localNotificationData.numericCategory = (int.TryParse(dictionary2["category"].ToString(), out parsedCategory) ? parsedCategory : 0);
			}
			else
			{
				PDebug.LogError("Received local notification without \"category\" field.");
			}
			// Handlers get a base LocalNotificationData, not Android data, holding only the
			// category and the copied fields.
			localNotificationData.userInfo = dictionary;
			if (this.OnLocalNotifications != null)
			{
				this.OnLocalNotifications(localNotificationData);
			}
		}
	}

	private void UnregisterForEvents()
	{
	}

	private void Start()
	{
	}

	public void ScheduleLocalNotifciaitonInDays(int days, string text)
	{
		// Days become seconds, so 3 days is 259200; category 6 is Reactivation, the category
		// cancelled on resume.
		int waitTimeInSeconds = days * 24 * 3600;
		LocalNotificationManager.LocalNotificationData localNotif = null;
		LocalNotificationManager.AndroidNotificationData androidNotificationData = new LocalNotificationManager.AndroidNotificationData(text, text, text, 6, waitTimeInSeconds);
		localNotif = androidNotificationData;
		this.ScheduleLocalNotification(localNotif, 0);
	}

	private void OnApplicationPause(bool pauseStatus)
	{
		if (pauseStatus)
		{
			// The plugin is told of every pause and resume before any reminders are scheduled or
			// cancelled.
			this.localNotificationPluginClass.CallStatic("ActivityPaused", new object[0]);
		}
		else
		{
			this.localNotificationPluginClass.CallStatic("ActivityResumed", new object[0]);
		}
		if (pauseStatus)
		{
			// Reminders are queued only when this preference is on; the notification flag is
			// checked again inside ScheduleLocalNotification.
			if (Preferences.GetPreference("Get full lives notifications"))
			{
				this.ScheduleLocalNotifciaitonInDays(3, LocalizationManager.GetInstance().GetLocalizedString("LocalNoteD2Text", null));
				this.ScheduleLocalNotifciaitonInDays(7, LocalizationManager.GetInstance().GetLocalizedString("LocalNoteD7Text", null));
				this.ScheduleLocalNotifciaitonInDays(21, LocalizationManager.GetInstance().GetLocalizedString("LocalNoteD21Text", null));
			}
		}
		else
		{
			// Removes the reminder set queued by the last pause.
			this.CancelLocalNotficationCategory(6);
		}
	}

	private void Update()
	{
	}

	public string GetLocalizedNotificationText(LocalNotificationManager.NotificationCategory type)
	{
		string result = string.Empty;
		// Categories without a case, such as Reactivation, yield an empty string.
		switch (type)
		{
		case LocalNotificationManager.NotificationCategory.CrewGateReady:
			result = LocalizationManager.GetInstance().GetLocalizedString("LocalNotificationCrewGateReady", null);
			break;
		case LocalNotificationManager.NotificationCategory.LivesFull:
			result = LocalizationManager.GetInstance().GetLocalizedString("LocalNotificationLivesFull", null);
			break;
		case LocalNotificationManager.NotificationCategory.EventAvailable:
			result = LocalizationManager.GetInstance().GetLocalizedString("LocalNotificationEventAvailable", null);
			break;
		case LocalNotificationManager.NotificationCategory.EventPuzzleUnlocked:
			result = LocalizationManager.GetInstance().GetLocalizedString("LocalNotificationEventPuzzleUnlocked", null);
			break;
		case LocalNotificationManager.NotificationCategory.EventExpiring:
			result = LocalizationManager.GetInstance().GetLocalizedString("LocalNotificationEventExpiring", null);
			break;
		case LocalNotificationManager.NotificationCategory.ChallengeReset:
			result = LocalizationManager.GetInstance().GetLocalizedString("LocalNotificationChallengeReset", null);
			break;
		default:
			result = string.Empty;
			break;
		}
		return result;
	}

	public LocalNotificationManager.LocalNotificationData GenerateNotificationData(LocalNotificationManager.NotificationCategory category, int waitTimeInSeconds)
	{
		LocalNotificationManager.LocalNotificationData localNotif = null;
		string localizedNotificationText = this.GetLocalizedNotificationText(category);
		// The category's enum value doubles as the numeric id, and the same text fills title,
		// subtitle and ticker.
		LocalNotificationManager.AndroidNotificationData androidNotificationData = new LocalNotificationManager.AndroidNotificationData(localizedNotificationText, localizedNotificationText, localizedNotificationText, (int)category, waitTimeInSeconds);
		localNotif = androidNotificationData;
		return localNotif;
	}

	public event LocalNotificationManager.OnLocalNotificationEvent OnLocalNotifications;

	public static Dictionary<TKey, TValue> CloneDictionaryCloningValues<TKey, TValue>(Dictionary<TKey, TValue> original) where TValue : ICloneable
	{
		// Keeps the source comparer and size; each value is cloned through ICloneable, and for
		// strings Clone returns the same instance.
		Dictionary<TKey, TValue> dictionary = new Dictionary<TKey, TValue>(original.Count, original.Comparer);
		foreach (KeyValuePair<TKey, TValue> keyValuePair in original)
		{
			dictionary.Add(keyValuePair.Key, (TValue)((object)keyValuePair.Value.Clone()));
		}
		return dictionary;
	}

	private AndroidJavaObject activityInstance;

	private AndroidJavaClass localNotificationPluginClass;

	private static LocalNotificationManager _instance = null;

	private const string LocalNotificationPluginPackageName = "com.ea.local_notification_scheduler.LocalNotificationScheduler";

	public const string staticInstanceName = "_localNotificationManager";

	/// <summary>
	/// These match the JSON keys that LocalNotificationReceived reads from the plugin payload.
	/// </summary>
	public const string categoryKey = "category";

	public const string androidUserDataKey = "userData";

	public const string D2TextId = "LocalNoteD2Text";

	public const string D7TextId = "LocalNoteD7Text";

	public const string D21TextId = "LocalNoteD21Text";

	public enum NotificationCategory
	{
		/// <summary>
		/// Numbering starts at 1, so Reactivation is 6 and ChallengeReset is 7; these values are
		/// sent as notification categories.
		/// </summary>
		LivesFull = 1,
		CrewGateReady,
		EventAvailable,
		EventPuzzleUnlocked,
		EventExpiring,
		Reactivation,
		ChallengeReset
	}

	/// <summary>
	/// Common data for both platform types; userInfo is set by LocalNotificationReceived, and the
	/// constructors leave it null.
	/// </summary>
	public class LocalNotificationData
	{
		public LocalNotificationData()
		{
			this.userInfo = null;
		}

		public LocalNotificationData(int numericCategory)
		{
			this.numericCategory = numericCategory;
			this.userInfo = null;
		}

		public int numericCategory;

		public IDictionary userInfo;
	}

	public class AndroidNotificationData : LocalNotificationManager.LocalNotificationData
	{
		public AndroidNotificationData()
		{
		}

		public AndroidNotificationData(string title, string subtitle, string ticker, int numericCategory, int waitTimeInSeconds) : base(numericCategory)
		{
			this.title = title;
			this.subtitle = subtitle;
			this.ticker = ticker;
			this.waitTimeInSeconds = waitTimeInSeconds;
		}

		public static LocalNotificationManager.AndroidNotificationData Clone(LocalNotificationManager.AndroidNotificationData original)
		{
			// Copies field by field; userInfo, when set, must be a Dictionary<string,string>, the
			// type LocalNotificationReceived builds.
			return new LocalNotificationManager.AndroidNotificationData
			{
				title = original.title,
				subtitle = original.subtitle,
				ticker = original.ticker,
				numericCategory = original.numericCategory,
				waitTimeInSeconds = original.waitTimeInSeconds,
				userInfo = ((original.userInfo == null) ? null : LocalNotificationManager.CloneDictionaryCloningValues<string, string>((Dictionary<string, string>)original.userInfo))
			};
		}

		public string title;

		public string subtitle;

		public string ticker;

		/// <summary>
		/// Delay before display, in seconds; negative values are clamped to 0 when scheduled.
		/// </summary>
		public int waitTimeInSeconds;
	}

	/// <summary>
	/// Holds iOS fields; ScheduleLocalNotification logs an error for this type instead of
	/// scheduling it.
	/// </summary>
	public class iOSNotificationData : LocalNotificationManager.LocalNotificationData
	{
		public iOSNotificationData()
		{
		}

		public iOSNotificationData(string content, int badgeNum, string ringtonName, string action, int numericCategory, int waitTimeInSeconds) : base(numericCategory)
		{
			this.content = content;
			this.badgeNum = badgeNum;
			this.ringtoneName = ringtonName;
			this.action = action;
			this.waitTimeInSeconds = waitTimeInSeconds;
		}

		public static LocalNotificationManager.iOSNotificationData Clone(LocalNotificationManager.iOSNotificationData original)
		{
			return new LocalNotificationManager.iOSNotificationData
			{
				content = original.content,
				badgeNum = original.badgeNum,
				ringtoneName = original.ringtoneName,
				action = original.action,
				userInfo = ((original.userInfo == null) ? null : LocalNotificationManager.CloneDictionaryCloningValues<string, string>((Dictionary<string, string>)original.userInfo)),
				numericCategory = original.numericCategory,
				waitTimeInSeconds = original.waitTimeInSeconds
			};
		}

		public string content;

		public int badgeNum;

		public string ringtoneName;

		public string action;

		public int waitTimeInSeconds;
	}

	/// <summary>
	/// Handlers receive the category and userInfo parsed from the plugin's JSON.
	/// </summary>
	public delegate void OnLocalNotificationEvent(LocalNotificationManager.LocalNotificationData notifData);
}
