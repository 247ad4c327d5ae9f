/*
 * Deactivates every listed object at start when running on the configured platform; otherwise
 * nothing changes.
 */
using UnityEngine;
using System.Collections.Generic;

public class HideGameObjectsForPlatform:MonoBehaviour
{
	public List<GameObject> objectsToHide;
	public RuntimePlatform platform;

	void Start()
	{
		if (Application.platform == platform)
		{
			for (int i=0, count=objectsToHide.Count; i<count; i++)
			{
				objectsToHide [i].SetActive (false);
			}
		}
	}
}
