/*
 * Runs one shot ball on the board. It wraps a circle shape in the physics world and reacts to
 * collisions and to peg touches reported by the managers. Start registers the ball with the board
 * manager and subscribes to state changes and peg touches; OnDestroy undoes both and detaches the
 * active effects so they play out without the ball. While a shot is in progress, Update keeps the
 * ball between the walls, records positions on request and tracks brick slides for style shots.
 * Update also runs two timers: a stuck timer that crumbles the board, and a failsafe timer that
 * returns the ball when nothing on the board was affected for too long. Power methods toggle
 * effect objects and flags that other code reads through the public properties.
 */
using UnityEngine;
using System.Collections.Generic;


public class Ball : PegglePhysicsComponent {

    public delegate void BallCollisionEvent(PhysShape shape);
    /// <summary>
    /// Raised at the end of OnCollision, after the last collision, wall recording and
    /// affected-board state are updated, so handlers see that state already current.
    /// </summary>
    public event BallCollisionEvent OnBallCollision;
    /// <summary>
    /// Raised after the stuck timer reaches the board's stuck timeout and the board crumble has
    /// been started.
    /// </summary>
    public event System.Action OnBallStuckTimeout;
    /// <summary>
    /// When any handler is subscribed, Update raises this instead of finishing the ball itself once
    /// it drops below the floor, so the handler takes over ending the ball.
    /// </summary>
    public event System.Action OnBallLeftScreen;

    public float restitution;
    /// <summary>
    /// CheckForStuckBall compares this with the squared per-frame displacement divided by the
    /// squared time step modifier; below it, the frame counts as not moving.
    /// </summary>
    private const float ZeroTravelDistanceSquared = 0.00062500004f;
    /// <summary>
    /// Window in seconds after the ball last affected the board during which a touched brick still
    /// counts toward a slide, even when the physics shape does not report sliding.
    /// </summary>
    private const float SlideTimeOut = 0.1f;

    public bool isFeverBall { get { return _isFeverBall; } set { _isFeverBall = value;  } }

    /// <summary>
    /// Shape from the most recent OnCollision; Cleanup clears it on every board state change.
    /// </summary>
    public PhysShape lastCollision {
        get { return _lastCollisionShape; }
    }

    public Shooter lastShotFrom {
        get { return _lastShotFrom; }
        set { _lastShotFrom = value; }
    }

    /// <summary>
    /// Set by both EnableRingOfFire and EnableRainbowBall.
    /// </summary>
    public bool ringOfFireEnabled {
        get { return _ringOfFireEnabled; }
    }

    public bool slimeEnabled {
        get { return _slimeEnabled; }
    }

    public float slimeSimulationRadius {
        get { return _slimeSimulationRadius; }
    }

    /// <summary>
    /// Becomes true the first time BallAffectedBoard runs and is never reset within this class.
    /// </summary>
    public bool hasAffectedBoard {
        get { return _hasAffectedBoard; }
    }

    /// <summary>
    /// Set by OnPegTouched and SetLastPegTouched, cleared by ClearStyleShotHistory.
    /// </summary>
    public Peg lastPegTouched {
        get { return _lastPegTouched; }
    }

#region particle-management

    [HideInInspector]
    public int longShotCounter;

    /// <summary>
    /// Compared against a squared distance, so with 0.5 a new point must lie about 0.71 units from
    /// the last recorded one.
    /// </summary>
    public float minPositionDifferenceToRecord = 0.5f;

    [HideInInspector]
    public int slideCounter;

    /// <summary>
    /// Style points awarded when the fever failsafe triggers for this ball a second time.
    /// </summary>
    public int feverStuckBallPoints = 5000;

    public GameObject rainbowSparklesPrefab;
    public GameObject rainbowTrailPrefab;
    public GameObject ringOfFireFX;
    public GameObject rainbowBallFX;
    public GameObject slimeBallFX;
    public GameObject extraFeverBallFX;
    /// <summary>
    /// Instance created from extraFeverBallFX and parented to the ball.
    /// </summary>
    GameObject _extraFeverBallFXInstantiated = null;
    public GameObject slideSparksFX;
    /// <summary>
    /// Passed to the physics circle in SetPhysicsProperties.
    /// </summary>
    public float slidingDrag;
    /// <summary>
    /// Effect objects currently emitting for this ball. StartBallTrail refuses an object already
    /// listed, and DetachTrailsFromBall reparents each entry to the level objects and schedules its
    /// destruction.
    /// </summary>
    List<GameObject> _activeTrailFX = new List<GameObject>();
    public bool killsMultiHitPhysicsObjects;
    /// <summary>
    /// Added to the ball's z when StartBallTrail instantiates a prefab.
    /// </summary>
    public float effectZOffset = 0.3f;

