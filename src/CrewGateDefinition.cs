using UnityEngine;
using System;

[Serializable]
/* 
 * Sets diolog info for levelclear gates based on level namess.
 * Current, future and unlocked level names are used to detect Crew Gate Levels.
 */
public class CrewGateDefinition
{
	public string requiredLevelName;
	public string unlockedLevelName;

	public bool isCrewGateFree;
	
	public string masterNameID;      //Master's human readable name for Master-to-Master dialogs
	public GameObject masterPrefab;  //PREFAB of Master that will present on the crewgate level considered by the requiredLevelName property.
	
	public bool isRemixStage;  //New to Iceman/Master VS Master/ChallengeMode
}
