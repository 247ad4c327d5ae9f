using UnityEngine;

/// <summary>
/// Allows an object to be identified by the type of pool that made it.
/// </summary>
public class PoolObject : MonoBehaviour
{
	#region Public Serialized Fields

	public ObjectPoolManager.PoolType poolType;
	#endregion Public Serialized Fields
}
