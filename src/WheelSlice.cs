/*
 * Pairs a slice's reward sprite with its quantity label.
 */
using System;
using UnityEngine;

[Serializable]
public class WheelSlice
{
	public UISprite rewardIcon;
	public UILabel quantityLabel;
}
