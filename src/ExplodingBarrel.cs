/*
 * A breakable barrel on the physics board that cracks through a sequence of visual states when
 * balls hit it, then explodes, blasting nearby physics objects and pegs and extinguishing fire
 * pits in range. Each frame, Update copies the physics shape's position to the object. While its
 * averaged movement is above a threshold it holds the board's shot-complete lock. It explodes when
 * its shape lands in the bucket and is destroyed without exploding when it falls below the floor.
 * After exploding, its physics shape is removed and the object destroyed through a deferred call.
 * Serialize and Deserialize save and restore its flags, state visibility and state index in one
 * fixed order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using UnityEngine;
using System.Linq;

public class ExplodingBarrel : PegglePhysicsComponent
{
    // Serialized fields

    public bool isDynamicPhysicsObject = true;
    /// <summary>
    /// Cooldown in seconds, counted down in Update; ball collisions are ignored while it is
    /// positive, and each accepted ball hit resets it to 0.25.
    /// </summary>
    public float timeUntilCollisionAllowed = 0.25f;
    public float restitution = 0.2f;
    public float rolly = 1.0f;
    public float slidingDrag = 0.5f;
    public float movementThreshold = 0.01f;
    public int pointsForExplode = 5000;
    public float blastRadius = 1.75f;
    public float activationDelay = 0.1f;

    /// <summary>
    /// Smooths the distance moved per frame, which Update feeds in; its average decides whether the
    /// barrel still holds the shot-complete lock.
    /// </summary>
    private MovingAverage _motionMovingAverage = new MovingAverage(30, 0.0f);

    /// <summary>
    /// Visual states ordered from intact to exploded; the last entry is the exploded look, and
    /// RegisterHit counts hits against this length.
    /// </summary>
    public GameObject[] stateProgression;
    private int _numberOfStates;
    private int _currentState;

    public float minimumVelocityToCrack = 0f;

    public GameObject explosionFX;

    public SphereCollider sphereCollider;

    private bool _exploded;
    private bool _dropped;
    private bool _triggeredExplosionEffect;

    private GameObject _explosionAnimation;
    private const float _explosionAnimationZOffset = 0.01f;

    private bool _isBlockingNextShot;
    private bool _isBlockingShotComplete;
    private Vector3 _lastPos;

    public override PeggleSerializable.SerializableType serializableType    {
        get
        {
            return PeggleSerializable.SerializableType.ExplodingBarrel;
        }
    }

    public bool Exploded
    {
        get
        {
            return _exploded;
        }
    }

    protected override void Awake()
    {
        base.Awake();
        // The count is cached once; the hit, explode and serialization loops all rely on it
        // matching the array.
        _numberOfStates = stateProgression.Length;
    }

    protected override void CreatePhysicsObject(PhysWorld world)
    {
        if (_physShape == null)
        {
            var circleShape = world.CreateShape_Circle(isDynamicPhysicsObject);
            circleShape.SetUserData(this);

            // The physics radius is the collider's world half-width times the board scale; the
            // Unity collider is then disabled so only the custom shape takes part in collisions.
            circleShape.SetRadius(GetRadius() * Managers.boardManager.boardScale);
            circleShape.SetRestitution(restitution);
            circleShape.SetRolly(rolly);
            circleShape.SetMass(5f);
            circleShape.SetActive(isDynamicPhysicsObject);
            circleShape.SetSlidingDrag(slidingDrag);
            circleShape.mGroupID = 1;
            circleShape.mDoNotCollideWithGroupID = 2;

            sphereCollider.enabled = false;

            _physShape = circleShape;
            Vector3 pos = _transform.position;
            _physShape.SetPos(pos.x, pos.y);
        }
        else
        {
            // When a shape already exists, it is re-added to the given world and marked dirty
            // instead of being rebuilt.
            world.AddShape(_physShape);
            _physicsDirty = true;
        }

        // Seeds the last position so the first motion sample measures real movement rather than
        // distance from the origin.
        _lastPos = transform.position;
    }

    protected override void Update()
    {
        if (_physShape != null)
        {
            PushPhysicsStateToGameObject();
        }

        // After exploding or dropping, only the position sync above keeps running.
        if (_exploded || _dropped) { return; }


        timeUntilCollisionAllowed -= Time.deltaTime;

        if (_physShape != null && _motionMovingAverage.GetAverage() > movementThreshold)
        {
            Managers.boardManager.shotCompleteLock.Acquire(this); // Lock shot complete until all barrels have finished
        }
        else
        {
            // Releasing once the barrel has settled lets the shot complete; the lock is acquired
            // and released with this barrel as its key.
            Managers.boardManager.shotCompleteLock.Release(this);
        }

        bool overrideCondition = false;
        Bucket bucket = Managers.objectRegistry.bucket;
        if (overrideCondition || (_physShape != null && bucket && bucket.ContainsPhysShape(_physShape)))
        {
            // This is the magic line - we wanted to guide the ball into the bucket
            // without fighting the explosive forces and giving the illusion of an
            // explosion that never happens. It also helps make the explosion more jarring.
            bucket.PunchGlow();

            // A barrel whose shape is inside the bucket explodes at once, after the bucket glow is
            // triggered.
            Explode();
        }
        else if (_transform.position.y < Managers.boardManager.floorY)
        {
            // Below the board floor the barrel is simply destroyed, without any blast.
            BarrelDropped();
        }

        var distance = (transform.position - _lastPos).magnitude;

        _motionMovingAverage.AddSample(distance);

        _lastPos = transform.position;

    }

    public void BarrelDropped()
    {
        _dropped = true;
        Destroy(gameObject);
    }

    public void Crack()
    {
        // Callers must ensure a next state exists; RegisterHit only calls this while at least two
        // states remain after the current one.
        stateProgression[_currentState].SetActive(false);
        ++_currentState;
        stateProgression[_currentState].SetActive(true);
        Managers.soundManager.ExplodingBarrelCrack(gameObject);
    }

    public void Explode()
    {
        if (_exploded) { return; }
        _exploded = true;

        // Jumps straight to the final state, however many cracks came before, and shows only that
        // state.
        _currentState = _numberOfStates-1;
        for (int i=0; i<_numberOfStates; ++i) {
            stateProgression[i].SetActive(i == _currentState);
        }



        // The blast center is converted to physics coordinates; the same radius is used for the
        // physics objects here and for the pegs below.
        var objsToExplode = Managers.physLibManager.GetPhysicsComponentsInRadius(blastRadius, PegglePhysicsComponent.UnityToSexyVec(transform.position), null);
        Managers.effectManager.ExplodePhysicsObjects(objsToExplode, activationDelay);
        SharedManagers.challengeManager.RecordPinataExploded();

        int count = objsToExplode.Count;

        for (int i = 0; i < count; ++i)
        {
            PegglePhysicsComponent physicsComponent = objsToExplode[i];
            if (physicsComponent && physicsComponent.gameObject)
            {
                // A fire pit can be the found component itself or another component on the same
                // object.
                FirePit firePit = physicsComponent as FirePit;

                if( firePit == null )
                {
                    firePit = physicsComponent.gameObject.GetComponent<FirePit>();
                }

                if ( firePit != null )
                {
                    firePit.Extinguish();
                }
            }            
        }

        var objsToExplode2 = Managers.pegManager.FindPegsInRadius(transform.position, blastRadius);
        Managers.effectManager.ExplodePegs(objsToExplode2, activationDelay);

        StartExplosionAnimation();
        // Removal of the shape and destruction are deferred through InvokeAsync, which is passed
        // the 0.01 constant.
        this.InvokeAsync( _explosionAnimationZOffset, ()=>{
            RemovePhysicsObjectAndDestroy ();
        } );
    }

    public void StartExplosionAnimation ()
    {
        // The flag ensures the pooled effect and sound play only once; explosionFX is only checked
        // for null, and the pooled effect is what actually plays.
        if (explosionFX != null && _triggeredExplosionEffect == false) {
            Managers.effectManager.PlayPooledParticleEffect (ObjectPoolManager.PoolType.ExplodingBarrel, transform.position);
            _triggeredExplosionEffect = true;
            Managers.soundManager.ExplodingBarrelExplode (gameObject);
        }
    }

    protected float GetRadius()
    {
        // Only the x extent of the bounds is used, so a barrel with non-uniform scale takes its
        // radius from its width.
        return sphereCollider.bounds.extents.x;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
    }

    private void RemovePhysicsObjectAndDestroy()
    {
        if (_physShape != null)
        {
            PhysWorld world = Managers.physLibManager.GetWorld();
            if (world != null)
            {
                world.RemoveShape(_physShape);
            }

            _physShape = null;
        }

        // Taking it out of the manager's component list keeps later radius queries from returning
        // this barrel.
        if (Managers.physLibManager.physicsComponents.Contains(this))
        {
            Managers.physLibManager.physicsComponents.Remove(this);
        }

        Destroy(gameObject);
    }

    public override void OnCollision(PhysShape shape)
    {
        if (timeUntilCollisionAllowed > 0f || shape == null)
        {
            return; // Timeout in effect or we hit a static object - no need to be responsive
        }

        // Only balls count as hits; other shapes that touch the barrel have no effect.
        var ball = (shape.GetUserData() as Ball);
        if (ball == null)
        {
            return;
        }

        Managers.boardManager.PreventCoinFlip();
        // Restarting the cooldown keeps one contact that lasts several frames from counting as
        // several hits.
        timeUntilCollisionAllowed = 0.25f;

        RegisterHit();

        // Balls flagged this way still crack or explode the barrel through RegisterHit, and then
        // force the explosion.
        if (ball.killsMultiHitPhysicsObjects)
        {
            Explode();
        }
    }

    public void RegisterHit()
    {
        // With 4 states, numbered 0 to 3: hits at state 0 or 1 crack it to 1 or 2, a hit at state
        // 2 explodes it, and at state 3 a hit does nothing.
        if (_currentState < _numberOfStates-2)
        {
            Crack();
        } else if (_currentState < _numberOfStates-1) {
            Explode ();
        } else {
            return;
        }
    }


    // Serialization

    public override void Serialize(BinaryWriter writer)
    {
        base.Serialize(writer);

        // The write order must match Deserialize exactly, and one boolean is written per state, so
        // a barrel must have the same number of states when saved and when loaded.
        writer.Write(_exploded);
        writer.Write(_dropped);
        for (int i=0; i<_numberOfStates; ++i) {
            writer.Write(stateProgression[i].activeSelf);
        }
        writer.Write(isDynamicPhysicsObject);
        writer.Write(_currentState);
    }

    protected override void Deserialize(BinaryReader reader)
    {
        base.Deserialize(reader);

        _exploded = reader.ReadBoolean();
        _dropped = reader.ReadBoolean();
        for (int i=0; i<_numberOfStates; ++i) {
            stateProgression[i].SetActive(reader.ReadBoolean());
        }
        isDynamicPhysicsObject = reader.ReadBoolean();
        // The flags and state index are restored without changing the physics shape.
        _currentState = reader.ReadInt32();
    }
}
