using System;
using UnityEngine;

[Serializable]
public class RewardIcon
{
	public AdsMissionControl.AdsRewardType reward;
	public UIAtlas spriteAtlas;
	public string[] spriteNames; //for different quantities (i.e quantity of 2 is different icon than quantity of 1)
	public string singleItemLocalizationId;
	public string multipleItemLocalizationId;
	public bool showQuantity;
}
