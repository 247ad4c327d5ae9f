using System;
using Nimble;
using System.Runtime.InteropServices;
using AOT;
using SimpleJSON;
using Nimble.Aruba;

public abstract class NimbleBridge_ArubaActionProvider {
    
    
    [DllImport ( "NimbleCInterfaceAruba" ) ]
    private extern static void NimbleBridge_ArubaActionProvider_Dispose(
        NimbleBridge_ArubaActionProvider wrapper);

    [DllImport ( "NimbleCInterfaceAruba" ) ]
    private extern static void NimbleBridge_ArubaActionProvider_CallLoadCallback(
        NimbleBridge_Error error, IntPtr callbackPtr);
    
    [DllImport ( "NimbleCInterfaceAruba" )]
    private extern static void NimbleBridge_ArubaActionProvider_CallRunCallback(
        uint evnt, NimbleBridge_Error error, IntPtr callbackPtr);
    
    [DllImport ( "NimbleCInterfaceAruba" )]
    private extern static void NimbleBridge_ArubaActionProvider_TrackRun(
        NimbleBridge_ArubaAction action);
    
    [DllImport ( "NimbleCInterfaceAruba" )]
    private extern static void NimbleBridge_ArubaActionProvider_TrackInteraction(
        NimbleBridge_ArubaAction action);
    
    [DllImport ( "NimbleCInterfaceAruba" ) ]
    private extern static void NimbleBridge_ArubaActionProvider_TrackConversion(
        NimbleBridge_ArubaAction action);

    public abstract void Load(NimbleBridge_ArubaAction action, LoadCallback loadCallback);
    public abstract void Run(NimbleBridge_ArubaAction action, RunCallback runCallback);

    public delegate void LoadCallback(NimbleBridge_Error error);
    public delegate void RunCallback(NimbleBridge_ArubaAction.Event evnt, NimbleBridge_Error error);
    
    [ UnmanagedFunctionPointer ( CallingConvention.Cdecl ) ]
    internal delegate void BridgeLoadCallback(IntPtr actionPtr, IntPtr providerDataPtr, IntPtr callbackPtr);
    [ UnmanagedFunctionPointer ( CallingConvention.Cdecl ) ]
    internal delegate void BridgeRunCallback(IntPtr actionPtr, IntPtr providerDataPtr, IntPtr callbackPtr);

    [MonoPInvokeCallback ( typeof(BridgeLoadCallback) )]
    internal static void OnLoad(IntPtr actionPtr, IntPtr providerDataPtr, IntPtr callbackPtr)
    {
        var b = NimbleBridge_CallbackHelper.Get();
        var action = new NimbleBridge_ArubaAction(actionPtr);
        var provider = (NimbleBridge_ArubaActionProvider) b.GetData(providerDataPtr);
        var loaded = false;
        LoadCallback lcb = error => {
            if (!loaded) {
                loaded = true;
                if (error == null) {
                    NimbleBridge_ArubaActionProvider_CallLoadCallback(
                        new NimbleBridge_Error(IntPtr.Zero),
                        callbackPtr);
                } else {
                    NimbleBridge_ArubaActionProvider_CallLoadCallback(error, 
                        callbackPtr);
                }
            }
        };
        b.RunOnMainThread(providerDataPtr, () => {
            provider.Load(action, lcb);
        });
    }

    [MonoPInvokeCallback ( typeof(BridgeRunCallback) )]
    internal static void OnRun(IntPtr actionPtr, IntPtr providerDataPtr, IntPtr callbackPtr)
    {
        var b = NimbleBridge_CallbackHelper.Get();
        var action = new NimbleBridge_ArubaAction(actionPtr);
        var provider = (NimbleBridge_ArubaActionProvider) b.GetData(providerDataPtr);
        var finished = false;
        RunCallback rcb = (evnt, error) => {
            if (!finished) {
                if (evnt == NimbleBridge_ArubaAction.Event.FINISHED) {
                    finished = true;
                }

                if (error == null) {
                    NimbleBridge_ArubaActionProvider_CallRunCallback((uint) evnt,
                        new NimbleBridge_Error(IntPtr.Zero),
                        callbackPtr);
                } else {
                    NimbleBridge_ArubaActionProvider_CallRunCallback((uint) evnt, 
                        error,
                        callbackPtr);
                }
            }
        };
        b.RunOnMainThread(providerDataPtr, () => {
            provider.Run(action, rcb);
        });
    }

    private string jsonToString(JSONObject json) {
        if(json != null) {
            return json.ToString();
        }
        return null;
    }
    
    /**
     * Track that an ArubaAction has run, but has not been interacted with.
     *
     * The ArubaActionProvider should call this method on the NimbleBridgeSDK and your Aruba Action
     * Provider Service code after an ArubaAction has run, but before the user is able to interact with the Aruba Action.
     * For example, in the case of a TTY PIP Ad, the TTY level changes and a level loss
     * popup window appears, the trackRun method should be called to track an impression has been made.
     *
     * @param action An instance of a NimbleBridge_ArubaAction created by the NimbleBridgeSDK when Nimble returns a served ad for the current User.
     */
    protected virtual void trackRun(NimbleBridge_ArubaAction action)
    {
        NimbleBridge_ArubaActionProvider_TrackRun(action);
    }

    /**
     * Track that a User interacted with an ArubaAction, but has not converted.
     *
     * The ArubaActionProvider should call this method on the NimbleBridgeSDK and your Aruba Action
     * Provider Service code after a User has interacted with an ArubaAction, but before the Aruba
     * Action results in a conversion.
     * For example, in the case of a TTY PIP Ad, the User clicks the Buy Now button,
     * but has not yet finished purchasing the in game item. In this case, the trackInteraction
     * method should be called to track that the User interacted with the TTY PIP Ad Aruba Action,
     * but has not yet converted.
     *
     * @param action An instance of a NimbleBridge_ArubaAction created by the NimbleBridgeSDK when Nimble returns a served ad for the current User.
     */
    protected virtual void trackInteraction(NimbleBridge_ArubaAction action)
    {
        NimbleBridge_ArubaActionProvider_TrackInteraction(action);
    }

    /**
     * Track that a User interacted with an ArubaAction and has converted.
     *
     * The ArubaActionProvider should call this method on the NimbleBridgeSDK and your Aruba Action
     * Provider Service code after a User has interacted with an ArubaAction and after the
     * Aruba Action results in a conversion.
     * For example, in the case of a TTY PIP Ad, the User clicks the Buy Now button
     * and then purchases the in game item. In this case, the trackConversion
     * method should be called to track that the User interacted with the TTY PIP Ad Aruba Action
     * and then purchased the in game item. The "conversion" was that the User upsold by making an
     * in game purchase after interacting with the TTY PIP Ad.
     *
     * @param action An instance of a NimbleBridge_ArubaAction created by the NimbleBridgeSDK when Nimble returns a served ad for the current User.
     */
    protected virtual void trackConversion(NimbleBridge_ArubaAction action)
    {
        NimbleBridge_ArubaActionProvider_TrackConversion(action);
    }
}
