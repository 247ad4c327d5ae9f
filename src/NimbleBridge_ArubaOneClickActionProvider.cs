/*
 * Specializes the action provider for one-click purchase actions, where interaction and conversion
 * tracking carry the item's sku and price to the native Aruba library. The overloads taking sku
 * and price pass those values straight through to native code. The inherited single-argument
 * tracking methods are overridden to only write an error log, so subclasses must call the
 * overloads for anything to be reported.
 */
using Nimble;
using Nimble.Aruba;
using SimpleJSON;
using System.Runtime.InteropServices;

public abstract class NimbleBridge_ArubaOneClickActionProvider: NimbleBridge_ArubaActionProvider
{
    [DllImport ("NimbleCInterfaceAruba")]
    private extern static void NimbleBridge_ArubaOneClickPurchaseProvider_TrackInteraction(
          NimbleBridge_ArubaAction action
        , string sku
        , float price);

    [DllImport ("NimbleCInterfaceAruba")]
    private extern static void NimbleBridge_ArubaOneClickPurchaseProvider_TrackConversion(
          NimbleBridge_ArubaAction action
        , string sku
        , float price);

    public NimbleBridge_ArubaOneClickActionProvider() : base() {}

    private JSONObject buildJson(string sku, float price)
    {
        return new JSONObject {
            ["sku"] = sku,
            ["price"] = price.ToString()
        };
    }

    protected void trackInteraction(NimbleBridge_ArubaAction action, string sku, float price)
    {
        NimbleBridge_ArubaOneClickPurchaseProvider_TrackInteraction(action, sku, price);
    }

    protected void trackConversion(NimbleBridge_ArubaAction action, string sku, float price)
    {
        NimbleBridge_ArubaOneClickPurchaseProvider_TrackConversion(action, sku, price);
    }

    /// <summary>
    /// Does not call the base method, so nothing reaches native tracking from here; only a log line
    /// naming the overload to use is written.
    /// </summary>
    protected override void trackInteraction(NimbleBridge_ArubaAction action)
    {
        NimbleBridge_Log.LOGES("NimbleAruba", "Use trackInteraction(NimbleBridge_ArubaAction action, string sku, float price)");
    }

    protected override void trackConversion(NimbleBridge_ArubaAction action)
    {
        NimbleBridge_Log.LOGES("NimbleAruba", "Use trackConversion(NimbleBridge_ArubaAction action, string sku, float price)");
    }
}
