using System.Collections.Generic;
using SimpleJSON;
using Tracking;

/*
    NOTES:
    (1) Dictionary<string,JSONNode> - can be serialized by JSONNode but not deserialized (runtime error)
    due to k,v element types of the dictionary.  Work-around is to serialize immediately on a JSONObject(k:string, v:JSONNode)
*/

public class NimbleBridge_TrackingService
{
    public static string NIMBLE_NOTIFICATION_TRACKING2_POST_RESULTS = "nimble.notification.tracking2.postresults";

    NimbleBridge_TrackingService()  // private constructor. Consumers should use the GetService method.
    {
    }

    public static NimbleBridge_TrackingService GetService()
    {
        return new NimbleBridge_TrackingService();
    }

    public void registerTracker(INimbleTracker tracker)
    {
        NimbleBridge_Tracker.Get().registerTracker(tracker);
    }

    public void unregisterTracker(INimbleTracker tracker)
    {
        NimbleBridge_Tracker.Get().unregisterTracker(tracker);
    }

    public NimbleBridge_Error LogEvent(PinEvent pinEvent)
    {
        NimbleBridge_Error error = pinEvent.getError();
        if (error.IsNull())
        {
            return LogEvent(pinEvent.getJsonString());
        }

        return error;
    }

    public NimbleBridge_Error LogEvent(string eventData)
    {
        NimbleBridge_Error error = NimbleBridge_TrackingService_logEvent(eventData);
        return error;
    }

    public NimbleBridge_Error LogFTEvent(PinEvent pinEvent)
    {
        NimbleBridge_Error error = pinEvent.getError();
        if (error.IsNull())
        {
            return LogFTEvent(pinEvent.getJsonString());
        }

        return error;
    }

    public NimbleBridge_Error LogFTEvent(string eventData)
    {
        NimbleBridge_Error error = NimbleBridge_TrackingService_logFTEvent(eventData);
        return error;
    }

    public bool IsEnabled()
    {
        return NimbleBridge_TrackingService_isEnabled();
    }

    public void SetEnable(bool enable)
    {
        NimbleBridge_TrackingService_setEnable(enable);
    }

    public bool IsPostEnabled()
    {
        return NimbleBridge_TrackingService_isPostEnabled();
    }

    public void SetPostEnable(bool enable)
    {
        NimbleBridge_TrackingService_setPostEnable(enable);
    }

    /// Request methods
    public string GetSessionId()
    {
        return NimbleBridge_TrackingService_getSessionId();
    }

    public string GetGameSessionId()
    {
        return NimbleBridge_TrackingService_getGameSessionId();
    }

    public void SetContextAttribute(string key, JSONNode value)
    {
        JSONObject outerJSON = new JSONObject();
        outerJSON["k"] = new JSONString(key);
        outerJSON["v"] = value;
        NimbleBridge_TrackingService_setContextAttribute(outerJSON.ToString());
    }

    public void SetPlayerId(string key, string value)
    {
        NimbleBridge_TrackingService_setPlayerId(key, value);
    }

#if UNITY_IOS && !UNITY_EDITOR
    [System.Runtime.InteropServices.DllImport("__Internal")]
#else
    [System.Runtime.InteropServices.DllImport("NimbleCInterfaceTracking2")]
#endif
    static extern NimbleBridge_Error NimbleBridge_TrackingService_logEvent(string eventData);

#if UNITY_IOS && !UNITY_EDITOR
    [System.Runtime.InteropServices.DllImport("__Internal")]
#else
    [System.Runtime.InteropServices.DllImport("NimbleCInterfaceTracking2")]
#endif
    static extern NimbleBridge_Error NimbleBridge_TrackingService_logFTEvent(string eventData);

#if UNITY_IOS && !UNITY_EDITOR
    [System.Runtime.InteropServices.DllImport("__Internal")]
#else
    [System.Runtime.InteropServices.DllImport("NimbleCInterfaceTracking2")]
#endif
    static extern bool NimbleBridge_TrackingService_isEnabled();

#if UNITY_IOS && !UNITY_EDITOR
    [System.Runtime.InteropServices.DllImport("__Internal")]
#else
    [System.Runtime.InteropServices.DllImport("NimbleCInterfaceTracking2")]
#endif
    static extern void NimbleBridge_TrackingService_setEnable(bool enable);

#if UNITY_IOS && !UNITY_EDITOR
    [System.Runtime.InteropServices.DllImport("__Internal")]
#else
    [System.Runtime.InteropServices.DllImport("NimbleCInterfaceTracking2")]
#endif
    static extern bool NimbleBridge_TrackingService_isPostEnabled();

#if UNITY_IOS && !UNITY_EDITOR
    [System.Runtime.InteropServices.DllImport("__Internal")]
#else
    [System.Runtime.InteropServices.DllImport("NimbleCInterfaceTracking2")]
#endif
    static extern void NimbleBridge_TrackingService_setPostEnable(bool enable);

#if UNITY_IOS && !UNITY_EDITOR
    [System.Runtime.InteropServices.DllImport("__Internal")]
#else
    [System.Runtime.InteropServices.DllImport("NimbleCInterfaceTracking2")]
#endif
    static extern string NimbleBridge_TrackingService_getSessionId();

#if UNITY_IOS && !UNITY_EDITOR
    [System.Runtime.InteropServices.DllImport("__Internal")]
#else
    [System.Runtime.InteropServices.DllImport("NimbleCInterfaceTracking2")]
#endif
    static extern string NimbleBridge_TrackingService_getGameSessionId();

#if UNITY_IOS && !UNITY_EDITOR
    [System.Runtime.InteropServices.DllImport("__Internal")]
#else
    [System.Runtime.InteropServices.DllImport("NimbleCInterfaceTracking2")]
#endif
    static extern void NimbleBridge_TrackingService_setContextAttribute(string jsonValue);

#if UNITY_IOS && !UNITY_EDITOR
    [System.Runtime.InteropServices.DllImport("__Internal")]
#else
    [System.Runtime.InteropServices.DllImport("NimbleCInterfaceTracking2")]
#endif
    static extern void NimbleBridge_TrackingService_setPlayerId(string keyString, string valueString);
}
