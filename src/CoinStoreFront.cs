/*
 * Builds the coin store from five entries and reports purchases. Awake shows the current balance
 * and fills the StoreItem array from server tunables through RefreshStoreItem. ShowDialog then
 * instantiates one CoinStoreFrontRow per entry and routes each row's success to OnPurchaseSuccess,
 * which runs the wrapper stored in coinPurchaseGrantItemCallback and closes the store. _destroyed
 * makes sure the store object is destroyed only once, whichever path closes it.
 */
using UnityEngine;
using System.Collections.Generic;

public class CoinStoreFront : MonoBehaviour {
	
	public const int STORE_ENTRY_NUMBER = 5;
	public GameObject currencyRowPrefab;
	public string[] productIdentifiers;
	public UILabel balanceText;
	public UISprite balanceIcon;

	public GameObject _rowContainer;
	StoreItem[] items;
	System.Action coinPurchaseGrantItemCallback;
	System.Action<string> coinPurchaseFailureCallback;
	System.Action<string> coinPurchaseCancelCallback;
	System.Action<string> coinPurchaseDeferredCallback;
	List<CoinStoreFrontRow> rows;
	int _startBalance;
	public UIButton closeButton;
	bool _destroyed;

	void Start()
	{
	}

	void Awake()
	{
		rows = new List<CoinStoreFrontRow> ();

		_startBalance = (int)SharedManagers.transactionDecider.coinManager.GetCurrentBalance();
		// The label shows this starting balance until a purchase updates it.
		balanceText.text = ScoreUIController.FormatScoreString(_startBalance);

		// initialize the store 
		items = new StoreItem[STORE_ENTRY_NUMBER];
		for(int i = 0; i < STORE_ENTRY_NUMBER; ++i)
		{
            items[i] = new StoreItem();
		}

		RefreshStoreItem();
	}

	/// <summary>
	/// Receives intermediate integer values from a tween so the balance label can count toward a
	/// new value.
	/// </summary>
	void OnBalanceTextTweenUpdate(int newValue)
	{
		balanceText.text = ScoreUIController.FormatScoreString(newValue);
	}

	public void OnCloseButtonClosed()
	{
		if(!_destroyed)
		{
			_destroyed = true;
			Destroy(gameObject);
		}
	}

	public void RefreshStoreItem()
	{
        List<object> storeItems = GameDataTunables.GetCoinStoreItems();

        bool useDefault = false;
		// Tunables are used only with exactly STORE_ENTRY_NUMBER entries. A null list or any other
		// count falls back to productIdentifiers, which must hold at least five ids.
		if (storeItems == null || storeItems.Count != STORE_ENTRY_NUMBER)
		{
			PDebug.LogWarning ("Using default store entries");
			for (int i = 0; i < STORE_ENTRY_NUMBER; ++i)
			{
                items[i].pid = productIdentifiers[i];
            }
        }
		else
		{
			for (int i = 0; i < STORE_ENTRY_NUMBER; ++i)
			{
                var itemData = storeItems[i] as Dictionary<string, object>;

                if (itemData != null)
				{
					if (itemData.ContainsKey("pid"))
					{
						string pid = itemData["pid"].ToString();
						items[i].pid = pid;
					}
					else
					{
						// A missing pid, or an entry that is not a dictionary, makes all five
						// entries fall back to default ids. Flags already parsed for earlier
						// entries are kept.
						useDefault = true;
						break;
					}
					if (itemData.ContainsKey("highlightBackground"))
					{
						string highlightBack = itemData["highlightBackground"].ToString();
						// bool.TryParse writes false when the text does not parse, so a bad value
						// turns the flag off rather than leaving it unchanged.
						bool.TryParse(highlightBack, out items[i].highlighted);
					}
					if (itemData.ContainsKey("showBadge"))
					{
						string showBadge = itemData["showBadge"].ToString();
						bool.TryParse(showBadge, out items[i].showBadge);
					}
					if (itemData.ContainsKey("buttonAnim"))
					{
						string badgeAnim = itemData["buttonAnim"].ToString();
						bool.TryParse (badgeAnim, out items[i].btnAnim);
					}
					if (itemData.ContainsKey("icon"))
					{
						string icon = itemData["icon"].ToString();
						// An unparsable icon value likewise becomes index 0.
						int.TryParse(icon, out items[i].iconIndex);
					}
				}
				else
				{
					useDefault = true;
					break;
				}
			}
        }
		
		if (useDefault)
		{
			PDebug.LogWarning ("Invalid store items entry, using default");
			for (int i = 0; i < STORE_ENTRY_NUMBER; ++i)
			{
                items[i].pid = productIdentifiers[i];
            }
        }
	}
	
	public void EnableStore(bool e)
	{
		// Rows exist only after ShowDialog, so before that only the close button is affected.
		for (int i = 0; i < rows.Count; i++)
		{
			rows [i].buyButton.isEnabled = e;
		}
		closeButton.isEnabled = e;
	}

	public void ShowDialog(System.Action grantItemCallback, System.Action<string> failureCallback, System.Action<string> cancelCallback, System.Action<string> deferredCallback, bool reverseSale = true)
	{
		// Rows are built only when reverseSale is true.
		if(reverseSale)
		{
			for (int i = 0; i < STORE_ENTRY_NUMBER; i++) {
				GameObject obj = Instantiate (currencyRowPrefab) as GameObject;
				CoinStoreFrontRow row = obj.GetComponent<CoinStoreFrontRow> ();
				// Destroy takes effect at the end of the frame, so the balance label is still
				// updated and grantItemCallback still runs after it.
				System.Action coinPurchaseSuccessWrapper = ()=>{
					if (!_destroyed)
					{
						_destroyed = true;
						Destroy(gameObject);
					}
					
					// Update the balance UI right before the purchase success dialog is shown,
					// otherwise the balance will remain the same until the store is reopened.
					balanceText.text = ScoreUIController.FormatScoreString((int)SharedManagers.transactionDecider.coinManager.GetCurrentBalance());
					grantItemCallback();
				};
				
				// Each pass stores a new wrapper. They all behave the same, and the last one is
				// what OnPurchaseSuccess calls.
				coinPurchaseGrantItemCallback = coinPurchaseSuccessWrapper;
				row.SetupRowWithReverseSale (items[i].pid, OnPurchaseSuccess, failureCallback, cancelCallback, deferredCallback, null, this.gameObject.GetComponent<CoinStoreFront>());
				row.SetupPromotionalItems(items[i].highlighted, items[i].showBadge, items[i].btnAnim, reverseSale, items[i].iconIndex);
				rows.Add (row);
				obj.transform.parent = _rowContainer.transform;
				// The row's local scale is copied from the container's local scale after
				// parenting.
				obj.transform.localScale = _rowContainer.transform.localScale;
			}
		}
	}
	
	private class StoreItem{
		public string pid;
		public bool highlighted;
		public bool showBadge;
		public bool btnAnim;
		public int iconIndex;
		public StoreItem()
		{
			pid = null;
			highlighted = false;
			showBadge = false;
			btnAnim = false;
			iconIndex = 0;
		}
	}
	
	void OnPurchaseSuccess()
	{
		if (coinPurchaseGrantItemCallback != null)
			coinPurchaseGrantItemCallback ();
		
		// Once the wrapper has set _destroyed, this call does nothing. It closes the store only
		// when no wrapper was stored.
		OnCloseButtonClosed ();
	}
}