    /// <summary>
    /// Absolute world z that UpdateEffectZPosition forces onto an effect transform.
    /// </summary>
    public float effectZPosition = 0.1f;
#endregion

    public override PeggleSerializable.SerializableType serializableType {
        get { return PeggleSerializable.SerializableType.NotSerializable; }
    }

    // member vars
    bool _willBeDestroyed = false;
    PhysShape _lastCollisionShape = null;
    /// <summary>
    /// -1 means no bucket hit since the last Cleanup; GetTimeSinceLastBucketCollision passes -1
    /// through in that case.
    /// </summary>
    float _lastBucketCollisionTime = -1;
    /// <summary>
    /// Looked up lazily on the first collision and cleared by Cleanup, so the bucket shape is
    /// fetched again after each board state change.
    /// </summary>
    PhysShape _bucketPhysShape = null;
    Shooter _lastShotFrom = null;
    /// <summary>
    /// Time the ball has spent barely moving, scaled by the physics time step modifier; it drives
    /// the stuck timeout.
    /// </summary>
    float _timeAtPosition = 0;
    List<Vector3> _recordedPositions = new List<Vector3>();
    [HideInInspector]
    public List<Peg> pegsInSlide = new List<Peg>();
    [System.NonSerialized]
    public List<Vector3> slidingBallPositions = new List<Vector3>();
    [System.NonSerialized]
    public List<Vector3> wallBallPositions = new List<Vector3>();
    bool _isRecordingPositions = false;
    bool _addedToBoardManager = false;

    bool _ringOfFireEnabled = false;
    bool _slimeEnabled = false;

    GameObject _rainbowSparkles = null;
    GameObject _rainbowTrail = null;

    float _slimeSimulationRadius;
    /// <summary>
    /// Time since the ball last hit a peg or a special object, scaled by the time step modifier; it
    /// feeds both the slide window and the failsafe.
    /// </summary>
    float _timeSinceBallAffectedBoard = 0f;
    /// <summary>
    /// The first fever failsafe moves the ball and increments this; the next fever failsafe
    /// finishes the ball and awards points.
    /// </summary>
    int _feverStuckBallCount = 0;

    SphereCollider _collider;

    bool _hasAffectedBoard = false;
    Peg _lastPegTouched = null;

    /// <summary>
    /// Last x that lay between the walls; used to put the ball back in bounds and as the position
    /// passed to the abyss sound.
    /// </summary>
    float _lastSafeX;

    bool _isFeverBall = false;

    bool _isRecordingWallBallPositions;

    public void MarkForDestruction() {
        _willBeDestroyed = true;
    }

    public bool WillBeDestroyed() {
        return _willBeDestroyed;
    }

    public void SetLastPegTouched( Peg peg ) {
        _lastPegTouched = peg;
    }

    /// <summary>
    /// The list is cleared in place, and GetRecordedPositions returns this same list object, so a
    /// caller still holding it sees it emptied.
    /// </summary>
    public void StartRecordingPositions() {
        _isRecordingPositions = true;
        _recordedPositions.Clear();
    }

    public List<Vector3> GetRecordedPositions() {
        return _recordedPositions;
    }

    /// <summary>
    /// Leaves the recorded points in place so they can still be read.
    /// </summary>
    public void StopRecordingPositions() {
        _isRecordingPositions = false;
    }

    /// <summary>
    /// The subscriptions made here are removed in OnDestroy; the spawn x becomes the first safe x.
    /// </summary>
    void Start() {
        Managers.boardManager.OnStateChanged += OnStateChanged;
        Managers.pegManager.OnPegTouched += OnPegTouched;

        AddToBoardManager();
        _lastSafeX = transform.position.x;
    }

