/*
 * Drives in-app purchases through the Nimble MTX component: it refreshes the store catalog, starts
 * purchases, resumes transactions the store reports as recovered, grants the items and finalizes
 * each transaction. A new purchase runs PurchaseItem → PurchaseBundle → Nimble PurchaseItem. On
 * success, PurchaseComplete calls GrantTransaction, then ItemGranted leads to ItemGrantedCallback,
 * then FinalizeTransaction, then FinalizeCallback. On error, PurchaseComplete finalizes and calls
 * the stored failure handler. The flags _transactionInProgress, _recoveryIsPending and
 * _catalogRefreshInProgress block overlapping purchases and hold back recovery. Whether
 * _pendingTransactionGrantCallback is set tells a player-started purchase, which uses the caller's
 * callback, from a recovered one, which uses GrantItemBySKU plus a completion alert. The catalog
 * lookups read the cached _catalogItems array, which is filled only when a level loads, including
 * the call made from Awake.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TransactionManager : MonoBehaviour 
{
    private const string ConnectErrorLocalizationID = "TransactionErrorConnectAndroid";
    private const string AccountErrorLocalizationID = "TransactionErrorAccountAndroid";
    private const string InProgressErrorLocalizationID = "TransactionErrorAlreadyInProgress";
    private const string ErrorTitleLocalizationID = "TransactionErrorTitle";
    private const string GenericErrorLocalizationID = "TransactionErrorGeneric";
    private const string PurchaseCompleteStringID = "PurchaseCompleteStringID";

    private const string NoNetworkConnectionKey = "NoNetworkConnection";
    private const string DataNotAvailableKey = "MTXDataNotAvailable";
    private const string CouldNotConnectToStoreKey = "CouldNotConnectToStore";

    private const string MTX_USER_CANCELED_CODE = "20003";
    private const string MTX_PURCHASE_DEFERRED = "20018";

    /// <summary>
    /// Seconds GrantTransaction waits before granting. Any value above zero also shows a debug
    /// alert before the wait and again at the grant. The field is static, so every instance shares
    /// it.
    /// </summary>
    public static float grantDelay = 0;

    /// <summary>
    /// Set when a purchase or resumed transaction starts. While it is true, PurchaseBundle refuses
    /// to start another purchase. OnTransactionFinished, FinalizeCallback, and the recovery
    /// finalize and timeout paths clear it.
    /// </summary>
    private bool _transactionInProgress = false;
    /// <summary>
    /// Set once recovery is scheduled, so repeated recovery notifications cannot queue a second
    /// sequence. It is cleared when a recovered transaction finalizes or when recovery times out.
    /// </summary>
    private bool _recoveryIsPending = false;
    /// <summary>
    /// Non-null only for a purchase started by PurchaseBundle. GrantTransaction calls it instead of
    /// GrantItemBySKU, and ItemGrantedCallback shows its completion alert only when it is null.
    /// Recovery sets it to null before resuming each transaction.
    /// </summary>
    private Action _pendingTransactionGrantCallback = null;
    /// <summary>
    /// Built by PendingTransactionFailureCallback. PurchaseComplete invokes it with the store
    /// error, and OnTransactionFinished clears it.
    /// </summary>
    private Action<NimbleBridge_Error> _pendingTransactionFailureCallback = null;
    /// <summary>
    /// Only OnLevelWasLoaded assigns this array; the catalog-refresh notification does not update
    /// it. While it is null, the TryGet* lookups return null or 0.
    /// </summary>
    private NimbleBridge_MTXCatalogItem[] _catalogItems = null;
    private const float MinRecoveredTransactionPeriod = 1.0f;
    /// <summary>
    /// Limit, in Time.time seconds counted from the start of the whole recovery sequence, on
    /// waiting for a previous recovered transaction to finalize.
    /// </summary>
    private const float MaxTimeSpentRecoveringTransactions = 20f;
	/// <summary>
	/// True from a refresh request until the refresh-finished notification arrives. Recovery does
	/// not start while it is true.
	/// </summary>
	private bool _catalogRefreshInProgress = false;
	
    /// <summary>
    /// The order matters. The catalog refresh is requested first, so _catalogRefreshInProgress is
    /// already set when recovery gets scheduled. Next, the cached catalog is read and recovery is
    /// checked once. Finally, the listener for later recovery notifications is registered.
    /// </summary>
    private void Awake()
    {
        ShowCatalog();
        // Reuses the level-load handler at startup; the index argument is never read.
        OnLevelWasLoaded(-1);
        RegisterTransactionRecoveryHandler();
    }

    private void OnLevelWasLoaded(int unityLevelIndex)
    {
        _catalogItems = NimbleBridge_MTX.GetComponent().GetAvailableCatalogItems();
        // Calls the notification handler directly with empty arguments, which it ignores, so
        // transactions already recovered are picked up without waiting for a notification.
        HandleRecoveredTransactions(string.Empty, null, null);
    }

    private void RegisterTransactionRecoveryHandler()
    {
        // Each notification makes the handler query GetRecoveredTransactions again rather than
        // read userData.
        NimbleBridge_NotificationListener listener = new NimbleBridge_NotificationListener(HandleRecoveredTransactions);
        NimbleBridge_NotificationCenter.RegisterListener("nimble.notification.mtx.transactionsrecovered", listener);
    }

    /// <summary>
    /// With zero transactions nothing is scheduled. With some, the array is captured at scheduling
    /// time, so transactions recovered while recovery is pending are skipped by the
    /// _recoveryIsPending guard until a later notification after the flags clear.
    /// </summary>
    private void HandleRecoveredTransactions(string name, Dictionary<string, object> userData, NimbleBridge_NotificationListener listener)
    {
        NimbleBridge_MTXTransaction[] transactions = NimbleBridge_MTX.GetComponent().GetRecoveredTransactions();
        PDebug.Log("PeggleMTX: Checking for recoverable transactions: " + transactions.Length + " found");

        if (transactions.Length > 0)
        {
            if (!_recoveryIsPending) // only do this one time
            {
                _recoveryIsPending = true;
               
                // The first lambda is the action and the second the condition; the coroutine
                // starts once the condition returns true.
                this.InvokeWhenConditionIsTrue(
                                 () =>
                                 {
                                     StartCoroutine(ProcessTransactionsInSequence(transactions));
                                 },
                                 () =>
                                 {
                                     // The game counts as loaded when the meta map is initialized,
                                     // or when the managers exist and the board manager is present
                                     // and initialized.
                                     var isGameLoaded = MetaMapManager.IsInitialized() || (Managers.InstanceInitialized() && Managers.boardManager != null && Managers.boardManager.IsInitialized());
                                     var isBundleManagerReady = SharedManagers.mtxBundleManager.AreBundlesAvailable();

                                     if (!isBundleManagerReady)
                                     {
                                         PDebug.Log("PeggleMTX Recovery: waiting on bundle availability to start recovery");
                                     }

                                     // Also requires that no catalog refresh is running, so
                                     // recovery waits for MTXNotificationCallback to clear the
                                     // flag.
                                     return isGameLoaded && isBundleManagerReady && !_catalogRefreshInProgress;
                                 }
                              );
            }
        }
    }

    /// <summary>
    /// Resumes recovered transactions one at a time. finalizeCalled starts true, so the first one
    /// resumes at once. After each resume it is set to false, and the next iteration waits in
    /// 1-second steps until the locking finalize callback sets it back to true. The coroutine ends
    /// right after resuming the last transaction without waiting for its finalize. Example: if the
    /// second transaction never finalizes, then 20 s after the sequence began both flags are
    /// cleared and the remaining transactions are not resumed.
    /// </summary>
    private IEnumerator ProcessTransactionsInSequence(NimbleBridge_MTXTransaction[] transactions)
    {
        var finalizeCalled = true;

        var startTime = Time.time;

        foreach (NimbleBridge_MTXTransaction transaction in transactions)
        {
            while (!finalizeCalled)
            {
                if (Time.time - startTime > MaxTimeSpentRecoveringTransactions)
                {
                    PDebug.LogError("PeggleMTXAsync: Max time to recover transactions exceeded");
                    _transactionInProgress = false;
                    _recoveryIsPending = false;
                    yield break;
                }
                yield return new WaitForSeconds(1f);
            }

            // Null makes GrantTransaction use GrantItemBySKU and makes ItemGrantedCallback show
            // the completion alert, which is the recovered-purchase path.
            _pendingTransactionGrantCallback = null;

            // Wraps FinalizeCallback so that it also clears the recovery flag and releases the
            // wait loop above.
            MTXTransactionCallback lockingFinalizeCallback = new MTXTransactionCallback((NimbleBridge_MTXTransaction trx) =>
            {
                PDebug.Log("PeggleMTXAsync: Trying to finalize");
                _transactionInProgress = false;
                _recoveryIsPending = false;
                FinalizeCallback(trx);
                finalizeCalled = true;

                PDebug.Log("PeggleMTXAsync: Async transaction finalized");
            });
            
            PDebug.Log("PeggleMTXAsync: Recovering transaction for sku " + transaction.GetItemSku() + " in state " + transaction.GetTransactionState());

            // The purchase-complete callback grants through GrantTransaction. The item-granted
            // callback then finalizes, which reaches lockingFinalizeCallback.
            NimbleBridge_MTX.GetComponent().ResumeTransaction(transaction.GetTransactionId(),
                                                              new MTXTransactionCallback(ReceiptCallback),
                                                              new MTXTransactionCallback(PurchaseComplete),
                                                              new MTXTransactionCallback(ItemGrantedCallback),
                                                              lockingFinalizeCallback);
            // Set after the resume call, so the next loop iteration waits for this transaction's
            // finalize.
            _transactionInProgress = true;
            finalizeCalled = false;
        }
    }

    private string GetLocalizedText(string key)
    {
        return SharedManagers.localizationManager.GetLocalizedString(key);
    }

    /// <summary>
    /// Any failure here only logs. A missing bundle, a missing boost manager or an exception is not
    /// passed back to the caller, so GrantTransaction still reports the item as granted.
    /// </summary>
    public void GrantItemBySKU(string sku)
    {
        PDebug.Log("Granting item(s) for sku " + sku);
		
        try
		{		    
			var bundle = SharedManagers.mtxBundleManager.GetMTXBundleForSKU(sku);
	        if (SharedManagers.boostManager != null && bundle != null)
	        {
				SharedManagers.boostManager.GrantBundleContents( bundle );
	        }
    	    else 
        	{
				if (bundle == null) PDebug.Log("Bundle was null for SKU " + sku);
				if (SharedManagers.boostManager == null) PDebug.Log("BoostManager was null for SKU " + sku);
			}
        }
        catch (Exception e)
        {
            PDebug.LogError("PeggleMTX: Error granting bundle contents");
        }
    }

	
    /// <summary>
    /// Handles the catalog-refresh-finished notification. The userInfo entries are only logged. The
    /// catalog is marked ready only when userInfo is present, has no "error" key and Nimble returns
    /// a non-empty item list. The refresh flag is cleared in every case, which lets pending
    /// recovery proceed.
    /// </summary>
    private void MTXNotificationCallback(string name, Dictionary<string, object> userInfo, NimbleBridge_NotificationListener listener)
    {
        PDebug.Log("MTXNotificationCallback >>> Name: " + name);

        if (userInfo == null)
        {
            PDebug.Log("MTXNotificationCallback >>> userInfo is NULL");
        }
        else
        {
            PDebug.Log("MTXNotificationCallback >>> userInfo: " + userInfo.Count + " entries");
            foreach (var kv in userInfo)
            {
                PDebug.Log("MTXNotificationCallback >>> userInfo Key: " + kv.Key);
                PDebug.Log("MTXNotificationCallback >>> userInfo Value: " + kv.Value);
            }
        }
		
        NimbleBridge_MTXCatalogItem[] items = NimbleBridge_MTX.GetComponent().GetAvailableCatalogItems();
        if (userInfo != null && !userInfo.ContainsKey("error") && items != null && items.Length > 0) // this is a terrible way to tell that the catalog is available
        {
            SharedManagers.catalogManager.StoreCatalogIsReady(true);
        }
		
        _catalogRefreshInProgress = false;
    }

	/// <summary>
	/// Sets the refresh flag before the request, so recovery checks made in between already see a
	/// refresh in progress. The listener registered here also clears the flag for the refreshes
	/// started in OnApplicationPause.
	/// </summary>
	private void ShowCatalog() 
    {
        _catalogRefreshInProgress = true;

		var listener = new NimbleBridge_NotificationListener(MTXNotificationCallback);
		NimbleBridge_NotificationCenter.RegisterListener("nimble.notification.mtx.refreshcatalogfinished", listener);
        PDebug.Log("Triggering catalog refresh");
        NimbleBridge_MTX.GetComponent().RefreshAvailableCatalogItems();
    }

    /// <summary>
    /// Resuming from pause (pauseStatus false) starts another catalog refresh and holds back
    /// recovery until it finishes. Pausing does nothing. Exceptions are logged and swallowed.
    /// </summary>
    private void OnApplicationPause(bool pauseStatus)
    {
        try
        {
            if (pauseStatus == false)
            {
                _catalogRefreshInProgress = true;
                NimbleBridge_MTX.GetComponent().RefreshAvailableCatalogItems();
            }
        }
        catch
        {
            PDebug.LogError("Caught error in TransactionManager::OnApplicationPause");
        }
    }

    private void SetupMockData()
    {
    }

    /// <summary>
    /// Clears the in-progress flag and both pending callbacks. After this, a grant for the same
    /// transaction would take the recovered-purchase path.
    /// </summary>
    private void OnTransactionFinished()
    {
        PDebug.Log("PeggleMTX: OnTransactionFinished");
		
        _transactionInProgress = false;
		if (_pendingTransactionGrantCallback != null) { _pendingTransactionGrantCallback = null; }
		if (_pendingTransactionFailureCallback != null) { _pendingTransactionFailureCallback = null; }
    }

    private IEnumerator FakePurchaseCoroutine(Action grantItemCallback, Action<string> failureCallback, Action<string> cancelCallback)
    {
        float endTime = Time.realtimeSinceStartup + 5f;
        while (Time.realtimeSinceStartup < endTime)
        {
            yield return null;
        }

        grantItemCallback();
    }

    /// <summary>
    /// Resolves a catalog product id to a store SKU, using the sale SKU when the product is on
    /// sale. An unknown id fails immediately with a fixed, unlocalized message and starts nothing.
    /// </summary>
    public void PurchaseItem(string productIdentifier, System.Action grantItemCallback,
                             System.Action<string> failureCallback = null,
                             System.Action<string> cancelCallback = null,
                             System.Action<string> deferCallback = null)
    {
        var product = SharedManagers.catalogManager.GetProduct(productIdentifier);
        if (product == null)
        {
            PDebug.LogError("No product defined for id " + productIdentifier + ", auto-failing");
            if (failureCallback != null)
            {
                failureCallback("Data is not available");
            }
            return;
        }

        bool onSale = product.IsOnSale();
        string sku = product.GetSkuIdentifier(false, onSale);
        
        PurchaseBundle(sku, grantItemCallback, failureCallback, cancelCallback, deferCallback);
    }

    /// <summary>
    /// Runs its checks in this order: network (which also shows NetworkHelper's alert), Nimble data
    /// availability, then no transaction in progress. Each failed check reports localized text to
    /// failureCallback, when it is given, and returns without changing any state.
    /// </summary>
    public void PurchaseBundle(string sku, System.Action grantItemCallback,
							   System.Action<string> failureCallback = null,
                               System.Action<string> cancelCallback = null,
                               System.Action<string> deferredCallback = null)
    {
        if (!NetworkHelper.CheckForActiveNetworkConnection(gameObject))
        {
            PDebug.Log("********************* Nimble Network> Network is currently down.");
            if (failureCallback != null)
            {
                failureCallback(GetLocalizedText(NoNetworkConnectionKey));
            }
            return;
        }
        
        PDebug.Log("********************* PeggleMTX Attempting to purchase SKU: " + sku);

        if (!NimbleBridge_SynergyEnvironment.GetComponent().IsDataAvailable())
        {
            PDebug.Log("********************* Nimble SynergyEnvironment> IsDataAvailable() returns FALSE");
            if (failureCallback != null)
            {
                failureCallback(GetLocalizedText(DataNotAvailableKey));
            }

            return;
        }
        else
        {
            PDebug.Log("********************* Nimble SynergyEnvironment> IsDataAvailable() returns TRUE");
        }


        // Stop attempt to begin a transaction if another transaction is already in progress.
        // This should not normally happen, but some SKU oversights could cause this condition
        if (_transactionInProgress)
        {
            PDebug.LogError("Trying to begin transaction when another transaction is already in progress");
            NativeAlertHelper.ShowNativeAlert(SharedManagers.localizationManager.GetLocalizedString(ErrorTitleLocalizationID), SharedManagers.localizationManager.GetLocalizedString(InProgressErrorLocalizationID), gameObject);
            
            if (failureCallback != null)
            {
                failureCallback(GetLocalizedText(InProgressErrorLocalizationID));
            }

            return;
        }

        // grantItemCallback must be non-null, because this wrapper calls it without a check when
        // the grant runs.
        _pendingTransactionGrantCallback = () =>
        {
            grantItemCallback();
        };
        _pendingTransactionFailureCallback = PendingTransactionFailureCallback(failureCallback, cancelCallback, deferredCallback);
        // Set before the store call. If the call returns an error, OnTransactionFinished below
        // rolls it back together with both pending callbacks.
        _transactionInProgress = true;

        NimbleBridge_Error err = NimbleBridge_MTX.GetComponent().PurchaseItem(sku,
                                                                              new MTXTransactionCallback(ReceiptCallback),
                                                                              new MTXTransactionCallback(PurchaseComplete));
        // A null error means the store accepted the request, and the outcome arrives later through
        // PurchaseComplete.
        if (err.IsNull())
        {
            PDebug.Log("PeggleMTX: Transaction started for " + sku);
        }
        else
        {
            PDebug.Log("PeggleMTX: Error beginning transaction: Nimble error " + err.GetCode() + " : " + err.GetReason());
            OnTransactionFinished();
            NativeAlertHelper.ShowNativeAlert(SharedManagers.localizationManager.GetLocalizedString(ErrorTitleLocalizationID), SharedManagers.localizationManager.GetLocalizedString(ConnectErrorLocalizationID), gameObject);
            if (failureCallback != null)
            {
                failureCallback(GetLocalizedText(CouldNotConnectToStoreKey));
            }
        }
    }

    /// <summary>
    /// Builds the failure handler that PurchaseComplete invokes; error codes are compared as
    /// strings. A cancel code goes to cancelCallback and shows the placement. A deferred code goes
    /// to deferredCallback, falling back to failureCallback. Anything else goes to failureCallback
    /// and also shows the generic alert with {ERROR_CODE} and {ERROR_DESC} filled in. Example: a
    /// cancel code with no cancelCallback falls through to failureCallback("MTX error &lt;code&gt;
    /// : &lt;reason&gt;") and shows no alert, because gotCanceled is still true. Every path ends in
    /// OnTransactionFinished.
    /// </summary>
    private Action<NimbleBridge_Error> PendingTransactionFailureCallback(Action<string> failureCallback, 
                                                                         Action<string> cancelCallback,
                                                                         Action<string> deferredCallback)
    {
        return (NimbleBridge_Error err) =>
            {
                var gotCanceled = err.GetCode().ToString().Equals(MTX_USER_CANCELED_CODE);
                var gotDeferred = err.GetCode().ToString().Equals(MTX_PURCHASE_DEFERRED);

                if (gotCanceled && cancelCallback != null)
                {
                    DraperManager.instance.ShowPlacement("transaction_cancelled");
                    cancelCallback("Canceled MTX " + err.GetCode() + " : " + err.GetReason());
                }
                else if(gotDeferred)
                {
                    if (deferredCallback != null) { deferredCallback("Transaction deferred"); } 
                    else if (failureCallback != null) { failureCallback("Transaction deferred"); }
                }
                else if (failureCallback != null)
                {
                    failureCallback("MTX error " + err.GetCode() + " : " + err.GetReason());
                }

                if (!gotCanceled && !gotDeferred)
                {
                    Dictionary<string, string> overrideDicitonary = new Dictionary<string, string>(2);
                    overrideDicitonary["{ERROR_CODE}"] = err.GetCode().ToString();
                    overrideDicitonary["{ERROR_DESC}"] = err.GetReason();
                    
                    NativeAlertHelper.ShowNativeAlert(SharedManagers.localizationManager.GetLocalizedString(ErrorTitleLocalizationID), SharedManagers.localizationManager.GetLocalizedString(GenericErrorLocalizationID, overrideDicitonary), gameObject);
                }

                OnTransactionFinished();
            };
    }

    private void _nullCallback(String ignore)
    {
    }

    /// <summary>
    /// Only logs; granting happens in PurchaseComplete.
    /// </summary>
    public void ReceiptCallback(NimbleBridge_MTXTransaction transaction)
    {
        PDebug.Log("PeggleMTX: Unverified receipt callback for sku " + transaction.GetItemSku());
    }

    /// <summary>
    /// Success goes on to the grant. On error, the transaction is finalized first and then the
    /// stored failure handler, if any, reports it; for recovered transactions that handler is
    /// whatever a previous purchase left.
    /// </summary>
    private void PurchaseComplete(NimbleBridge_MTXTransaction transaction)
    {
        PDebug.Log("PeggleMTX: Purchase complete callback");
        if (transaction.GetError().IsNull())
        {
            GrantTransaction(transaction);
        }
        else
        {
            transaction.GetTransactionState();
            PDebug.Log("PeggleMTX: Error processing transaction: " + transaction.GetError().GetType() + ", " + transaction.GetError().GetCause() + ", " + transaction.GetError().GetReason());
            NimbleBridge_MTX.GetComponent().FinalizeTransaction(transaction.GetTransactionId(), new MTXTransactionCallback(FinalizeCallback));

            if (_pendingTransactionFailureCallback != null)
            {
                _pendingTransactionFailureCallback(transaction.GetError());
            }
        }
    }

    /// <summary>
    /// After grantDelay seconds, records the purchase and grants the item, either through the
    /// caller's pending callback or by SKU. It then reports ItemGranted, which leads to
    /// finalization.
    /// </summary>
    private void GrantTransaction(NimbleBridge_MTXTransaction transaction)
    {
        string sku = transaction.GetItemSku();
        PDebug.Log("PeggleMTX: will grant item in " + grantDelay + " seconds");
        if (grantDelay > 0)
        {
            NativeAlertHelper.ShowNativeAlert("PeggleMTX - Debug", "Will grant item in " + grantDelay + " seconds, kill app now to test Nimble recovery flow, kill/delete to test Apple recovery", gameObject);
        }

        // The lambda reads _pendingTransactionGrantCallback when it runs, not when it is
        // scheduled.
        SharedManagers.transactionManager.InvokeAsync(grantDelay, () =>
            {
                PDebug.Log("Attempting to grant transaction for SKU " + sku);

                PersistedDataManager.instance.RecordPurchase();

                if (_pendingTransactionGrantCallback != null)
                {
                    PDebug.Log("Granting item with SKU " + sku);
                    _pendingTransactionGrantCallback();
                }
                else
                {
                    GrantItemBySKU(sku);
                }

                if (grantDelay > 0)
                {
                    NativeAlertHelper.ShowNativeAlert("PeggleMTX - Debug", "Granting item with SKU " + sku + " now", gameObject);
                }

                // Every grant is reported as CONSUMABLE, whatever the item is.
                NimbleBridge_MTX.GetComponent().ItemGranted(transaction.GetTransactionId(),
                                                            NimbleBridge_MTXCatalogItem.Type.CONSUMABLE,
                                                            new MTXTransactionCallback(SharedManagers.transactionManager.ItemGrantedCallback));
            });
    }

    /// <summary>
    /// Finalizes first. Then, only for grants with no pending caller callback (recovered
    /// purchases), it shows an alert. The title comes from PurchaseCompleteStringID and the body is
    /// the bundle's deferred grant message. If that message is empty, the body becomes
    /// "&lt;title&gt;: &lt;catalog item title&gt;" for the matching SKU. Example: title "Purchase
    /// complete" and item "100 Coins" give "Purchase complete: 100 Coins".
    /// </summary>
    private void ItemGrantedCallback(NimbleBridge_MTXTransaction transaction)
    {
        PDebug.Log("Item granted callback");
        NimbleBridge_MTX.GetComponent().FinalizeTransaction(transaction.GetTransactionId(), new MTXTransactionCallback(FinalizeCallback));
        if (_pendingTransactionGrantCallback == null)
        {
            string message = SharedManagers.localizationManager.GetLocalizedString(PurchaseCompleteStringID);
            string deferredMessage = GetDeferredCallbackDescriptionForSKU(transaction.GetItemSku());

            if (deferredMessage == null || deferredMessage == string.Empty)
            {
                // Keeps the last matching item. If none matches, the body stays null or empty.
                foreach (NimbleBridge_MTXCatalogItem item in _catalogItems)
                {
                    if (transaction.GetItemSku() == item.GetSku())
                    {
                        deferredMessage = message + ": " + item.GetTitle();
                    }
                }
            }
            
            PDebug.Log(deferredMessage);            
            NativeAlertHelper.ShowNativeAlert(message, deferredMessage, this.gameObject);
        }
    }

    /// <summary>
    /// Requires that a bundle exists for the SKU, since its message is read without a null check.
    /// </summary>
    private string GetDeferredCallbackDescriptionForSKU(string sku)
    {
        var bundle = SharedManagers.mtxBundleManager.GetMTXBundleForSKU(sku);
        return bundle.GetDeferredGrantMessage();
    }

    private void FinalizeCallback(NimbleBridge_MTXTransaction transaction)
    {
		PDebug.Log("PeggleMTX: Transaction finalized");
        OnTransactionFinished();

        _transactionInProgress = false;
    }

    public bool IsTransactionInProgress()
    {
        return _transactionInProgress;
    }

    /// <summary>
    /// If catalog information is already available, return the requested title
    /// </summary>
    /// <returns>The catalog item title, or null.</returns>
    /// <param name="storeItemID">Item ID.</param>
    public string TryGetCatalogItemTitle(StoreItemID storeItemID)
    {
        if (_catalogItems != null)
        {
            var bundle = SharedManagers.mtxBundleManager.GetSingleItemMTXBundle(storeItemID);
            return TryGetCatalogItemTitle(bundle);
        }

        return null;
    }

    /// <summary>
    /// Linear search over the cached catalog that returns the first item whose SKU equals the
    /// bundle's. It returns null when there is no cache, no bundle or no match.
    /// </summary>
    public string TryGetCatalogItemTitle(MTXBundle bundle)
    {
        if (_catalogItems != null && bundle != null)
        {
            string sku = bundle.sku;
            foreach (NimbleBridge_MTXCatalogItem item in _catalogItems)
            {
                if (sku == item.GetSku())
                {
                    return item.GetTitle();
                }
            }
        }

        return null;
    }

    /// <summary>
    /// If catalog information is already available, return the requested description
    /// </summary>
    /// <returns>The catalog item description, or null.</returns>
    /// <param name="storeItemID">Item ID.</param>
    public string TryGetCatalogItemDescription(StoreItemID storeItemID)
    {
        if (_catalogItems != null)
        {
            var bundle = SharedManagers.mtxBundleManager.GetSingleItemMTXBundle(storeItemID);
            return TryGetCatalogItemDescription(bundle);
        }

        return null;
    }

    /// <summary>
    /// Same search as the title lookup, returning the store description instead.
    /// </summary>
    public string TryGetCatalogItemDescription(MTXBundle bundle)
    {
        if (_catalogItems != null && bundle != null)
        {
            string sku = bundle.sku;
            foreach (NimbleBridge_MTXCatalogItem item in _catalogItems)
            {
                if (sku == item.GetSku())
                {
                    return item.GetDescription();
                }
            }
        }

        return null;
    }

    /// <summary>
    /// If catalog information is already available, return the requested price
    /// </summary>
    /// <returns>The catalog item price.  0 if no price available.</returns>
    /// <param name="storeItemID">Item ID.</param>
    public float TryGetCatalogItemPrice(StoreItemID storeItemID)
    {
        if (_catalogItems != null)
        {
            var bundle = SharedManagers.mtxBundleManager.GetSingleItemMTXBundle(storeItemID);
            return TryGetCatalogItemPrice(bundle);
        }

        return 0f;
    }

    /// <summary>
    /// Returns the store's own formatted price string; it returns null under the same conditions as
    /// the title lookup.
    /// </summary>
    public string TryGetCatalogItemPriceWithCurrencyAndFormat(MTXBundle bundle)
    {
        if (_catalogItems != null && bundle != null)
        {
            string sku = bundle.sku;
            foreach (NimbleBridge_MTXCatalogItem item in _catalogItems)
            {
                if (sku == item.GetSku())
                {
                    return item.GetPriceWithCurrencyAndFormat();
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Converts the store's decimal price to float. A missing cache, bundle or match returns 0, the
    /// same value a zero price would give.
    /// </summary>
    public float TryGetCatalogItemPrice(MTXBundle bundle)
    {
        if (_catalogItems != null && bundle != null)
        {
            string sku = bundle.sku;
            foreach (NimbleBridge_MTXCatalogItem item in _catalogItems)
            {
                if (sku == item.GetSku())
                {
                    return (float)item.GetPriceDecimal();
                }
            }
        }

        return 0f;
    }

    /// <summary>
    /// Multiplies by 100 and casts, which truncates fractional cents instead of rounding. Example:
    /// a price of 1.5 gives 150.
    /// </summary>
    public int TryGetCatalogItemPriceInCents(StoreItemID storeItemID)
    {
        return (int)(TryGetCatalogItemPrice(storeItemID) * 100f);
    }

    public int TryGetCatalogItemPriceInCents(MTXBundle bundle)
    {
        return (int)(TryGetCatalogItemPrice(bundle) * 100f);
    }

    /// <summary>
    /// The single-item bundle's bundleID is used as the catalog product id, and that product's
    /// in-game price is read, using the sale price when it is on sale. An unknown product gives 0.
    /// </summary>
    public int TryGetCatalogItemPriceInCoins(StoreItemID storeItemID)
    {
        var bundle = SharedManagers.mtxBundleManager.GetSingleItemMTXBundle(storeItemID);
        return TryGetCatalogItemPriceInCoins(bundle.bundleID);
    }

    public int TryGetCatalogItemPriceInCoins(string productID)
    {
        var product = SharedManagers.catalogManager.GetProduct(productID);

        if (product != null)
        {
            return (int)product.GetPrice(true, product.IsOnSale());
        }
        return 0;
    }
}
