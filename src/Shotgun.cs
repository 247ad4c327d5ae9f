/*
 * Turns one shot into numBallsToShoot balls. OnShotSetup uses the shooter's next ball as slot 0
 * and spawns the rest at the fire point. Update circles them on an ellipse while they wait, and
 * ShootShotgunBalls fires each along the aim direction rotated into a fan fireRangeInDegrees wide.
 * The per-ball arrays _shotgunBallPhysics and _ballFiringPositions are shared by the animation,
 * firing, guide simulation and collision handlers until OnShotEnd clears the slots.
 * SetupShotgunBallPrefab swaps the shooter's prefab and sizes, and Start must run first because it
 * sizes the arrays.
 */
using System.Collections.Generic;
using UnityEngine;

public class Shotgun : MasterPower
{
#pragma warning disable 649
    /// <summary>
    /// Prefab the shooter uses for new balls while the power will be active next shot;
    /// SetupShotgunBallPrefab swaps it in and out.
    /// </summary>
    public GameObject shotgunBallPrefab;

    /// <summary>
    /// Applied through OnBallCollision to each physics object a fired ball hits.
    /// </summary>
    public ExtraHitParams extraHitParams;

    public Color guideStartColor = Color.white;
    public Color guideEndColor = Color.white;
    /// <summary>
    /// Cap on each guide path's length; both paths are clipped to it, and the longer one is then
    /// stretched to exactly this length.
    /// </summary>
    public float guideLength = 10.0f;
    public float guideZCoordinate = 0.1f;

    public Vector2 guideUvTopLeft = Vector2.up;
    public Vector2 guideUvTopRight = Vector2.one;
    public Vector2 guideUvBottomLeft = Vector2.zero;
    public Vector2 guideUvBottomRight = Vector2.right;
#pragma warning restore 649

    /// <summary>
    /// Read in Start to size both per-ball arrays, so changing it afterwards leaves them mismatched
    /// with the loops that use it.
    /// </summary>
    public int numBallsToShoot = 4;

    /// <summary>
    /// Multiplies the original graphic and collider sizes while the power is active; for example,
    /// 0.6 turns a collider size of 1 into 0.6.
    /// </summary>
    public float shotgunBallScale = 0.6f;

    /// <summary>
    /// Total spread of the fan; with 30 and 4 balls the offsets are -15, -5, 5 and 15 degrees.
    /// </summary>
    public float fireRangeInDegrees = 30f;

    /// <summary>
    /// Horizontal gap between balls in the firing row; with 4 balls and 0.1 the row sits at x =
    /// -0.15, -0.05, 0.05 and 0.15, centred on zero.
    /// </summary>
    public float cannonBallSpacing = 0.1f;

    public GameObject ballTrailPrefab;


    /// <summary>
    /// Shooter values captured once in Start and written back whenever the shotgun look is removed.
    /// </summary>
    float _originalGraphicSize;
    float _originalColliderSize;
    GameObject _originalBallPrefab;
    /// <summary>
    /// Pegs already given a pollen effect this shot, so each peg gets at most one; cleared in
    /// OnShotEnd.
    /// </summary>
    private List<Peg> _pegsWithPollen = new List<Peg>();

    // Bees
    Shooter _primaryShooter;

    float _spaceInDegrees;
    float _startOffsetInDegrees;

    /// <summary>
    /// Slot 0 is the shooter's own next ball and the rest are spawned; slots become null after
    /// OnShotEnd or a lightning strike, so readers check for null.
    /// </summary>
    PegglePhysicsComponent[] _shotgunBallPhysics;

    /// <summary>
    /// Seconds per full revolution of the waiting balls; width and height are the ellipse's
    /// horizontal and vertical radii.
    /// </summary>
    public float spinAnimationDuration = 2f;
    public float spinAnimationWidth = 0.7f;
    public float spinAnimationHeight = 0.2f;

    /// <summary>
    /// Waiting balls shrink to the min scale at the top of the ellipse and grow to the max at the
    /// bottom.
    /// </summary>
    public float spinAnimationMinScale = 0.7f;
    public float spinAnimationMaxScale = 1.1f;
    float _spinningScaleDiff;

