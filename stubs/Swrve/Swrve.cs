// Stand-in for the Swrve A/B-testing SDK (a service, not rebuilt): initialises at once, accepts events, and answers the user-resources diff from swrve_resources.json under Application.persistentDataPath ({"resource id": {"key": "value"}}), or empty without that file.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;

namespace Swrve.Assets { }
namespace Swrve.Device { }
namespace Swrve.Events { }
namespace Swrve.ExternalCallback { }
namespace Swrve.Helpers { }
namespace Swrve.Internal { }
namespace Swrve.Messaging { }
namespace Swrve.Push { }
namespace Swrve.Resources { }

public static class SwrveHelper
{
	public static bool Verbose;
}

public class SwrveConfig
{
	public string UserId;
	public string AppVersion;
}

public class SwrveSDK
{
	public bool Initialised { get; internal set; }

	static void Log(string text)
	{
		if (SwrveHelper.Verbose) Debug.Log("Swrve stand-in: " + text);
	}

	/// <summary>
	/// Events, user updates and purchases are only logged, and only while SwrveHelper.Verbose is
	/// set; nothing is sent anywhere.
	/// </summary>
	public void NamedEvent(string name) { Log("event " + name); }

	public void UserUpdate(Dictionary<string, string> attributes) { Log("user update " + MiniJSON.Json.Serialize(attributes)); }

	public void Iap(int quantity, string productId, double productPrice, string currency) { Log("iap " + quantity + " " + productId + " " + productPrice + " " + currency); }

	public void GetUserResourcesDiff(Action<Dictionary<string, Dictionary<string, string>>, Dictionary<string, Dictionary<string, string>>, string> onResult, Action<Exception> onError)
	{
		var newData = new Dictionary<string, Dictionary<string, string>>();
		var oldData = new Dictionary<string, Dictionary<string, string>>();
		string path = Path.Combine(Application.persistentDataPath, "swrve_resources.json");
		string json = File.Exists(path) ? File.ReadAllText(path) : "{}";
		var resources = MiniJSON.Json.Deserialize(json) as Dictionary<string, object>;
		if (resources == null) {
			onError(new FormatException("Malformed resources file " + path));
			return;
		}
		foreach (KeyValuePair<string, object> resource in resources) {
			var values = new Dictionary<string, string>();
			var fields = resource.Value as Dictionary<string, object>;
			if (fields != null)
				foreach (KeyValuePair<string, object> field in fields)
					values[field.Key] = Convert.ToString(field.Value, CultureInfo.InvariantCulture);
			newData[resource.Key] = values;
			oldData[resource.Key] = new Dictionary<string, string>();
		}
		onResult(newData, oldData, json);
	}
}

public class SwrveComponent : MonoBehaviour
{
	static SwrveComponent _instance;

	public int GameId;
	public string ApiKey;
	public SwrveConfig Config = new SwrveConfig();
	public SwrveSDK SDK = new SwrveSDK();

	public static SwrveComponent Instance {
		get {
			if (_instance == null) {
				var go = new GameObject("SwrveComponent");
				DontDestroyOnLoad(go);
				_instance = go.AddComponent<SwrveComponent>();
			}
			return _instance;
		}
	}

	/// <summary>
	/// Unlike the Swrve SDK, which starts its service here, this only stores the id and key and
	/// marks the SDK initialised at once; Config is not read.
	/// </summary>
	public void Init(int gameId, string apiKey)
	{
		GameId = gameId;
		ApiKey = apiKey;
		SDK.Initialised = true;
	}
}
