// Stands in for the device's Java side: a registry file, locale, version, number format, notifications kept in a list,
// the game services plugin (the device's account signs in, answering through the game's callback; posted achievements kept); else a neutral default.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace UnityEngine {
	public delegate void AndroidJavaRunnable();

	public class AndroidJavaObject {
		/// <summary>
		/// The class name and arguments are ignored, so no Java object exists behind it; Unity
		/// builds an instance of that Java class.
		/// </summary>
		public AndroidJavaObject(string className, params object[] args) { }

		/// <summary>
		/// Every call, on any object or class, is answered by name from one shared table, whatever
		/// object it targets; Unity runs the named Java method on this object.
		/// </summary>
		public void Call(string methodName, params object[] args) => AndroidJavaClass.Answer(methodName, args, typeof(void));
		public void CallStatic(string methodName, params object[] args) => AndroidJavaClass.Answer(methodName, args, typeof(void));
		public T CallStatic<T>(string methodName, params object[] args) => (T)AndroidJavaClass.Answer(methodName, args, typeof(T));
		/// <summary>
		/// Unity reads the Java field; here the field name goes through the same table as method
		/// names.
		/// </summary>
		public T GetStatic<T>(string fieldName) => (T)AndroidJavaClass.Answer(fieldName, new object[0], typeof(T));
	}

	public class AndroidJavaClass : AndroidJavaObject {
		public class Notification { public int id, delaySeconds; public string title, subtitle, ticker, category; }
		// The local notifications the game has scheduled and not cancelled.
		public static readonly List<Notification> ScheduledNotifications = new List<Notification>();
		static int _nextNotificationId = 1;
		// The game services' achievements posted while signed in: identifier to the highest percent complete.
		public static readonly Dictionary<string, float> PostedAchievements = new Dictionary<string, float>();
		static string _gamesCallbackObject, _gamesCallbackMethod;
		static bool _gamesSignedIn;

		public AndroidJavaClass(string className) : base(className) { }

		static string RegistryFile => Path.Combine(Application.persistentDataPath, "device_registry.json");
		static Dictionary<string, string> Registry() =>
			File.Exists(RegistryFile) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(RegistryFile)) : new Dictionary<string, string>();

		internal static object Answer(string method, object[] args, Type result) {
			switch (method) {
				case "currentActivity": return new AndroidJavaObject("android.app.Activity");
				case "runOnUiThread": (args[0] as AndroidJavaRunnable)?.Invoke(); return null;
				case "getCurrentLocale": return "en_US";
				case "GetDeepLink": return "";
				case "getVersionName": return "2.20.1539010601";
				case "getFullVersion": return args.Length > 1 ? args[1] + " (1)" : null;
				case "FormatNumbers": return Convert.ToDouble(args[0]).ToString("#,##0.##", CultureInfo.GetCultureInfo("en-US"));
				case "GSGetLicenseStatus": return -1;
				case "GMSetupCallback": _gamesCallbackObject = (string)args[1]; _gamesCallbackMethod = (string)args[2]; return null;
				case "GSAutoConnect": case "GSAuthenticate":
					_gamesSignedIn = true;
					GameObject.Find(_gamesCallbackObject ?? "")?.SendMessage(_gamesCallbackMethod, "1"); // AUTHENTICATION_SUCCESS
					return null;
				case "GSSignOut": _gamesSignedIn = false; return null;
				case "GSIsAuthenticated": return _gamesSignedIn;
				case "GSPost": {
					if (!_gamesSignedIn || Convert.ToInt32(args[0]) != 1) return null; // achievements only, for the signed-in account
					float percent = JsonDocument.Parse((string)args[2]).RootElement.GetProperty("percentComplete").GetSingle();
					PostedAchievements[(string)args[1]] = Math.Max(percent, PostedAchievements.TryGetValue((string)args[1], out float had) ? had : 0f);
					return null;
				}
				case "WriteDataToRegistry": {
					Dictionary<string, string> r = Registry();
					r[(string)args[1]] = args[2]?.ToString();
					File.WriteAllText(RegistryFile, JsonSerializer.Serialize(r));
					return null;
				}
				case "ReadDataFromRegistry": return Registry().TryGetValue((string)args[1], out string v) ? v : (string)args[2];
				case "ScheduleLocalNotification": {
					int category = Convert.ToInt32(args[6]);
					var n = new Notification { id = category != 0 ? category : _nextNotificationId++, delaySeconds = Convert.ToInt32(args[1]),
						title = (string)args[2], subtitle = (string)args[3], ticker = (string)args[4], category = (string)args[5] };
					ScheduledNotifications.Add(n);
					return n.id;
				}
				case "GetNotificationCount": return ScheduledNotifications.Count;
				case "CancelNotification": return ScheduledNotifications.RemoveAll(x => x.id == Convert.ToInt32(args[1]));
				case "CancelAllNotifications": ScheduledNotifications.Clear(); return null;
			}
			// A name the table lacks gives the type's default (zero, false or null) and does
			// nothing more, where Unity throws for a missing Java method.
			return result.IsValueType && result != typeof(void) ? Activator.CreateInstance(result) : null;
		}
	}
}
