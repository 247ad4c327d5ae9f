/*
 * Holds one wheel slice: its reward type, quantity and relative pick weight.
 */
using UnityEngine;

public class LootWheelWeight
{
	public AdsMissionControl.AdsRewardType reward;
	public int quantity;
	public float weight;
}
