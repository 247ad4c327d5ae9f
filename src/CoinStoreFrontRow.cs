/*
 * Drives one purchasable coin-pack row in the coin store. SetupRowWithReverseSale reads the
 * catalog product and its bundle to fill the quantity labels, the price text and the product id
 * the row will buy. SetupPromotionalItems then sets background, badge, animation and icon, using
 * the quantities that first call stored. Pressing buy disables the parent store and hands the
 * stored id to the transaction decider, whose outcome arrives in one of four private callbacks.
 * Each callback re-enables the store: success deposits coins and shows a success popup, and other
 * outcomes show a localized failure popup whose retry button calls the buy handler again.
 */
using UnityEngine;
using System;

public class CoinStoreFrontRow : MonoBehaviour 
{
	/// <summary>
	/// Localization key for the second line of the sale badge.
	/// </summary>
	public const string SaleItemBadgeTextKey = "SaleItemBadgeText";
	
	public GameObject priceObject; //used if not on sale
	public GameObject oldPriceObject; //used if on sale
	public GameObject newPriceObject; //used if on sale
	public GameObject onSaleBadge;
	public UILabel saleBadgeLine1;
	public UILabel saleBadgeLine2;
	public UIButton buyButton; //the button object so we can disable it while the store is disabled
	public UILabel buyButtonText;
	public TweenScale tweenScale; //this is used to add dramatic buying effect
	public GameObject normalBackground;
	public GameObject highlightedBackground;
	
	public GameObject coinPurchaseSuccessPrefab;
	public GameObject coinPurchaseFailedPrefab;
	
	public GameObject[] icons;
	
	/// <summary>
	/// Product identifier the buy button purchases; null means setup found no product or bundle,
	/// and the buy handler then shows the not-available dialog instead.
	/// </summary>
	private string pid = null;
	/// <summary>
	/// Handed to the success popup after the coins are deposited.
	/// </summary>
	private Action grantItemCallback;
	private Action<string> failureCallback;
	private Action<string> cancelCallback;
	private Action<string> deferredCallback;
	private Action<string> insufficientBalanceCallback;
	private float price = 0.0f;
	private float oldPrice = 0.0f;
	/// <summary>
	/// In a sale, oldQuantity comes from the product's own bundle and quantity from the default
	/// SKU's bundle; outside a sale only quantity is set.
	/// </summary>
	private int quantity;
	private int oldQuantity;
	/// <summary>
	/// Set during setup and required by the badge branch of SetupPromotionalItems, so setup must
	/// run before it.
	/// </summary>
	private bool saleItem = false;
	
	/// <summary>
	/// Icon chosen by SetupPromotionalItems; its sprite is passed to the success popup.
	/// </summary>
	private int _iconIndex;
	
	CoinStoreFront parent = null;
	
	// Use this for initialization
	void Start () 
	{
		
	}
	
	void Awake()
	{
		// Hide every icon, then show the first; SetupPromotionalItems may later swap it for
		// another index. Needs at least one entry in icons.
		for(int i = 0; i < icons.Length; ++i)
		{
			icons[i].SetActive(false);
		}
		
		icons[0].SetActive(true);
	}
	
	// Update is called once per frame
	void Update () 
	{
		
	}
	
