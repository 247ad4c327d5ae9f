// Stands in for the game's servers (save, tunables, friend ranking, ads) on 127.0.0.1.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

/// <summary>
/// One HTTP server for every host the game names; the engine's WWW sends them all here, keeping
/// path and query, so requests are routed by path:
///   POST (the save server's path) save server: {"execute":"load"|"save", ...} as Endure's Loader and Persistor send
///   POST /iMFS/...               friend ranking: the posted accounts that have saved data, highest maxLevelPlayed first
///   GET  /tunables/.../tunableDataVersion.txt, .../tunableData.json   tunables
///   POST /placements/{name}      ad server: no ad to show
/// Saves are kept in memory and in saves.json under the given folder. Tunables come from
/// tunableData.json and tunableDataVersion.txt in that folder when present, else from the
/// defaults the game ships (data/defaultTunableData.json, data/defaultTunableDataVersion.txt).
/// </summary>
public static class LocalGameServer
{
	private const int SaveIntervalSeconds = 5;

	private static HttpListener _listener;
	private static string _folder;
	private static string _defaultsDir;
	private static readonly object _lock = new object();
	// bucket -> account -> {"rev": n, "dto": {...}}
	private static JsonObject _saves = new JsonObject();

	/// <summary>
	/// folder: where saves and tunables overrides live (default: "server" under GAME_DATA_DIR or
	/// "gamedata"); defaultsDir: the folder holding the shipped default tunables (default: the
	/// nearest "data" folder above the working or program directory).
	/// </summary>
	public static void Start(int port, string folder = null, string defaultsDir = null)
	{
		Stop();
		_folder = folder ?? Path.Combine(Environment.GetEnvironmentVariable("GAME_DATA_DIR") ?? "gamedata", "server");
		_defaultsDir = defaultsDir ?? FindDataDir();
		Directory.CreateDirectory(_folder);
		string savesFile = Path.Combine(_folder, "saves.json");
		_saves = File.Exists(savesFile) ? (JsonNode.Parse(File.ReadAllText(savesFile)) as JsonObject ?? new JsonObject()) : new JsonObject();

		_listener = new HttpListener();
		_listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
		_listener.Start();
		HttpListener listener = _listener;
		Task.Run(async () =>
		{
			while (listener.IsListening)
			{
				HttpListenerContext context;
				try { context = await listener.GetContextAsync(); }
				catch (Exception) { break; }
				_ = Task.Run(() => Handle(context));
			}
		});
	}

	public static void Stop()
	{
		if (_listener != null)
		{
			_listener.Close();
			_listener = null;
		}
	}

	private static void Handle(HttpListenerContext context)
	{
		int status = 200;
		string reply;
		try
		{
			string path = context.Request.Url.AbsolutePath;
			string body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
			if (path.StartsWith("/iMFS"))
			{
				reply = Friends(JsonNode.Parse(body).AsObject());
			}
			else if (path.StartsWith("/tunables/"))
			{
				reply = Tunables(Path.GetFileName(path));
				status = reply == null ? 404 : 200;
			}
			else if (path.StartsWith("/placements/"))
			{
				reply = "{\"ad\":null}";
			}
			else if (body.Contains("\"execute\""))
			{
				reply = Saves(JsonNode.Parse(body).AsObject());
			}
			else
			{
				reply = null;
				status = 404;
			}
		}
		catch (Exception e)
		{
			status = 400;
			reply = e.Message;
		}

		byte[] bytes = Encoding.UTF8.GetBytes(reply ?? "Not Found");
		context.Response.StatusCode = status;
		context.Response.ContentLength64 = bytes.Length;
		context.Response.OutputStream.Write(bytes, 0, bytes.Length);
		context.Response.Close();
	}

	private static string Saves(JsonObject request)
	{
		string bucket = (string)request["bucket"];
		lock (_lock)
		{
			JsonObject stored = _saves[bucket] as JsonObject;
			if ((string)request["execute"] == "load")
			{
				JsonArray data = new JsonArray();
				foreach (JsonNode account in request["accounts"].AsArray())
				{
					JsonNode entry = stored != null ? stored[(string)account] : null;
					if (entry != null)
					{
						data.Add(new JsonObject { ["account"] = (string)account, ["dto"] = entry["dto"].DeepClone() });
					}
				}
				return new JsonObject { ["data"] = data, ["deltaInterval"] = SaveIntervalSeconds }.ToJsonString();
			}

			// A Facebook account must come with its token.
			if ((string)request["type"] == "fb" && string.IsNullOrEmpty((string)request["token"]))
			{
				return new JsonObject { ["status"] = "AuthenticationError" }.ToJsonString();
			}

			// A save based on another revision than the stored one is refused with the stored copy.
			string id = (string)request["account"];
			JsonNode current = stored != null ? stored[id] : null;
			long revision = current != null ? (long)current["rev"] : 0;
			if (current != null && (long)request["rev"] != revision)
			{
				return new JsonObject { ["status"] = "Conflict", ["rev"] = revision, ["dto"] = current["dto"].DeepClone() }.ToJsonString();
			}

			if (stored == null)
			{
				_saves[bucket] = stored = new JsonObject();
			}
			stored[id] = new JsonObject { ["rev"] = revision + 1, ["dto"] = request["dto"].DeepClone() };
			File.WriteAllText(Path.Combine(_folder, "saves.json"), _saves.ToJsonString());
			return new JsonObject { ["status"] = "Success", ["rev"] = revision + 1, ["deltaInterval"] = SaveIntervalSeconds }.ToJsonString();
		}
	}

	private static string Friends(JsonObject request)
	{
		lock (_lock)
		{
			List<string> accounts = request["accounts"].AsArray().Select(a => (string)a).Distinct().ToList();
			List<KeyValuePair<string, long>> played = new List<KeyValuePair<string, long>>();
			foreach (string account in accounts)
			{
				long maxLevel = -1;
				foreach (KeyValuePair<string, JsonNode> bucket in _saves)
				{
					JsonNode dto = bucket.Value[account] != null ? bucket.Value[account]["dto"] : null;
					if (dto != null)
					{
						long level = dto["maxLevelPlayed"] != null ? (long)dto["maxLevelPlayed"] : 0;
						maxLevel = Math.Max(maxLevel, level);
					}
				}
				if (maxLevel >= 0)
				{
					played.Add(new KeyValuePair<string, long>(account, maxLevel));
				}
			}
			return new JsonArray(played.OrderByDescending(p => p.Value).Select(p => (JsonNode)p.Key).ToArray()).ToJsonString();
		}
	}

	private static string Tunables(string fileName)
	{
		if (fileName != "tunableData.json" && fileName != "tunableDataVersion.txt")
		{
			return null;
		}
		string path = Path.Combine(_folder, fileName);
		if (!File.Exists(path))
		{
			path = _defaultsDir != null ? Path.Combine(_defaultsDir, "default" + char.ToUpper(fileName[0]) + fileName.Substring(1)) : null;
		}
		if (path == null || !File.Exists(path))
		{
			return null;
		}
		// The game compares the version text with the data's "version" as they are, so it goes out bare.
		return fileName.EndsWith(".txt") ? File.ReadAllText(path).Trim() : File.ReadAllText(path);
	}

	private static string FindDataDir()
	{
		foreach (string start in new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory })
		{
			for (DirectoryInfo dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
			{
				if (File.Exists(Path.Combine(dir.FullName, "data", "defaultTunableData.json")))
				{
					return Path.Combine(dir.FullName, "data");
				}
			}
		}
		return null;
	}
}
