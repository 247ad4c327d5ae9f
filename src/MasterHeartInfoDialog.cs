/*
 * Fills a dialog body with a localized string naming either the remaining level count or the
 * expiration level of the master heart, plus an optional master name. Meta map input is blocked
 * while the dialog is open. AdjustLevelString switches to crew-gate mode and records the name, so
 * later SetBodyTextID calls rebuild the text with the same settings.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class MasterHeartInfoDialog : MonoBehaviour
{
	public UILabel bodyText;
	public string bodyTextStringID;
	public bool useRelativeLevel;
	public Action onCloseCallback;

    private bool _atCrewGate;
    private string _masterNameID;
	
	private void Start()
    {
		// If AdjustLevelString already ran, the crew-gate text is kept instead of being
		// overwritten with the default.
		if (!_atCrewGate)
		{
			Initialize(false, string.Empty);
		}
		
		if (MetaMapManager.instance != null)
		{
			MetaMapManager.instance.uiController.BlockInput(true);
		}
	}
	
	private void Initialize(bool atCrewgate, string masterNameID)
	{
		LocalizationManager lm = SharedManagers.localizationManager;
		
		//master heart expiration level number
		int levelNum;
		var replacementStrings = new Dictionary<string, string>();
		
		string key;
		// Relative mode fills {COUNT} with the number of levels remaining; otherwise
		// {LEVEL_NUMBER} gets the absolute level.
		if (useRelativeLevel)
		{
			key = "{COUNT}";
			levelNum = LifeManager.instance.GetMasterHeartRemainingLevelCount(atCrewgate);
		}
		else
		{
			key = "{LEVEL_NUMBER}";
			levelNum = LifeManager.instance.GetMasterHeartExpirationLevel(atCrewgate);
		}
		
		replacementStrings.Add(key, levelNum.ToString());
		
		if (!string.IsNullOrEmpty(masterNameID))
		{
			replacementStrings.Add("{MASTER}", lm.GetLocalizedString(masterNameID));
		}
		
		bodyText.text = lm.GetLocalizedString(bodyTextStringID, replacementStrings);
	}
	
	public void AdjustLevelString(string masterNameID)
	{
		_atCrewGate = true;
        _masterNameID = masterNameID;
		Initialize(true, masterNameID);
    }
	
	public void SetBodyTextID(string textID)
	{
		bodyTextStringID = textID;
        Initialize(_atCrewGate, _masterNameID);
    }
	
	public void OnButtonClick()
	{
		if (MetaMapManager.instance != null)
		{
			MetaMapManager.instance.uiController.BlockInput(false);
		}
		
		if (onCloseCallback != null)
		{
			onCloseCallback();
		}
		
		// Input is unblocked and the callback runs before the dialog destroys itself.
		Destroy(this.gameObject);
	}
}
