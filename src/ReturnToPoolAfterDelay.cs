using System;
using UnityEngine;

/// <summary>
/// Object that returns to it's pool after a given period of time.
/// </summary>
public class ReturnToPoolAfterDelay : MonoBehaviour
{
	#region Public Serialized Fields

	public float delay;
	#endregion Public Serialized Fields

	#region Private Data

	ObjectPoolManager.PoolType _poolType = ObjectPoolManager.PoolType.Unknown;

	#endregion Private Data

	#region Unity Methods

	private void Awake()
	{
		_poolType = GetComponent<PoolObject>().poolType;
	}

	void OnEnable()
	{
		this.InvokeAsync(delay, ReturnToPool);
	}

	#endregion Unity Methods

	#region Private Methods

	private void ReturnToPool()
	{
		Managers.objectPoolManager.PutObject(_poolType, gameObject);
	}

	#endregion Private Methods
}
