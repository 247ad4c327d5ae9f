/*
 * Pooled particle effect that emits while enabled, hands itself back to the pool after the
 * system's duration, and clears leftover particles when disabled.
 */
using UnityEngine;

public class PoolObjectParticleEffect : PoolObject
{
    private ParticleSystem _particleSystem;

    private void Awake()
    {
        // Awake runs before the first OnEnable, so this cached reference is ready there.
        _particleSystem = GetComponent<ParticleSystem>();
    }

    private void OnEnable()
    {
        _particleSystem.enableEmission = true;
        
        this.InvokeAsync(_particleSystem.duration, ReturnToPool);
    }

    private void ReturnToPool()
    {
        Managers.objectPoolManager.PutObject(poolType, gameObject);
    }

    private void OnDisable()
    {
        _particleSystem.enableEmission = false;
        // Clear removes particles still alive, so a reused effect starts empty.
        _particleSystem.Clear();
    }
}
