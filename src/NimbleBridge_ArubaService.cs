/*
 * Connects managed code to the native Aruba service: setting environment and governance id,
 * requesting triggers, and registering action providers. A request or registration turns the
 * managed callback or provider into an opaque data pointer through the callback helper. It then
 * hands native code a static function pointer together with that data pointer. The static callback
 * later resolves the pointer back to the managed object and defers the managed call to the main
 * thread.
 */
using System;
using System.Collections.Generic;
using Nimble;
using System.Runtime.InteropServices;
using AOT;
using Nimble.Aruba;

public class NimbleBridge_ArubaService {

    public struct AssetResolution
    {
        public readonly UInt32 width;
        public readonly UInt32 height;

        public AssetResolution(UInt32 width, UInt32 height)
        {
            this.width = width;
            this.height = height;
        }
    }
    
    /// <summary>
    /// Held in static fields so the garbage collector cannot reclaim these delegates while native
    /// code still holds their function pointers; each is created lazily on first use and then
    /// reused.
    /// </summary>
    private static OnRequestDelegate requestDelegate;
    private static NimbleBridge_ArubaActionProvider.BridgeLoadCallback loadDelegate;
    private static NimbleBridge_ArubaActionProvider.BridgeRunCallback runDelegate;
    
    [DllImport ( "NimbleCInterfaceAruba" )]
    private extern static void NimbleBridge_ArubaService_SetEnvironment(
        string env);
  
    [DllImport ( "NimbleCInterfaceAruba" )]
    private extern static void NimbleBridge_ArubaService_RequestTriggers(
        IntPtr triggerNames,
        NimbleBridge_Map gameVariables,
        AssetResolution[] resolutions,
        int resolutionSize, 
        OnRequestDelegate callback,
        IntPtr cbData);
    
    [DllImport ( "NimbleCInterfaceAruba" )]
    private extern static void NimbleBridge_ArubaService_SetGovernanceId(
        string governanceId);
        
    [DllImport ( "NimbleCInterfaceAruba" )]
    internal extern static void NimbleBridge_ArubaService_RegisterProvider(
        string actionType,
        string actionSubType,
        NimbleBridge_ArubaActionProvider.BridgeLoadCallback loadCallback,
        IntPtr loadCallbackData,
        NimbleBridge_ArubaActionProvider.BridgeRunCallback runCallback,
        IntPtr showCallbackData);

    [UnmanagedFunctionPointer ( CallingConvention.Cdecl )]
    private delegate void OnRequestDelegate(IntPtr triggerPtr, IntPtr errorPtr, IntPtr callbackDataPtr);
    
    public delegate void RequestCallback(NimbleBridge_ArubaTrigger trigger, NimbleBridge_Error error);

    //private constructor
    private NimbleBridge_ArubaService() {}

    /// Gets a proxy component for Aruba
    public static NimbleBridge_ArubaService GetComponent()
    {
        return new NimbleBridge_ArubaService();
    }


    [MonoPInvokeCallback ( typeof(OnRequestDelegate) )]
    private static void OnRequest(IntPtr triggerPtr, IntPtr errorPtr, IntPtr callbackDataPtr) 
    {
        //populate data
        var b = NimbleBridge_CallbackHelper.Get();
        var callback = (RequestCallback) b.GetData(callbackDataPtr);
        // The trigger and the callback lookup happen on the calling thread; only the invocation of
        // the managed callback is deferred to the main thread.
        var t = new NimbleBridge_ArubaTrigger(triggerPtr);
    
        b.RunOnMainThread(callbackDataPtr, () =>
        {
            // The error is wrapped even when errorPtr is zero, so the callback always receives a
            // non-null error object and must inspect it to tell success from failure.
            callback.Invoke(t, new NimbleBridge_Error(errorPtr));
        });
    }

    public void setEnvironment(string env)
    {
        NimbleBridge_ArubaService_SetEnvironment(env);
    }

    public void RequestTrigger (string triggerId, Dictionary<string, string> gameVariables,
        AssetResolution assetResolution, RequestCallback callback) 
    {
        // Wraps the single id and the single resolution into one-element arrays so both request
        // paths share one native call.
        RequestTriggers(new string[] { triggerId }, gameVariables, new AssetResolution[] { assetResolution }, callback);
    }
    
    public void RequestTriggers (string[] triggerIds, Dictionary<string, string> gameVariables,
        AssetResolution[] assetResolutions, RequestCallback callback) 
    {
        var idPtr = MarshalUtility.ConvertArrayToPtr(triggerIds);
        var cbData = NimbleBridge_CallbackHelper.Get().MakeCallbackData(callback);
        if (requestDelegate == null) requestDelegate = OnRequest;

        // The resolution count comes from assetResolutions.Length, so a null resolutions array
        // throws here before anything reaches native code.
        NimbleBridge_ArubaService_RequestTriggers(idPtr,
            MarshalUtility.ConvertDictionaryToMap(gameVariables),
            assetResolutions, assetResolutions.Length,
            requestDelegate,
            cbData
        );
    }
    
    public void SetGovernanceId (string governanceId) 
    {
        NimbleBridge_ArubaService_SetGovernanceId(governanceId);
    }
    
    public void RegisterProvider (
        string actionType, 
        string actionSubType,
        NimbleBridge_ArubaActionProvider provider)
    {
        // One data pointer is made per registration and passed as both the load and the run data,
        // so OnLoad and OnRun resolve the same provider instance.
        var data = NimbleBridge_CallbackHelper.Get().MakeCallbackData(provider);
        if (loadDelegate == null) loadDelegate = NimbleBridge_ArubaActionProvider.OnLoad;
        if (runDelegate == null) runDelegate = NimbleBridge_ArubaActionProvider.OnRun;
        NimbleBridge_ArubaService_RegisterProvider(actionType, actionSubType, 
            loadDelegate, data,
            runDelegate, data);
    }
}
