/*
 * Caches products by identifier. Entries hold store fields; other code sets the coin and sale
 * fields afterwards.
 */
using System.Collections.Generic;

// The store products known so far, by product identifier.
public class IACProductCatalog {
	private Dictionary<string, IACProduct> _products = new Dictionary<string, IACProduct>();

	public IACProduct GetProduct(string productIdentifier) {
		IACProduct product;
		_products.TryGetValue(productIdentifier, out product);
		return product;
	}

	public IACProduct GetProductForSku(string sku) {
		// Linear scan; with a shared SKU, the first product found wins.
		foreach (IACProduct product in _products.Values) {
			if (product.sku == sku) {
				return product;
			}
		}
		return null;
	}

	public IACProduct AddOrUpdateAPhysicalItem(string productIdentifier, string sku, float price, string priceLocale, string title, string description) {
		IACProduct product = GetProduct(productIdentifier);
		if (product == null) {
			product = new IACProduct(productIdentifier);
			_products[productIdentifier] = product;
		}
		// Only the store fields are overwritten, so an existing product keeps its coin and sale
		// values.
		product.sku = sku;
		product.price = price;
		product.priceLocale = priceLocale;
		product.title = title;
		product.description = description;
		return product;
	}

	public void Clear() {
		_products.Clear();
	}
}
