/*
 * Gates opening of the coin store. A purchase dialog opens only when the flag allows it, a network
 * connection is found and the catalog is ready for sale. Otherwise a localized native
 * network-error alert is shown. The class also toggles a full-screen input blocker.
 */
using System;
using UnityEngine;

public class UIHelper : MonoBehaviour
{
    private const string ErrorTitleLocalizationID = "TransactionErrorTitle";
    private const string ConnectErrorLocalizationID = "TransactionErrorConnectAndroid";
    private const string AccountErrorLocalizationID = "TransactionErrorAccountAndroid";

    public GameObject storeFrontPrefab;
    public GameObject fullScreenInputBlocker;

    /// <summary>
    /// Defaults to true; setting canShowPurchaseDialog to false keeps the store dialog from opening.
    /// </summary>
    private bool _canShowPurchaseDialog = true;
    public bool canShowPurchaseDialog
    {
        get
        {
            return _canShowPurchaseDialog;
        }
        set
        {
            _canShowPurchaseDialog = value;
        }
    }

    private void Start()
    {
    }

    private void Update()
    {
    }

    /// <summary>
    /// Show the store dialog for in game purchases.  This will will ensure that they have an internet connection and catalog manager is ready for sale
    /// </summary>
    /// <param name="grantItemCallback"></param>
    /// <param name="failureCallback"></param>
    /// <param name="cancelCallback"></param>
	public void ShowPurchaseDialog(Action grantItemCallback, Action<string> failureCallback, Action<string> cancelCallback, Action<string> deferredCallback, bool reverseSale = true)
    {
        // The checks short-circuit in order, so the network and catalog are not queried while the
        // flag is false. Any failure shows the same alert, and none of the callbacks is invoked.
        if (!canShowPurchaseDialog || !NetworkHelper.CheckForActiveNetworkConnection(gameObject, false) || !SharedManagers.catalogManager.ReadyForSale())
        {
            NativeAlertHelper.ShowNativeAlert(string.Empty, SharedManagers.localizationManager.GetLocalizedString("MTX_NETWORK_ERROR"),
                    gameObject, string.Empty, string.Empty);
            return;
        }

        // Each successful call instantiates a fresh store front, which receives all four callbacks
        // and the reverseSale flag.
        GameObject storeFront = (GameObject)Instantiate(storeFrontPrefab);
        CoinStoreFront coinStoreFront = storeFront.GetComponent<CoinStoreFront>();
        coinStoreFront.ShowDialog(grantItemCallback, failureCallback, cancelCallback, deferredCallback, reverseSale);
    }

    public void SetFullscreenInputBlockerActive(bool isActive)
    {
        fullScreenInputBlocker.SetActive(isActive);
    }
}
