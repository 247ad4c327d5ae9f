/*
 * Shows the coin purchase success dialog and animates coins flying toward the map's coin counter.
 * Setup fills the label and sprite. When any MetaMapCoinUI is active, it schedules
 * PlayCoinEffectHelper calls through PlayCoinEffect and pauses those UIs' balance updates until
 * RenableCoinBalanceUpdate runs. It then grants the coins through the callback. Setup stores the
 * target in _effectTargetPosition, and each delayed effect reads it later.
 */
using UnityEngine;

public class CoinPurchaseSuccess : MonoBehaviour
{
	public delegate void UpdateCoinBalanceCallback(float duration);
	public const string DescStringKey = "CurrencyTransactionSuccessBody";
	public UILabel coinLabel;
	public UISprite coinSprite;

	public GameObject coinEffectPrefab;
	private Vector3 _effectTargetPosition;
	public float coinEffectDuration = 0.5f;
	public float coinEffectStartDelay = 0.5f;
	public float coinEffectSpacing = 0.4f;
	public int coinEffectRenderQueue = 4000;
	public int numCoinsPerEffect = 10;
	public int maxEffects = 10;

	public void Setup(long coin, UISprite refCoinSprite, System.Action grantItemCallback)
	{
		var localizationManager = SharedManagers.localizationManager;

		string meat_str = localizationManager.GetLocalizedString(DescStringKey);
		// The localized text is a format string whose {0} receives the purchased coin amount.
		coinLabel.text = string.Format(meat_str, coin);

		if (coinSprite != null && refCoinSprite != null)
		{
			coinSprite.spriteName = refCoinSprite.spriteName;
			coinSprite.atlas = refCoinSprite.atlas;
		}
		
		var metaMapCoinUIs = MetaMapCoinUI.GetActiveCoinUIs();
		int numUIs = metaMapCoinUIs.Count;
		if (numUIs > 0)
		{
			// grabs one of the UIs to use as the target of the coin particle
			_effectTargetPosition = metaMapCoinUIs[0].transform.position;
			PlayCoinEffect((int)coin);
			
			// Temporarily disable coin balance update on the coin UI
			for (int i = 0; i < numUIs; ++i)
			{
				metaMapCoinUIs[i].SetCoinBalanceUpdateDisabled(true);
			}
			
			// Updates come back after coinEffectStartDelay, when the first coin effect is
			// scheduled, while later effects may still be queued.
			this.InvokeAsync(coinEffectStartDelay, RenableCoinBalanceUpdate);
		}

		// Immediatly grant the coin
		if (grantItemCallback != null)
			grantItemCallback();
	}
	
	private void PlayCoinEffect(int numCoins)
	{
		// There is one effect per numCoinsPerEffect coins, capped at maxEffects. With 55 coins and
		// the defaults, 55/10 = 5 effects; under 10 coins none play. numCoinsPerEffect must not be
		// zero, since it divides.
		int targetNumEffects = Mathf.Min(maxEffects, numCoins/numCoinsPerEffect);
		for (int i = 0; i < targetNumEffects; ++i)
		{
			// Effects are staggered: with the defaults, five effects start at 0.5, 0.9, 1.3, 1.7
			// and 2.1 seconds.
			this.InvokeAsync(coinEffectStartDelay+i*coinEffectSpacing, PlayCoinEffectHelper);
		}
	}
	
	private void PlayCoinEffectHelper()
	{
		// Position coin in center of current coin balance label, which is not centered on the sprite
		Transform parentTransform = gameObject.transform;
		Vector3[] spriteCorners = coinSprite.worldCorners;
		Vector2 spriteWorldPos = coinSprite.gameObject.transform.position;
		// NGUI world corners run bottom-left, top-left, top-right, bottom-right, so x is averaged
		// from corners 0 and 2 and y from corners 0 and 1.
		spriteWorldPos.x = (spriteCorners[0].x + spriteCorners[2].x) * 0.5f;
		spriteWorldPos.y = (spriteCorners[0].y + spriteCorners[1].y) * 0.5f;
		
		GameObject coinEffectGO = EffectManager.PlayMetaMapParticleEffect(coinEffectPrefab, spriteWorldPos, null, parentTransform, this, null, coinEffectDuration);
		
		// Set batch parameters
		Renderer[] renderers = coinEffectGO.GetComponentsInChildren<Renderer>();
		for (int i = 0, numRenderers = renderers.Length; i < numRenderers; ++i)
		{
			// Renderer.material gives each renderer its own material instance, so the queue change
			// does not touch the shared prefab material.
			renderers[i].material.renderQueue = coinEffectRenderQueue;
		}
		
		// Tween to target location
		iTween.MoveTo(coinEffectGO, _effectTargetPosition, coinEffectDuration);
	}
	
	private void RenableCoinBalanceUpdate()
	{
		var metaMapCoinUIs = MetaMapCoinUI.GetActiveCoinUIs();
		for (int i = 0, count = metaMapCoinUIs.Count; i < count; ++i)
		{
			metaMapCoinUIs[i].SetCoinBalanceUpdateDisabled(false);
		}
	}

	public void OnContinueButtonClicked()
	{
		Destroy(gameObject);
	}
}
