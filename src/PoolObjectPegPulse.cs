using UnityEngine;

/// <summary>
/// Pooled peg pulse that restarts its animation each time it is enabled.
/// </summary>
public class PoolObjectPegPulse : PoolObject
{
	#region Private Data

	tk2dSpriteAnimator _animator;

	#endregion Private Data

	#region Unity Methods

	private void Awake()
	{
		_animator = GetComponentInChildren<tk2dSpriteAnimator>();
	}

	void OnEnable()
	{
		_animator.PlayFromFrame(_animator.DefaultClip, 0);
	}
	#endregion Unity Methods
}
