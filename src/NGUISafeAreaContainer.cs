using UnityEngine;

//A container for a gameobject inside the safe area.
[RequireComponent(typeof(UIWidget))] // Require UIWidget for proper TweenPosition behavior
public class NGUISafeAreaContainer : MonoBehaviour
{
	void Start ()
	{
		
	}
}
