using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class GrowingBall : MasterPower
{
    public GameObject growBallPrefab;
    public GameObject debugExplosionPrefab;
    public GameObject explosionAnimPrefab;
    public GameObject sodaSprayPrefab;
    public GameObject collisionEffectPrefab;

    public float debugExplosionTime;                           // Time to show the explosion debug mesh
    public float debugExplosionDestructionDelay;               // Time after which to destroy the debug mesh prefab
    public float minimumCollisionDelay;                        // Minimum time between collisions with an object
    public float minimumSameObjectCollisionDelay;              // Minimum time between collisions with the same object
    public float minimumVelocityThreshold;                     // Minimum velocity before collisions count
    public float maxScaleFactor = 2f;                          // Maximum factor by which to scale the ball
    public float scaleIncreasePerHit = 0.1f;                   // How much the ball will grow per peg hit
    public float explosionDelay;                               // How long to wait before auto-exploding
    public float explosionActivationDelay;                     // How long to delay between triggers of pegs in explosion
    public float explosionFXDelay = 0.1f;                      // how long to wait before exploding any animations or showing the debug explosion
    public float yVelocityWhenLaunchedFromBucket;              // Velocity given to ball when launched from bucket
    public float disableBucketCollisionOnRelaunchTime = 0.1f;  // How long after relaunching the ball should the bucket remain invisible to the ball
    public int numberOfHitsByBall;                             // Number of times each peg is hit by the ball
    public bool enableMentosSplash = true;                     // Whether to activate the Mentos splash when going off the bottom of the board
    public float shakeAmount = 0.1f;                           // Percentage of ball size for amount to shake
    public float shakeDuration = 0.2f;                         // How many seconds to shake the ball after each peg hit
    public Vector3 customGuideHitScale;                        // Scale of guide hit prefab
    public bool adjustPositionWithGrowth = false;              // Whether to adjust position of ball after growth
    public bool launchFromBucketWhenGoingOffscreen = false;    // Whether to launch the ball in the air when it goes offscreen
    public bool litPegsGrowBall = false;                       // Whether lit pegs should grow the ball or not
    public float growAnimationTime;                            // Time to grow the ball by one peg
    public iTween.EaseType growAnimationEaseType;              // Type of easing for growing the ball

    public List<BallParameters> ballParametersPerSize;

    private bool _feverStarting = false;
    private bool _explodeOnNextCollision = false;
    private float _currentBallScale = 1f;
    private float _originalGraphicSize;
    private float _originalColliderSize;
    private float _shakeScaleMultiplier = 1f;
    private GameObject _originalBallPrefab;
    private Ball _currentBall;                                  // Ball that's been thrown, growing
    private PhysShape _lastShape;                               // Last object we hit
    private float _initialGraphicSize;
    private float _initialColliderSize;
    private float _currentExplosionTimer = 0f;                  // Time since we last hit something
    private float _currentCollisionDelay = 0f;                  // Dynamic timer for minimumCollisionDelay
    private string _newGuideHitSpriteName;
    private tk2dSpriteCollectionData _newGuideHitSpriteCollection;
    private Shooter _shooter;
    private GameObject _sodaSprayObject;
    private GameObject _collisionEffect;
    private HashSet<Peg> _pegsHitThisShot = new HashSet<Peg>();     // Pegs hit by the ball this shot
    private bool _isShakeActive;
    private bool _isScaleTweenActive;
    private float _oldScale;
    private float _tweenScale;
    private float _targetScale;

    void Start () {
        _shooter = Managers.objectRegistry.primaryShooter;

        _originalBallPrefab = Managers.objectRegistry.primaryShooter.ballPrefab;
        _originalGraphicSize = _shooter.ballGraphicsScale;
        _originalColliderSize = _shooter.ballColliderSize;
        _initialGraphicSize = growBallPrefab.transform.localScale.x;
        _initialColliderSize = growBallPrefab.GetComponent<SphereCollider>().radius * Managers.boardManager.boardScale;

        tk2dSprite growBallPrefabSprite = growBallPrefab.GetComponent<tk2dSprite>();
        _newGuideHitSpriteName = growBallPrefabSprite.CurrentSprite.name;
        _newGuideHitSpriteCollection = growBallPrefabSprite.Collection;

        _feverStarting = false;
    }

    void OnPreBonusShot()
    {
        _feverStarting = true;

        if (_activeDuringThisShot && _currentBall != null) {
            // If this was during a shot when fever started, rather than waiting until the end of active ball,
            // just go ahead and blow it up.
            ExplodeBall(true);
        }

        // Kludging a fix for the growing ball following a shot after Fever has started, because it's really lame
        _shooter.ballGraphicsScale = _originalGraphicSize;
        _shooter.ballColliderSize = _originalColliderSize;
        _shooter.ballPrefab = _originalBallPrefab;
        _shooter.SetGuideHitSprite(null, null);

        Managers.feverManager.preAutoBonusShotEvent -= OnPreBonusShot;
    }

    void Update()
    {
        if (this.IsActive() && Managers.boardManager.state == BoardManager.State.ShotInProgress) {
            _currentExplosionTimer += Time.deltaTime;
            _currentCollisionDelay += Time.deltaTime;

            // Set scale on ball based on growth artificially, to ensure final size is the same (can be overridden if
            // currently shaking, or tweening its scale)
            if (_currentBall != null) {
                if (_isShakeActive || _isScaleTweenActive) {
                    _currentBall.gameObject.transform.localScale = Vector3.one * _tweenScale * _shakeScaleMultiplier;
                }
            }
            
            // Check for whether we've waited too long to hit something and should blow up on the next collision
            if (_currentBallScale >= maxScaleFactor && _currentExplosionTimer > explosionDelay && _currentBall != null) {
                ExplodeBall(true);
            }
        }
    }

    public override void ActivationSetup(Peg activatingPeg, PhysShape activatingCollider)
    {
        if (!_wasActiveAtStartOfShot) {
            RegisterCallbacks();
        }
    }

    public override void OnShotSetup()
    {
        base.OnShotSetup();

        _currentBall = _shooter.nextBall.GetComponent<Ball>();
        
        if (_activeDuringThisShot && !_feverStarting) {
            // Set up prefab and events
            if (_shooter.ballPrefab != growBallPrefab) {
                _shooter.ballPrefab = growBallPrefab;
                _shooter.SpawnNextBall();
                _currentBall = _shooter.nextBall.GetComponent<Ball>();
                
                RegisterCallbacks();
            }

            _explodeOnNextCollision = false;
            _currentCollisionDelay = 0f;

            _currentBall.OnBallCollision += OnBallCollision;
            _currentBall.OnBallStuckTimeout += OnBallStuckTimeout;

            if (launchFromBucketWhenGoingOffscreen) {
                _currentBall.OnBallLeftScreen += OnBallLeftScreen;
            }

            _shooter.SetGuideHitSprite(_newGuideHitSpriteName, _newGuideHitSpriteCollection);
            _shooter.SetGuideHitScale(customGuideHitScale);
        }
    }

    public override void OnBallShot(bool fromPrimaryShooter)
    {
        base.OnBallShot(fromPrimaryShooter);

        if (_activeDuringThisShot && !_feverStarting) {
            _shooter.ballPrefab = _originalBallPrefab;
            _shooter.SetGuideHitSprite(null, null);
        }
    }

    public override void OnShotEnd()
    {
        base.OnShotEnd();

        if (_activeDuringThisShot || _wasNewlyActivatedDuringThisShot) {
            _currentBallScale = _initialGraphicSize;
            _currentExplosionTimer = 0f;
            _currentCollisionDelay = 0f;
            _currentBall = null;
            _pegsHitThisShot.Clear();
            _isShakeActive = false;
            _isScaleTweenActive = false;
            StopCoroutine("CameraShake");

            _shooter.ballGraphicsScale = _originalGraphicSize;
            _shooter.ballColliderSize = _originalColliderSize;

            if (WillBeActiveDuringNextShot() && !_feverStarting) {
                _shooter.ballPrefab = growBallPrefab;
                _shooter.ballGraphicsScale = _initialGraphicSize;
                _shooter.ballColliderSize = _initialColliderSize;
            }
            else {
                BoardManager boardManager = Managers.boardManager;
                boardManager.OnBallBurned -= OnBallBurned;
                boardManager.OnBucketFreeBall -= OnBucketFreeBall;
                Managers.feverManager.preAutoBonusShotEvent -= OnPreBonusShot;
            }
        }
    }
    
    void RegisterCallbacks()
    {
        BoardManager boardManager = Managers.boardManager;
        boardManager.OnBallBurned += OnBallBurned;
        boardManager.OnBucketFreeBall += OnBucketFreeBall;
        Managers.feverManager.preAutoBonusShotEvent += OnPreBonusShot;
    }

    void OnBallLeftScreen()
    {
        Bucket bucket = Managers.objectRegistry.bucket;
        Vector3 bucketPosition = bucket.transform.position;

        PhysShape physShape = _currentBall.GetPhysShape();
        SexyVector2 velocity = physShape.GetVelocity();
        velocity.y = yVelocityWhenLaunchedFromBucket;
        physShape.SetVelocity(velocity);
        physShape.SetPos(bucketPosition.x, bucketPosition.y);
        _currentBall.PushPhysicsStateToGameObject();

        _explodeOnNextCollision = true;

        bucket.SetCollidable(false);
        this.InvokeAsync(disableBucketCollisionOnRelaunchTime, () => {
            bucket.SetCollidable(true);
            Managers.boardManager.disableBallFinishInBucket = false;
        });

        _currentBall.OnBallLeftScreen -= OnBallLeftScreen;
    }

    void OnBucketFreeBall()
    {
        if (_wasActiveAtStartOfShot && !_explodeOnNextCollision) {
            if (launchFromBucketWhenGoingOffscreen) {
                BoardManager boardManager = Managers.boardManager;
                boardManager.disableBallFinishInBucket = true;
                boardManager.PreventCoinFlip();

                OnBallLeftScreen();
            }

            // Pop the Soda spray if we're enabled and it isn't currently spraying
            if (enableMentosSplash && _sodaSprayObject == null) {
                _sodaSprayObject = Instantiate(sodaSprayPrefab) as GameObject;
                SodaSpray sodaSpray = _sodaSprayObject.GetComponent<SodaSpray>();

                Managers.soundManager.RoxySodaSprayStart(_sodaSprayObject);

                // Lock board completions
                Managers.boardManager.shotCompleteLock.Acquire(this);
                sodaSpray.onCompleteCallback = delegate() {
                    Managers.boardManager.shotCompleteLock.Release(this);
                };
            }
        }
    }

    void OnBallStuckTimeout()
    {
        if (_lastShape == null) {
            return;
        }

        Peg peg = _lastShape.GetUserData() as Peg;
        if (peg != null && peg.IsRemoved) {
            // If the object we previously hit is removed, don't do anything.
            // The ball will simply proceed to fall towards another object
            return;
        }

        SexyVector2 oldVelocity = _currentBall.GetPhysShape().GetVelocity();
        HandleBallCollision(_lastShape, oldVelocity);
    }

    void OnBallCollision(PhysShape shape)
    {
        if (shape == null) {
            return;
        }

        SexyVector2 oldVelocity = _currentBall.GetPhysShape().GetVelocity();

        // If we haven't waited long enough to hit something else, or are too slow, then return early
        bool velocityThresholdMet = oldVelocity.Magnitude() > minimumVelocityThreshold;
        if (_currentCollisionDelay >= minimumCollisionDelay && velocityThresholdMet) {
            if (_lastShape != shape || _currentCollisionDelay >= minimumSameObjectCollisionDelay) {  // handle same-peg collisions (could happen from stuck timeout)
                HandleBallCollision(shape, oldVelocity);
            }
        }

        Peg peg = shape.GetUserData() as Peg;

        if (peg != null && !peg.crumbleOnTouch && !peg.isIndestructible) {
            int parameterIndex = CalculateParameterIndex();
            BallParameters parameters = ballParametersPerSize[parameterIndex];
            peg.crumbleOnTouch = true;
            peg.crumbleOnTouchDelay = parameters.pegCrumbleDelay;

            for (int i = 0; i < numberOfHitsByBall - 1; i++) {
                peg.OnCollision(null);
            }

            if (peg.IsTouched()) {
                peg.SetCrumbleDelayTimeRemaining(parameters.pegCrumbleDelay);
            }
            
            Managers.soundManager.RoxySodaCanHitPeg(peg.gameObject);
        }
    }

    void HandleBallCollision(PhysShape shape, SexyVector2 oldVelocity)
    {
        LinePhysics lines = shape.GetUserData() as LinePhysics;
        if (lines != null) {
            if (lines.isWall || lines.gameObject == Managers.objectRegistry.ceiling) {
                return;
            }
        }

        Peg peg = shape.GetUserData() as Peg;
        if (!litPegsGrowBall && peg != null) {
            if (_pegsHitThisShot.Contains(peg)) {
                return;
            }
            _pegsHitThisShot.Add(peg);
        }

        if (_explodeOnNextCollision) {
            ExplodeBall(true);
            return;
        }

        DoWobbleTween();

        _lastShape = shape;
        _currentCollisionDelay = 0f;

        // Scale up ball
        _currentBallScale += scaleIncreasePerHit;
        if (_currentBallScale > maxScaleFactor) {
            _currentBallScale = maxScaleFactor;
        }
        else {
            _currentExplosionTimer = 0f;
        }

        if (!_currentBall.WillBeDestroyed()) {
            // Scale the ball
            Transform ballTransform = _currentBall.transform;
            Vector3 oldBallScale = ballTransform.localScale;

            SphereCollider sphereCollider = (SphereCollider)_currentBall.GetComponent<Collider>();
            float oldColliderRadius = sphereCollider.radius;

            int parameterIndex = CalculateParameterIndex();
            BallParameters parameters = ballParametersPerSize[parameterIndex];

            _shooter.ballGraphicsScale = _currentBallScale;
            _shooter.ballColliderSize = _initialColliderSize * _currentBallScale;

            GameObject newBallHost = _shooter.SpawnBall(ballTransform.position, Managers.objectRegistry.levelObjects.transform, _currentBall.gameObject);
            newBallHost.transform.rotation = ballTransform.rotation;
            PhysShapeCircle newBallCircle = (PhysShapeCircle)_currentBall.GetPhysShape();

            DoBallScaleTween(oldBallScale);

            if (adjustPositionWithGrowth && _currentBallScale < maxScaleFactor) {
                // Move the ball so it doesn't intersect with the peg
                float newRadius = sphereCollider.radius;
                PegglePhysicsComponent collidedComponent = shape.GetUserData() as PegglePhysicsComponent;
                if (collidedComponent != null) {
                    Vector3 newPosition = newBallHost.transform.position;
                    Vector3 otherPosition = collidedComponent.transform.position;
                    newPosition.z = otherPosition.z;

                    Vector3 pullBackVector = Vector3.MoveTowards(newPosition, otherPosition, -(newRadius - oldColliderRadius));
                    newBallCircle.SetPos(pullBackVector.x, pullBackVector.y);
                    _currentBall.PushPhysicsStateToGameObject();
                }
            }

            // A smaller restitution will allow it to go down slower after hitting a peg
            _currentBall.restitution = parameters.restitution;
            _currentBall.MarkDirty();

            SexyVector2 newVelocity = oldVelocity * parameters.ballVelocityFactor;
            newBallCircle.SetVelocity(newVelocity);

            // Explode surrounding pegs if they aren't already crumbling
            Vector3 collisionLocation = _currentBall.transform.position;
            float ballRadius = newBallCircle.GetRadius();
            List<Peg> nearbyPegs = Managers.pegManager.FindPegsInRadius(collisionLocation, ballRadius);
            for (int i = 0, c = nearbyPegs.Count; i < c; i++) {
                Peg p = nearbyPegs[i];
                if (!p.crumbleOnTouch) {
                    p.ForceTouchedState(true);
                    p.crumbleOnTouch = true;
                    p.crumbleOnTouchDelay = parameters.pegCrumbleDelay;
                    p.SetCrumbleDelayTimeRemaining(parameters.pegCrumbleDelay);
                }
            }

            if (!string.IsNullOrEmpty(parameters.overrideSpriteName)) {
                tk2dSprite sprite = _currentBall.GetComponent<tk2dSprite>();
                sprite.SetSprite(parameters.overrideSpriteName);
                if (parameters.overrideSpriteScale != Vector3.zero) {
                    sprite.scale = parameters.overrideSpriteScale;
                }
            }

            if (_collisionEffect == null) {
                _collisionEffect = Managers.effectManager.PlayParticleEffect(collisionEffectPrefab, collisionLocation);

                float newSize = _currentBallScale / maxScaleFactor;
                _collisionEffect.GetComponent<ParticleSystem>().startSize *= newSize;
            }
        }
    }

    void DoBallScaleTween(Vector3 oldScale)
    {
        _isScaleTweenActive = true;
        _oldScale = oldScale.x;
        _targetScale = _currentBall.gameObject.transform.localScale.x;
        _tweenScale = _oldScale;

        iTween.Stop(_currentBall.gameObject);

        Hashtable config = new Hashtable();
        config.Add("from", 0f);
        config.Add("to", 1f);
        config.Add("time", growAnimationTime);
        config.Add("easetype", growAnimationEaseType);
        config.Add("onupdate", "OnUpdateBallScaleTween");
        config.Add("onupdatetarget", gameObject);
        config.Add("oncomplete", "OnBallScaleTweenComplete");
        config.Add("oncompletetarget", gameObject);
        iTween.ValueTo(gameObject, config);
    }

    void OnUpdateBallScaleTween(float value)
    {
        _tweenScale = _oldScale + (value * (_targetScale - _oldScale));
    }

    void OnBallScaleTweenComplete()
    {
        _tweenScale = _targetScale;
        _isScaleTweenActive = false;
    }

    void DoWobbleTween()
    {
        StopCoroutine("CameraShake");
        StartCoroutine("CameraShake");
    }

    IEnumerator CameraShake()
    {
        _isShakeActive = true;
        float secondsPerMove = 0.01f;

        float initialTime = Time.time;
        bool isFinalIndex = CalculateParameterIndex() == ballParametersPerSize.Count - 1;
        while (Time.time - initialTime < shakeDuration || (isFinalIndex && _currentBall != null)) {
            _shakeScaleMultiplier = 1f + UnityEngine.Random.Range(-shakeAmount, shakeAmount);
            yield return new WaitForSeconds(secondsPerMove);
        }
        _shakeScaleMultiplier = 1f;
        _isShakeActive = false;
    }

    int CalculateParameterIndex()
    {
        // Return value from 0 to (ballParametersPerSize.Count - 1) to help scale the game
        float maxHits = (maxScaleFactor - 1) / scaleIncreasePerHit;
        float currentHits = (_currentBallScale - 1) / scaleIncreasePerHit;

        var parametersIndexMax = ballParametersPerSize.Count - 1;
        
        float hitRatio = (currentHits / maxHits);

        var result = Mathf.RoundToInt(hitRatio * parametersIndexMax);
        return result;
    }

    void OnBallBurned(Ball ball)
    {
        if (_activeDuringThisShot && ball == _currentBall) {
            _currentBall.OnBallCollision -= OnBallCollision;
            _currentBall.OnBallStuckTimeout -= OnBallStuckTimeout;
            ExplodeBall(false);
        }
    }

    void ExplodeBall(bool finalizeBall)
    {
        // Hit all pegs within a radius of the final ball position
        int parameterIndex = CalculateParameterIndex();
        BallParameters ballParams = ballParametersPerSize[parameterIndex];
        int numberOfHits = ballParams.explosionHits;

        Vector3 ballPosition = _currentBall.transform.position;
        List<Peg> nearbyPegs = Managers.pegManager.FindPegsInRadius(ballPosition, ballParams.explosionRadius);

        Managers.effectManager.ExplodePegs(nearbyPegs, explosionActivationDelay, null, null, numberOfHits);

        List<PegglePhysicsComponent> nearbyPhysicsComponents = Managers.physLibManager.GetPhysicsComponentsInRadius(ballParams.explosionRadius,
                                                               PegglePhysicsComponent.UnityToSexyVec(ballPosition), null);

        Managers.effectManager.ExplodePhysicsObjects(nearbyPhysicsComponents, explosionActivationDelay);

        this.InvokeAsync(explosionFXDelay, () => {
            Managers.effectManager.PlayParticleEffect(ballParams.explosionFX, ballPosition, null, Managers.objectRegistry.levelObjectsTransform);
        });

        if (debugExplosionPrefab != null) {
            // Animate debug mesh expanding, for now
            GameObject explosionObject = (GameObject)Instantiate(debugExplosionPrefab);
            explosionObject.transform.position = ballPosition;
            DebugExplosion explosion = explosionObject.GetComponent<DebugExplosion>();
            explosion.StartExplosion(ballParams.explosionRadius, debugExplosionTime, 0, debugExplosionDestructionDelay);
        }

        if (explosionAnimPrefab != null) {
            GameObject explosionObject = (GameObject)Instantiate(explosionAnimPrefab);
            Transform explodeAnimTransform = explosionObject.transform;

            explodeAnimTransform.position = ballPosition;
            explodeAnimTransform.localScale = ballParams.explosionAnimScale * Vector3.one;
            tk2dSpriteAnimator animator = explosionObject.GetComponentInChildren<tk2dSpriteAnimator>();

            animator.AnimationCompleted += delegate(tk2dSpriteAnimator anySpriteAnimator, tk2dSpriteAnimationClip clip) {
                GameObject.Destroy(explosionObject);
            };
        }

        Managers.soundManager.RoxySodaCanExplode(_currentBall.gameObject);

        HitPhysicsObjects(nearbyPhysicsComponents, numberOfHits);

        if (finalizeBall && _currentBall != null) {
            // Pop back into normal ball mode
            _currentBall.OnBallCollision -= OnBallCollision;
            _currentBall.OnBallStuckTimeout -= OnBallStuckTimeout;
            _currentBall.OnBallLeftScreen -= OnBallLeftScreen;
            Managers.boardManager.BallFinished(_currentBall);
            _currentBall = null;
        }
    }

    void HitPhysicsObjects(List<PegglePhysicsComponent> objectList, int numberOfHits)
    {
        // Hit all hit-able objects
        for (int i = 0, c = objectList.Count; i < c; i++) {
            PegglePhysicsComponent component = objectList[i];

            FirePit firePit = component as FirePit;
            if (firePit != null) {
                for (int j = 0; j < numberOfHits; j++) {
                    firePit.RegisterHit();
                }
                continue;
            }

            EggHatcher eggHatcher = component as EggHatcher;
            if (eggHatcher != null) {
                for (int j = 0; j < numberOfHits; j++) {
                    eggHatcher.RegisterHit();
                }
                continue;
            }

            ExplodingBarrel barrel = component as ExplodingBarrel;
            if (barrel != null) {
                for (int j = 0; j < numberOfHits; j++) {
                    barrel.RegisterHit();
                }
                continue;
            }
        }
    }

    public void OnStuckBall()
    {
        ActivateForAdditionalTurns(1);
    }
}

[Serializable]
public class BallParameters
{
    public float restitution;
    public float pegCrumbleDelay;
    public float ballVelocityFactor;
    public string overrideSpriteName;
    public Vector3 overrideSpriteScale;
    public float explosionRadius;
    public int explosionHits;
    public GameObject explosionFX;
    public float explosionAnimScale = 1f;
}
