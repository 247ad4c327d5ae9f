/*
 * Runs a weighted eight-slice loot wheel that is shown after an ad. SetWheelId loads the slice
 * rewards and weights from game tunables for that wheel, falls back to eight equal default slices,
 * and draws each slice icon. The first press of the spin button picks a slice at random by weight,
 * hides the button and tweens the wheel so it stops mid-slice. On completion it grays the wheel,
 * shows the result and turns the button into "continue". The second press raises OnClose with the
 * reward and quantity, then destroys the dialog. SetWheelId must be called before the first spin.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AdsSpinnerDialog : MonoBehaviour
{
	public enum WheelId
	{
		PreGame,
		MoreLives,
		MoreBalls,
		MoreBomb,
		MoreEggNet,
		DailyChallengeFirst,
		DailyChallengeSecond
	}

	/// <summary>
	/// Both the tunable data and the sliceIcons array are expected to have exactly this many
	/// entries.
	/// </summary>
	public const int NUM_SLICES = 8;

	private const string SpinButtonLocalizationID = "Remix_dialog_btn_spin";
	private const string ContinueLocalizationID = "UIButtonContinue";
	private const string YouGotLocalizationID = "YOU_GOT_ID";

	public UIButton spinButton;
	public RewardIcon[] rewardIcons;
	public UISprite[] sliceIcons;
	public float revealScaleFactor = 1.5f;
	public float speed = 0.5f;
	/// <summary>
	/// Whole turns added before the final partial turn, so every spin rotates at least this far.
	/// </summary>
	public int minimumFullSpins = 2;
	public Color grayTint = Color.gray;
	public GameObject grayTintParent;
	public Transform wheelPivot;
	public GameObject resultUI;
	public UISprite resultIcon;
	public UILabel resultQuantityLabel;
	public UILabel resultLabel;
	public iTween.EaseType spinEaseType;

	/// <summary>
	/// The slice picked by the last spin. Close reports its reward and quantity.
	/// </summary>
	private LootWheelWeight _chosenLoot;
	private int _chosenSliceIndex;
	private float _totalSpinDistance;
	private bool _isSpinning;
	private bool _isResultRevealed;
	private LootWheelWeight[] _lootWeights;
	private float _sumOfWeights;
	private WheelId _wheelId;
	private UILabel _buttonLabel;

	/// <summary>
	/// Receives the chosen reward type and quantity just before the dialog destroys itself.
	/// </summary>
	public event Action <AdsMissionControl.AdsRewardType, int> OnClose;

	private void Start()
	{
		// The same label later switches to the continue text after the result is shown.
		_buttonLabel = spinButton.GetComponentInChildren<UILabel>();
		_buttonLabel.text = SharedManagers.localizationManager.GetLocalizedString(SpinButtonLocalizationID);
	}

	/// <summary>
	/// Stores the id and immediately rebuilds the weights, because the id is the key used to look
	/// up the tunable weight list.
	/// </summary>
	public void SetWheelId(WheelId wheelId)
	{
		_wheelId = wheelId;
		SetSliceWeights();
	}

	private void SetSliceWeights()
	{
		_lootWeights = new LootWheelWeight[NUM_SLICES];
		_sumOfWeights = 0f;
		// Stays false unless all eight tunable entries parse. Any failure path leads to the
		// default weights below.
		bool useTunableWeights = false;
		
		if (GameDataTunables.IsGameDataTunablesEnabled())
		{
			List<object> tunableWeights = GameDataTunables.GetLootWheelWeights(_wheelId.ToString());
		
			if (tunableWeights == null)
			{
				PDebug.LogWarning("No tunable weight data, will use defaults");
			}
			else if (tunableWeights.Count != NUM_SLICES)
			{
				PDebug.LogError("Loot weights don't match number of slices available (expected " + NUM_SLICES + ", actual " + tunableWeights.Count + "! Falling back to defaults");
			}
			else
			{
				Type enumType = typeof(AdsMissionControl.AdsRewardType);
				useTunableWeights = true;

				for (int i = 0; i < NUM_SLICES; i++)
				{
					// Each entry must be a dictionary with item_name, quantity and weight keys. A
					// missing key rejects the whole tunable set, not just that slice.
					Dictionary<string, object> weight = tunableWeights[i] as Dictionary<string, object>;

					if (weight != null && weight.ContainsKey("item_name") && weight.ContainsKey("quantity") && weight.ContainsKey("weight"))
					{
						LootWheelWeight lootWeight = new LootWheelWeight();
		                string value = weight["item_name"].ToString();
						// Enum.Parse, Int32.Parse and float.Parse throw on text they cannot parse,
						// and that exception propagates out of SetWheelId instead of falling back
						// to the defaults.
						lootWeight.reward = (AdsMissionControl.AdsRewardType)Enum.Parse(enumType, value);
		                value = weight["quantity"].ToString();
						lootWeight.quantity = Int32.Parse(value);
		                value = weight["weight"].ToString();
		                lootWeight.weight = float.Parse(value);
						_sumOfWeights += lootWeight.weight;
						_lootWeights[i] = lootWeight;
						SetSliceIcon(lootWeight, i);
					}
					else
					{
						PDebug.LogWarning("Loot weight " + i + " is missing keys, will use defaults");
						// Slices already filled before the bad entry are overwritten by the
						// default loop below.
						useTunableWeights = false;
						break;
					}
				}
			}
		}

		if (!useTunableWeights)
		{
			for (int i = 0; i < NUM_SLICES; i++)
			{
				LootWheelWeight lootWeight = new LootWheelWeight();
				lootWeight.reward = AdsMissionControl.AdsRewardType.ExtraGreenPegs;
				lootWeight.quantity = 1;
				lootWeight.weight = 1f;
				_lootWeights[i] = lootWeight;
				SetSliceIcon(lootWeight, i);
			}
			
			// Assigned outright instead of accumulated, which discards any partial sum left from
			// an aborted tunable parse. With the defaults the total is 8.
			_sumOfWeights = 1f * NUM_SLICES;
		}
	}

	private void SetSliceIcon(LootWheelWeight loot, int sliceIndex)
	{
		UISprite slice = sliceIcons[sliceIndex];
		// Atlas and sprite come from the first RewardIcon whose reward matches.
		RewardIcon iconParams = GetRewardIconForReward(loot.reward);
		slice.atlas = iconParams.spriteAtlas;
		slice.spriteName = GetSpriteNameForReward(iconParams, loot.quantity);

		UILabel quantityLabel = slice.gameObject.GetComponentInChildren<UILabel>();

		if (quantityLabel != null)
		{
			quantityLabel.enabled = iconParams.showQuantity;

			if (iconParams.showQuantity)
			{
				quantityLabel.text = "+" + loot.quantity;
			}
		}
		
		Transform iconTransform = slice.gameObject.transform;
		// Resetting the icon rotation keeps it upright regardless of the wheel pivot's rotation.
		iconTransform.rotation = Quaternion.identity;
	}

	private void Close()
	{
		if (OnClose != null)
		{
			OnClose(_chosenLoot.reward, _chosenLoot.quantity);
		}

		GameObject.Destroy(gameObject);
	}
	
	public void OnSpinButtonRelease()
	{
		// After the result is shown, the same button acts as continue and closes the dialog.
		if (_isResultRevealed)
		{
			Close();
			return;
		}

		// Ignores presses during the tween. The button is also hidden while spinning.
		if (_isSpinning)
		{
			return;
		}

		_chosenLoot = null;

		// Roulette selection: a slice is chosen when the running total first exceeds pick. For
		// example, with weights 1,3,1,1,1,1,1,1 (sum 10) and pick 2.5, the totals are 1 then 4, so
		// slice 1 is chosen, with a 30% chance.
		float pick = UnityEngine.Random.Range(0f, _sumOfWeights);
		float cumulative = 0f;
		int chosenIndex = -1;

		for (int i = 0; i < NUM_SLICES; i++)
		{
			cumulative += _lootWeights[i].weight;

			if (pick < cumulative)
			{
				_chosenLoot = _lootWeights[i];
				chosenIndex = i;
				break;
			}
		}

		_chosenSliceIndex = chosenIndex;
		// The distance is measured in turns and ends at the middle of the chosen slice. For
		// example, with 2 minimum spins and slice 3, it is 2 + 3.5/8 = 2.4375 turns.
		_totalSpinDistance = minimumFullSpins + (_chosenSliceIndex + 0.5f) / NUM_SLICES;
		_isSpinning = true;
		spinButton.gameObject.SetActive(false);
		DoSpinTween();
	}

	private void DoSpinTween()
	{
		Hashtable args = new Hashtable();
		args.Add("from", 0f);
		args.Add("to", _totalSpinDistance * 360f);
		// Dividing turns by speed makes longer spins take longer. For example, 2.4375 turns at 0.5
		// lasts 4.875 seconds, and the tween runs to 2.4375 × 360 = 877.5 degrees.
		args.Add("time", _totalSpinDistance / speed);
		args.Add("easetype", spinEaseType);
		args.Add("onupdate", "OnSpinTweenUpdate");
		args.Add("onupdatetarget", gameObject);
		args.Add("oncomplete", "OnSpinTweenComplete");
		args.Add("oncompletetarget", gameObject);
		iTween.ValueTo(gameObject, args);
	}

	private void OnSpinTweenUpdate(float distance)
	{
		// The tweened value is an absolute angle about z, so the wheel always starts each spin
		// from zero.
		wheelPivot.rotation = Quaternion.Euler(0f, 0f, distance);

		for (int i = 0; i < NUM_SLICES; i++)
		{
			Transform iconTransform = sliceIcons[i].gameObject.transform;
			// Counter-rotates every slice icon back to identity each frame so the icons do not
			// turn with the wheel.
			iconTransform.rotation = Quaternion.identity;
		}
	}

	private void OnSpinTweenComplete()
	{
		GrayOutWheel();
		resultUI.SetActive(true);
		RewardIcon iconParams = GetRewardIconForReward(_chosenLoot.reward);
		resultIcon.atlas = iconParams.spriteAtlas;
		resultIcon.spriteName = GetSpriteNameForReward(iconParams, _chosenLoot.quantity);
		resultQuantityLabel.enabled = iconParams.showQuantity;

		if (iconParams.showQuantity)
		{
			resultQuantityLabel.text = "+" + _chosenLoot.quantity;
		}

		LocalizationManager lm = SharedManagers.localizationManager;
		string fetchedResultString;
		Dictionary<string, string> args = new Dictionary<string, string>();
		string masterName = SharedManagers.adsMissionControl.TryGetMasterNameFromRewardType(_chosenLoot.reward);

		if (!string.IsNullOrEmpty(masterName))
		{
			args.Add("{MASTER}", masterName);
		}

		// A quantity above 1 uses the plural text id and fills {COUNT}. Otherwise the singular id
		// is used. {MASTER} is added only when a master name is found.
		if (_chosenLoot.quantity > 1)
		{
			args.Add("{COUNT}", _chosenLoot.quantity.ToString());
			fetchedResultString = lm.GetLocalizedString(iconParams.multipleItemLocalizationId, args);
		}
		else
		{
			fetchedResultString = lm.GetLocalizedString(iconParams.singleItemLocalizationId, args);
		}

		resultLabel.text = lm.GetLocalizedString(YouGotLocalizationID) + " " + fetchedResultString;
		_buttonLabel.text = lm.GetLocalizedString(ContinueLocalizationID);
		spinButton.gameObject.SetActive(true);
		// Setting this flag is what makes the next button press close the dialog instead of
		// spinning again.
		_isResultRevealed = true;
	}

	private void GrayOutWheel()
	{
		UIWidget[] colorableObjects = grayTintParent.GetComponentsInChildren<UIWidget>();

		for (int i = 0, ct = colorableObjects.Length; i < ct; i++)
		{
			colorableObjects[i].color = grayTint;
		}
	}

	private RewardIcon GetRewardIconForReward(AdsMissionControl.AdsRewardType reward)
	{
		for (int i = 0, ct = rewardIcons.Length; i < ct; i++)
		{
			if (rewardIcons[i].reward == reward)
			{
				return rewardIcons[i];
			}
		}

		// Returns null when no configured RewardIcon matches. With duplicate entries, the first
		// one wins.
		return null;
	}

	private string GetSpriteNameForReward(RewardIcon iconParams, int quantity)
	{
		int spriteNameIndex = quantity - 1;

		// Sprite names are indexed by quantity minus one. For example, quantity 2 uses
		// spriteNames[1] if it exists, and otherwise falls back to spriteNames[0].
		if (spriteNameIndex < iconParams.spriteNames.Length)
		{
			return iconParams.spriteNames[spriteNameIndex];
		}
		else
		{
			return iconParams.spriteNames[0];
		}
	}
}
