/*
 * Hands out and takes back pooled instances, one ObjectPool per PoolType value. Awake initializes
 * each pool in the pools array, and each Initialize reads Managers.objectRegistry.levelObjects, so
 * that registry must be set up first. GetObject and PutObject turn the enum value into an array
 * index.
 */
using UnityEngine;

/// <summary>
/// Manager that provides the ability to get objects out of fixed size pools of pre-allocated instances.
/// </summary>
public class ObjectPoolManager : MonoBehaviour
{
	/// <summary>
	/// Each value after Unknown doubles as an index into pools, so the inspector order of pools
	/// must follow this declaration, with BluePegPulse at index 0.
	/// </summary>
	public enum PoolType
	{
		Unknown = -1,
		BluePegPulse = 0,
		RedPegPulse,
		GreenPegPulseRemove,
		GreenPegPulseAdd,
		PurplePegPulse,
		ExtremeSlideEffect,
		PegBlueExplosion,
		ExplodingBarrel,
		ScorchMark,
		OrangeAttack,
		CannonSmoke,
		ObjectiveComplete,
		SonicScream,
		GameText_FreeBall,
		GameText_GreenPeg,
		GameText_PurplePeg,
		GameText_LastBall,
		GameText_TotalMiss,
		GameText_YourTurn,
		GameText_FnordTurn,
		GameText_CoinFlip,
		GameText_Score,
		SlimeHit,
		GlassArmorShatter,
		SludgeHit,
		PegFlame,
		PegDropEffect,
		FeverFireworksEffect,
		SpiderWeb,
		PeggleBlast,
		WrapSmokeSmall,
		WebHit,
		GameText_CoinFlipLost,
		GameText_Minecart,
		PegPollen,
		PegFlower,
		GameText_SecretPeg
	}

	#region Public Serialized Fields

	public ObjectPool[] pools;

	#endregion Public Serialized Fields

	#region Unity Methods

	private void Awake()
	{
		for (int i = 0, count = this.pools.Length; i < count; ++i)
		{
			this.pools[i].Initialize();
		}
	}

	#endregion Unity Methods

	#region Public Methods

	public GameObject GetObject(PoolType type, Vector3 position, Quaternion rotation)
	{
		return this.pools[(int)type].GetObject(position, rotation);
	}

	public void PutObject(PoolType type, GameObject poolObject)
	{
		this.pools[(int)type].PutObject(poolObject);
	}

	#endregion Public Methods
}
