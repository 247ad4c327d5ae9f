/*
 * Shows the level at which the master heart expires by substituting it for {LEVEL_NUMBER} in a
 * localized string. The help button opens the master heart info dialog through the meta map UI
 * when that map exists, and through the board manager otherwise.
 */
using UnityEngine;
using System.Collections.Generic;

public class MasterHeartHUD : MonoBehaviour
{
	public string expireLevelTextID;
	public UILabel expireLevelText;
	
	private void Start()
	{
		var levelInfo = new Dictionary<string, string>();
		levelInfo.Add("{LEVEL_NUMBER}", LifeManager.instance.GetMasterHeartExpirationLevel(true).ToString());
		expireLevelText.text = SharedManagers.localizationManager.GetLocalizedString(expireLevelTextID, levelInfo);
	}
		
	public void OnHelpButtonClicked()
	{
		if (MetaMapManager.instance != null)
		{
			MetaMapManager.instance.uiController.ShowMasterHeartInfoDialog();
		}
		else
		{
			Managers.boardManager.ShowMasterHeartInfoDialog();
		}
	}
}