    const ObjectPoolManager.PoolType _hitEffectPoolType = ObjectPoolManager.PoolType.PegPollen;
    const int _hitEffectPoolSize = 10;

    /// <summary>
    /// Local offsets for each slot, reapplied at firing time and during guide simulation so both
    /// start from the same place.
    /// </summary>
    Vector3[] _ballFiringPositions;
    float _beeBallOriginalScale;
    /// <summary>
    /// Set in OnShotSetup and cleared when the balls are fired or destroyed; gates both Update's
    /// animation and ShootShotgunBalls.
    /// </summary>
    bool _isSpinning;
    public bool isSpinning
    {
        get { return _isSpinning; }
    }

    private const float TWO_PI = Mathf.PI * 2;

    /// <summary>
    /// Reused between guide updates; GetGuideSimulationPaths hands out these same lists, so callers
    /// see them overwritten on the next call.
    /// </summary>
    private List<SexyVector2> _leftPath = new List<SexyVector2>();
    private List<SexyVector2> _rightPath = new List<SexyVector2>();
    private HashSet<MonoBehaviour> _collisionObjectSet = new HashSet<MonoBehaviour>();
    private List<SexyVector2> _collisionPoints = new List<SexyVector2>();


    private void Start()
    {
        _primaryShooter = Managers.objectRegistry.primaryShooter;

        _shotgunBallPhysics = new PegglePhysicsComponent[numBallsToShoot];
        _originalBallPrefab = _primaryShooter.ballPrefab;
        _originalGraphicSize = _primaryShooter.ballGraphicsScale;
        _originalColliderSize = _primaryShooter.ballColliderSize;
        // Angle between neighbouring balls; the Max gives a divisor of 1 for a single ball instead
        // of zero.
        _spaceInDegrees = fireRangeInDegrees / Mathf.Max(1f, numBallsToShoot - 1f);
        // The fan starts half the range to one side so it is centred on the aim.
        _startOffsetInDegrees = -fireRangeInDegrees * .5f;
        _spinningScaleDiff = spinAnimationMaxScale - spinAnimationMinScale;

        _ballFiringPositions = new Vector3[numBallsToShoot];

        // Lets the start of fever restore the normal ball look while the power is on.
        Managers.feverManager.OnFeverStateChanged += OnFeverStateChanged;
    }

    public override void ActivationSetup(Peg activatingPeg, PhysShape activatingCollider)
    {
        // DeactivatePower shows the guide hit object again.
        Managers.objectRegistry.primaryShooter.SetGuideHitObjectInvisible(true);
    }

    public override void DeactivatePower()
    {
        Managers.objectRegistry.primaryShooter.SetGuideHitObjectInvisible(false);
    }

    /// <summary>
    /// Returns the live array, not a copy, and its slots can be null.
    /// </summary>
    public PegglePhysicsComponent[] GetBallPhysics()
    {
        return _shotgunBallPhysics;
    }
		
