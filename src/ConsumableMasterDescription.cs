/*
 * Shows a master power's name, highlighted description and preview, and turns one button into
 * either a buy or a use action depending on how many credits for that power sit in the persisted
 * "Credits" inventory. Show stores the power and both callbacks, fills the labels, lays out the
 * buttons and subscribes UpdateCreditCount to credit inventory changes. Hide removes that
 * subscription and deactivates the object, so each Show should be paired with a Hide, which Cancel
 * and a successful use both reach. While shown, every inventory change event re-reads the count
 * and rebuilds the buttons.
 */
using System.Collections.Generic;
using UnityEngine;

public class ConsumableMasterDescription : MonoBehaviour
{
	/// <summary>
	/// Localization IDs for the use-credit label, the coin buy label and the priced buy label.
	/// </summary>
	private const string MasterCreditUseID = "MasterCreditUseID";
	private const string CurrencyBuyButton = "CurrencyBuyButton";
	private const string BuyBtnWithPrice = "BuyBtnWithPrice";
	
	public Color32 textHighlightColor = Color.yellow;
	public UILabel masterNameLabel;
	public UILabel descriptionLabel;
	public UILabel creditCounterLabel;
	public UILabel singleTextButtonLabel;
	public UILabel coinButtonBuyLabel;
	public UILabel coinButtonPriceLabel;
	public UISprite previewSprite;
	public GameObject coinButton;
	public GameObject singleTextButton;
	
	private MasterPower _masterPower;
	private System.Action _useCallback;
	private System.Action _cancelCallback;

	public void Show(MasterPower masterPower, System.Action useCallback, System.Action cancelCallback)
	{
		_masterPower = masterPower;
		
		_useCallback = useCallback;
		_cancelCallback = cancelCallback;
		
		masterNameLabel.text = _masterPower.GetLocalizedName();

		// Builds an NGUI color tag from the RGB bytes, e.g. (255, 128, 0) gives "[FF8000]"; alpha
		// is dropped, and the "[-]" appended below closes the color so only the power name is
		// tinted.
		string colorHighlight = string.Format("[{0:X2}{1:X2}{2:X2}]", textHighlightColor.r, textHighlightColor.g, textHighlightColor.b);
		Dictionary<string, string> replacements = new Dictionary<string, string>();
		replacements["{MASTER_POWER}"] = colorHighlight + _masterPower.GetLocalizedPowerName() + "[-]";
		// The description key is the master name with "PowerDescriptionID" appended, and its
		// {MASTER_POWER} token receives the tinted power name.
		descriptionLabel.text = SharedManagers.localizationManager.GetLocalizedString(_masterPower.masterName + "PowerDescriptionID",	replacements);
			
		previewSprite.atlas = _masterPower.portraitAtlas;
		previewSprite.spriteName = _masterPower.powerPreviewSprite;
			
		UpdateButtons();
			
		Managers.masterPowersManager.OnCreditsInventoryChanged += UpdateCreditCount;
			
		gameObject.SetActive(true);
	}
	
	public void Hide()
	{
		Managers.masterPowersManager.OnCreditsInventoryChanged -= UpdateCreditCount;
		gameObject.SetActive(false);
	}
	
	public void Cancel()
	{
		if(_cancelCallback != null)
			_cancelCallback();
		Hide();
	}

	public void BuyOrUseCredit()
	{
		int itemCount = PersistedDataManager.instance.GetInventoryItemCount("Credits", _masterPower.creditsStoreItemID.ToString()); 
		// With no credit left the press starts a purchase and the dialog stays open; otherwise the
		// use callback runs before the dialog hides.
		if(itemCount < 1)
		{
			Managers.masterPowersManager.BuyCredit(_masterPower);
		}
		else
		{
			if(_useCallback != null)
				_useCallback();
			Hide();
		}
	}
	
	private void UpdateButtons()
	{
		LocalizationManager localizationManager = SharedManagers.localizationManager;
		
		int currentCount = PersistedDataManager.instance.GetInventoryItemCount("Credits", _masterPower.creditsStoreItemID.ToString());

		creditCounterLabel.text = currentCount.ToString();
		
		// Three layouts: zero credits with coins preferred shows the coin button with the bundle's
		// coin price; zero credits otherwise shows the text button with a formatted currency
		// price; one or more credits shows the text button as a use action.
		if(currentCount < 1)
		{	
			bool shouldShowCoins = SharedManagers.transactionDecider.PreferCoins();
			if (shouldShowCoins)
			{
				int price = SharedManagers.transactionManager.TryGetCatalogItemPriceInCoins(_masterPower.creditsBundleID);
				coinButtonBuyLabel.text = localizationManager.GetLocalizedString(CurrencyBuyButton);
				coinButtonPriceLabel.text = price.ToString();
				coinButton.SetActive(true);
				singleTextButton.SetActive(false);
			}
			else
			{
				MTXBundle masterBundle = SharedManagers.mtxBundleManager.GetMTXBundle(_masterPower.creditsBundleID);
				
				string price = SharedManagers.transactionManager.TryGetCatalogItemPriceWithCurrencyAndFormat(masterBundle);
				Dictionary<string, string> dictionary = new Dictionary<string, string>();
				dictionary["{PRICE}"] = price;
				singleTextButtonLabel.text = localizationManager.GetLocalizedString(BuyBtnWithPrice, dictionary);
				singleTextButton.SetActive(true);
				coinButton.SetActive(false);
			}
		}
		else
		{
			singleTextButtonLabel.text = localizationManager.GetLocalizedString(MasterCreditUseID);
			singleTextButton.SetActive(true);
			coinButton.SetActive(false);
		}
	}

	private void UpdateCreditCount()
	{
		int itemCount = PersistedDataManager.instance.GetInventoryItemCount("Credits", _masterPower.creditsStoreItemID.ToString()); 
		creditCounterLabel.text = itemCount.ToString();
		
		UpdateButtons();
	}
}
