/*
 * Keeps a process-wide table of server-tuned settings, filled in three layers. The first layer is
 * bundled defaults from Resources, then a copy cached under persistentDataPath if its integer
 * version is higher, then a download when the server's version file reports a higher number. Each
 * layer's JSON text and version string sit in _latestText and _latestVersion. ProcessLoadedData
 * checks that the JSON's "version" entry matches and rebuilds the static _strings and _objects
 * tables, which the static Query methods read. A reload runs from Awake and on level loads, at
 * most once per minimumUpdateInterval seconds, and ends by raising OnTunablesLoaded once with
 * where the data came from.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using MiniJSON;
using LanroNix.Games.Shared.MobileMetadataVO;


public class ServerTunablesManager : MonoBehaviour
{
    public static string DataFileName = "tunableData.json";
    public static string DataVersionFileName = "tunableDataVersion.txt";

	private static string DownloadBaseURL_live = "https://tunables-live.example/tunables/android/2.10.0/";
	private static string DownloadBaseURL_stage = "https://tunables-stage.example/tunables/android/2.10.0/";
	
	/// <summary>
	/// Set by Awake from the server environment; static, so GetBaseURL returns what the most recent
	/// instance chose, and null before any Awake.
	/// </summary>
	private static string _baseURL = null;

    /// <summary>
    /// JSON text and version string of the candidate layer; ValidateLoadedData and
    /// ProcessLoadedData read these fields instead of taking arguments, so both must be set as a
    /// pair before either is called.
    /// </summary>
    private string _latestText;
    private string _latestVersion;

    /// <summary>
    /// Static, so every instance and the static Query methods share one table; each successful
    /// ProcessLoadedData rebuilds it from scratch.
    /// </summary>
    private static Dictionary<string, string> _strings = new Dictionary<string, string>(); // The "tunables" are strings, since they might be assigned to different types
    private static Dictionary<string, Dictionary<string, object>> _objects = new Dictionary<string, Dictionary<string, object>>(); // objects nested in the server vars

    private string _dataDownloadURL;
    private string _dataVersionDownloadURL;

    private static Action _pendingAction = null;

    /// <summary>
    /// Seconds that must pass after a reload before a later level load triggers another; the call
    /// from Awake bypasses it.
    /// </summary>
    public float minimumUpdateInterval = 30.0f;
    /// <summary>
    /// Starts at float.MinValue so Time.time minus it is about 3.4e38, above any interval, and the
    /// first level load always reloads.
    /// </summary>
    private static float _lastUpdated = float.MinValue;
    /// <summary>
    /// Set once ProcessLoadedData has applied valid data and never cleared afterwards.
    /// </summary>
    private static bool _initialized = false;

    public string defaultTunableDataFilename = "defaultTunableData";
    public string defaultTunableDataVersionFilename = "defaultTunableDataVersion";

    /// <summary>
    /// Bare file names here; Awake prefixes Application.persistentDataPath, so afterwards they hold
    /// full paths.
    /// </summary>
    public string latestSavedTunableDataFilename = "latestTunableData.json";
    public string latestSavedTunableDataVersionFilename = "latestTunableDataVersion.txt";

    /// <summary>
    /// Reported to OnTunablesLoaded: Cache for every outcome that keeps the locally loaded data
    /// (defaults or cache file), LiveData when the data download succeeded.
    /// </summary>
    public enum TunablesSource
    {
        Default,
        Cache,
        LiveData
    }

    public string latestText { get { return _latestText; } }
    public string latestVersion { get { return _latestVersion; } }

    public event Action<TunablesSource> OnTunablesLoaded;


    /// <summary>
    /// Only logs; the query still runs, so before the first valid load every query returns its
    /// default, or null for objects.
    /// </summary>
    private static void CheckInitialized()
    {
        if (!_initialized)
        {
            PDebug.LogError("Server vars not initialized, but an attempt was made to access them! You should probably wait until later in the initialization sequence to access this variable");
        }
    }

    // Server-vars --------------------------------------------------------------------------------------------------------------------------------------------------
    public static string QueryString(string key, string defaultValue)
    {
        CheckInitialized();

        // Returns the text ProcessLoadedData produced with ToString, e.g. a JSON true arrives here
        // as "True".
        if (_strings.ContainsKey(key))
        {
            return _strings[key];
        }
        return defaultValue;
    }

    public static float QueryFloat(string key, float defaultValue)
    {
        CheckInitialized();

        if (_strings.ContainsKey(key))
        {
            float f;
            // float.TryParse follows the current culture; unparsable text falls through to the
            // default.
            bool success = float.TryParse(_strings[key], out f);
            if (success)
            {
                return f;
            }
        }
        return defaultValue;
    }

    public static int QueryInt(string key, int defaultValue)
    {
        CheckInitialized();

        if (_strings.ContainsKey(key))
        {
            // Parsing as float accepts values like "3.0" or "1e3"; the result is kept only within
            // 0.001 of a whole number, so "3.0004" gives 3 but "3.5" returns defaultValue.
            float f;
            bool success = float.TryParse(_strings[key], out f);
            if (success)
            {
                int rounded = Mathf.RoundToInt(f);
                if (Mathf.Abs(f - rounded) < 0.001f)
                {
                    return rounded;
                }
            }
        }
        return defaultValue;
    }

    public static bool QueryBool(string key, bool defaultValue)
    {
        CheckInitialized();

        if (_strings.ContainsKey(key))
        {
            bool result;
            // bool.TryParse accepts true/false in any letter case, so the "True"/"False" stored
            // for JSON booleans parse, while "1" or "yes" give defaultValue.
            bool success = bool.TryParse(_strings[key], out result);
            if (success)
            {
                return result;
            }
        }
        return defaultValue;
    }

    public static Dictionary<string, object> QueryObject(string key)
    {
        CheckInitialized();

        Dictionary<string, object> object_;
        // TryGetValue leaves object_ null on a miss, so callers get null; a hit returns the stored
        // dictionary itself, so edits to it show in later queries until the next rebuild.
        _objects.TryGetValue(key, out object_);
        return object_;
    }

    void Awake()
    {
		// Picks the live or staging base URL from the platform's server environment; both download
		// addresses are built from it.
		if(Platform.GetServerEnv() == EPlatform_Server_Environment.Server_Environment_Live)
		{
			_baseURL = DownloadBaseURL_live;
		}
		else
		{
			_baseURL = DownloadBaseURL_stage;
		}
		
		PDebug.Log("Current base URL: " + _baseURL);

        _dataDownloadURL = _baseURL + DataFileName;
        _dataVersionDownloadURL = _baseURL + DataVersionFileName;

        // Runs once per instance, turning the configured names into absolute paths for ReadFile
        // and WriteToFile.
        latestSavedTunableDataFilename = Application.persistentDataPath + "/" + latestSavedTunableDataFilename;
        latestSavedTunableDataVersionFilename = Application.persistentDataPath + "/" + latestSavedTunableDataVersionFilename;

        // Fake a level load, to pick up the updated tunables
        OnLevelWasLoaded(-1);
    }

    void OnLevelWasLoaded(int unityLevelIndex)
    {
        // If there is a new version of server side tunables, load them instead of the old tunables
        if (unityLevelIndex < 0 || (Time.time - _lastUpdated) > minimumUpdateInterval)
        {
            // A negative index always reloads; otherwise, with the 30 s interval and a reload at
            // t=100, a load at t=120 is skipped and one at t=131 reloads.
            LoadServerSideTunables();
        }
        else
        {
            float skippedForSeconds = Time.time - _lastUpdated;
            PDebug.Log("Skipping server-vars check, checked " + skippedForSeconds + " seconds ago");
        }
    }

    /// <summary>
    /// Accepts the candidate only if it deserializes to a JSON object whose top-level "version"
    /// value, as text, equals _latestVersion exactly, e.g. "version": 42 matches "42". Passing a
    /// decoded object skips the second parse; a non-object root makes the cast throw, which is
    /// logged with both strings and returns false.
    /// </summary>
    private bool ValidateLoadedData(Dictionary<string, object> decoded = null)
    {
        try
        {
            if (decoded == null)
            {
                decoded = (Dictionary<string, object>)Json.Deserialize(_latestText);
            }
            if (decoded == null)
            {
                return false;
            }
            if (!decoded.ContainsKey("version"))
            {
                return false;
            }
            var versionStr = decoded["version"].ToString();
            if (versionStr != _latestVersion)
            {
                return false;
            }
        }
        catch (Exception)
        {
            SharedManagers.logManager.log("Exception caught in ServerTunablesManager::ValidateLoadedData, full json was: " + _latestText + " and latest version was: " + _latestVersion);

            return false;
        }

        return true;
    }

    /// <summary>
    /// On a failed check the previous tables stay untouched; otherwise both are cleared and
    /// refilled, nested JSON objects going to _objects and every other value, "version" included,
    /// to _strings as ToString text.
    /// </summary>
    private void ProcessLoadedData()
    {
        PDebug.Log("ProcessLoadedData: " + _latestVersion + ", contents: " + _latestText);

        var decoded = (Dictionary<string, object>)Json.Deserialize(_latestText);
        if (!ValidateLoadedData(decoded))
        {
            Debug.LogError("Loaded data did not validate, returning without applying changes");
            return;
        }

        _strings.Clear();
        _objects.Clear();
        foreach (var key in decoded.Keys)
        {
            var subdictionary = decoded[key] as Dictionary<string, object>;
            if (subdictionary != null)
            {
                _objects[key] = subdictionary;
            }
            else
            {
                var valueAsString = decoded[key].ToString();
                _strings[key] = valueAsString;
                PDebug.Log("\t" + key + " : " + valueAsString);
            }
        }

        _initialized = true;
    }

    /// <summary>
    /// Writes text and version to the cache files only when they validate, so this never stores a
    /// failing pair; write errors are logged by WriteToFile and not reported here.
    /// </summary>
    private void PersistMostRecentData()
    {
        if (!ValidateLoadedData(null))
        {
            PDebug.Log("Skipping server-vars persist, data did not validate");
            return;
        }

        PDebug.Log("Server vars persist: " + _latestText);

        WriteToFile(latestSavedTunableDataFilename, _latestText);
        WriteToFile(latestSavedTunableDataVersionFilename, _latestVersion);
    }

    /// <summary>
    /// Each run raises OnTunablesLoaded once, on whichever branch ends it: synchronously when
    /// offline, otherwise from a download callback.
    /// </summary>
    public void LoadServerSideTunables()
    {
        // Stamped first, so the interval counts from when the reload began even if the downloads
        // fail.
        _lastUpdated = Time.time;

        // Initialize with default values first.
        PDebug.Log("Initializing with default values");
        LoadDefaultTunableData();
        // Processing the defaults right away makes the tables usable even with no cache file or
        // network.
        ProcessLoadedData();

        // Then move forward with the actual values we find
        PDebug.Log("Try initializing with cached values");
        TryLoadSavedTunableData();
        // Processed again so a newer cached layer replaces the defaults; if the cache was older or
        // missing, the defaults are simply reapplied.
        ProcessLoadedData();

        // Get the new data files. If we can't make the request, the old saved data or the defaults will be fine
        if (Application.internetReachability != NetworkReachability.NotReachable)
        {
            // Set by the version callback before it starts the data download, so the content
            // callback, which captures the same variable, pairs the new text with the server's
            // version.
            string downloadedVersion = string.Empty;
            Action<string> onContentDLComplete = delegate(string newContents)
            {
                if (!string.IsNullOrEmpty(newContents))
                {
                    // Swapped in because ValidateLoadedData reads the fields; on failure they are
                    // restored so the tables and later persists keep the previous matching pair.
                    var previousVersion = _latestVersion;
                    var previousText = _latestText;
                    _latestVersion = downloadedVersion;
                    _latestText = newContents;
                    if (!ValidateLoadedData(null))
                    {
                        _latestVersion = previousVersion;
                        _latestText = previousText;
                        TunablesLoaded(TunablesSource.Cache);
                        return;
                    }
                    ProcessLoadedData();

                    PersistMostRecentData();
                }

                // Reached both after a processed download and when the body was empty, in which
                // case nothing changes.
                TunablesLoaded(TunablesSource.LiveData);
            };

            Action<string> onVersionDLComplete = delegate(string versionString)
            {
                PDebug.Log("Server-vars version download complete: " + versionString + " on server, local version is " + _latestVersion);

                // Fetches data only when the server version is numerically greater, e.g. "12"
                // against local "9"; equal or unparsable versions count as up to date.
                if (!string.IsNullOrEmpty(versionString) && IsNewerVersion(versionString, _latestVersion))
                {
                    PDebug.Log("New version of server vars available (at rev " + _latestVersion + ", rev " + versionString + " available), downloading...");
                    downloadedVersion = versionString;
                    var dataRequest = StartCoroutine(DoDownload(_dataDownloadURL, onContentDLComplete, delegate()
                    {
                        PDebug.Log("Error downloading server vars update");
                        TunablesLoaded(TunablesSource.Cache);
                    }));
                }
                else
                {
                    PDebug.Log("Server-vars are up to date");

                    TunablesLoaded(TunablesSource.Cache);
                }
            };

            PDebug.Log("Checking remote server-vars version");
            var versionRequest = StartCoroutine(DoDownload(_dataVersionDownloadURL, onVersionDLComplete, delegate()
            {
                PDebug.Log("Error checking server vars version");
                TunablesLoaded(TunablesSource.Cache);
            }));
        }
        else
        {
            PDebug.Log("No network connection, skipping server-vars download");
            TunablesLoaded(TunablesSource.Cache);
        }
    }

    private void TunablesLoaded(TunablesSource source)
    {
        if (OnTunablesLoaded != null)
        {
            OnTunablesLoaded(source);
        }
    }

    /// <summary>
    /// Missing or unreadable files read as empty strings. Adopts the cache only if its version is
    /// numerically higher: defaults at 5 with cache at 7 adopts the cache, cache at 3 is
    /// overwritten with the defaults, equal versions change nothing.
    /// </summary>
    private void TryLoadSavedTunableData()
    {
        PDebug.Log("Checking for locally cached server-vars");

        string savedDataVersion = ReadFile(latestSavedTunableDataVersionFilename);
        string savedData = ReadFile(latestSavedTunableDataFilename);

        // Then move forward with the actual values we find
        if (!string.IsNullOrEmpty(savedDataVersion) && IsNewerVersion(savedDataVersion, _latestVersion))
        {
            _latestVersion = savedDataVersion;
            _latestText = savedData;

            PDebug.Log("Saved tunable data version: " + _latestVersion);
            PDebug.Log("Saved tunable data: " + _latestText);
        }
        else if (!string.IsNullOrEmpty(savedDataVersion) && IsNewerVersion(_latestVersion, savedDataVersion))
        {
            PDebug.Log("Locally cached server vars are behind defaults, found version " + savedDataVersion + " saved, defaults are at " + _latestVersion);
            PersistMostRecentData();
        }
    }

    /// <summary>
    /// Compares as integers, so "10" beats "9"; if either string fails Int32 parsing, null
    /// included, the result is false.
    /// </summary>
    private bool IsNewerVersion(string checkMe, string againstSavedVersion)
    {
        int checkMeInt;
        int savedInt;
        if (!Int32.TryParse(checkMe, out checkMeInt) || !Int32.TryParse(againstSavedVersion, out savedInt))
        {
            return false;
        }
        return checkMeInt > savedInt;
    }


    /// <summary>
    /// Swallows every exception and returns an empty string, so a missing file and an empty one
    /// look the same to callers.
    /// </summary>
    public static string ReadFile(string file)
    {
        string readString = string.Empty;
        try
        {
            readString = File.ReadAllText(file);
        }
        catch
        {
            PDebug.Log("Error reading file from " + file);
        }

        return readString;
    }

    /// <summary>
    /// Failures are logged and swallowed; callers cannot tell whether the write happened.
    /// </summary>
    public static void WriteToFile(string file, string contents)
    {
        try
        {
            File.WriteAllText(file, contents);
        }
        catch
        {
            PDebug.LogError("Error writing to file at " + file);
        }
    }

    private IEnumerator DoDownload(string url, Action<string> onComplete, Action onError = null)
    {
        // A random query value makes each request URL differ, so a cached response for an earlier
        // URL is not reused; the passed URL must carry no query of its own.
        url = string.Format("{0}?{1}", url, UnityEngine.Random.value);
        PDebug.Log("Loading from " + url + "...");

        var www = new WWW(url);
        // Yielding the WWW object suspends the coroutine until the request finishes.
        yield return www;

        // On error only onError runs, if given, and onComplete is skipped, so each download ends
        // in at most one callback.
        if (!string.IsNullOrEmpty(www.error))
        {
            PDebug.Log("Failure loading from " + url + ": " + www.error);
            if (onError != null)
            {
                onError();
            }
            yield break;
        }

        var downloadResult = www.text;
        PDebug.Log("Received response from " + url + ": " + www.text);

        onComplete(downloadResult);
    }

    /// <summary>
    /// A missing asset leaves its field at the previous value, which on the first reload is null.
    /// </summary>
    private void LoadDefaultTunableData()
    {
        var defaultTunableDataVersion = Resources.Load(defaultTunableDataVersionFilename, typeof(TextAsset)) as TextAsset;
        if (defaultTunableDataVersion != null)
        {
            _latestVersion = defaultTunableDataVersion.text;
            PDebug.Log("Default tunable version: " + _latestVersion);
        }

        var defaultTunableData = Resources.Load(defaultTunableDataFilename, typeof(TextAsset)) as TextAsset;
        if (defaultTunableData != null)
        {
            _latestText = defaultTunableData.text;
            PDebug.Log("Default tunable data: " + _latestText);
        }
    }

    public static string GetBaseURL()
    {
        return _baseURL;
    }
}