    /// <summary>
    /// The flag makes repeated calls, including the one from Start, register the ball only once.
    /// </summary>
    public void AddToBoardManager() {
        if ( _addedToBoardManager ) {
            return;
        }
        _addedToBoardManager = true;
        Managers.boardManager.AddBall(this);
    }

    /// <summary>
    /// The first call creates the circle. Later calls reuse the existing shape, reapply its
    /// properties only when marked dirty, and add it to the given world again. Either way, the
    /// shape is then moved to the transform's current position.
    /// </summary>
    protected override void CreatePhysicsObject( PhysWorld world ) {
        if( _physShape == null ) {
            PhysShapeCircle physicsBall = world.CreateShape_Circle(true);
            SetPhysicsProperties(physicsBall);

            _physShape = physicsBall;
        } else {
            // verify physshape properties are the same as we want
            if(_physicsDirty) {
                SetPhysicsProperties(_physShape as PhysShapeCircle);
            }
            
            // re-add this to our world
            world.AddShape(_physShape);
        }

        Vector3 position = _transform.position;
        _physShape.SetPos(position.x, position.y);
    }

    /// <summary>
    /// The Unity sphere collider is disabled and serves only as the radius source. User data is set
    /// to this ball, which is how OnPegTouched maps a touching shape back to a Ball. Mass is fixed
    /// at 1.
    /// </summary>
    void SetPhysicsProperties( PhysShapeCircle physicsBall ) {
        SphereCollider sc = GetSphereCollider();
        sc.enabled = false;

        physicsBall.SetUserData(this);

        physicsBall.SetActive(true);
        physicsBall.SetRadius(sc.radius);
        physicsBall.SetRestitution(restitution);
        physicsBall.SetMass(1.0f);
        physicsBall.SetSlidingDrag(slidingDrag);
    }

    public override void OnCollision( PhysShape shape ) {

        // for collisions with bucket.  basically to know the difference between the (similar) bumpers
        // and the actual bucket (w/ or w/o the pocket open)
        if (_bucketPhysShape == null) {
            _bucketPhysShape = Managers.objectRegistry.bucket.GetPhysShape();
        }
        if ( shape == _bucketPhysShape ) {
            // Time.time is stored so GetTimeSinceLastBucketCollision can measure from it.
            _lastBucketCollisionTime = Time.time;

            Managers.soundManager.OnBucketHit(shape);
        }

        // This reads the previous contact, because _lastCollisionShape is overwritten only
        // afterwards. Wall recording ends when that previous contact was not a line shape. Trace:
        // wall then peg keeps recording, since the previous contact was the wall; the next contact
        // after the peg clears the positions.
        LinePhysics linePhysics = _lastCollisionShape != null ? _lastCollisionShape.GetUserData() as LinePhysics : null;
        if (_isRecordingWallBallPositions && linePhysics == null) {
            _isRecordingWallBallPositions = false;
            wallBallPositions.Clear();
        }
        _lastCollisionShape = shape;

        if (shape != null) {
            object shapeData = shape.GetUserData();

            // Touching these objects counts as affecting the board and resets the failsafe timer,
            // even though they are not pegs.
            if (shapeData is EggHatcher || shapeData is TimeBomb || shapeData is Key) {
                BallAffectedBoard();
            }
            else if (shapeData is BonusBucketBumper) {
                BonusBucketBumper bbm = (BonusBucketBumper)shapeData;
                // Forwards the hit to the bumper together with this ball's shape.
                bbm.OnCollision(_physShape);
            }
            else if (shapeData is LinePhysics) {
                LinePhysics linePhysicsShape = shapeData as LinePhysics;
                // Only walls start a recording; other line shapes keep an ongoing recording alive
                // through the next contact.
                if (linePhysicsShape && linePhysicsShape.isWall) {
                    _isRecordingWallBallPositions = true;
                }
            }
        }

        if (OnBallCollision != null) {
            OnBallCollision(shape);
        }

    }

    /// <summary>
    /// Receives every peg touch on the board and acts only when the toucher's user data is this
    /// ball, so touches by other balls are ignored.
    /// </summary>
    void OnPegTouched(Peg peg, PhysShape toucher) {

        if ( toucher != null && toucher.GetUserData() is Ball) {
            Ball ball = toucher.GetUserData() as Ball;
            if (ball == this) {
                BallAffectedBoard();
                _lastPegTouched = peg;
            }
        }
    }

