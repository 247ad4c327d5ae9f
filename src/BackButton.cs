/*
 * The device's back button for the object it sits on: while enabled, a back press runs onClick.
 */
using System.Collections.Generic;
using UnityEngine;

public class BackButton : MonoBehaviour
{
	public List<EventDelegate> onClick = new List<EventDelegate>();

	void Update()
	{
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			EventDelegate.Execute(onClick);
		}
	}
}