    public override void OnShotSetup()
    {
        base.OnShotSetup();

        if (_activeDuringThisShot)
        {
            // If previous shotgun is not released, or quickSnap has already ruined a spin, don't do it
            bool preventShotgunSpin = _isSpinning && SharedManagers.boostManager.IsLightningStrikeActive();
            if (preventShotgunSpin) 
            {
                return;
            }

            // create all the balls
            GameObject firstBallToToggle = _primaryShooter.nextBall;
            // Slot 0 reuses the ball the shooter already prepared instead of spawning one.
            PegglePhysicsComponent firstPhysicsSequenceToToggle = firstBallToToggle.GetComponent<PegglePhysicsComponent>();
            _shotgunBallPhysics[0] = firstPhysicsSequenceToToggle;

            PhysWorld physWorld = Managers.physLibManager.GetWorld();// will be null if it hasn't been made yet.
            Transform firePoint = _primaryShooter.firePoint.transform;
            // Centres the row by starting half the total span to the left; for example, -0.1 × 3 ×
            // 0.5 = -0.15 for 4 balls.
            float startOffset = -cannonBallSpacing * (numBallsToShoot - 1)  * 0.5f;

            Vector3 ballFiringPosition = Vector3.zero;
            ballFiringPosition.x = startOffset;

            firstBallToToggle.transform.localPosition = ballFiringPosition;				
            _ballFiringPositions[0] = ballFiringPosition;

            for (int i = 1; i < numBallsToShoot; i ++)
            {
                ballFiringPosition.x = startOffset + cannonBallSpacing * i;
                ballFiringPosition.z += 0.001f; // Avoid z - fighting - these balls are stacked at same location!!
                // Spawned at the fire point, then given its slot's local offset so the row matches
                // _ballFiringPositions.
                GameObject nextBall = _primaryShooter.SpawnBall(firePoint.position, firePoint);
                nextBall.transform.localPosition = ballFiringPosition;
                _ballFiringPositions[i] = ballFiringPosition;
                PegglePhysicsComponent nextPhysicsSequence = nextBall.GetComponent<PegglePhysicsComponent>();
                _shotgunBallPhysics[i] = nextPhysicsSequence;

                // If physworld is initialized, toggle the ball back off
                if (physWorld != null && i > 0 && i < numBallsToShoot - 1)
                {
                    nextPhysicsSequence.Toggle(physWorld);
                }
            }

            _isSpinning = true;

            // Increasing ball count might cause us to need more hit effects. Resize that pool.
            Managers.objectPoolManager.pools[(int)_hitEffectPoolType].SetPoolSize(_hitEffectPoolSize);
        }
    }

    /// <summary>
    /// Places each waiting ball on an ellipse in local space, phase-shifted by i/numBallsToShoot of
    /// a turn so the balls are evenly spaced; with 4 balls they sit a quarter turn apart. It
    /// returns early when not spinning or when slot 0 is empty, since slot 0 supplies the shared
    /// rotation.
    /// </summary>
    void Update()
    {
        if (!_isSpinning)
        {
            return;
        }
        Shooter shooter = Managers.objectRegistry.primaryShooter;
        if (_shotgunBallPhysics[0] == null)
        {
            return;
        }
        Quaternion nominalRotation = _shotgunBallPhysics[0].gameObject.transform.localRotation;

        float animationOffset = 1f / numBallsToShoot;
        Transform firePoint = _primaryShooter.firePoint.transform;

        for (int i = 0; i < numBallsToShoot; i++)
        {
            if (_shotgunBallPhysics[i] == null)
            {
                continue;
            }
            GameObject bee = _shotgunBallPhysics[i].gameObject;
            float animationTime = (Time.time / spinAnimationDuration + animationOffset * i) * TWO_PI;
            float spinningAnimation = Mathf.Sin(animationTime);
            // z moves with the vertical position by up to ±0.1, so balls at the top and bottom of
            // the ellipse separate in depth.
            Vector3 localPosition = new Vector3(Mathf.Cos(animationTime) * spinAnimationWidth, spinningAnimation * spinAnimationHeight, (0.1f) * spinningAnimation);

            Transform beeTransform = bee.transform;
            beeTransform.localPosition = localPosition;
            beeTransform.localRotation = nominalRotation;
            // Example: with min 0.7 and max 1.1, sin = 1 gives 1.1 - 0.4 = 0.7 and sin = -1 gives
            // 1.1, each times the shooter's graphics scale.
            beeTransform.localScale = shooter.ballGraphicsScale * Vector3.one * (spinAnimationMaxScale - _spinningScaleDiff * (0.5f + 0.5f * spinningAnimation));

            // Flips the sprite while the ball is in the lower half of the ellipse.
            UpdateBeeFacing(bee, localPosition.y);
        }
    }

