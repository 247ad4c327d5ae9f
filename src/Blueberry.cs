/*
 * A tappable berry. A press on its tk2d UI item plays the squish animation, freezes its physics
 * and raises OnBlueberrySquished. Falling below a fixed height raises OnBlueberryMissed and
 * destroys it. BlueberryGameManager subscribes to both events.
 */
using UnityEngine;

public class Blueberry : MonoBehaviour 
{
	public GameObject squishEffectPrefab;

	private const string SQUISHED_ANIMATION = "squished";

	public delegate void GameObjectEvent( GameObject blueberry );
	public event GameObjectEvent OnBlueberrySquished;
	public event GameObjectEvent OnBlueberryMissed;

	private tk2dUIItem uiItem;
	[HideInInspector]
	public BlueberryGameManager manager;	//set by BlueberryGameManager
    
	private void OnEnable()
	{
		uiItem = GetComponent<tk2dUIItem>();
		uiItem.OnDown += ButtonDown;
	}

	private void Update()
	{
		if( transform.position.y < -12.0f )	//this is really bad, but will work unless the level moves
		{
			if( OnBlueberryMissed != null )
			{
				OnBlueberryMissed( gameObject );
			}

			Destroy( gameObject );
		}
	}

	private void ButtonDown()
	{
		// The handler is removed first, so a second press cannot squish the berry again or raise
		// the event twice.
		uiItem.OnDown -= ButtonDown;

		GetComponent<tk2dSpriteAnimator>().Play(SQUISHED_ANIMATION);
		gameObject.GetComponent<Rigidbody>().isKinematic = true;
		if( OnBlueberrySquished != null )
		{
			OnBlueberrySquished( gameObject );
		}
	}

	private void OnDisable()
	{
		uiItem.OnDown -= ButtonDown;
	}
}
