/*
 * Shows the coin balance, counting the displayed figure toward the actual balance over 50 updates,
 * and a sale countdown whenever a configured product is on sale. Instances register in a shared
 * static list while enabled. Each frame, the sale timer is refreshed first, and then the counter
 * steps unless updates are disabled.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class MetaMapCoinUI : MonoBehaviour
{
	public GameObject saleTimer;
	
		public UILabel coinBalance;
		public UILabel timeLabel;

		private long _currentDisplayCoinBalance;
		private long _targetDisplayCoinBalance;

		private const int CoinBalanceCountFrames = 50;
		private int _coinFrameCounter;
		
		/// <summary>
		/// This holds every enabled instance; GetActiveCoinUIs returns this same list, not a copy.
		/// </summary>
		private static List<MetaMapCoinUI> _activeCoinUIs = new List<MetaMapCoinUI>();

		private bool _isCoinBalanceUpdateDisabled;

		private void OnEnable ()
		{
				_activeCoinUIs.Add (this);
		}

		private void OnDisable ()
		{
				_activeCoinUIs.Remove (this);
		}

		public static List<MetaMapCoinUI> GetActiveCoinUIs ()
		{
				return _activeCoinUIs;
		}

		private void Start ()
		{
				_currentDisplayCoinBalance = SharedManagers.transactionDecider.coinManager.GetCurrentBalance ();
				_targetDisplayCoinBalance = _currentDisplayCoinBalance;
				_coinFrameCounter = CoinBalanceCountFrames;
				
				saleTimer.SetActive(false);
				
				coinBalance.text = ScoreUIController.FormatScoreString ((int)_currentDisplayCoinBalance);
		}
		
		private void UpdateSaleTimer()
		{
			Dictionary<string, object> def = GameDataTunables.GetSaleTimerDef();
			
			bool preferCoins = SharedManagers.transactionDecider.PreferCoins(); 
			
			// Check if the feature is enabled
			if (def != null && preferCoins && def.ContainsKey("enabled"))
			{
				bool enabled;
				// If the value fails to parse, enabled stays false and the timer is hidden.
				bool.TryParse(def["enabled"].ToString(), out enabled);
				if (enabled && def.ContainsKey("pid"))
				{
					// Check if a sale is going on
					var pid = def["pid"].ToString();
					if (pid != null)
					{
						var product = SharedManagers.catalogManager.GetProduct(pid);
						if (product != null && product.IsOnSale())
						{
							var saleEndTimestamp = product.saleEndTimestamp;
							if (saleEndTimestamp > 0)
							{
								saleTimer.SetActive(true);

								// This is the current time as whole seconds since the Unix epoch,
								// the same scale used for the product's end timestamp.
								long now = (long)(DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1)).TotalSeconds);
								int totalSeconds = (int)(saleEndTimestamp - now);
								
								// For example, 3725 seconds remaining gives 1 hour, then 125 / 60
								// = 2 minutes, then 5 seconds, formatted as "01", "02" and "05".
								int hours = totalSeconds / 3600;
								totalSeconds -= hours * 3600;
								int minutes = totalSeconds / 60;
								int seconds = totalSeconds - minutes * 60;
								
								if (timeLabel != null)
								{
									timeLabel.text = string.Format(SharedManagers.localizationManager.GetLocalizedString("MTX_SALE_ENDS_TIMER_TEXT"), hours.ToString("D2"), minutes.ToString("D2"), seconds.ToString("D2"));
									// Returning here keeps the timer visible. A missing label
									// falls through, and the timer is hidden.
									return;
								}
							}
						}
					}
				}
			}
			
			saleTimer.SetActive(false);
		}

		private void UpdateCoinUI ()
		{
			UpdateSaleTimer();

				// While disabled, the counter freezes, but the sale timer above still updates.
				if (_isCoinBalanceUpdateDisabled) {
						return;
				}
			
				TransactionDecider transactionDecider = SharedManagers.transactionDecider;

				long actualBalance = transactionDecider.coinManager.GetCurrentBalance ();

				// If the target display coin balance has changed, we want to restart the animation for the counter.
				if (actualBalance != _targetDisplayCoinBalance) {
						// A changed balance restarts the 50-frame count from whatever figure is
						// currently displayed.
						_coinFrameCounter = 0;
						_targetDisplayCoinBalance = actualBalance;
				}

				if (_coinFrameCounter >= CoinBalanceCountFrames) {
						return;
				}

				// Count down in a linear fashion until we reach the target in about a second's time
				long incr = (_targetDisplayCoinBalance - _currentDisplayCoinBalance) / (MetaMapCoinUI.CoinBalanceCountFrames - _coinFrameCounter);

				_currentDisplayCoinBalance = _currentDisplayCoinBalance + incr;

				// Extra guards
				if (incr > 0) {
						if (_currentDisplayCoinBalance > actualBalance) {
								_currentDisplayCoinBalance = actualBalance;
						}
				} else if (incr < 0) {
						if (_currentDisplayCoinBalance < actualBalance) {
								_currentDisplayCoinBalance = actualBalance;
						}
				}
					
								
				coinBalance.text = ScoreUIController.FormatScoreString ((int)_currentDisplayCoinBalance);
				_coinFrameCounter++;

				// Guard the last time the animation is triggered.
				if (_coinFrameCounter >= CoinBalanceCountFrames) {
						_currentDisplayCoinBalance = actualBalance;
						_targetDisplayCoinBalance = actualBalance;
						coinBalance.text = ScoreUIController.FormatScoreString ((int)actualBalance);
				}
		}

		private void Update ()
		{
				UpdateCoinUI ();
		}

		public void OnAddCoinPressed ()
		{
				// All four callbacks passed to the purchase dialog do nothing.
				Action preShowDialogAction = () => {};
				Action<string> purchaseStartedAction = str => {};
				Action<string> purchaseSuccessfulAction = str => {};
				Action<string> onClosedCallback = str => {};

				SharedManagers.uiHelper.ShowPurchaseDialog (preShowDialogAction, purchaseStartedAction, purchaseSuccessfulAction, onClosedCallback, true);
		}

		public void SetCoinBalanceUpdateDisabled (bool isDisabled)
		{
				_isCoinBalanceUpdateDisabled = isDisabled;
		}
}