    /// <summary>
    /// Fires all waiting balls once; the spinning flag is cleared first, so repeat calls do
    /// nothing. Each ball is put back at its firing slot and normal scale, its physics shape is
    /// moved to match, and it is launched along its fan angle.
    /// </summary>
    public void ShootShotgunBalls(GameObject gameObject, Vector3 fireDirection)
    {
        if (!_isSpinning)
        {
            return;
        }

        _isSpinning = false;

        for (int i = 0; i < numBallsToShoot; i ++)
        {
            // Expects every slot to be filled, as OnShotSetup leaves them.
            _shotgunBallPhysics[i].MarkDirty();
        }

        // Builds the physics world if the board has not started the shot yet, so the Toggle and
        // AddPhysicsToWorld calls below have a world.
        if (Managers.boardManager.state == BoardManager.State.ReadyToShoot)
        {
            Managers.physLibManager.SetupWorld(true);
        }

        PhysWorld physWorld = Managers.physLibManager.GetWorld();
        Shooter primaryShooter = Managers.objectRegistry.primaryShooter;
        for(int i = 0; i < numBallsToShoot; i ++)
        {
            PegglePhysicsComponent physics = _shotgunBallPhysics[i];
            // Picks up the interior balls that OnShotSetup switched off.
            if (!physics.areCollisionsEnabled)
            {
                physics.Toggle(physWorld);
                physics.AddPhysicsToWorld(physWorld);
            }

            GameObject ball = physics.gameObject;

            Transform ballTransform = ball.transform;

            // Should be in cached position as set above.
            ballTransform.localPosition = _ballFiringPositions[i];

            // Normalize scale for non-constant situations;
            ballTransform.localScale = primaryShooter.ballGraphicsScale * Vector3.one;

            PhysShape physShape = physics.GetPhysShape();
            if (physShape != null)
            {
                // Syncs the physics shape with the drawn ball so the launch starts from the firing
                // slot rather than the last spin position.
                physShape.SetPos(ballTransform.position.x, ballTransform.position.y);
            }

            // shoot the bug.
            float offsetInDegrees = _startOffsetInDegrees + (i * _spaceInDegrees);
            Quaternion rotation = Quaternion.Euler(0f, 0f, offsetInDegrees);
            Vector3 usedFireDirection = rotation * fireDirection;

            Ball ballBall = ball.GetComponent<Ball>();
            ballBall.OnBallCollision += OnBallCollision;

  
            // Faces the sprite along the horizontal part of the launch direction.
            UpdateBeeFacing(ball, usedFireDirection.x);

            ballBall.StartBallTrail(ballTrailPrefab, true);

            _primaryShooter.ShootBall(ball, physics, usedFireDirection);
        }
    }

    /// <summary>
    /// Clears per-shot state; nulling the slots stops Update's animation, and the prefab is chosen
    /// again for the next shot.
    /// </summary>
    public override void OnShotEnd()
    {
        base.OnShotEnd();

        _pegsWithPollen.Clear();

        for(int i = 0; i < numBallsToShoot; i ++)
        {
            _shotgunBallPhysics[i] = null;
        }
            
        // return to our normal state and update this accordingly so new balls have the new look. 
        SetupShotgunBallPrefab();
    }

    /// <summary>
    /// Chooses the shooter's ball look for the next shot: the shotgun prefab and scaled sizes when
    /// active, the originals otherwise.
    /// </summary>
    public void SetupShotgunBallPrefab()
    {
        Shooter shooter = Managers.objectRegistry.primaryShooter;
        PegManager pegManager = Managers.pegManager;

        if (WillBeActiveDuringNextShot())
        {
            shooter.ballPrefab = shotgunBallPrefab;

            shooter.ballGraphicsScale = _originalGraphicSize * shotgunBallScale;
            shooter.ballColliderSize = _originalColliderSize * shotgunBallScale;

            pegManager.isPulseFxEnabled = false;
            // Removing before adding keeps exactly one OnPegHit subscription however often this
            // runs.
            pegManager.OnPegTouched -= OnPegHit;
            pegManager.OnPegTouched += OnPegHit;
        }
        else // Restore shooter to normal if shotgun turned off
        {
            shooter.ballPrefab = _originalBallPrefab;
            shooter.ballGraphicsScale = _originalGraphicSize;
            shooter.ballColliderSize = _originalColliderSize;

            pegManager.isPulseFxEnabled = true;
            pegManager.OnPegTouched -= OnPegHit;
        }
    }