    /// <summary>
    /// Resets the timer shared by the slide window and the failsafe, and latches hasAffectedBoard.
    /// </summary>
    public void BallAffectedBoard() {
        _timeSinceBallAffectedBoard = 0f;
        _hasAffectedBoard = true;
    }

    /// <summary>
    /// Resets the slide and wall shot data but leaves the recording flags as they are.
    /// </summary>
    public void ClearStyleShotHistory() {
        _lastPegTouched = null;
        pegsInSlide.Clear();
        slidingBallPositions.Clear();
        wallBallPositions.Clear();
        slideCounter = 0;
        longShotCounter = 0;
    }

    /// <summary>
    /// Forgets per-shot collision state; called on every board state change and on destroy.
    /// </summary>
    void Cleanup() {
        _lastCollisionShape = null;
        _lastBucketCollisionTime = -1;
        _bucketPhysShape = null;
    }

    void OnStateChanged( BoardManager.State currentState ) {
        // When the secondary cannon becomes ready, the ring of fire z is corrected after a 0.01
        // second delay rather than immediately.
        if(ringOfFireFX.activeSelf && currentState == BoardManager.State.ReadyToShootFromSecondaryCannon) {
            this.InvokeAsync(0.01f, () => {
                UpdateEffectZPosition(ringOfFireFX.transform);
            });
        }

        Cleanup();
    }


    /// <summary>
    /// Reverses Start: effects are detached, the ball leaves the board manager, and both manager
    /// events are unsubscribed so the managers keep no reference to it.
    /// </summary>
    protected override void OnDestroy() {
        base.OnDestroy();

        Cleanup();
        DetachTrailsFromBall();

        Managers.boardManager.RemoveBall(this);
        Managers.pegManager.OnPegTouched -= OnPegTouched;
        Managers.boardManager.OnStateChanged -= OnStateChanged;
    }

    /// <summary>
    /// Returns -1 when no bucket hit is recorded, otherwise the seconds since that hit; a hit at
    /// 10.0 read at 10.4 gives 0.4.
    /// </summary>
    public float GetTimeSinceLastBucketCollision() {
        if ( _lastBucketCollisionTime < 0 ) {
            return -1;
        }

        return Time.time - _lastBucketCollisionTime;
    }

#region ball-powers

    public void ActivateExtraFeverBallTrail() {
        // A fresh instance is spawned on each call, and the TrailRenderers on the ball and its
        // children are switched off.
        _extraFeverBallFXInstantiated = StartBallTrail(extraFeverBallFX, true);
        EnableTrailRenderer(false);
    }


    /// <summary>
    /// With effectIsPrefab set, a copy is spawned at the ball offset by effectZOffset and parented
    /// to the ball; otherwise fx itself is used. Returns null when that object is already in the
    /// active list, which can only happen for an existing object, never for a fresh instance.
    /// </summary>
    public GameObject StartBallTrail(GameObject fx, bool effectIsPrefab = false ) {
        GameObject effetObj = fx;

        if ( effectIsPrefab ) {
            Vector3 ballPosition = transform.position;
            ballPosition.z += effectZOffset;
            effetObj = Instantiate(fx, ballPosition, transform.rotation);
            effetObj.transform.parent = this.gameObject.transform;
        }

        if ( _activeTrailFX.Contains(effetObj) ) {
            return null;
        }
        effetObj.SetActive(true);
        effetObj.GetComponent<ParticleSystem>().enableEmission = true;
        _activeTrailFX.Add(effetObj);

        return effetObj;
    }

    /// <summary>
    /// Stops emission and drops the object from the active list; the object stays alive and
    /// parented.
    /// </summary>
    public void StopBallTrailEmission( GameObject fx ) {
        fx.GetComponent<ParticleSystem>().enableEmission = false;
        _activeTrailFX.Remove(fx);
    }

