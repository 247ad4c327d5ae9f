/*
 * Confirmation dialog for buying one boss-battle retry. Awake shows either the coin or the money
 * buy button and keeps it as the yes button, and Start fills the title, round text and priced
 * button label. Clicking yes hands the purchase to the transaction decider along with this
 * dialog's handlers. Completion grants and activates one retry boost, fires
 * purchaseConfirmedCallback, saves at once and destroys the dialog. Errors and cancels re-enable
 * the buttons and show a message, and after a cancel a coroutine restores the original texts once
 * resetAfterCancelWaitTime seconds have passed.
 */
using UnityEngine;

using System.Collections;

public class BossBattlePurchaseConfirmationDialog : MonoBehaviour
{
	//visible components to be updated
	public UILabel title;
	public UILabel description;
	public UILabel boostDescription;

	//buton with either the coin or the await string
	private UIButton yesButton;
	//button oush to display for purchase with money
	public GameObject moneyBuyButton;
	//button to display for coin purchases
	public GameObject coinBuyButton;
	//Coin cost in case the user prefers to buy with coins.
	//Has extra components.
	public UILabel coinAmount;
	//Always there because we accept only one purchase for this.
	public UIButton noButton;
	public UIButton closeButton;
	
	public BuyButtonTextWrangler buyButtonTextManager;

	void Start()
	{
		LocalizationManager localManager = SharedManagers.localizationManager;
		string buyOptionBaseTitle = localManager.GetLocalizedString("BossBattlePurchaseTitleID");
		title.text = string.Format(buyOptionBaseTitle, Managers.bossBattleManager.bossMasterPower.GetLocalizedName());
		description.text = localManager.GetLocalizedString("BossBattlePurchaseBoostID");
		string retryLocalized = SharedManagers.localizationManager.GetLocalizedString("BossBattlePurchaseRoundTextID");
		// The round text gets the series index plus one and the series count, so index 0 of 3
		// reads as round 1 of 3.
		boostDescription.text= string.Format(retryLocalized, SharedManagers.levelManager.getCurrentLevelSeriesIndex() + 1,SharedManagers.levelManager.getCurrentLevelSeriesCount());
		
		// Hands the single retry bundle to the button text so it can show a price.
		buyButtonTextManager.SetBundleForSale(SharedManagers.mtxBundleManager.GetSingleItemMTXBundle(StoreItemID.BossRebattle));
	}

	public System.Action purchaseConfirmedCallback;
	public System.Action canceledCallback;

	/// <summary>
	/// Runs before Start and before any click, so yesButton is set by then. Both buttons are hidden
	/// first and exactly one is then shown.
	/// </summary>
	void Awake()
	{

		bool purchaseWithCoins = SharedManagers.transactionDecider.PreferCoins() && SharedManagers.catalogManager.showCoinPriceOnButtons;

		coinBuyButton.SetActive( false );
		moneyBuyButton.SetActive( false );
		if ( purchaseWithCoins )
		{

			yesButton = coinBuyButton.GetComponent<UIButton>();
			coinBuyButton.SetActive( true );
			IACProduct bossRebattleSingle = SharedManagers.catalogManager.GetProduct("BossRebattle_Single");
			if (bossRebattleSingle != null)
			{
				// The coin price is cast to int, dropping any fraction; if the product is missing,
				// the label keeps its prefab text.
				coinAmount.text = ((int) bossRebattleSingle.GetPrice(true, bossRebattleSingle.IsOnSale())).ToString();
			}
			
		}
		else
		{
			yesButton = moneyBuyButton.GetComponent<UIButton>();
			moneyBuyButton.SetActive( true );
			
		}
	}


	public void YesButtonClicked()
	{
		// On the money path the buttons are disabled and "Purchasing" is shown until a handler
		// re-enables them; when coins are preferred, the buttons stay active.
		if ( !(SharedManagers.transactionDecider.PreferCoins()) )
		{
			ShowResultText(SharedManagers.localizationManager.GetLocalizedString("PurchasingID"), string.Empty);
			yesButton.enabled = false;
			noButton.enabled = false;
			closeButton.enabled = false;
		}
		// Adapts ResetButtonInput to a string callback by discarding the argument; the lambda
		// passed before it adapts completion the same way.
		System.Action<string> resetSuccesfulInput = str => ResetButtonInput();
		SharedManagers.transactionDecider.PurchaseBundle("BossRebattle_Single", OnPaymentDidComplete, OnPaymentError, OnPaymentDidCancel, (string ignore) => OnPaymentDidComplete(), resetSuccesfulInput);

	}

	public void NoButtonClicked()
	{
		// Fires the cancel callback before the dialog is destroyed.
		if (canceledCallback != null)
			canceledCallback();
		
		DestroyObject(this.gameObject);
	}

	void OnPaymentError(string reason){
		PDebug.Log ("Payment error: " + reason);
		ResetButtonInput();
		ShowResultText(SharedManagers.localizationManager.GetLocalizedString("PaymentErrorID"), string.Empty);
	}

	void OnPaymentDidCancel(string reason){
		PDebug.Log ("Payment canceled: " + reason);
		title.text = SharedManagers.localizationManager.GetLocalizedString("PaymentCenceledID");
		description.text = string.Empty;
		StartCoroutine(ResetResult());
	}

	/// <summary>
	/// Re-enables the buttons at once, but restores the title and description only after the wait.
	/// The boost description is not touched.
	/// </summary>
	IEnumerator ResetResult() {
		ResetButtonInput();
		yield return new WaitForSeconds(resetAfterCancelWaitTime);
		string buyOptionBaseTitle = SharedManagers.localizationManager.GetLocalizedString("BossBattlePurchaseTitleID");
		string buyOptionTitle = string.Format(buyOptionBaseTitle,  Managers.bossBattleManager.bossMasterPower.GetLocalizedName());
		string secondTitle = SharedManagers.localizationManager.GetLocalizedString("BossBattlePurchaseBoostID");
		ShowResultText(buyOptionTitle,secondTitle);
	}

	/// <summary>
	/// Grants one retry and then activates it, notifies the caller, and only then saves and
	/// destroys the dialog.
	/// </summary>
	void OnPaymentDidComplete(){
		PDebug.Log ("Payment completed");
		PersistedDataManager.instance.RecordUserHasMonetized();
		SharedManagers.boostManager.GrantBoosts(Boost.BoostType.BossBattleRetry, 1);
		SharedManagers.boostManager.ActivateBoost(Boost.BoostType.BossBattleRetry);
		
		if (purchaseConfirmedCallback != null)
			purchaseConfirmedCallback();
		
		//I know this makes everything lag at loading time but there's too much potentially volatile process depending on this.
		PersistedDataManager.instance.SaveImmediate(true);
		DestroyObject(this.gameObject);
	}
	/// <summary>
	/// Seconds the cancel message stays before ResetResult restores the titles; the default is 5.
	/// </summary>
	public float resetAfterCancelWaitTime = 5f;
	//gives the yes button it's enabled property back
	private void ResetButtonInput()
	{
		yesButton.enabled = true;
		noButton.enabled = true;
		closeButton.enabled = true;
	}


	//used for error canceled and purchasing notices
	private void ShowResultText(string text1, string text2)
	{
		title.text = text1;
		description.text = text2;
	}
}