	/// <summary>
	/// On entering fever, restores the original prefab and sizes; pulse effects and the OnPegHit
	/// subscription are left as they are.
	/// </summary>
	void OnFeverStateChanged ( FeverManager.State state )
	{
		switch( state )
		{
		case FeverManager.State.Fevering:
			Shooter shooter = Managers.objectRegistry.primaryShooter;
			shooter.ballPrefab = _originalBallPrefab;

			shooter.ballGraphicsScale = _originalGraphicSize;
			shooter.ballColliderSize = _originalColliderSize;
			break;
		}
	}

    // add a particle to the scene per-ball for each peg it hits.
    void OnPegHit(Peg peg, PhysShape toucher)
    {
        // Pollen appears only while this power is active for a shot in progress.
        if (_activeDuringThisShot && Managers.boardManager.state == BoardManager.State.ShotInProgress)
        {
            if (toucher == null)
            {
                return;
            }


            // Gotta make sure that fever balls don't make pollen since that's not what we want
            // Check if truly shotgun ball first

            object userDat = toucher.GetUserData();
            // Touchers whose user data is not a Ball are ignored.
            Ball ball = userDat as Ball;

            if (ball == null || ball.isFeverBall)
            {
                return;
            }



            // Each peg gets one effect per shot, and pegs with collisions off are skipped.
            if (!_pegsWithPollen.Contains(peg) && peg.areCollisionsEnabled)
            {
                _pegsWithPollen.Add(peg);
                Transform pegTransform = peg.gameObject.transform;
                Managers.effectManager.PlayPooledParticleEffect(_hitEffectPoolType, pegTransform.position, null, pegTransform);
            }

        }

    }

    /// <summary>
    /// Mirrors the sprite when velocityX is negative; objects without a tk2dSprite are left alone.
    /// </summary>
    void UpdateBeeFacing(GameObject bee, float velocityX)
    {
        tk2dSprite beeSprite = bee.GetComponent<tk2dSprite>();
        if (beeSprite != null)
        {
            beeSprite.FlipX = velocityX < 0;
        }
    }

    /// <summary>
    /// Runs on each fired ball's collision. It applies extraHitParams to the hit object when its
    /// user data is a PegglePhysicsComponent, then refreshes every ball's facing from its current
    /// horizontal velocity, since a bounce can reverse it.
    /// </summary>
    void OnBallCollision(PhysShape shape)
    {
        if (shape == null)
        {
            return;
        }

        PegglePhysicsComponent physics = shape.GetUserData() as PegglePhysicsComponent;
        if (physics != null)
        {
            extraHitParams.HitPhysicsObject(physics);
        }

        for (int i = 0; i < numBallsToShoot; i++)
        {
            PegglePhysicsComponent shotgunPhysics = _shotgunBallPhysics[i];
            if (shotgunPhysics != null) { 
                UpdateBeeFacing(shotgunPhysics.gameObject, shotgunPhysics.GetPhysShape().GetVelocity().x);
            }
        }
    }

    /// <summary>
    /// Recomputes only while shooting is possible and physics is unpaused; otherwise the previous
    /// paths are returned. The first and last slots stand for the fan's edges. Both paths are
    /// clipped, and the longer one (the right on a tie) is stretched: with guideLength 10, left 7
    /// and right 9, the right path gains 1 and the left stays at 7.
    /// </summary>
    public void GetGuideSimulationPaths(out List<SexyVector2> leftPath, out List<SexyVector2> rightPath)
    {
        if (Managers.boardManager.canShoot && !Managers.physLibManager.paused)
        {
            SimulateOneBall(0, _leftPath);
            SimulateOneBall(numBallsToShoot - 1, _rightPath);

            float leftTotalMagnitude = EnsurePathIsShorterThanGuideLength(ref _leftPath);
            float rightTotalMagnitude = EnsurePathIsShorterThanGuideLength(ref _rightPath);

            if (leftTotalMagnitude > rightTotalMagnitude)
            {
                EnsurePathHasGuideLength(leftTotalMagnitude, ref _leftPath);
            }
            else
            {
                EnsurePathHasGuideLength(rightTotalMagnitude, ref _rightPath);
            }
        }

        leftPath = _leftPath;
        rightPath = _rightPath;
    }

