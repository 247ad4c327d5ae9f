/*
 * Confirmation dialog for buying a boost with either coins or real money. Awake picks which of the
 * two buy buttons is shown, SetBoost fills the title, body, icon and coin price, and the buy press
 * raises OnConfirm for the caller to run the purchase. The caller then reports back through
 * ResultSuccess, ResultError, ResultCancel or ResultDeferred, which show a status line and
 * re-enable closing. The one exception is a success while coins are preferred, which destroys the
 * dialog at once.
 */
using System;
using UnityEngine;

public class GUIBoostConfirmationDialog : MonoBehaviour
{
	private const string PurchasingText = "PurchaseInProgress";
	private const string PurchaseSucceededText = "PurchaseSucceeded";
	private const string PurchaseFailedText = "PurchaseFailed";
	private const string PurchaseCanceledText = "PurchaseCanceled";
	private const string PurchaseDeferredText = "PurchaseDeferred";

	public event Action OnConfirm;
	public event Action OnClose;

	public string titleLocalizationID;
	public string bodyLocalizationID;

	// Buttons and text.
	private GameObject buyButton;
	public UIButton closeButton;
	public UILabel resultText;
	public UILabel titleLabel;
	public UILabel bodyLabel;
	public UISprite boostIcon;
	public BuyButtonTextWrangler buyButtonTextManager;
	public GameObject moneyBuyButton;
	public GameObject coinBuyButton;
	public UILabel coinAmount;

	private bool _waitingForResult;
	
	#region Unity
	
	private void Start()
	{
		resultText.gameObject.SetActive(false);
	}
	
	private void Awake()
	{
		// Coins are used only when they are preferred and the catalog shows coin prices on
		// buttons; buyButton remembers the chosen one so ShowResultText can hide it.
		bool shouldUseCoins = SharedManagers.transactionDecider.PreferCoins() && SharedManagers.catalogManager.showCoinPriceOnButtons;
		coinBuyButton.SetActive(false);
		moneyBuyButton.SetActive(false);
		
		if (shouldUseCoins)
		{
			buyButton = coinBuyButton;
			coinBuyButton.SetActive(true);

		}
		else
		{
			buyButton = moneyBuyButton;
			moneyBuyButton.SetActive(true);

		}
	}
    #endregion

    #region Public
    public void SetBoost(Boost boost, string productIdentifier)
	{
		LocalizationManager localizationManager = SharedManagers.localizationManager;
		
		titleLabel.text = localizationManager.GetLocalizedString(boost.purchaseConfirmationTitle);
		bodyLabel.text = localizationManager.GetLocalizedString(boost.purchaseConfirmationDescription);
		boostIcon.spriteName = boost.iconSpriteName;
		boostIcon.atlas = boost.iconSpriteAtlas;
		UISpriteData spriteData = boostIcon.GetAtlasSprite();
		// Resizes the icon to the sprite's proportions while keeping its height, e.g. a 200x100
		// sprite gives aspect 2, so a width of 50 becomes 100.
		float aspect = (float)spriteData.width / (float)spriteData.height;
		boostIcon.aspectRatio = aspect;
		boostIcon.SetDimensions((int)((float)boostIcon.width * aspect), boostIcon.height);
		
		IACProduct iacProduct = SharedManagers.catalogManager.GetProduct(productIdentifier);
		bool shouldUseCoins = SharedManagers.transactionDecider.PreferCoins();
		if (iacProduct != null && shouldUseCoins)
		{
			// The coin price is truncated to an integer for display.
			coinAmount.text = ((int)iacProduct.GetPrice(true, iacProduct.IsOnSale())).ToString();
		}
	}

	public void OnBuyButtonRelease()
	{
		bool shouldUseCoins = SharedManagers.transactionDecider.PreferCoins();
		// Only the money path shows the in-progress text and disables the close button while
		// waiting; the coin path just raises OnConfirm.
		if (!shouldUseCoins)
		{
			_waitingForResult = true;
			
			ShowResultText(PurchasingText);
			closeButton.enabled = false;

		}
		
		if (OnConfirm != null)
		{
			OnConfirm();
		}

	}

	private void ShowResultText(string text)
	{
		buyButton.SetActive(false);
		resultText.gameObject.SetActive(true);
		resultText.text = SharedManagers.localizationManager.GetLocalizedString(text);
	}

	public void OnCloseButtonRelease()
	{
		if (OnClose != null)
		{
			OnClose();
		}
		Destroy(this.gameObject);
	}

	public void ResultSuccess()
	{
		if (SharedManagers.transactionDecider.PreferCoins())
		{
			Destroy(this.gameObject);
		}
		else
		{
			ShowResultText(PurchaseSucceededText);
			_waitingForResult = false;
			closeButton.enabled = true;
		}
	}

	public void ResultError(string failureReason)
	{
		ShowResultText(PurchaseFailedText);
		_waitingForResult = false;
		closeButton.enabled = true;
	}

	public void ResultCancel(string cancelReason)
	{
		ShowResultText(PurchaseCanceledText);
		_waitingForResult = false;
		closeButton.enabled = true;
	}

	public void ResultDeferred(string deferReason)
	{
		ShowResultText(PurchaseDeferredText);
		_waitingForResult = false;
		closeButton.enabled = true;
	}
    #endregion
}
