/*
 * Serialized settings for one master dialog; buttonText defaults to the "OK" localization ID.
 */
using UnityEngine;

[System.Serializable]
public class MasterDialogData
{
	public GameObject overrideWithPrefab;
	public GameObject masterSpritePrefab;
	public string speechBubbleText;
	public string buttonText = "OK";
}
