/*
 * Creates LevelMonitor's global objects on Awake, but only in play mode.
 */
using UnityEngine;

[ExecuteInEditMode]
public class MetaMapMonitor : MonoBehaviour 
{	
	void Awake()
	{
		if (Application.isPlaying)
		{
			LevelMonitor.CreateGlobalObjects();
		}
	}
}