    /// <summary>
    /// Returns without doing anything if the registry or its level objects are gone. Otherwise each
    /// active effect moves under the level objects, and the board manager destroys it after the
    /// effect's duration.
    /// </summary>
    void DetachTrailsFromBall() {
        if( Managers.objectRegistry == null || Managers.objectRegistry.levelObjects == null) {
            return;
        }

        int count = _activeTrailFX.Count;
        for ( int i = 0; i < count; i ++ ) {
            var trail = _activeTrailFX[i];
            trail.transform.parent = Managers.objectRegistry.levelObjects.transform;
            float duration = EffectManager.GetComplexParticleEffectDuration(trail);
            Managers.boardManager.InvokeAsync(duration, () => {
                Destroy(trail);    
            });
        }

        // Emission stops so the fever effects stop spawning new particles.
        if ( _rainbowSparkles != null ) {
            _rainbowSparkles.GetComponent<ParticleSystem>().enableEmission = false;
        }

        if ( _rainbowTrail != null ) {
            _rainbowTrail.GetComponent<ParticleSystem>().enableEmission = false;
        }

        // The ring of fire may hold several particle systems in its children, and each one is
        // stopped.
        if (ringOfFireFX.activeSelf) {
           ParticleSystem[] pss = ringOfFireFX.GetComponentsInChildren<ParticleSystem>();
            foreach (var ps in pss) {
                if (ps != null) {
                    ps.enableEmission = false;
                }
            }
        }
    }

    public void StartFeverTrail() {
        // The first call instantiates the sparkles and restores the prefab's local offset. Later
        // calls reactivate the same instance, and StartBallTrail skips it if it is still listed.
        if ( _rainbowSparkles == null ) {
            _rainbowSparkles = StartBallTrail(rainbowSparklesPrefab, true);
            _rainbowSparkles.transform.localPosition = rainbowSparklesPrefab.transform.localPosition;
        } else {
            StartBallTrail(_rainbowSparkles);
        }
        Managers.soundManager.StartBallFeverTrail(this.gameObject);
    }

    public void StopFeverTrail() {
        // The sparkle object is kept, so the next StartFeverTrail reuses it.
        StopBallTrailEmission(_rainbowSparkles);
        Managers.soundManager.StopBallFeverTrail(this.gameObject);
    }


    /// <summary>
    /// Make sure balls are underneath the cannon and bucket depending on what position they are in
    /// </summary>
    void AdjustBallLayering() {
        Shooter shooter = Managers.objectRegistry.primaryShooter;

        // Squared 2D distances are compared: ball to pivot against the barrel length from pivot to
        // fire point. With a barrel of 2, the limit is 4 × 1.01 = 4.04, so a ball within about
        // 2.01 units of the pivot counts as inside the cannon.
        float sqDistCannon = ((Vector2)shooter.rotationPoint.transform.position - (Vector2)transform.position).sqrMagnitude;
        float sqDistCannonTip = ((Vector2)shooter.firePoint.transform.position - (Vector2)shooter.rotationPoint.transform.position).sqrMagnitude;
        // conditionals don't seem to even find equality at 1.0f, so you need to add a bit of a fudge factor. tested values that weren't working: 1.005f and below
        if (sqDistCannon < sqDistCannonTip * 1.01f) {   // if ball closer to cannon's rotation point than the cannon tip
            // set just behind cannon animator
            Vector3 ballPosition = gameObject.transform.position;
            ballPosition.z = shooter.cannonAnimatorFront.gameObject.transform.position.z - 0.1f;
            gameObject.transform.position = ballPosition;
        }
        else {
            // set to just in front of bucket
            Bucket bucket = Managers.objectRegistry.bucket;
            Vector3 ballPosition = gameObject.transform.position;
            ballPosition.z = bucket.bucket_sprite_front.transform.position.z + 0.01f;
            gameObject.transform.position = ballPosition;
        }

        // Relayering also pins the ring of fire back to effectZPosition.
        if ( ringOfFireFX != null ) {
            UpdateEffectZPosition(ringOfFireFX.transform);
        }
    }

