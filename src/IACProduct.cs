using System;

// One product of the in-game store: bought with real money through its store SKU (a physical good)
// and/or with coins (a virtual good); a sale, while it runs, gives a sale SKU and a sale coin price.
public class IACProduct {
	public string productIdentifier;
	public string sku;
	public string saleSku;
	public float price;
	public string priceLocale;
	public string title;
	public string description;
	public float coinPrice;
	public float saleCoinPrice;
	public long saleEndTimestamp;

	public IACProduct(string productIdentifier) {
		this.productIdentifier = productIdentifier;
	}

	public bool IsPhysicalGood() {
		return !string.IsNullOrEmpty(sku);
	}

	public bool IsVirtualGood() {
		return coinPrice > 0;
	}

	public bool Purchasable() {
		return IsPhysicalGood() || IsVirtualGood();
	}

	public bool IsOnSale() {
		long now = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds;
		return saleEndTimestamp > now && (!string.IsNullOrEmpty(saleSku) || saleCoinPrice > 0);
	}

	// The price in coins, or in the store's currency.
	public float GetPrice(bool coins, bool onSale) {
		if (coins) {
			return onSale && saleCoinPrice > 0 ? saleCoinPrice : coinPrice;
		}
		return price;
	}

	// The store SKU to buy: the sale SKU while a sale with one runs, else the normal SKU. Coin purchases use no store SKU.
	public string GetSkuIdentifier(bool coins, bool onSale) {
		return GetSkuIdentifierUnsafe(coins, onSale && IsOnSale() && !string.IsNullOrEmpty(saleSku));
	}

	// As GetSkuIdentifier, without checking that the sale runs or has a SKU.
	public string GetSkuIdentifierUnsafe(bool coins, bool onSale) {
		if (coins) {
			return null;
		}
		return onSale ? saleSku : sku;
	}
}
