/*
 * Sets labels to localized strings by ID, either one label by index or several in order, and
 * passes optional placeholder replacements to the lookup.
 */
using UnityEngine;
using System.Collections.Generic;

public class TutorialText : MonoBehaviour
{
	public UILabel[] labels;

	//
	// Tutorial Text
	//
	
	public void SetStringID(string newStringID, int index = 0, Dictionary<string, string> replacements = null)
	{
		labels[index].text = SharedManagers.localizationManager.GetLocalizedString(newStringID, replacements);
	}
	
	public void SetStringIDs(string[] newStringIDs, Dictionary<string, string> replacements = null)
	{
		// IDs or labels beyond the shorter array are ignored.
		int iterations = Mathf.Min(newStringIDs.Length, labels.Length);
		for (int i = 0; i < iterations; i++)
		{
			SetStringID(newStringIDs[i], i, replacements);
		}
	}
}
