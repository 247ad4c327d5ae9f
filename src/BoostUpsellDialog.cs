/*
 * Sells a single boost either for coins or through a store purchase, as the transaction decider
 * prefers. Start picks the buy button and coin price to show. OnBuyReleased locks the buttons for
 * store purchases and calls Purchase, which passes the bundle to the transaction decider along
 * with success, failure, cancel and deferred callbacks. Success grants the bundle and closes
 * through OnCloseClicked; the other outcomes show a localized status and unlock the buttons.
 */
using System;
using UnityEngine;

public class BoostUpsellDialog : MonoBehaviour
{
	private const string ProductIdentifier = "LightningStrike_Single";

	public Action OnDialogClosed;

	private bool _waitingForResult;

	public GameObject coinBuyButton;
	public GameObject hardBuyButton;
	public UILabel coinPriceLabel;
	public UILabel title;
	public UIButton buyButton;
	public UIButton closeButton;

	/// <summary>
	/// These are localization keys, not display text; ShowResultText looks each one up and writes
	/// the result into the title label.
	/// </summary>
	private const string PurchasingText = "PurchaseInProgress";
	private const string PurchaseSucceededText = "PurchaseSucceeded";
	private const string PurchaseFailedText = "PurchaseFailed";
	private const string PurchaseCanceledText = "PurchaseCanceled";
	private const string PurchaseDeferredText = "PurchaseDeferred";

	private void Start()
	{
		bool preferCoins = SharedManagers.transactionDecider.PreferCoins();
		if (preferCoins)
		{
			coinBuyButton.SetActive(true);
			hardBuyButton.SetActive(false);

			IACProduct product = SharedManagers.catalogManager.GetProduct(ProductIdentifier);
			if (product != null)
			{
				// The price is cast to int, so a fractional price is truncated: 12.9 shows as 12.
				coinPriceLabel.text = ((int)product.GetPrice(true, product.IsOnSale())).ToString();
			}
		}
		else
		{
			coinBuyButton.SetActive(false);
			hardBuyButton.SetActive(true);
		}
	}

	private void Update()
	{

	}

	public void OnBuyReleased()
	{
		bool preferCoins = SharedManagers.transactionDecider.PreferCoins();
		// Only store purchases lock the close and buy buttons, and each Purchase outcome except
		// success unlocks them again.
		if(!preferCoins)
		{
			_waitingForResult = true;
			ShowResultText(PurchasingText);
			closeButton.enabled = false;
			buyButton.enabled = false;

		}
		Purchase();
	}

	/// <summary>
	/// Runs both from the close button and after a successful purchase, so buying also uses up the
	/// availability that EventManager.ApplyReward sets for a RockIt reward.
	/// </summary>
	public void OnCloseClicked()
	{
		// Remove the event boost as the user has no use for it anymore
		PersistedDataManager.instance.DecreaseEventBoostAvailability();

		if(OnDialogClosed != null)
			OnDialogClosed();
		Destroy(gameObject);
	}

	private void ShowResultText(string text)
	{
		title.text = SharedManagers.localizationManager.GetLocalizedString(text);
	}

	private void Purchase()
	{
		BoostManager bm = SharedManagers.boostManager;
		MTXBundle bundle = SharedManagers.mtxBundleManager.GetSingleItemMTXBundle( StoreItemID.LightningStrike );
		if(bundle == null)
		{
			ShowResultText(PurchaseFailedText);
			buyButton.enabled = true;
			closeButton.enabled = true;
			return;
		}

		SharedManagers.transactionDecider.PurchaseBundle( bundle.bundleID,
			() =>{
				// OnCloseClicked is passed as the completion callback, so the buttons are not
				// unlocked on this path.
				bm.GrantBundleContents(bundle, OnCloseClicked, true);
			},
			(string failureReason) =>{
				PDebug.Log("Boost purchase error: " + failureReason);
				ShowResultText(PurchaseFailedText);
				buyButton.enabled = true;
				closeButton.enabled = true;
				MetricsManager.SendPELBERIXCustomEvents("2641", "EVENT_BOOST_UPSELL", "IAP_PURCHASE", "IAP_FAIL", "LightningStrike");
			},
			(string cancelReason) =>{
				PDebug.Log("Boost purchase canceled: " + cancelReason);
				ShowResultText(PurchaseCanceledText);
				buyButton.enabled = true;
				closeButton.enabled = true;
				MetricsManager.SendPELBERIXCustomEvents("2641", "EVENT_BOOST_UPSELL", "IAP_PURCHASE", "IAP_CANCEL", "LightningStrike");
			},
			(string deferReason) =>{
				PDebug.Log("Boost purchase deferred: " + deferReason);
				ShowResultText(PurchaseDeferredText);
				buyButton.enabled = true;
				closeButton.enabled = true;
				MetricsManager.SendPELBERIXCustomEvents("2641", "EVENT_BOOST_UPSELL", "IAP_PURCHASE", "IAP_DEFERRED", "LightningStrike");
			});
	}
}