    protected override void Update() {
        BoardManager bm = Managers.boardManager;
        // Per-shot logic runs only during ShotInProgress, and not for the ball waiting in the
        // primary shooter or while collisions are disabled; base.Update always runs.
        if (bm.state == BoardManager.State.ShotInProgress) {
            if ( Managers.objectRegistry.primaryShooter.nextBall != this.gameObject && _collisionsEnabled ) {

                Bucket bucket = Managers.objectRegistry.bucket;
                AdjustBallLayering();

                // Bucket capture is checked before the floor, and the stuck check runs only when
                // neither applies.
                if (bucket && bucket.ContainsPhysShape(_physShape) && bucket.gameObject.activeSelf) {
                    if ( ringOfFireFX != null ) {
                        ringOfFireFX.SetActive(false);
                    }
                    bm.BallInBucket(this);
                }

                else if ( _transform.position.y < bm.floorY ) {
                    // A subscriber to OnBallLeftScreen takes over here; without one, the ball is
                    // finished directly. The abyss sound plays in both cases at the last in-bounds
                    // x.
                    if ( OnBallLeftScreen != null ) {
                        OnBallLeftScreen();
                    } else {
                        if ( ringOfFireFX != null ) {
                            ringOfFireFX.SetActive(false);
                        }
                        bm.BallFinished(this);
                    }
                    Managers.soundManager.BallIntoAbyss(_lastSafeX);

                } else {

                    // possibly being stuck
                    CheckForStuckBall();

                }

                // check for possibly off screen
                CheckForOutsideWalls();

                // record ball position (if asked)
                if ( _isRecordingPositions ) {
                    // A point is added only after the ball has moved far enough from the last
                    // recorded one; the first point is always taken.
                    if ( _recordedPositions.Count == 0 || (transform.position - _recordedPositions[_recordedPositions.Count-1]).sqrMagnitude >= minPositionDifferenceToRecord ) {
                        _recordedPositions.Add(transform.position);
                    }
                }

                if (_isRecordingWallBallPositions) {
                    wallBallPositions.Add(transform.position);
                }

                PhysShapeCircle circle = _physShape as PhysShapeCircle;
                // Also drives the slide sparks and the slide check below.
                bool isSliding = circle != null && circle.IsSliding();

                if ( slideSparksFX != null ) {
                    slideSparksFX.SetActive(isSliding);
                }

                // create the trail behind the ball on a peggle fever
                if ( _rainbowSparkles != null && _rainbowSparkles.activeSelf && _rainbowTrail == null && Managers.feverManager.IsFeverModeActive() ) {
                    // The rainbow trail is created once, only while the sparkles are active and
                    // fever is on. It takes the prefab's world z, and the ball's TrailRenderers
                    // are switched off.
                    _rainbowTrail = StartBallTrail(rainbowTrailPrefab, true);
                    Vector3 somewhatBehindTransform = transform.position;
                    somewhatBehindTransform.z = rainbowTrailPrefab.transform.position.z;
                    _rainbowTrail.transform.position = somewhatBehindTransform;
                    EnableTrailRenderer(false);
                }

                // A brick counts while the ball slides or within SlideTimeOut of last affecting
                // the board. For example, a brick touched 0.05 s ago counts, while at 0.15 s
                // without sliding the slide ends and its lists are cleared.
                if ( lastPegTouched != null && lastPegTouched.isBrick && (isSliding || _timeSinceBallAffectedBoard < SlideTimeOut) ) {
                    AddPegToSlide(lastPegTouched);
                } else {
                    if ( slideCounter != 0 ) {
                        slideCounter = 0;
                        pegsInSlide.Clear();
                        slidingBallPositions.Clear();
                    }
                }

            }
        }

        base.Update();
    }

    /// <summary>
    /// Repeated touches of the same peg count once, since a peg is appended only when it differs
    /// from the last entry: A, A, B gives 2, while A, B, A gives 3. The board manager is told about
    /// each new entry.
    /// </summary>
    public void AddPegToSlide(Peg peg) {
        int pegIndex = pegsInSlide.Count;

        if (pegIndex == 0 || peg != pegsInSlide[pegIndex - 1]) {
            slideCounter++;
            pegsInSlide.Add(peg);
            slidingBallPositions.Add(transform.position);

            Managers.boardManager.BallSlideCounterChanged(this, peg);
        }
    }

    /// <summary>
    /// Outside the walls, x is snapped back to the last in-bounds x in both the transform and the
    /// physics shape, keeping 90% of the horizontal velocity (vx 5 becomes 4.5). Inside, the
    /// current x becomes the new safe x.
    /// </summary>
    void CheckForOutsideWalls()
    {
        Vector3 myPos = _transform.position;

        // test for x
        if ( !Managers.boardManager.IsBetweenWalls(myPos.x) ) {
            myPos.x = _lastSafeX;
            _transform.position = myPos;

            _physShape.SetPos(myPos.x, myPos.y);

            var vel = _physShape.GetVelocity();
            vel.x *= 0.9f;
            _physShape.SetVelocity(vel);
        } else {
            _lastSafeX = myPos.x;
        }
    }

