using UnityEngine;
using System;

/// <summary>
/// Stage remix parameters. Defines some configurable components of dialog shown on spinCompleteDialog when a stage-remix is present.
/// </summary>
[Serializable]
public class StageRemixParameters {
	public bool isStageRemixLevel;
	public GameObject stageRemixSpinDialogPrefab;
	public GameObject altStageRemixSpinDialogPrefab;
}
