/*
 * Routes a bundle purchase either to a real-money store transaction or to a coin withdrawal.
 * PurchaseBundle checks the network, the catalog's in-progress lock and the product's state. It
 * sets the catalog manager's purchase-in-progress flag while a purchase runs, and each store
 * result clears it. Physical goods that are not virtual goods, or any physical good when currency
 * is disabled, go to the transaction manager. Everything else is paid from the coin balance, with
 * a purchase dialog shown when the balance is short.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class TransactionDecider : MonoBehaviour, ABTestable
{
	private const string ABTestVariableCurrencyEnabled = "enable_currency";

    private const string ErrorTitleLocalizationID = "TransactionErrorTitle";
    private const string AccountErrorLocalizationID = "TransactionErrorAccountAndroid";

    public GameObject purchaseConfirmationPrefab;

    public IACCoinManager coinManager;

    /// <summary>
    /// Stays true unless SetCoinPreference changes it. ApplyABTestVariables is empty, so the
    /// registered A/B test never changes it.
    /// </summary>
    private bool _currencyEnabled = true;

    void Start() {
        // Default to enabled since the A/B tests are disabled for exporters who don't focus on free/paid asset splits
        _currencyEnabled = true;
        coinManager = new IACCoinManager();
        
        // Register to support A/B tests.
        SharedManagers.abTestManager.RegisterTestable(this);
    }

    // Update is called once per frame
    void Update () {
	
	}

	public void SetCoinPreference(bool p)
	{
		_currencyEnabled = p;
	}

	public bool PreferCoins()
	{
		return _currencyEnabled;
	}

    public void PurchaseBundle(String productIdentifier, Action grantItemCallback, Action<string> failureCallback = null, Action<string> cancelCallback = null, Action<string> deferredCallback = null, Action<string> insufficientBalanceCallback = null) {
        // When coins are preferred this early network check is skipped, but the store path still
        // checks the network later.
        if (!SharedManagers.transactionDecider.PreferCoins() && !NetworkHelper.CheckForActiveNetworkConnection(this.gameObject, true)) {
            if (failureCallback != null) {
                failureCallback(SharedManagers.localizationManager.GetLocalizedString("ConnectionErrorNoNetwork"));
            }
            return;
        }

        PDebug.Log("trying to buy product: " + productIdentifier);

        IACProduct product = SharedManagers.catalogManager.GetProduct(productIdentifier);
        IACCatalogManager cm = SharedManagers.catalogManager;
        // An in-progress purchase makes this one fail at once, without touching the flag.
        if (cm.IsPurchaseInProgress()) {
            PDebug.Log("Another Purchase In Progress");
            if (failureCallback != null) {
                failureCallback(SharedManagers.localizationManager.GetLocalizedString("MTX_ANOTHER_PURCHASE_IN_PROGRESS"));
            }
            return;
        }
        PDebug.Log((product == null ? "product is null" : "product is not null"));
        // Sets the in-progress flag; the return value says whether the purchase may go ahead.
        bool allow = cm.PurchaseInProgress(true);

        if (product == null || !allow) {
            if (failureCallback != null) {
                failureCallback(SharedManagers.localizationManager.GetLocalizedString("MTX_PRODUCT_NOT_AVAILABLE_1"));
            }

            if (product == null) {
                cm.PurchaseInProgress(false);
            }
            return;
        }

        bool saleIsActive = product.IsOnSale();

        if (!product.Purchasable()) {
            if (failureCallback != null) {
                cm.PurchaseInProgress(false);
                failureCallback(SharedManagers.localizationManager.GetLocalizedString("MTX_PRODUCT_CANT_BE_PURCHASED"));
            }
            return;
        }

        if (product.IsPhysicalGood()) {
            if (!_currencyEnabled || !product.IsVirtualGood()) {
                if (!NetworkHelper.CheckForActiveNetworkConnection(this.gameObject, true)) {
                    cm.PurchaseInProgress(false);
                    if (failureCallback != null) {
                        failureCallback(SharedManagers.localizationManager.GetLocalizedString("ConnectionErrorNoNetwork"));
                    }
                    return;
                }

                string skuIdentifier = product.GetSkuIdentifier(false, saleIsActive);

                PDebug.Log("purchasing sku: " + skuIdentifier);

                // Each store result clears the in-progress flag before forwarding, so the next
                // purchase is not blocked. Null optional callbacks are skipped.
                Action grantItem = delegate {
                    cm.PurchaseInProgress(false);
                    grantItemCallback();
                };
                Action<string> failureResult = delegate(string input) {
                    cm.PurchaseInProgress(false);
                    if (failureCallback != null) {
                        failureCallback(input);
                    }
                };
                Action<string> cancelResult = delegate(string input) {
                    cm.PurchaseInProgress(false);
                    if (cancelCallback != null) {
                        cancelCallback(input);
                    }
                };
                Action<string> deferredResult = delegate(string input) {
                    cm.PurchaseInProgress(false);
                    if (deferredCallback != null) {
                        deferredCallback(input);
                    }
                };

                SharedManagers.transactionManager.PurchaseBundle(skuIdentifier, grantItem, failureResult, cancelResult, deferredResult);

                return;
            }
        }

        long balance = coinManager.GetCurrentBalance();
        // The price is compared directly with the coin balance. Example: a balance of 150 and a
        // price of 99.5 withdraws 99 after the cast to long, leaving 51.
        float priceUSD = product.GetPrice(true, saleIsActive);

        if (balance >= priceUSD) {
            coinManager.Withdraw((long)priceUSD);
            grantItemCallback();
            // Saves right after the withdrawal and grant, so the new balance is persisted.
            PersistedDataManager.instance.SaveImmediate();

            cm.PurchaseInProgress(false);
            return;
        }

        // Show pop-up
        if (insufficientBalanceCallback != null) {
            // Called with an empty string before the purchase dialog opens. The point-of-loss
            // manager uses it to re-activate its dialog.
            insufficientBalanceCallback(string.Empty);
        }
            
        // The callbacks handed to the purchase dialog all do nothing.
        Action grantItem1 = delegate {
            return;
        };
        Action<string> shouldShowAdForCoinsCallback = delegate(string input) {
            return;
        };
        Action<string> openPurchasePageCallback = delegate(string input) {
            return;
        };
        Action<string> showCoinsHowToCallback = delegate(string input) {
            return;
        };
        cm.PurchaseInProgress(false);
        SharedManagers.uiHelper.ShowPurchaseDialog(grantItem1, shouldShowAdForCoinsCallback, openPurchasePageCallback, showCoinsHowToCallback, true);
    }

    public string GetABTestResourceID() {
        return "abtest_currency";
    }

    public void ApplyABTestVariables(Dictionary<string, string> variables) {
    }
}
