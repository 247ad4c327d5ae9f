/*
 * Serialized inspector settings for a scripted boss loss; SwitchControl checks isScriptedLoss.
 */
using System.Collections.Generic;

[System.Serializable]
public class BossBattleScriptedLossParameters
{
	public bool isScriptedLoss;
	public float bossShotAngle;
	public float bossShotRefinementRange;
	public List<MasterDialogData> lossDialogList;
}
