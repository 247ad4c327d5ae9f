using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

// The in-game store catalog. A product's identifier is the bundle ID of its MTX bundle, whose SKU is the
// product's store SKU; the store's price, formatted price and texts come from the store catalog that
// TransactionManager reads, and the coin price and sale from the tunables' "products" entry for the identifier
// ({ "coins", "saleCoins", "saleSku", "saleEndTimestamp" }).
public class IACCatalogManager : MonoBehaviour {
	private const string ProductsTunableKey = "products";

	public bool showCoinPriceOnButtons = true;

	private IACProductCatalog _productCatalog = new IACProductCatalog();
	private bool _storeCatalogReady = false;
	private bool _purchaseInProgress = false;

	public IACProductCatalog productCatalog {
		get { return _productCatalog; }
	}

	private void Start() {
		SharedManagers.serverTunablesManager.OnTunablesLoaded += OnTunablesLoaded;
	}

	private void OnTunablesLoaded(ServerTunablesManager.TunablesSource source) {
		_productCatalog.Clear();
	}

	public IACProduct GetProduct(string productIdentifier) {
		if (string.IsNullOrEmpty(productIdentifier)) {
			return null;
		}

		IACProduct product = _productCatalog.GetProduct(productIdentifier);
		if (product == null) {
			MTXBundle bundle = SharedManagers.mtxBundleManager.GetMTXBundle(productIdentifier);
			if (bundle == null) {
				return null;
			}
			TransactionManager tm = SharedManagers.transactionManager;
			product = _productCatalog.AddOrUpdateAPhysicalItem(productIdentifier, bundle.sku,
				tm.TryGetCatalogItemPrice(bundle),
				tm.TryGetCatalogItemPriceWithCurrencyAndFormat(bundle),
				tm.TryGetCatalogItemTitle(bundle),
				tm.TryGetCatalogItemDescription(bundle));
		}
		ApplyTunables(product);
		return product;
	}

	private void ApplyTunables(IACProduct product) {
		Dictionary<string, object> products = ServerTunablesManager.QueryObject(ProductsTunableKey);
		object entry = null;
		if (products != null) {
			products.TryGetValue(product.productIdentifier, out entry);
		}
		Dictionary<string, object> definition = entry as Dictionary<string, object>;
		product.coinPrice = (float)GetNumber(definition, "coins");
		product.saleCoinPrice = (float)GetNumber(definition, "saleCoins");
		product.saleEndTimestamp = (long)GetNumber(definition, "saleEndTimestamp");
		object saleSku = null;
		product.saleSku = definition != null && definition.TryGetValue("saleSku", out saleSku) && saleSku != null ? saleSku.ToString() : null;
	}

	private static double GetNumber(Dictionary<string, object> definition, string key) {
		object value;
		if (definition == null || !definition.TryGetValue(key, out value) || value == null) {
			return 0;
		}
		try {
			return Convert.ToDouble(value, CultureInfo.InvariantCulture);
		} catch (FormatException) {
			PDebug.LogError("Invalid product value " + key + ": " + value);
			return 0;
		}
	}

	public string GetProductIdentifier(string sku) {
		IACProduct product = _productCatalog.GetProductForSku(sku);
		if (product != null) {
			return product.productIdentifier;
		}
		MTXBundle bundle = SharedManagers.mtxBundleManager.GetMTXBundleForSKU(sku);
		return bundle != null ? bundle.bundleID : null;
	}

	// Called once the store's catalog has arrived; the products are then rebuilt with the store's prices.
	public void StoreCatalogIsReady(bool ready) {
		_storeCatalogReady = ready;
		_productCatalog.Clear();
	}

	public bool ReadyForSale() {
		return _storeCatalogReady;
	}

	public bool IsPurchaseInProgress() {
		return _purchaseInProgress;
	}

	// Marks a purchase as started or finished; starting one while another runs is refused.
	public bool PurchaseInProgress(bool inProgress) {
		if (inProgress && _purchaseInProgress) {
			return false;
		}
		_purchaseInProgress = inProgress;
		return true;
	}
}