	public void SetupRowWithReverseSale(string productIdentifier, 
		Action grantItemCallback, Action<string> failureCallback, Action<string> cancelCallback, Action<string> deferredCallback, Action<string> insufficientBalanceCallback,
		CoinStoreFront parent)
	{
		this.parent = parent;
		// Start from a neutral, unpurchasable state so a failed product or bundle lookup leaves no
		// price shown and the buy button disabled.
		onSaleBadge.SetActive(false);
		normalBackground.SetActive(true);
		highlightedBackground.SetActive(false);
		priceObject.SetActive(false);
		oldPriceObject.SetActive(false);
		newPriceObject.SetActive(false);
		buyButton.isEnabled = false;
		
		this.grantItemCallback = grantItemCallback;
		this.failureCallback = failureCallback;
		this.deferredCallback = deferredCallback;
		
		IACCatalogManager catalogMgr = SharedManagers.catalogManager;
		IACProduct product = catalogMgr.GetProduct(productIdentifier);
		MTXBundle mtxBundle = SharedManagers.mtxBundleManager.GetMTXBundle(productIdentifier);
		
		PDebug.Log("product: " + productIdentifier + (product == null ? " is null" : " is not null"));
		PDebug.Log("bundle: " + productIdentifier + (mtxBundle == null ? " is null" : " is not null"));
		
		// Both the catalog product and its bundle must exist; otherwise pid is cleared and the row
		// stays disabled.
		if (product != null && mtxBundle != null)
		{	
			bool onSale = product.IsOnSale();
			saleItem = onSale;
			
			PDebug.Log("!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!");
			PDebug.Log(onSale ? "onSale" : "notOnSale");
			
			if (onSale)
			{
				// Cannot simply flip the order of the SKU's in setup, as each individual entry is a package that contains multiple SKU's.
				string skuIdentifier = product.GetSkuIdentifierUnsafe(false, true); // Pull the default SKU
				// The bundle found by SKU supplies the promotional quantity shown as the new
				// value.
				MTXBundle salePackageBundle = SharedManagers.mtxBundleManager.GetMTXBundleForSKU(skuIdentifier);
				
				UILabel origLabel = oldPriceObject.GetComponent<UILabel>();
				UILabel promoLabel = newPriceObject.GetComponent<UILabel>();
				
				// Example: base bundle of 100 coins and sale bundle of 150 coins give an old label
				// of 100 and a new label of 150.
				oldQuantity = mtxBundle.primaryOffer.quantity;
				quantity = salePackageBundle.primaryOffer.quantity;
				
				origLabel.text = string.Empty + oldQuantity;
				promoLabel.text = string.Empty + quantity;
				
				oldPriceObject.SetActive(true);
				newPriceObject.SetActive(true);
				
				pid = catalogMgr.GetProductIdentifier(skuIdentifier); // Determine the PID, which was reversed.
				// The button shows the localized price of the product that will actually be
				// bought.
				buyButtonText.text = catalogMgr.GetProduct(pid).priceLocale;
				PDebug.Log("PID " + pid + " old price: " + oldQuantity + " new price: " + quantity + " price locale: " + buyButtonText.text);
			}
			else
			{
				UILabel label = priceObject.GetComponent<UILabel>();
				
				quantity = mtxBundle.primaryOffer.quantity;
				label.text = string.Empty + quantity;
				
				priceObject.SetActive(true);
				// Outside a sale the row buys its own product.
				pid = productIdentifier;
				
				buyButtonText.text = catalogMgr.GetProduct(pid).priceLocale;
				PDebug.Log("PID " + pid + " old price: " + oldQuantity + " new price: " + quantity + " price locale: " + buyButtonText.text);
			}
			
			buyButton.isEnabled = true;
		}
		else
		{
			pid = null;
		}
	}
	
	/// <summary>
	/// Per-row presentation, applied after setup; highlighting only ever switches to the
	/// highlighted background, never back. With the defaults the quantity-based discount is used
	/// and icon 0 is kept.
	/// </summary>
	public void SetupPromotionalItems(bool highlighted, bool showBadge = false, bool buttonAnim = false, bool reverseSale = true, int iconIndex = 0)
	{
		//Setup custom bg if applicable
		if (highlighted)
		{
			normalBackground.SetActive(false);
			highlightedBackground.SetActive(true);
		}
		
		//Show a badge for the larger discounts
		if (showBadge && saleItem)
		{			
			int discount = 0;
			
			if (reverseSale)
			{
				// Discount from quantities: old 100 and new 150 give (1 - 100/150) * 100 = 33.3,
				// truncated to 33.
				discount = (int)((1.0f - (float)oldQuantity / (float)quantity) * 100.0f);
			}
			else
			{
				// Discount from prices: price 3 and oldPrice 4 give (1 - 0.75) * 100 = 25.
				discount = (int)((1.0f - (price / oldPrice)) * 100.0f);
			}
			
			saleBadgeLine1.text = discount + "%";
			saleBadgeLine2.text = SharedManagers.localizationManager.GetLocalizedString(SaleItemBadgeTextKey);
			
			onSaleBadge.SetActive(true);
		}
		
		//Custom button animation
		if (buttonAnim)
		{
			tweenScale.enabled = true;
		}
		
		//Set the image index
		if (iconIndex >= 0 && iconIndex < icons.Length)
		{
			icons[0].SetActive(false);
			icons[iconIndex].SetActive(true);
			
			_iconIndex = iconIndex;
		}
	}
	
	/// <summary>
	/// Spawns the failure popup with the localized text for the given id. Its retry button re-runs
	/// OnBuyButtonClicked, so a retry goes through the same null check and purchase call.
	/// </summary>
	private void ShowFailedDialog(string id)
	{
		GameObject coinFailedThing = Instantiate(coinPurchaseFailedPrefab) as GameObject;
		CoinPurchaseFailed coinPurchaseFailed = coinFailedThing.GetComponent<CoinPurchaseFailed>();
		
		coinPurchaseFailed.label.text = SharedManagers.localizationManager.GetLocalizedString(id);
		coinPurchaseFailed.retryButtonCallback = OnBuyButtonClicked;
	}
		
