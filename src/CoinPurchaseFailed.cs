/*
 * Failed coin purchase dialog: retry runs the optional callback, then either button destroys the
 * dialog.
 */
using UnityEngine;

public class CoinPurchaseFailed : MonoBehaviour
{
	public UILabel label;
	public System.Action retryButtonCallback=null;

	public void OnCloseButtonClicked()
	{
		Destroy (gameObject);
	}

	public void OnRetryButtonClicked()
	{
		if (retryButtonCallback != null)
			retryButtonCallback ();

		Destroy (gameObject);
	}

}
