/*
 * Runs a countdown bomb. Each finished shot that is not a coin-flip shot uses up one turn. When
 * the count reaches zero, the bomb either disappears (if suppressExplosion is set) or the board is
 * told it will explode. A ball hit or an area effect defuses it: the defuse is counted, and the
 * bomb shrinks and is destroyed a second later. Explode grows the bomb, then shrinks it, plays
 * particles and sound, and ends the level as lost once the effect has played.
 */
using System.IO;
using UnityEngine;

public class TimeBomb : PegglePhysicsComponent
{
    public SphereCollider hitArea;
    public int turnsUntilExplosion;

    public GameObject explosionEffect;
    public tk2dTextMesh timerText;
    public Vector3 timerTextScalePunchAmount;
    public float timerTextScalePunchTime;
    public float explodedScale;

    public float radius
    {
        get
        {
            return _hitAreaRadius;
        }
    }

    // Use this for initialization
    protected virtual void Start()
    {
        // -1 means the count is unset, so a count that Deserialize restored before Start is kept.
        if (_currentTurnsRemaining == -1)
        {
            _currentTurnsRemaining = turnsUntilExplosion;
        }
        
        // Suppressed bombs are not registered, so the manager's AddTurnsToBombs, ExplodeBombs and
        // A/B test changes all skip them.
        if(!suppressExplosion)
        {
            Managers.timeBombManager.RegisterTimeBomb(this);
        }

        if (_hitAreaRadius < 0)
        {
            // The radius is the hit collider's world-space half-width on x, and the physics circle
            // reuses it.
            _hitAreaRadius = hitArea.bounds.extents.x;
        }

        Managers.boardManager.OnShotFinished += HandleOnShotFinished;
        UpdateTimerText();

        SetupDefaultRotation();
        SetupSparkEffect();
    }
    
    public GameObject sparkEffect;
    
    public GameObject sparkLocator;
    
    private void SetupSparkEffect()
    {
        if (sparkEffect == null ||
            sparkLocator == null)
        {
            return;
        }

        // The prefab's own local depth and scale are read before reparenting, so the spark sits
        // centred on the locator at that depth and size.
        GameObject sparkGameObject = Instantiate(sparkEffect) as GameObject;
        Transform sparkTransform = sparkGameObject.transform;

        Vector3 effectPosition = sparkTransform.localPosition;
        Vector3 effectScale = sparkTransform.localScale;

        sparkTransform.parent = sparkLocator.transform;
        sparkTransform.localPosition = new Vector3(0.0f, 0.0f, effectPosition.z);
        sparkTransform.localScale = effectScale;

    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        Managers.timeBombManager.UnregisterTimeBomb(this);
        Managers.boardManager.OnShotFinished -= HandleOnShotFinished;
    }

    protected override void CreatePhysicsObject(PhysWorld world)
    {
        // A defused bomb never rejoins the physics world.
        if (_wasHit)
        {
            return;
        }
        // The circle is built only once; later calls add the cached shape back, and both paths
        // place it at the hit area's position.
        if (_physShape == null)
        {
            PhysShapeCircle circle = world.CreateShape_Circle(false);
            circle.SetUserData(this);
            circle.SetRadius(_hitAreaRadius);
            _physShape = circle;
        }
        else
        {
            world.AddShape(_physShape);
        }
        _physShape.SetPos(PegglePhysicsComponent.UnityToSexyVec(hitArea.transform.position));
        
    }

    protected override void Update()
    {
        base.Update();
        _transform.rotation = _defaultRotation;
    }

    private bool _coinFlipShot = false;

    void HandleOnShotFinished(Ball ball, bool ballInBucket, bool coinFlipShot)
    {
        // A shot that ends while a lightning strike boost is active does not tick the bomb.
        if(SharedManagers.boostManager.IsLightningStrikeActive())
        {
            return;
        }
        // Kept in a field because ProcessShotComplete may run later from the lock-release event,
        // and that call takes no arguments.
        _coinFlipShot = coinFlipShot;
        if (Managers.boardManager.shotCompleteLock.IsLocked())
        {
            // While the shot-complete lock is held, processing waits for its release;
            // ProcessShotComplete unsubscribes itself, so each subscription runs once.
            Managers.boardManager.shotCompleteLock.OnLockReleased += ProcessShotComplete;
        }
        else
        {
            ProcessShotComplete();
        }
    }

    private void ProcessShotComplete()
    {
        Managers.boardManager.shotCompleteLock.OnLockReleased -= ProcessShotComplete;
        // Defused bombs stop counting down, and so do all bombs once every objective is met.
        if (_wasHit || Managers.objectivesManager.AreAllObjectivesSatisfied())
        {
            return;
        }

        // A coin-flip shot costs no turn, but a count already at zero still takes the branch
        // below.
        if (!_coinFlipShot)
        {
            _currentTurnsRemaining--;
            UpdateTimerText();
        }

        // For example, at 1 turn a normal shot leaves 0, so the bomb disappears or the board is
        // told it will explode; the countdown sound plays with the new count in both cases.
        if (_currentTurnsRemaining <= 0)
        {
            if(suppressExplosion)
            {
                Disappear();
            }
            else
            {
                Managers.boardManager.TimeBombWillExplode();
            }
        }

        Managers.soundManager.TimeBombCountDown(_currentTurnsRemaining);
    }

