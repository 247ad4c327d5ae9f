/*
 * Shows the dialog offered when a player loses, and runs the purchase or free grant that follows.
 * ShowPointOfLossDialog chooses between three paths: a one-time event free boost, a regular
 * use-or-buy dialog, or ending the game outright during a boss battle. It stores the chosen
 * bundle, the dialog and the success callback in fields that the payment callbacks read later.
 * Purchases go through the transaction decider, whose result callbacks update the dialog and
 * record telemetry and persisted state. On success they also grant the bundle contents and invoke
 * the caller's use-boost callback.
 */
using UnityEngine;
using System;

public class PointOfLossPurchaseManager : MonoBehaviour {
    public GameObject pointOfLossDialogPrefab;
    public GameObject pointOfLossBundleDialogPrefab;
    public GameObject pointOfLossFreeBoostDialogPrefab;
    public GameObject freeBoostGrantedDialogPrefab;
    private GUIPointOfLossDialog _pointOfLossDialog;
    
    private MTXBundle _pointOfLossBundle;
    private Action _pointOfLossPurchaseSuccessCallback;
    
    private const string telemetryLocation = "POINT_OF_LOSS";

    public string freeBoostGrantedLine1 = "EventFreeBoostProgressiveLine1";
    public string freeBoostGrantedLine2 = "EventFreeBoostProgressiveLine2";
    public string freeBoostGrantedButtonText = "EventSummaryDialogButton";

    public Boost.BoostType freeBoostType = Boost.BoostType.EggNet;
    
    /// <summary>
    /// Set only by GrantFreeBoost and never reset here, so the event free boost is offered at most
    /// once for the lifetime of this component.
    /// </summary>
    private bool _hasReceivedEventFreeBoost = false;
    
