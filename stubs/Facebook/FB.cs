// Stand-in for the Facebook SDK (a sign-in service, not rebuilt): the signed-in user, friends and app requests are read from facebook_user.json under Application.persistentDataPath; without that file a login is cancelled. Answers arrive on the next frame, as from the service.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Facebook.Unity
{
	public delegate void InitDelegate();
	public delegate void HideUnityDelegate(bool isUnityShown);
	public delegate void FacebookDelegate<T>(T result) where T : IResult;

	public enum HttpMethod { GET, POST, DELETE }

	public interface IResult
	{
		string Error { get; }
		IDictionary<string, object> ResultDictionary { get; }
		string RawResult { get; }
		bool Cancelled { get; }
	}

	public interface ILoginResult : IResult { }
	public interface IGraphResult : IResult { }
	public interface IAppRequestResult : IResult { IEnumerable<string> To { get; } }
	public interface IAppLinkResult : IResult { string Url { get; } }

	class Result : ILoginResult, IGraphResult, IAppRequestResult, IAppLinkResult
	{
		public string Error { get; set; }
		public IDictionary<string, object> ResultDictionary { get; set; }
		public string RawResult { get; set; }
		public bool Cancelled { get; set; }
		public IEnumerable<string> To { get; set; }
		public string Url { get; set; }

		public Result(object data)
		{
			RawResult = MiniJSON.Json.Serialize(data);
			ResultDictionary = MiniJSON.Json.Deserialize(RawResult) as Dictionary<string, object>;
		}
	}

	public class AccessToken
	{
		public static AccessToken CurrentAccessToken { get; internal set; }

		public string TokenString { get; private set; }
		public string UserId { get; private set; }

		public AccessToken(string tokenString, string userId)
		{
			TokenString = tokenString;
			UserId = userId;
		}
	}

	public static class FB
	{
		const string UserFile = "facebook_user.json";
		const string SessionFile = "facebook_session.json";
		static int _requestCount;

		public static bool IsInitialized { get; private set; }
		public static bool IsLoggedIn { get { return AccessToken.CurrentAccessToken != null; } }

		static string DataPath(string name) { return Path.Combine(Application.persistentDataPath, name); }

		// The local user: {"id", "name", "first_name", "token", "picture", "friends": [...], "apprequests": [...]}.
		static Dictionary<string, object> LoadUser()
		{
			string path = DataPath(UserFile);
			var user = File.Exists(path) ? MiniJSON.Json.Deserialize(File.ReadAllText(path)) as Dictionary<string, object> : null;
			return user != null && user.ContainsKey("id") ? user : null;
		}

		static List<object> UserList(Dictionary<string, object> user, string key)
		{
			object list;
			return user.TryGetValue(key, out list) && list is List<object> ? (List<object>)list : new List<object>();
		}

		static void SignIn(Dictionary<string, object> user)
		{
			object token;
			user.TryGetValue("token", out token);
			AccessToken.CurrentAccessToken = new AccessToken(token != null ? token.ToString() : "local-token-" + user["id"], user["id"].ToString());
		}

		// A session kept from an earlier login signs the user in again at start.
		public static void Init(string appId, string clientToken, bool cookie, bool logging, bool status, bool xfbml, bool frictionlessRequests, string authResponse, string javascriptSDKLocale, HideUnityDelegate onHideUnity, InitDelegate onInitComplete)
		{
			IsInitialized = true;
			Dictionary<string, object> user = LoadUser();
			if (user != null && File.Exists(DataPath(SessionFile))) SignIn(user);
			FacebookAnswers.Later(() => { if (onInitComplete != null) onInitComplete(); });
		}

		public static void LogInWithReadPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
		{
			Dictionary<string, object> user = LoadUser();
			Result result;
			if (user == null) {
				result = new Result(new Dictionary<string, object> { { "cancelled", true } }) { Cancelled = true };
			} else {
				SignIn(user);
				File.WriteAllText(DataPath(SessionFile), MiniJSON.Json.Serialize(new Dictionary<string, object> { { "user_id", AccessToken.CurrentAccessToken.UserId } }));
				result = new Result(new Dictionary<string, object> {
					{ "user_id", AccessToken.CurrentAccessToken.UserId }, { "access_token", AccessToken.CurrentAccessToken.TokenString },
					{ "permissions", new List<string>(permissions ?? new string[0]) } });
			}
			FacebookAnswers.Later(() => { if (callback != null) callback(result); });
		}

		public static void LogOut()
		{
			AccessToken.CurrentAccessToken = null;
			File.Delete(DataPath(SessionFile));
		}

		// Graph paths answered from the local user: "me", "me/friends", "me/apprequests", a request
		// id (DELETE removes it from the file) or a friend id.
		public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback, IDictionary<string, string> formData = null)
		{
			Dictionary<string, object> user = IsLoggedIn ? LoadUser() : null;
			string path = query.Split('?')[0].Trim('/');
			object data = null;
			if (user != null) {
				List<object> requests = UserList(user, "apprequests");
				if (path == "me" && method == HttpMethod.GET) {
					var me = new Dictionary<string, object>(user);
					me.Remove("token"); me.Remove("friends"); me.Remove("apprequests");
					data = me;
				} else if (path == "me/friends" && method == HttpMethod.GET) {
					data = new Dictionary<string, object> { { "data", UserList(user, "friends") } };
				} else if (path == "me/apprequests" && method == HttpMethod.GET) {
					data = new Dictionary<string, object> { { "data", requests } };
				} else {
					Predicate<object> match = o => o is Dictionary<string, object> d && d.ContainsKey("id") && d["id"].ToString() == path;
					object found = requests.Find(match) ?? UserList(user, "friends").Find(match);
					if (found != null && method == HttpMethod.DELETE) {
						requests.RemoveAll(match);
						user["apprequests"] = requests;
						File.WriteAllText(DataPath(UserFile), MiniJSON.Json.Serialize(user));
						data = new Dictionary<string, object> { { "success", true } };
					} else if (found != null && method == HttpMethod.GET) {
						data = found;
					}
				}
			}
			Result result = data != null ? new Result(data)
				: new Result(null) { Error = user == null ? "Not logged in" : "Unsupported graph request: " + method + " " + query };
			FacebookAnswers.Later(() => { if (callback != null) callback(result); });
		}

		// With recipients the request is sent to them; without, the friend picker has nobody to
		// choose and is cancelled.
		public static void AppRequest(string message, IEnumerable<string> to, IEnumerable<object> filters, IEnumerable<string> excludeIds, int? maxRecipients, string data, string title, FacebookDelegate<IAppRequestResult> callback)
		{
			var recipients = new List<string>(to ?? new string[0]);
			Result result;
			if (!IsLoggedIn) {
				result = new Result(null) { Error = "Not logged in" };
			} else if (recipients.Count == 0) {
				result = new Result(new Dictionary<string, object> { { "cancelled", true } }) { Cancelled = true };
			} else {
				result = new Result(new Dictionary<string, object> { { "request", "request" + (++_requestCount) }, { "to", recipients } }) { To = recipients };
			}
			FacebookAnswers.Later(() => { if (callback != null) callback(result); });
		}

		// The game is never opened from a link here.
		public static void GetAppLink(FacebookDelegate<IAppLinkResult> callback)
		{
			var result = new Result(new Dictionary<string, object>());
			FacebookAnswers.Later(() => { if (callback != null) callback(result); });
		}
	}

	// Runs the answers on a frame after the one they were asked in, from a hidden object that survives scene loads.
	class FacebookAnswers : MonoBehaviour
	{
		static FacebookAnswers _instance;
		readonly List<KeyValuePair<int, Action>> _pending = new List<KeyValuePair<int, Action>>();

		public static void Later(Action answer)
		{
			if (_instance == null) {
				var go = new GameObject("FacebookAnswers");
				DontDestroyOnLoad(go);
				_instance = go.AddComponent<FacebookAnswers>();
			}
			_instance._pending.Add(new KeyValuePair<int, Action>(Time.frameCount, answer));
		}

		void Update()
		{
			var due = _pending.FindAll(p => p.Key < Time.frameCount);
			_pending.RemoveAll(p => p.Key < Time.frameCount);
			foreach (KeyValuePair<int, Action> answer in due) answer.Value();
		}
	}
}
