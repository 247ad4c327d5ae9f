/*
 * Creates one copy of a prefab when the scene starts. It does so only if the meta map's
 * initialized state and the player's coin preference match the inspector flags. The copy can be
 * parented, then placed in local or world space.
 */
using UnityEngine;

public class AddUIPrefab : MonoBehaviour {
	
	public GameObject prefabToAdd;
	public GameObject parentObject;
	public bool positionIsLocal;
	public Vector3 position;
	public bool coinUsersOnly;
	public bool nonCoinUsersOnly;
	public bool metaMapOnly;
	public bool nonMetaMapOnly;
	
	void Start ()
	{
		bool preferCoins = SharedManagers.transactionDecider.PreferCoins();
		bool metaMapInitialized = MetaMapManager.IsInitialized();
		if ((metaMapOnly && !metaMapInitialized) || (nonMetaMapOnly && metaMapInitialized))
		{
			return;
		}
		
		// With neither coin flag set, the prefab is created for every player.
		if ((coinUsersOnly && preferCoins) ||
			(nonCoinUsersOnly && !preferCoins) ||
			(!coinUsersOnly && !nonCoinUsersOnly))
		{
			CreateAndPositionPrefab();
		}
	}
	
	void CreateAndPositionPrefab()
	{
		GameObject preferredCard = Instantiate(prefabToAdd) as GameObject;
		if (parentObject != null)
		{
			preferredCard.transform.parent = parentObject.transform;
		}
		if(positionIsLocal)
		{
			preferredCard.transform.localPosition = position;
		}
		else
		{
			preferredCard.transform.position = position;
		}
	}
}