    public void ShowPointOfLossDialog(GUIPointOfLossDialog.LossType lossType, Boost.BoostType polBoostType, Action useBoostCallback, Action endGameCallback) {
        // The free path needs tunables enabled and the event free boost enabled for the current
        // scene.
        bool gameDataTunablesEnabled = GameDataTunables.IsGameDataTunablesEnabled() && GameDataTunables.GetEventFreeBoostEnabled(Application.loadedLevelName);
        if (gameDataTunablesEnabled && polBoostType == freeBoostType && !_hasReceivedEventFreeBoost) {
            _pointOfLossPurchaseSuccessCallback = useBoostCallback;
            StoreItemID itemID = Boost.GetStoreItemID(freeBoostType);
            _pointOfLossBundle = SharedManagers.mtxBundleManager.GetSingleItemMTXBundle(itemID);
            GameObject pointOfLossDialogObj = DialogManager.SpawnDialog(pointOfLossFreeBoostDialogPrefab, true);
            _pointOfLossDialog = pointOfLossDialogObj.GetComponent<GUIPointOfLossDialog>();
            // The free dialog gets no decline callback, and accepting runs GrantFreeBoost instead
            // of a purchase.
            _pointOfLossDialog.Activate(lossType, GrantFreeBoost, null, _pointOfLossBundle.bundleID);
        }
        else if (!Managers.bossBattleManager.isBossBattleActive)
        {
            // Prevents stacking a second dialog while one is up. The field is cleared only by
            // DestroyPointOfLossDialog.
            if (_pointOfLossDialog != null)
            {
                return;
            }

            StoreItemID itemID = Boost.GetStoreItemID(polBoostType);

            // With the boost already in stock, only the single-item bundle is shown. Otherwise the
            // offer flow may pick a larger bundle based on level and loss count.
            if (BoostManager.GetBoostInventoryCount(polBoostType) > 0)
            {
                _pointOfLossBundle = SharedManagers.mtxBundleManager.GetSingleItemMTXBundle(itemID);
            }
            else
            {
                _pointOfLossBundle = SharedManagers.mtxBundleManager.GetPointOfLossBundleOffer(itemID, Application.loadedLevelName);
            }

            _pointOfLossPurchaseSuccessCallback = useBoostCallback;

            // Play the sound only when the player stands a chance to use a boost now.
            Managers.soundManager.PointOfLoss();

            GameObject pointOfLossDialogObj = null;
            // Multi-item bundles use the bundle dialog prefab and later show their bonus contents.
            if (_pointOfLossBundle.IsSingleItem())
            {
                pointOfLossDialogObj = pointOfLossDialogPrefab;
            }
            else
            {
                pointOfLossDialogObj = pointOfLossBundleDialogPrefab;
            }

            Action useOrBuyCallback = () =>
            {
                // Inventory is rechecked at click time, so a boost that reaches the inventory
                // while the dialog is open is used instead of bought.
                if (BoostManager.GetBoostInventoryCount(polBoostType) > 0)
                {
                    DestroyPointOfLossDialog();
                    _pointOfLossBundle = null;
                    _pointOfLossPurchaseSuccessCallback = null;

                    useBoostCallback();
                }
                else
                {
                    PurchasePointOfLossBundle();
                }
            };

            // Declining clears the dialog, bundle and stored callback before ending the game.
            Action declineCallback = () =>
            {
                DestroyPointOfLossDialog();
                _pointOfLossBundle = null;
                _pointOfLossPurchaseSuccessCallback = null;
                endGameCallback();
            };

            GameObject pointOfLossDialogObj2 = DialogManager.SpawnDialog(pointOfLossDialogObj, true);
            _pointOfLossDialog = pointOfLossDialogObj2.GetComponent<GUIPointOfLossDialog>();
            _pointOfLossDialog.Activate(lossType, useOrBuyCallback, declineCallback, _pointOfLossBundle.bundleID);

            _pointOfLossDialog.buyButtonTextManager.SetBundleForSale(_pointOfLossBundle);

            // Capture insufficient balance to modify the dialog
            insufficientBalanceCallback = str =>
            {
                _pointOfLossDialog.Activate(lossType, useOrBuyCallback, declineCallback, _pointOfLossBundle.bundleID);
                _pointOfLossDialog.buyButtonTextManager.SetBundleForSale(_pointOfLossBundle);
                if (!_pointOfLossBundle.IsSingleItem())
                {
                    _pointOfLossDialog.ShowBundleBonusContents(_pointOfLossBundle);
                }
            };

            if (!_pointOfLossBundle.IsSingleItem())
            {
              _pointOfLossDialog.ShowBundleBonusContents(_pointOfLossBundle);
            }

        }
        else
        {
            endGameCallback();
        }
    }

    private void PurchasePointOfLossBundle()
    {
        // Passes the stored insufficient-balance handler, so ShowPointOfLossDialog must have set
        // it before a buy is attempted.
        SharedManagers.transactionDecider.PurchaseBundle(
            _pointOfLossBundle.bundleID,
            grantItemCallback: OnPointOfLossPaymentCompleted,
            failureCallback: OnPointOfLossPaymentError,
            cancelCallback: OnPointOfLossPaymentCancelled,
            deferredCallback: OnPointOfLossPaymentDeferred,
            insufficientBalanceCallback: insufficientBalanceCallback
        );
    }
    
    private Action<string> insufficientBalanceCallback;

    private void OnPointOfLossPaymentError(string reason)
    {
        PDebug.Log("Payment error: " + reason);
        // Each payment-result path sends the same event code with a different result tag plus the
        // bundle ID, so _pointOfLossBundle must still be set when these callbacks run.
        MetricsManager.SendPELBERIXCustomEvents("2641", telemetryLocation, "IAP_PURCHASE", "IAP_FAIL", _pointOfLossBundle.bundleID, string.Empty, string.Empty);
        PDebug.Log("telemetry call: error at the App Store step");

        if (_pointOfLossDialog != null)
        {
            _pointOfLossDialog.ResultError(reason);
        }

        // Error and deferred outcomes record a point-of-loss purchase and save immediately, as
        // success does. Cancellation does neither.
        PersistedDataManager.instance.RecordPOLPurchase();
        PersistedDataManager.instance.SaveImmediate();
    }

