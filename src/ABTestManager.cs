/*
 * Fetches per-level A/B tunables from Swrve, merges them into a local resource table and pushes
 * them into registered ABTestable objects. Awake picks the environment's game id and key,
 * initialises the SDK, registers LifeManager and handles the first scene as if it had just loaded.
 * Each scene load then either starts one diff request or, for players outside the throttle,
 * reports ready with no test ids. Replies are merged by resource id and test ids are collected
 * into MetricsManager.telemetry_abti. Every testable is then reapplied and OnReceivedData fires.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using Swrve.Assets;
using Swrve.Device;
using Swrve.Events;
using Swrve.ExternalCallback;
using Swrve.Helpers;
using Swrve.Internal;
using Swrve.Messaging;
using Swrve.Push;
using Swrve.Resources;

public class ABTestManager: MonoBehaviour
{
    const bool ABTestsEnabledInBuild = true;
    
    const int    SwrveGameID_live = 0;
    const string SwrveApiKey_live = "YOUR_SWRVE_LIVE_API_KEY";
    
    const int    SwrveGameID_stage = 0;
    const string SwrveApiKey_stage = "YOUR_SWRVE_STAGE_API_KEY";
    
    const int    SwrveGameID_test  = 0;
    const string SwrveApiKey_test  = "YOUR_SWRVE_STAGE_API_KEY";
    
    const string GlobalLevelTunablesPrefix = "global_level_tunables";
    const string CurrentLevelResourceIDSuffix = "_tunables";
    
    const string ABTestIDTag = "ab_test_id";
    
    List<ABTestable> _testables = new List<ABTestable>();
    
    /// <summary>
    /// Maps resource id to variable name to raw string value; kept across scene loads so later
    /// diffs merge into earlier data.
    /// </summary>
    Dictionary<string, Dictionary<string, string>> _testData = new Dictionary<string, Dictionary<string, string>>();
    
    string _currentLevelResourceID = null;
    bool _hasReceivedData = false;
    /// <summary>
    /// Set while a diff request is outstanding; it blocks overlapping requests and keeps the
    /// waiting coroutine polling.
    /// </summary>
    bool _requestingData = false;

    public bool globalTestsEnabled = true; // NOTE: Not in build files so game code can set this later
    
    /// <summary>
    /// Raised on success, on error, and when the player is excluded from tests, so listeners can
    /// proceed in every case.
    /// </summary>
    public event System.Action OnReceivedData;
    
    void Awake()
    {
        var swrve = SwrveComponent.Instance;

        // Game params sent when SDK is initializing
        if (Platform.GetServerEnv() == EPlatform_Server_Environment.Server_Environment_Live)
        {
            swrve.GameId = SwrveGameID_live;
            swrve.ApiKey = SwrveApiKey_live;
            SwrveHelper.Verbose = false;
        }
        else if (Platform.GetServerEnv() == EPlatform_Server_Environment.Server_Environment_Stage)
        {
            swrve.GameId = SwrveGameID_stage;
            swrve.ApiKey = SwrveApiKey_stage;
            SwrveHelper.Verbose = false;
        }       
        else
        {
            swrve.GameId = SwrveGameID_test;
            swrve.ApiKey = SwrveApiKey_test;
            SwrveHelper.Verbose = true;
        }
        
        swrve.Config.UserId = PersistedDataManager.instance.GetPlayerID();
        swrve.Config.AppVersion = SharedManagers.appInfoManager.GetBundleVersion();

        swrve.Init(swrve.GameId, swrve.ApiKey);
        
        // At this point _currentLevelResourceID is still null, so registration only records
        // LifeManager; its tunables arrive once data is received.
        RegisterTestable(LifeManager.instance);
        
        // Called by hand so the scene already open when this object wakes is handled like later
        // scene loads.
        OnLevelWasLoaded(-1);
    }

    void OnLevelWasLoaded(int unityLevelIndex)
    {
        // For example, a scene named "level3" gives "level3_tunables", the resource id that holds
        // that level's variables.
        _currentLevelResourceID = Application.loadedLevelName + CurrentLevelResourceIDSuffix;
        
        if (CanDoABTests())
        {
            // Make sure we're getting and storing the ab test data that the API has sent
            StartCoroutine(GetUserResourcesDiffCoroutine());
        }
        else
        {
            // Excluded players send no test ids and are marked ready at once, so waiters do not
            // stall.
            MetricsManager.telemetry_abti = string.Empty;
            
            _hasReceivedData = true;
            if (this.OnReceivedData != null)
                this.OnReceivedData();            
        }
    }

    private bool CanDoABTests()
    {
        bool canABTest = true;
        
        // Throttling applies only when game data tunables are enabled; otherwise every player is
        // tested.
        if (GameDataTunables.IsGameDataTunablesEnabled())
        {
            float throttlePercentage = GameDataTunables.GetABTestsPopulationThrottle();
            string playerID = PersistedDataManager.instance.GetPlayerID();
            // The last two characters of the player id are read as a hex byte and scaled to 0..1.
            // For example, "a3" gives 163/255 ≈ 0.64, which is tested only if the throttle is at
            // least 0.64. An id shorter than two characters, or one ending in non-hex characters,
            // makes this throw.
            string playerIDLastCharacters = playerID.Substring(playerID.Length - 2);
            float playerIDPercentage = (float)Convert.ToInt32(playerIDLastCharacters, 16)/255;
            canABTest = playerIDPercentage <= throttlePercentage;
        }
        
        return canABTest;
    }
    
    IEnumerator GetUserResourcesDiffCoroutine()
    {
        // If a request is already running, a new scene load starts nothing; the pending reply is
        // merged against whichever level is current when it arrives.
        if (!_requestingData)
        {
            _requestingData = true;
            // On the "metamap" scene the ready flag is left as it was, so data from earlier scenes
            // still counts as received during the refresh.
            if (Application.loadedLevelName != "metamap")
            {
                _hasReceivedData = false;
            }
            
            // Init is called in Awake, but the request waits frame by frame until the SDK reports
            // it is initialised.
            while (SwrveComponent.Instance.SDK.Initialised == false)
                yield return null;
            
            SwrveComponent.Instance.SDK.GetUserResourcesDiff(OnGetUserResourcesDiffResult, OnGetUserResourcesDiffError);
            
            // Instead of waiting for the above callbacks, just wait manually
            while (_requestingData)
            {
                // Polls every half second until either diff callback clears _requestingData,
                // keeping the guard above in force for the whole request.
                yield return new WaitForSeconds(0.5f);
            }
        }
    }
    
    void OnGetUserResourcesDiffResult(Dictionary<String, Dictionary<String, String>> newData, Dictionary<String, Dictionary<String, String>> oldData, String abTestData)
    {
        // Test ids are rebuilt from scratch for each reply, in the order newData enumerates its
        // resources.
        MetricsManager.telemetry_abti = string.Empty;
        
        foreach (var resourceID in newData.Keys)
        {
            // Skip the level global tunables when global tests are disabled
            if (globalTestsEnabled == false &&
                resourceID.StartsWith(GlobalLevelTunablesPrefix))
            {
                continue;
            }
            
            var resourceData = newData[resourceID];
            Dictionary<string, string> oldResourceData = null;
            
            // Strip out and integrate the ab test ids, so we can send them with analytics
            string abTestIDValue = null;
            // The id is removed from the resource so it is never handed to testables as a tunable.
            // Spaces and underscores are stripped so the underscore can join several ids; for
            // example, "A B" and "x_1" become "AB_x1".
            if (resourceData.TryGetValue(ABTestIDTag, out abTestIDValue))
            {
                // Remove any spaces or underscores
                abTestIDValue = abTestIDValue.Replace(" ", string.Empty);
                abTestIDValue = abTestIDValue.Replace("_", string.Empty);
                
                if (MetricsManager.telemetry_abti.Length > 0)
                    MetricsManager.telemetry_abti += "_";
                
                MetricsManager.telemetry_abti += abTestIDValue;
                
                resourceData.Remove(ABTestIDTag);
            }
            
            // Known resources are updated key by key, so variables missing from this diff keep
            // their earlier values; a new resource is stored as the received dictionary itself.
            if (_testData.TryGetValue(resourceID, out oldResourceData))
            {
                foreach (var key in resourceData.Keys)
                {
                    oldResourceData[key] = resourceData[key];
                }
            }
            else
            {
                _testData[resourceID] = resourceData;
            }
            
            if (resourceID.StartsWith(GlobalLevelTunablesPrefix) ||
                resourceID.StartsWith(_currentLevelResourceID))
            {
                IntegrateGlobalLevelTunables();
            }
        }
        
        _requestingData = false;
        _hasReceivedData = true;
        
        for (int i = 0, count = _testables.Count; i < count; i ++)
        {
            ApplyTests(_testables[i]);
        }
        
        if (this.OnReceivedData != null)
            this.OnReceivedData();
    }
    
    /// <summary>
    /// Fills the current level's resource with variables from every global resource and from
    /// resources whose id extends the level id, such as "level3_tunables_b". Keys already present
    /// are never replaced, so level values win over fallbacks, the first fallback enumerated wins
    /// among them, and a value copied earlier stays even if a later diff changes its source.
    /// </summary>
    void IntegrateGlobalLevelTunables()
    {
        Dictionary<string, string> currentLevelResourceData = null;
        
        // Created empty when missing so fallbacks still reach the level; it is added before the
        // loop, because adding to _testData while enumerating its keys would throw.
        if (!_testData.TryGetValue(_currentLevelResourceID, out currentLevelResourceData))
        {
            currentLevelResourceData = new Dictionary<string, string>();
            _testData[_currentLevelResourceID] = currentLevelResourceData;
        }
        
        foreach (var resourceID in _testData.Keys)
        {
            if (resourceID.StartsWith(GlobalLevelTunablesPrefix) ||
                (resourceID.StartsWith(_currentLevelResourceID) && resourceID != _currentLevelResourceID))
            {
                var resourceData = _testData[resourceID];
                
                foreach (var resourceKey in resourceData.Keys)
                {
                    if (!currentLevelResourceData.ContainsKey(resourceKey))
                    {
                        currentLevelResourceData[resourceKey] = resourceData[resourceKey];
                    }
                }
            }
        }
    }
    
    /// <summary>
    /// A failed request still ends the wait and marks data as received, so listeners continue with
    /// whatever _testData already holds.
    /// </summary>
    void OnGetUserResourcesDiffError(Exception error)
    {
        _requestingData = false;
        _hasReceivedData = true;
        
        if (this.OnReceivedData != null)
            this.OnReceivedData();
        
        Debug.LogWarning("ERROR - OnGetUserResourcesDiffError: " + error);
    }
    
    /* Testable things can register themselves here. */
    public void RegisterTestable(ABTestable testable)
    {
        // Duplicates are ignored, but tests are applied on every call, so registering again
        // re-pushes the current values.
        if (!_testables.Contains(testable))
            _testables.Add(testable);
        
        ApplyTests(testable);
    }
    
    /* Testable things can unregister themselves here. */
    public void UnregisterTestable(ABTestable testable)
    {
        _testables.Remove(testable);
    }

    void ApplyTests(ABTestable testable)
    {
        // Before the first scene load there is no level to resolve against, so nothing is applied.
        if (_currentLevelResourceID == null) return;
        
        string resourceID = testable.GetABTestResourceID();
        
        // A testable without its own resource id follows the current level's merged tunables.
        if (resourceID == null)
            resourceID = _currentLevelResourceID;
        
        Dictionary<string, string> resourceData = null;
        
        if (_testData.TryGetValue(resourceID, out resourceData))
        {
            testable.ApplyABTestVariables(resourceData);
        }
    }
    
    /// <summary>
    /// Returns true only when both the resource and the variable exist with a non-null value;
    /// returnValue is null otherwise.
    /// </summary>
    public bool TryGetVariable(string resourceID, string variable, out string returnValue)
    {
        Dictionary<string, string> resourceData = null;
        string value = null;
        
        if (_testData.TryGetValue(resourceID, out resourceData) &&
            resourceData.TryGetValue(variable, out value))
        {
            returnValue = value;
        }
        else
        {
            returnValue = null;
        }
        return value != null;
    }
    
    public bool HasReceivedData()
    {
        return _hasReceivedData;
    }
    

    #region ApplyTestValue functions

    /// <summary>
    /// Replaces destValue with the parsed integer, clamped to at least minValue; for example, "3"
    /// with minimum 5 gives 5. On a parse failure destValue is untouched and false is returned.
    /// </summary>
    public static bool TryConvertValueAbsolute( string value, ref int    destValue, int minValue)
    {
        bool ret = false;
        int newVal = 0;
        if (int.TryParse(value, out newVal))
        {
            destValue = System.Math.Max(minValue, newVal);
            ret = true;
        }
        return ret;
    }
    
    public static bool TryConvertValueAbsolute( string value, ref bool    destValue)
    {
        bool ret = false;
        bool newVal = false;
        if (bool.TryParse(value, out newVal))
        {
            destValue = newVal;
            ret = true;
        }
        return ret;
    }

    public static bool TryConvertValueAbsolute( string value, ref float   destValue, float minValue)
    {
        bool ret = false;
        float newVal = 0f;
        if (float.TryParse(value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out newVal))
        {
            destValue = System.Math.Max(minValue, newVal);
            ret = true;
        }
        return ret;
    }
        
    public static bool TryConvertValueAbsolute( string value, ref int destValue)
    {
        bool ret = false;
        int newVal = 0;
        if (int.TryParse(value, out newVal))
        {
            destValue = newVal;
            ret = true;
        }
        return ret;
    }

    /// <summary>
    /// Adds the parsed integer to the current value before clamping; for example, 10 with "-4" and
    /// minimum 0 gives 6, and with "-15" gives 0.
    /// </summary>
    public static bool TryConvertValueAdditive( string value, ref int destValue, int minValue)
    {
        bool ret = false;
        int newVal = 0;
        if (int.TryParse(value, out newVal))
        {
            destValue = System.Math.Max(minValue, destValue + newVal);
            ret = true;
        }
        return ret;
    }

    public static bool TryConvertValueAdditive( string value, ref float destValue, float minValue)
    {
        bool ret = false;
        float newVal = 0f;
        if (float.TryParse(value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out newVal))
        {
            destValue = System.Math.Max(minValue, destValue + newVal);
            ret = true;
        }
        return ret;
    }
    
    /// <summary>
    /// Multiplies, rounds up to a multiple of roundUpValue, then clamps. For example, 7 × "1.5" =
    /// 10.5, divided by 5 is 2.1, the ceiling is 3, and 3 × 5 = 15.
    /// </summary>
    public static bool TryConvertValueMultiplier( string value, ref int destValue, int minValue, int roundUpValue = 1)
    {
        bool ret = false;
        float newMult = 0f;
        if (float.TryParse(value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out newMult))
        {
            int ceilMulResult = (int)(System.Math.Ceiling((destValue * newMult) / roundUpValue) * roundUpValue + 0.01f);
            destValue = System.Math.Max(minValue, ceilMulResult);
            ret = true;
        }
        return ret;
    }

    public static bool TryConvertValueMultiplier( string value, ref float destValue, float minValue)
    {
        bool ret = false;
        float newMult = 0f;
        if (float.TryParse(value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out newMult))
        {
            // Float multiplication is clamped with no rounding; for example, 2.0 × "0.5" with
            // minimum 1.5 gives 1.5.
            destValue = System.Math.Max(minValue, destValue * newMult);
            ret = true;
        }
        return ret;
    }

    #endregion // ApplyTestValue functions
}