    /// <summary>
    /// Movement since the last frame is measured against a threshold scaled by the squared time
    /// step modifier. With a modifier of 2, four times the squared travel still counts as stopped.
    /// </summary>
    void CheckForStuckBall()
    {
        // figure out the distance the ball moved
        Vector3 myPos = _transform.position;
        Vector3 diff = myPos - _lastPosition;

        float timeStepModifier = Managers.physLibManager.timeStepModifier * Managers.physLibManager.timeStepModifier;

        // basically if you move two tenths of a pixel in a second or so, you took more than one sig fig to stop moving and that's
        // a bit much.
        // allow for a little more here when speed run mode is on
        if ( diff.sqrMagnitude / timeStepModifier < ZeroTravelDistanceSquared ) {
            // Accumulates scaled time; any frame with enough movement resets it to zero.
            _timeAtPosition += Time.deltaTime * Managers.physLibManager.timeStepModifier;

            // see if we need to start a board crumble (kick this ball off board)
            // or it may be invoked by whoever called this function down below
            if (_timeAtPosition >= Managers.boardManager.ballStuckTimeout) {
                Managers.boardManager.DoCrumbleBoard(false);
                _timeAtPosition = 0;

                if ( OnBallStuckTimeout != null ) {
                    OnBallStuckTimeout();
                }
            }
        } else {
            // reset timer
            _timeAtPosition = 0;
        }

        // Grows on every stuck check whether or not the ball moves; only BallAffectedBoard and the
        // failsafe reset it.
        _timeSinceBallAffectedBoard += Time.deltaTime * Managers.physLibManager.timeStepModifier;

        // Fever doubles the allowed time, so a 10 s failsafe becomes 20 s.
        float failsafeTimeout = Managers.feverManager.IsFeverModeActive() ? 2.0f * Managers.boardManager.stuckBallFailsafeTimeout : Managers.boardManager.stuckBallFailsafeTimeout;
        if (_timeSinceBallAffectedBoard >= failsafeTimeout)
        {
            InvokeBallFailsafe();
        }
    }

    /// <summary>
    /// During fever, the first trigger lifts the ball to three units above the third bonus bucket
    /// back and keeps it in play; a second trigger finishes the ball and awards
    /// feverStuckBallPoints with a prompt and score text. Outside fever, the ball is finished and a
    /// free ball granted. The timer is reset after either branch.
    /// </summary>
    void InvokeBallFailsafe() {
        if (Managers.feverManager.IsFeverModeActive()) {
            SharedManagers.logManager.log("stuck ball fever failsafe");

            if ( _feverStuckBallCount > 0 ) {
                Managers.boardManager.BallFinished(this);
                Managers.objectRegistry.ballReturnedPrompt.Activate(_transform.position);
                Managers.gameTextManager.ActivateGameText(ScoreUIController.FormatScoreString(feverStuckBallPoints), _transform.position, Managers.objectRegistry.scoreUI.scoreDisplayTime, ObjectPoolManager.PoolType.GameText_Score);
                Managers.scoreManager.AddStylePoints(feverStuckBallPoints);
            }
            else {
                _feverStuckBallCount++;
                // The physics shape is moved first and then pushed to the transform, so both
                // agree.
                GetPhysShape().SetPos(PegglePhysicsComponent.UnityToSexyVec(Managers.objectRegistry.bonusBuckets.backs[2].transform.position + Vector3.up * 3));
                PushPhysicsStateToGameObject();
            }
        }
        else {
            SharedManagers.logManager.log("stuck ball failsafe");

            // failsafe in case the ball gets stuck... you can't move on without this step
            // sadly the ball seemingly gets stuck every so often, so we have to catch this
            // exceptions

            MasterPowersManager mp = Managers.masterPowersManager;
            // An active growing ball power gets its own stuck hook before the ball is finished.
            if (mp.currentMasterPower.masterPowerID == MasterPowersManager.MasterPowerID.GROWING_BALL &&
                mp.currentMasterPower.IsActive()) {
                GrowingBall gb = (GrowingBall)mp.currentMasterPower;
                gb.OnStuckBall();
            }

            Managers.boardManager.PreventCoinFlip();
            Managers.boardManager.GrantFreeBall(false, null, "stuck_ball_failsafe", -1);
            Managers.boardManager.BallFinished(this);
            Managers.objectRegistry.ballReturnedPrompt.Activate(_transform.position);
        }
        _timeSinceBallAffectedBoard = 0f;
    }
#endregion

#region effects