    private void OnPointOfLossPaymentDeferred(string reason)
    {
        PDebug.Log("Payment deferred: " + reason);
        MetricsManager.SendPELBERIXCustomEvents("2641", telemetryLocation, "IAP_PURCHASE", "IAP_DEFERRED", _pointOfLossBundle.bundleID, string.Empty, string.Empty);
        PDebug.Log("telemetry call: error at the App Store step");

        if (_pointOfLossDialog != null)
        {
            _pointOfLossDialog.ResultDefer(reason);
        }

        PersistedDataManager.instance.RecordPOLPurchase();
        PersistedDataManager.instance.SaveImmediate();
    }

    private void OnPointOfLossPaymentCancelled(string reason)
    {
        PDebug.Log("Payment canceled: " + reason);
        MetricsManager.SendPELBERIXCustomEvents("2641", telemetryLocation, "IAP_PURCHASE", "IAP_CANCEL", _pointOfLossBundle.bundleID, string.Empty, string.Empty);
        PDebug.Log("telemetry call: player canceled the purchase at the App Store step");

        if (_pointOfLossDialog != null)
        {
            _pointOfLossDialog.ResultCancel(reason);
        }
    }

    private void OnPointOfLossPaymentCompleted()
    {
        PDebug.Log("Payment completed");

        if (_pointOfLossDialog != null)
        {
            _pointOfLossDialog.ResultSuccess();
        }

        // The telemetry location is set on the boost manager before granting, so the grant is
        // tagged with the point-of-loss location.
        SharedManagers.boostManager.telemetryLocation = telemetryLocation;
        SharedManagers.boostManager.GrantBundleContents(_pointOfLossBundle);
        PersistedDataManager.instance.RecordUserHasMonetized();
        if (_pointOfLossPurchaseSuccessCallback != null)
        {
            _pointOfLossPurchaseSuccessCallback();
            // Cleared after invoking, so a repeated completion does not run the callback twice.
            _pointOfLossPurchaseSuccessCallback = null;
        }

        PersistedDataManager.instance.RecordPOLPurchase();
        PersistedDataManager.instance.SaveImmediate();

        // Only the bundle is cleared here; the dialog field is left as it is.
        _pointOfLossBundle = null;
    }
    
    private void GrantFreeBoost() {
        DestroyPointOfLossDialog();
        // Spawned with Instantiate rather than DialogManager, unlike the other dialogs here.
        GameObject freeBoostGrantedDialogPrefabObj = Instantiate(freeBoostGrantedDialogPrefab) as GameObject;
        GenericAlertDialog dialog = freeBoostGrantedDialogPrefabObj.GetComponent<GenericAlertDialog>();
        dialog.SetText(freeBoostGrantedLine1, freeBoostGrantedLine2, freeBoostGrantedButtonText);

        SharedManagers.boostManager.telemetryLocation = telemetryLocation;
        // Grants through the same boost-manager call as a purchase, but with extra arguments null
        // and false. No monetization or point-of-loss purchase is recorded.
        SharedManagers.boostManager.GrantBundleContents(_pointOfLossBundle, null, false);
        if (_pointOfLossPurchaseSuccessCallback != null) {
            _pointOfLossPurchaseSuccessCallback();
            _pointOfLossPurchaseSuccessCallback = null;
        }
        _hasReceivedEventFreeBoost = true;

        _pointOfLossBundle = null;
    }
    
    

    public void DestroyPointOfLossDialog()
    {
        if (_pointOfLossDialog != null)
        {
            Destroy(_pointOfLossDialog.gameObject);
        }
        else
        {
            // Calling this with no dialog only logs an error. The field is set to null either way.
            PDebug.LogError("Missing reference to POL dialog in DestroyPointOfLossDialog");
        }

        _pointOfLossDialog = null;
    }
}