	public void OnBuyButtonClicked()
	{
		if (pid != null)
		{		
			// Store input stays off for the whole purchase; each callback below turns it back on
			// first.
			parent.EnableStore(false);
			
			SharedManagers.transactionDecider.PurchaseBundle(pid, purchaseGrantItemCallback, purchaseFailureCallback, purchaseCancelCallback, purchaseDeferredCallback);
		}
		// The product may be unavailable, e.g. without an internet connection after reinstalling the game.
		// Show a localized message asking the player to try again later.
		else
		{
			ShowFailedDialog("MTX_PRODUCT_NOT_AVAILABLE_1");
		}
	}
	
	//success
	private void purchaseGrantItemCallback()
	{       
		parent.EnableStore(true);
		
		// The coin amount is read again from the bundle of the purchased pid, not from the
		// quantity field.
		MTXBundle mtxBundle = SharedManagers.mtxBundleManager.GetMTXBundle(pid);
		
		if (mtxBundle != null)
		{
			int amt = mtxBundle.primaryOffer.quantity;
			
			SharedManagers.transactionDecider.coinManager.Deposit(amt);
			
			// The monetization flag is saved immediately, before the success popup is created.
			PersistedDataManager.instance.RecordUserHasMonetized();
			PersistedDataManager.instance.SaveImmediate(true);
			
			UISprite sprite = icons[_iconIndex].GetComponent<UISprite>();
			
			GameObject coinSuccessThing = Instantiate(coinPurchaseSuccessPrefab) as GameObject;
			CoinPurchaseSuccess coinSuccess = coinSuccessThing.GetComponent<CoinPurchaseSuccess>();
	        coinSuccess.Setup(amt, sprite, grantItemCallback);
			
			#region events to metrics system for telemetry
			MetricsManager.SendPELBERIXCustomEvents("2641", "COIN_STORE", "IAP_PURCHASE", "IAP_SUCCESS", pid, amt.ToString(), string.Empty, false);
			#endregion
		}
		else
		{
			// Without a bundle no coins are deposited; the failure popup is shown and the event is
			// logged as a failed purchase.
			ShowFailedDialog("MTX_INSUFFICIENT_BALANCE_WITH_FAILURE");
			
			#region events to metrics system for telemetry
			MetricsManager.SendPELBERIXCustomEvents("2641", "COIN_STORE", "IAP_PURCHASE", "IAP_FAIL", pid, string.Empty, string.Empty, false);
			#endregion
		}
	}
	
	//failure
	private void purchaseFailureCallback(string str)
	{
        // Failure, deferral and cancellation follow one pattern: re-enable the store, show a
        // localized popup, then report the bundle quantity, or an empty string when no bundle
        // exists.
        parent.EnableStore(true);
		
		ShowFailedDialog("MTX_INSUFFICIENT_BALANCE_WITH_FAILURE");
		
		#region events to metrics system for telemetry
		MTXBundle amt = SharedManagers.mtxBundleManager.GetMTXBundle(pid);
		
		string value = string.Empty;
		
		if (amt != null)
		{
			value = amt.primaryOffer.quantity.ToString();
		}
			
		MetricsManager.SendPELBERIXCustomEvents("2641", "COIN_STORE", "IAP_PURCHASE", "IAP_FAIL", pid, value, string.Empty, false);
		#endregion
	}
	
	//deferred
	private void purchaseDeferredCallback(string str)
	{
		parent.EnableStore(true);
		
		ShowFailedDialog("MTX_INSUFFICIENT_BALANCE_WITH_DEFERRED");

		#region events to metrics system for telemetry
		MTXBundle amt = SharedManagers.mtxBundleManager.GetMTXBundle(pid);
		
		string value = string.Empty;
		
		if (amt != null)
		{
			value = amt.primaryOffer.quantity.ToString();
		}
        MetricsManager.SendPELBERIXCustomEvents("2641", "COIN_STORE", "IAP_PURCHASE", "IAP_DEFERRED", pid, value, string.Empty, false);
		#endregion
	}
	
	//cancelled
	private void purchaseCancelCallback(string str)
	{
		parent.EnableStore(true);
		
		ShowFailedDialog("MTX_INSUFFICIENT_BALANCE_WITH_CANCEL");

		#region events to metrics system for telemetry
		MTXBundle amt = SharedManagers.mtxBundleManager.GetMTXBundle(pid);
		
		string value = string.Empty;
		
		if (amt != null)
		{
			value = amt.primaryOffer.quantity.ToString();
		}

		// Cancellation is reported under its own event category, with an empty outcome field.
		MetricsManager.SendPELBERIXCustomEvents("2641", "COIN_STORE", "IAP_CANCEL", string.Empty, pid, value, string.Empty, false);
		#endregion
	}
}
