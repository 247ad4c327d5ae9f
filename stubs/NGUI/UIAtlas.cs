// Stand-in for NGUI's sprite atlas: a list of named sprite sizes that the host may fill.
using System.Collections.Generic;
using UnityEngine;

public class UISpriteData
{
	public string name;
	public int width;
	public int height;
}

public class UIAtlas : MonoBehaviour
{
	public List<UISpriteData> spriteList = new List<UISpriteData>();

	public UISpriteData GetSprite(string name)
	{
		return spriteList.Find(s => s.name == name);
	}
}