    public override void OnAreaEffect()
    {
        // An area effect defuses the bomb just as a direct hit does, and OnCollision never looks
        // at the shape it is given.
        OnCollision(null);
    }

    public override void OnCollision(PhysShape shape)
    {
        Managers.timeBombManager.IncrementBombsDefused();
        Disappear();
    }

    public void Explode()
    {
        // Only a bomb whose countdown has run out reacts; any other bomb ignores the call.
        if (_currentTurnsRemaining <= 0)
        {
            iTween.ScaleTo(gameObject, 
                new Vector3(explodedScale, explodedScale, 1), 
                0.5f);
            
            this.InvokeAsync(0.5f, () =>
            {
                // players stop adding score points now
                Managers.boardManager.SetState(BoardManager.State.AboutToLose);

                // shrink the game object to allow the effect particles to spawn where the object once was
                iTween.ScaleTo(gameObject, new Vector3(0.1f, 0.1f, 1.0f), 0.2f);
                this.InvokeAsync(0.2f, () =>
                {
                    // This move runs 0.2 seconds later, so the explosion below is placed at the
                    // bomb's position before it moves.
                    gameObject.transform.position = new Vector3(-100f, 0, 0f);
                });

                // play the explosion effect
                GameObject explosionGo = Managers.effectManager.PlayParticleEffect(explosionEffect, _transform.position);

                // play explode sound
                Managers.soundManager.TimeBombExplode(gameObject);

                // wait for the particle effect to finish before ending the level
                var particleSystemComponent = explosionGo.GetComponent<ParticleSystem>();
                // The level ends once the effect's duration plus its start delay has passed, for
                // example 2 s + 0.5 s = 2.5 s.
                float playTime = particleSystemComponent.duration + particleSystemComponent.startDelay;
                this.InvokeAsync(playTime, () =>
                {
                    Managers.boardManager.FinishLevel(false, "time_bomb_exploded");
                });
            });
        }
    }

    protected void Disappear()
    {
        // Set first so that later shot processing and CreatePhysicsObject both skip this bomb.
        _wasHit = true;

        iTween.ScaleTo(gameObject, new Vector3(0.01f, 0.01f, 1), 1.0f);
        RemoveBombFromPhysicsWorld();
        // The one-second delay matches the shrink tween above, so the object is destroyed when the
        // shrink completes.
        Invoke("RemoveBomb", 1.0f);
        Managers.boardManager.PreventCoinFlip();
    }

    private void RemoveBombFromPhysicsWorld()
    {
        PhysWorld world = Managers.physLibManager.GetWorld();
        if (world != null)
        {
            world.RemoveShape(_physShape);
            _physShape = null;
        }
    }

    protected void RemoveBomb()
    {
        Destroy(gameObject);
    }

    // Controlling turns remaining
    private void UpdateTimerText()
    {
        timerText.text = _currentTurnsRemaining.ToString();
        timerText.Commit();
        // Each update also punches the whole bomb slightly smaller over the same time.
        iTween.PunchScale(timerText.gameObject, timerTextScalePunchAmount, timerTextScalePunchTime);
        iTween.PunchScale(gameObject, -0.05f * Vector3.one, timerTextScalePunchTime);
    }

    public bool suppressExplosion;

    protected bool _wasHit;

    private int _currentTurnsRemaining = -1;

    private float _hitAreaRadius = -1;

    // These functions are purely for serialization
    public override PeggleSerializable.SerializableType serializableType
    {
        get
        {
            return PeggleSerializable.SerializableType.TimeBomb;
        }
    }

    public override void Serialize(BinaryWriter writer)
    {
        base.Serialize(writer);
        // Only the remaining turns are written after the base data; Deserialize reads them back in
        // the same order.
        writer.Write(_currentTurnsRemaining);
    }

    protected override void Deserialize(BinaryReader reader)
    {
        base.Deserialize(reader);
        _currentTurnsRemaining = reader.ReadInt32();
        UpdateTimerText();
    }

    public void AddTurns(int delta)
    {
        // Added turns never push the count above turnsUntilExplosion: with a maximum of 5, 4 left
        // and a delta of 3, the result is 5.
        _currentTurnsRemaining = System.Math.Min(turnsUntilExplosion, _currentTurnsRemaining + delta);
        UpdateTimerText();
    }

    public int GetTurnsRemaining()
    {
        return _currentTurnsRemaining;
    }
}