    /// <summary>
    /// Runs the active shooter's simulation for one slot, writing into path. The ball is moved to
    /// its firing slot for the run and put back afterwards, so the spin animation is undisturbed.
    /// </summary>
    void SimulateOneBall(int ballIndex, List<SexyVector2> path)
    {
        GameObject bee = _shotgunBallPhysics[ballIndex].gameObject;

        if (bee == null)
        {
            return;
        }

        float ballScale = 1;
        int refractionCount = 1;

        // One simulation step matches the fixed physics step, scaled by the manager's multiplier.
        float deltaTime = Time.fixedDeltaTime * Managers.physLibManager.timeStepMultiplier;

        _collisionPoints.Clear();
        _collisionObjectSet.Clear();
        path.Clear();

        Transform beeTransform = bee.transform;
        Vector3 originalLocalPosition = beeTransform.localPosition;

        beeTransform.localPosition = _ballFiringPositions[ballIndex];

        Vector3 fireDirection = GetFireDirection(ballIndex);

        Shooter shooter = Managers.objectRegistry.activeShooter;

        shooter.SimulateOneBall(bee, fireDirection, deltaTime, ballScale, refractionCount, _collisionPoints, _collisionObjectSet, out int totalRefractions, true, path);

        beeTransform.localPosition = originalLocalPosition;
    }

    /// <summary>
    /// Sums segment lengths and cuts the path at the first segment that would push the total past
    /// guideLength, returning the kept length. Example with guideLength 10 and segments 4, 4, 4:
    /// after 8 the third segment would reach 12, so points from index 3 on are removed and 8 is
    /// returned. Paths of zero or one point return 0.
    /// </summary>
    float EnsurePathIsShorterThanGuideLength(ref List<SexyVector2> path)
    {
        float pathTotalMagnitude = 0;
        for (int i = 1, endIndex = path.Count; i < endIndex; i++)
        {
            float distance = (path[i] - path[i - 1]).Magnitude();
            if (pathTotalMagnitude + distance > guideLength)
            {
                path.RemoveRange(i, endIndex - i);
                break;
            }

            pathTotalMagnitude += distance;
        }

        return pathTotalMagnitude;
    }

    /// <summary>
    /// Adds one point past the end, along the last segment's direction, covering the missing
    /// length; for example, a total of 8 out of 10 adds a point 2 further on. It reads the last two
    /// points, so the path needs at least two.
    /// </summary>
    void EnsurePathHasGuideLength(float totalMagnitude, ref List<SexyVector2> path)
    {
        if (totalMagnitude < guideLength)
        {
            // Extend the guide's end point
            int count = path.Count;
            SexyVector2 end = path[count - 1];
            SexyVector2 direction = (end - path[count - 2]).Normalize();
            path.Add(end + (guideLength - totalMagnitude) * direction);
        }
    }

    /// <summary>
    /// Rotates the active shooter's aim about z by the slot's fan angle; with 30 degrees and 4
    /// balls, index 2 gets -15 + 2 × 10 = 5 degrees.
    /// </summary>
    public Vector3 GetFireDirection(int index)
    {
        Vector3 initialFireDirection = Managers.objectRegistry.activeShooter.GetFireDirection(false);
        float offsetInDegrees = _startOffsetInDegrees + (index * _spaceInDegrees);
        Quaternion rotation = Quaternion.Euler(0, 0, offsetInDegrees);
        Vector3 usedFireDirection = rotation * initialFireDirection;
        return usedFireDirection;
    }

	// Destroy all the balls
	// We'll get a new set of balls generated upon next shot
	// This reverts the board state to basically before all the rest of
	// the shotgun balls are generated
	public void DisableBeesForLightningStrike()
	{
		for (int index = 0; index < numBallsToShoot; ++index)
		{
			PegglePhysicsComponent beePhysicsComponent = _shotgunBallPhysics[index];
			if (beePhysicsComponent != null)
			{
				// Slot 0 is destroyed too, and that is the ball the shooter prepared.
				Destroy(beePhysicsComponent.gameObject);
				_shotgunBallPhysics[index] = null;
			}
			_isSpinning = false;
		}
	}
}
