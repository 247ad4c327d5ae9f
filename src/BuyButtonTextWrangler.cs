/*
 * Sets a buy button's label from localization. It switches to a template that includes the price
 * when a bundle has been handed in and the player owns none of that bundle's primary boost. The
 * text is refreshed on Start and again on every SetBundleForSale call.
 */
using UnityEngine;
using System.Collections.Generic;

//adds price tag to the button text.
public class BuyButtonTextWrangler : MonoBehaviour
{
	public UILabel buttonText;
	/// <summary>
	/// Localization IDs; the price template must contain the {TEXT} and {PRICE} placeholders that
	/// UpdateText fills.
	/// </summary>
	public string defaultButtonID = "BuyBtnID";
	public string buttonIDWithPrice = "BuyBtnWithPrice";
	private const bool _priceIsVisible = true;	
	/// <summary>
	/// Null until SetBundleForSale is called; while it is null, only the default text is shown.
	/// </summary>
	MTXBundle _bundleForSale = null;
	
	private void Start()
	{
		UpdateText();
	}
	
	// if you use this SHOULD call this AFTER start runs, bundles are not ready for buying before then.
	public void SetBundleForSale(MTXBundle bundle)
	{
		_bundleForSale = bundle;
		UpdateText();
	}
	

		
	/// <summary>
	/// With a default text of "Buy" and a price of "$0.99", both values fill the price template. If
	/// the player already holds the boost, or the price string is null or empty, the default ID is
	/// used with an empty format dictionary.
	/// </summary>
	private void UpdateText()
	{
		LocalizationManager localizationManager = SharedManagers.localizationManager;
		string localizedStringID = defaultButtonID;
		Dictionary<string, string> stringFormatThings = new Dictionary<string, string>();

		if (_bundleForSale != null && BoostManager.GetBoostInventoryCount(_bundleForSale.primaryOffer.GetItemAsBoost()) == 0)
		{
			string priceString = SharedManagers.transactionManager.TryGetCatalogItemPriceWithCurrencyAndFormat(_bundleForSale);
			if (!string.IsNullOrEmpty(priceString))
			{
				localizedStringID = buttonIDWithPrice;
				stringFormatThings.Add("{TEXT}", localizationManager.GetLocalizedString(defaultButtonID, null));
				stringFormatThings.Add("{PRICE}", priceString);
			}
		}
		
		buttonText.text = localizationManager.GetLocalizedString(localizedStringID, stringFormatThings);
	}
}
