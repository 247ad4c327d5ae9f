/*
 * Subscribes to this object's tk2dUIItem click and only logs each click.
 */
using UnityEngine;

public class OptionsButton : MonoBehaviour
{
	// Use this for initialization
	void Start ()
	{
		tk2dUIItem item = GetComponent<tk2dUIItem>();
		item.OnClick += OnClick;
	}
	
	private void OnClick()
	{
		PDebug.Log("Options button click");
	}
}