    /// <summary>
    /// Enabling with a prefab points the ring's InstantiateOnAwake at that prefab before
    /// activation. The ring object is also added to or removed from the active effect list, so
    /// DetachTrailsFromBall reparents it too.
    /// </summary>
    public void EnableRingOfFire( bool enable, GameObject ballFXPrefab = null ) {
        _ringOfFireEnabled = enable;

        if (enable && ballFXPrefab != null) {
            var container = ringOfFireFX.GetComponent<InstantiateOnAwake>();
            if (container != null) {
                container.prefabToInstantiate = ballFXPrefab;
            }
        }

        if( ringOfFireFX != null ) {
            UpdateEffectZPosition(ringOfFireFX.transform);
            ringOfFireFX.SetActive(enable);
            if (enable) {
                _activeTrailFX.Add(ringOfFireFX);
            } else {
                _activeTrailFX.Remove(ringOfFireFX);
            }
        }
    }

    /// <summary>
    /// Writes effectZPosition into world z, and only when it differs.
    /// </summary>
    void UpdateEffectZPosition( Transform effectTransform ) {
        Vector3 pos = effectTransform.position;
        if( pos.z != effectZPosition ) {
            pos.z = effectZPosition;
            effectTransform.position = pos;
        }
    }

    /// <summary>
    /// The rainbow effect is scaled so its radius matches blastRadius.
    /// </summary>
    public void EnableRainbowBall( bool enable, float blastRadius ) {
        _ringOfFireEnabled = enable;
        rainbowBallFX.SetActive(enable);

        ScaleEffectSprite(rainbowBallFX, blastRadius);
    }

    /// <summary>
    /// simulationRadius is only stored for slimeSimulationRadius, while slimeRadius only sizes the
    /// effect.
    /// </summary>
    public void EnableSuperSlime( bool enable, float slimeRadius, float simulationRadius ) {
        _slimeEnabled = enable;
        _slimeSimulationRadius = simulationRadius;

        if( slimeBallFX != null ) {
            slimeBallFX.SetActive(enable);
        }

        ScaleEffectSprite(slimeBallFX, slimeRadius);
    }

    public void EnableTrailRenderer(bool enabled) {
        // Includes a TrailRenderer on the ball's own object.
        var trails = gameObject.GetComponentsInChildren<TrailRenderer>();
        foreach(var trail in trails) {
            trail.enabled = enabled;
        }
    }

    /// <summary>
    /// Sizes the effect relative to the collider radius: scale = radius / colliderRadius × ball
    /// scale, and the local x and y offsets are multiplied by radius / colliderRadius. With a
    /// collider of 0.5, a ball scale of 2 and a radius of 1.5, the scale is 6 and the offsets
    /// triple.
    /// </summary>
    public void ScaleEffectSprite( GameObject effectObject, float radius ) {
        if ( effectObject == null ) {
            return;
        }
        
        float scale = _transform.localScale.x;
        float baseRadius = GetSphereCollider().radius;

        float desiredScale = (radius / baseRadius) * scale;

        Transform effectTransform = effectObject.transform;
        Vector3 position = effectTransform.localPosition;

        float desiredScaleRatio = desiredScale / scale;
        position.x *= desiredScaleRatio;
        position.y *= desiredScaleRatio;

        effectTransform.localPosition = position;
        effectTransform.localScale = new Vector3(desiredScale, desiredScale, 1f);
    }

    // override the default ball sprite with a different one, needs to be the same size
    public void SetBallSprite( string spriteName ) {
        tk2dSprite mySprite = this.GetComponent<tk2dSprite>();
        mySprite.SetSprite(spriteName);
    }

#endregion

    /// <summary>
    /// The SphereCollider is fetched once and cached.
    /// </summary>
    private SphereCollider GetSphereCollider() {
        if ( _collider == null ) {
            _collider = GetComponent<SphereCollider>();
        }
        return _collider;
    }

}
