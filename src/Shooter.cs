/*
 * Controls one cannon on the board: it aims at a screen or world point with a short brute-force
 * angle search, keeps the barrel inside per-side rotation limits, and fires the loaded ball once
 * shot refinement and the cannon animation have finished. Each frame, Update advances any pending
 * shot refinement by one batch and then runs a throwaway physics simulation of the loaded ball;
 * the simulated path becomes the dotted guide, and the guide-hit marker goes on the last collision
 * point. After the shot, FixedUpdate scrolls the guide away one point per physics step. Shooters
 * with canCatchBall act as catchers: they join a shared static list, add capture circles to every
 * guide simulation so guides end on them, and take over any live ball that enters their capture
 * radius. The firing sequence runs from Shoot, which sets the refinement counters, through Update,
 * which drains them, to a delayed action that aims and plays the clip, and finally
 * ShootAnimationCompleted, which launches the ball.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;
using UnityEngine;

public class Shooter : MonoBehaviour {
    /// <summary>
    /// Localization key that ShowFreeBallText looks up for the floating free-ball text.
    /// </summary>
    private const string FreeBallTextKey = "FreeBallText";
    /// <summary>
    /// The guide is drawn in its slide style only when the simulation reports at least this many
    /// slide pegs (2).
    /// </summary>
    private const int minSlidePegCount = 2;
    /// <summary>
    /// Shared by every Shooter instance and created lazily in Start with room for two. Only
    /// catchers (canCatchBall) are added, and OnDestroy removes them. SimulateOneBall reads the
    /// list to add capture circles to the physics world.
    /// </summary>
    private static List<Shooter> _shooterCatchers;

    public GameObject rotationPoint;
    public GameObject firePoint;
    public GameObject ballPrefab;
    public GameObject splitCannon;
    public GameObject splitCannonFirePoint;
    public GameObject splitCannonGuideHitObject;
    public GameObject cannonFrame;
    public GameObject masterFrame;
    public GameObject bossFrame;
    public GameObject masterCover;

    /// <summary>
    /// Launch speed: multiplied with the unit fire direction both in the guide simulation and in
    /// ShootBall, and used as the speed in AimAtWorldPoint's trajectory search.
    /// </summary>
    public float ballVelocity;

	/// <summary>
	/// Limit in degrees on local z on each side of 0 for ordinary cannons. Catchers instead use the
	/// side-up/side-down pair, assigned to left and right according to _isRightSideShooter.
	/// </summary>
	public float maxRotationDegrees = 110f;
	public float maxRotationSideUp = 85f;
	public float maxRotationSideDown = 20f;

	/// <summary>
	/// Default ball sprite scale and collider radius. SpawnBall replaces both with the small-ball
	/// pair when the "Use smaller ball" preference is on.
	/// </summary>
	public float ballGraphicsScale = 0.65f;
	public float ballColliderSize = 0.2f;
	public float smallBallTestGraphicsScale = 0.45f;
	public float smallBallTestColliderSize = 0.13f;
	public Color shooterTrailStart = new Color(1f, 1f, 1f, 0.7f);
	public Color shooterTrailEnd   = new Color(1f, 1f, 1f, 0.2f);
	public Color normalTrailStart  = new Color(1f, 1f, 1f, 0.2f);
	public Color normalTrailEnd    = new Color(1f, 1f, 1f, 0.2f);
	/// <summary>
	/// Tint applied to the guide-hit marker every time UpdateSimulationPath moves it.
	/// </summary>
	public Color guideHitColor = new Color(1f, 1f, 1f, 0.5f);

	/// <summary>
	/// Each pair limits the guide simulation: seconds of simulated flight and the number of counted
	/// collisions. Update picks one pair per frame from the active master power, and reaganing or
	/// the full-guide preference overrides all the others.
	/// </summary>
	public float defaultTrailTimeLimit  = 2f;
	public int   defaultTrailMaxCollisions = 1;
	public float superGuideTrailTimeLimit = 6f;
	public int   superGuideTrailMaxCollisions = 2;
	public float evilBjornTrailTimeLimit  = 9f;
    public int   evilBjornTrailMaxCollisions = 3;
	public float reaganingTrailTimeLimit  = 25f;
	public int   reaganingTrailMaxCollisions = 100;
	public float goodFnordTrailTimeLimit  = 9f;
	public int   goodFnordTrailMaxCollisions = 3;

	public tk2dSpriteAnimator cannonAnimator;
	public tk2dSpriteAnimator cannonAnimatorFront;

	public tk2dTextMesh masterPowerCounter;
	public tk2dSprite ballCounterBgSprite;
	public tk2dSprite ballTubeSprite;

	/// <summary>
	/// When true, Start loads a ball, and PreAnimationShotSetup spawns a hidden one if the cannon
	/// fires while empty.
	/// </summary>
	public bool spawnBallAtStart = true;
    public GameObject guideHitObject;
    public GameObject guideHitSlimeFX;
	public float masterCoverTweenTime;
	public iTween.EaseType masterCoverOpenTweenEaseType;
	public iTween.EaseType masterCoverCloseTweenEaseType;

    public delegate void RotationEvent(GameObject shooterGameObject, float angle);

    public GameObject nextBall {
        get { return _nextBall; }
    }

    public ShooterCharacter character {
        get { return _character; }
    }

    /// <summary>
    /// Radius of the loaded ball's SphereCollider, refreshed by SpawnNextBall. AimAtWorldPoint adds
    /// it to the barrel length.
    /// </summary>
    private float _ballRadius = 1f;
    /// <summary>
    /// Zero means not yet measured. It is filled lazily from this object's SphereCollider, and only
    /// for catchers, so for other shooters it stays 0.
    /// </summary>
    private float _ballCaptureRadius;

    /// <summary>
    /// -1 means no refinement is pending, which Shoot requires. A positive value is the number of
    /// samples still to take, and 0 means refinement is done and the delayed shot may fire.
    /// PreAnimationShotSetup sets it back to -1.
    /// </summary>
    private int _shotRefinementIterationsToGo = -1;

    /// <summary>
    /// Angular range handed to the shot refinement manager. It shrinks by a factor of 0.8 after
    /// each batch, for example 0.25, then 0.2, then 0.16.
    /// </summary>
    private float _shotRefinementAngularRange;
    /// <summary>
    /// Quality fraction passed through to the refinement manager. The player always uses 1, while
    /// boss shots use the boss battle manager's value.
    /// </summary>
    private float _shotRefinementQualityFraction = 1f;
    /// <summary>
    /// Seconds left in the boss aiming ease, or -1 when none is running. The delayed fire in Shoot
    /// waits until this is 0 or less.
    /// </summary>
    private float _aimingTimeToGo = -1f;
    /// <summary>
    /// Refinement samples per player shot, and the maximum number taken per frame. For example, 25
    /// with 10 per frame runs as batches of 10, 10 and 5.
    /// </summary>
    public int shotRefinementIterationsTotal = 10;
    public int shotRefinementIterationsPerFrame = 10;
    public float playerShotRefinementAngularRange = 0.25f;

    /// <summary>
    /// The loaded ball, parented under firePoint. It is null from the moment PostAnimationShootBall
    /// launches it until the next spawn.
    /// </summary>
    private GameObject _nextBall;
    public bool canCatchBall = false;

    private ShooterCharacter _character;

	/// <summary>
	/// Ball icon arrays. Icon i is active exactly when i is less than the matching remaining count.
	/// </summary>
	public GameObject[] balls;
	public GameObject[] duelPlayerBalls;
	public GameObject[] duelBossBalls;
	private int _remainingBalls;
	private int _duelPlayerRemainingBalls;
	private int _duelBossRemainingBalls;
	public tk2dTextMesh freeBallText;
	/// <summary>
	/// Number of overlapping free-ball text displays still running. The text is hidden only when
	/// this drops back to 0.
	/// </summary>
	private int _freeBallTextCounter;
	public float freeBallTextTime;
	public float freeBallTextTweenY = 1.0f;
	private Vector3 _freeBallTextInitialPosition;
	public GameObject characterRoot;
	public tk2dSprite backingSprite;
	public FreeBallMeter freeBallMeter;
    /// <summary>
    /// Receives this GameObject and the final local z angle after every Rotate call.
    /// </summary>
    public RotationEvent rotationEvent;

	public GameObject bjornCannonShotEffectPrefab;

    /// <summary>
    /// Captured in Start so that SetGuideHitSprite can restore the marker's original sprite and
    /// scale.
    /// </summary>
    private string  _defaultGuideHitSpriteName;
    private tk2dSpriteCollectionData _defaultGuideHitSpriteCollection;
    private Vector3 _defaultGuideHitSpriteScale;

    /// <summary>
    /// The main guide path. Once Update has run, it refers to the same list as
    /// _simulationPathStorage, and FixedUpdate trims points off its front.
    /// </summary>
    private List<SexyVector2> _simulationPath;
    // simulation
    // We store the simulation list length in a member variable so that
    // if we recalculate it (say, due to a refinement), there won't be
    // any size jumping and the guides won't look  funny.
    private List<SexyVector2> _simulationPathStorage = new List<SexyVector2>();
    /// <summary>
    /// Collision points of the most recent guide simulation, cleared at the start of every
    /// UpdateSimulationPath call. The last entry positions the guide-hit marker.
    /// </summary>
    private List<SexyVector2> _collisionPoints      = new List<SexyVector2>();
    /// <summary>
    /// Every MonoBehaviour the simulated ball touched, filled by the physics world. SimulateOneBall
    /// scans it for objects that end the simulation.
    /// </summary>
    private HashSet<MonoBehaviour> _collisionObjectList  = new HashSet<MonoBehaviour>();
    /// <summary>
    /// Scroll offset for the guide's dashes. It grows by the length of each segment FixedUpdate
    /// removes and shrinks by the renderer's motionSpeed every Update.
    /// </summary>
    private float    _guideOffset;
    /// <summary>
    /// Result of the latest refinement batch. It is null until a batch runs and is cleared again in
    /// PreAnimationShotSetup.
    /// </summary>
    private ShotDetails   _bestShot;
    /// <summary>
    /// Slide peg count of the last main simulation, compared against minSlidePegCount when the
    /// guide is drawn.
    /// </summary>
    private int      _slidePegCount = 0;

    // split cannon
    private bool _splitCannonEnabled = false;
    private GameObject _splitCannonBall;
    /// <summary>
    /// Null while the split cannon is off. EnableSplitCannon creates it and sets it back to null
    /// when the cannon is disabled.
    /// </summary>
    private List<SexyVector2> _splitCannonSimulationPath;
    private float _splitCannonGuideOffset;
    private int _splitCannonSlidePegCount = 0;

    /// <summary>
    /// Set in Start only for catchers placed at positive x. It swaps which rotation limit applies
    /// to which side.
    /// </summary>
    private bool _isRightSideShooter = false;

    private bool _started = false;

    /// <summary>
    /// Ensures the first-shot telemetry coordinates are recorded only once per instance.
    /// </summary>
    private bool _hasFiredFirstShot = false;

    // animation
    private tk2dSpriteAnimationClip _animationClip;
    /// <summary>
    /// Clips played on the next shot: the default clips, or a master power's custom clips on the
    /// primary shooter.
    /// </summary>
    private tk2dSpriteAnimationClip _animationClipFront;
    /// <summary>
    /// When true, UpdateSimulationPath keeps the guide-hit marker hidden even when there are
    /// collision points.
    /// </summary>
    private bool _hideGuideHitObject;

    private LineRenderer _lineRenderer;
    private GuideRenderer _guideRenderer;
    /// <summary>
    /// Z position restored on the front animator by SpawnNextBall, after ShootAnimationCompleted
    /// has moved it to just below the rear animator's z.
    /// </summary>
    private float originalCannonAnimatorFrontZ;

    /// <summary>
    /// Set for each accepted shot and cleared again by a delayed action.
    /// </summary>
    [HideInInspector]
    public bool justShotBall = false;

    /// <summary>
    /// Registers catchers, hooks into the animator and manager events, optionally loads a ball, and
    /// caches components and the default guide sprite. _started becomes true only after all of this
    /// has run.
    /// </summary>
    private void Start() {
        if (canCatchBall) {
            // The list is static, so only the first catcher to start creates it; later catchers
            // append to the same list.
            if (_shooterCatchers == null) {
                _shooterCatchers = new List<Shooter>(2);
            }
            _shooterCatchers.Add(this);
        }

        // ShootAnimationCompleted is what actually launches the ball on the animated firing path,
        // so this subscription is required for non-immediate shots to fire.
        cannonAnimator.AnimationCompleted += ShootAnimationCompleted;
        _animationClip = cannonAnimator.DefaultClip;
        if (cannonAnimatorFront != null) {
            _animationClipFront = cannonAnimatorFront.DefaultClip;
        }

        if (cannonAnimatorFront != null) {
            originalCannonAnimatorFrontZ = cannonAnimatorFront.gameObject.transform.position.z;
        }

        // SpawnNextBall runs before _character and the renderers are cached; it uses none of them.
        if (spawnBallAtStart) {
            SpawnNextBall();
        }

        _character     = GetComponent<ShooterCharacter>();
        _lineRenderer  = GetComponent<LineRenderer>();
        _guideRenderer = GetComponent<GuideRenderer>();

        // guideHitObject must carry a tk2dSprite here, because its sprite name, collection and
        // scale become the defaults that SetGuideHitSprite restores.
        tk2dSprite sprite = guideHitObject.GetComponent<tk2dSprite>();
        _defaultGuideHitSpriteName = sprite.CurrentSprite.name;
        _defaultGuideHitSpriteCollection = sprite.Collection;
        _defaultGuideHitSpriteScale = sprite.scale;

        Managers.serializationManager.OnStateSnapshotRestored += OnStateSnapshotRestored;

        // Only catchers on the right of x = 0 count as right-side. Every other shooter keeps false
        // and uses the symmetric limit.
        _isRightSideShooter = canCatchBall && transform.position.x > 0 ? true : false;

        Managers.masterPowersManager.OnMasterPowerActivate += OnMasterPowerActivate;
        Managers.masterPowersManager.OnMasterPowerDeactivate += OnMasterPowerDeactivate;
        Managers.masterPowersManager.OnMasterChanged += OnMasterChanged;
        Managers.boardManager.OnStateChanged += OnBoardStateChanged;

        Managers.boardManager.OnShotFinished += OnShotFinished;

        _started = true;

        if (freeBallText != null) {
            _freeBallTextInitialPosition = freeBallText.transform.localPosition;
        }
    }

    /// <summary>
    /// Unsubscribes everything that Start subscribed and takes a catcher out of the shared static
    /// list.
    /// </summary>
    private void OnDestroy()
    {
        if (canCatchBall) {
            _shooterCatchers.Remove(this);
        }

        cannonAnimator.AnimationCompleted -= ShootAnimationCompleted;

        Managers.serializationManager.OnStateSnapshotRestored -= OnStateSnapshotRestored;

        Managers.masterPowersManager.OnMasterPowerActivate -= OnMasterPowerActivate;
        Managers.masterPowersManager.OnMasterPowerDeactivate -= OnMasterPowerDeactivate;
        Managers.masterPowersManager.OnMasterChanged -= OnMasterChanged;

        Managers.boardManager.OnStateChanged -= OnBoardStateChanged;
        Managers.boardManager.OnShotFinished -= OnShotFinished;
    }

    /// <summary>
    /// Switches back to the default clips and shows their first frame, so the idle cannon matches
    /// the default look; it also hides the turn counter.
    /// </summary>
    private void OnMasterPowerDeactivate() {
        _animationClip = cannonAnimator.DefaultClip;
        tk2dSpriteAnimationFrame frame = _animationClip.frames[0];
        cannonAnimator.SetSprite(frame.spriteCollection, frame.spriteId);

        if (cannonAnimatorFront != null) {
            _animationClipFront = cannonAnimatorFront.DefaultClip;
            frame = _animationClipFront.frames[0];
            cannonAnimatorFront.SetSprite(frame.spriteCollection, frame.spriteId);
        }

        if (masterPowerCounter != null) {
            masterPowerCounter.gameObject.SetActive(false);
        }
    }

    private void OnMasterPowerActivate() {
        string shootClipName = Managers.masterPowersManager.currentMasterPower.customShooterClipName;
        // Custom shoot clips apply only to the primary shooter and only when the power names one.
        // The front animator looks up the same name with "Front" appended.
        if (!string.IsNullOrEmpty(shootClipName) && this == Managers.objectRegistry.primaryShooter) {
            _animationClip = cannonAnimator.GetClipByName(shootClipName);
            tk2dSpriteAnimationFrame frame = _animationClip.frames[0];
            cannonAnimator.SetSprite(frame.spriteCollection, frame.spriteId);

            if (cannonAnimatorFront != null) {
                _animationClipFront = cannonAnimatorFront.GetClipByName(shootClipName + "Front");
                frame = _animationClipFront.frames[0];
                cannonAnimatorFront.SetSprite(frame.spriteCollection, frame.spriteId);
            }
        }

        // The counter is shown only while the power has turns left. A result of 0 does not hide a
        // counter that is already visible.
        if (masterPowerCounter != null) {
            int numTurnsLeft = UpdateMasterPowerCounter();
            if (numTurnsLeft > 0) masterPowerCounter.gameObject.SetActive(true);
        }
    }

    private void OnShotFinished(Ball ball, bool ballInBucket, bool coinFlipShot) {
        UpdateMasterPowerCounter();
    }

    public List<SexyVector2> GetCollisionPoints() {
        return _collisionPoints;
    }

    /// <summary>
    /// Writes the active power's remaining turn count into the text mesh and returns it. It returns
    /// 0 when there is no counter, so callers treat that case as having no turns left.
    /// </summary>
    public int UpdateMasterPowerCounter() {
        if (masterPowerCounter != null) {
            int numTurnsActiveLeft = Managers.masterPowersManager.currentMasterPower.GetNumberOfTurnsLeftActive();
            masterPowerCounter.text = numTurnsActiveLeft.ToString();
            masterPowerCounter.Commit();
            return numTurnsActiveLeft;
        }

        return 0;
    }

    private void OnBoardStateChanged(BoardManager.State newState) {
        UpdateMasterCover(newState);
    }

    private void OnMasterChanged() {
        UpdateMasterFrame();
        UpdateMasterPowerCounter();
    }

    /// <summary>
    /// Frames change only during a boss battle, showing the boss frame while the boss controls the
    /// shooter; outside boss battles both frames are left as they are.
    /// </summary>
    private void UpdateMasterFrame() {
        if (masterFrame != null && bossFrame != null) {
            BossBattleManager bossBattleManager = Managers.bossBattleManager;
            if (bossBattleManager.isBossBattleActive) {
                if (bossBattleManager.isBossControllingShooter) {
                    bossFrame.SetActive(true);
                    masterFrame.SetActive(false);
                } else {
                    bossFrame.SetActive(false);
                    masterFrame.SetActive(true);
                }
            }
        }
    }

    /// <summary>
    /// Animates the cover by scrolling its material's main texture y offset through iTween rather
    /// than by moving the object. Revealing scrolls the offset down by 1 and deactivates the cover
    /// on completion; finishing a level activates it and scrolls up by 1, with no completion
    /// handler, so the cover stays visible.
    /// </summary>
    private void UpdateMasterCover(BoardManager.State newState) {
        if (masterCover != null) {
            Vector2 _mainTexOffset = masterCover.GetComponent<Renderer>().material.GetTextureOffset("_MainTex");
            Hashtable tweenconfig;

			// Board states other than RevealBoard and LevelFinished leave the cover alone.
			switch (newState) {
			case BoardManager.State.RevealBoard:
				// play animation to move it off shooter
				bool show = Application.loadedLevelName != "level000" &&
					(!Managers.boardManager.stageRemixParams.isStageRemixLevel ||
						Managers.masterPowersManager.currentMasterPower.masterPowerID != MasterPowersManager.MasterPowerID.NONE);
				// The reveal is skipped on the level named "level000", and on stage remix levels
				// unless a master power is selected.
				if (show) {
					tweenconfig = new Hashtable();
					// One full texture unit of travel: an offset of 0 tweens to -1.
					tweenconfig["from"] = _mainTexOffset.y;
					tweenconfig["to"] = _mainTexOffset.y - 1f;
					tweenconfig["easetype"] = masterCoverOpenTweenEaseType;
					tweenconfig["time"] = masterCoverTweenTime;
					// iTween calls OnMoveTweenUpdate by name on this GameObject with each tweened
					// value, and OnMoveTweenComplete at the end.
					tweenconfig["onupdate"] = "OnMoveTweenUpdate";
					tweenconfig["onupdatetarget"] = gameObject;
					tweenconfig["oncomplete"] = "OnMoveTweenComplete";
					tweenconfig["oncompletetarget"] = gameObject;
					iTween.ValueTo(gameObject, tweenconfig);
				}
				break;
			case BoardManager.State.LevelFinished:
				// play animation to cover up the shooter
				masterCover.SetActive(true); // turn the object on first
				// Same travel in the opposite direction, for example from -1 back to 0, with no
				// oncomplete, so the cover remains active.
				tweenconfig = new Hashtable();
				tweenconfig["from"] = _mainTexOffset.y;
				tweenconfig["to"] = _mainTexOffset.y + 1f;
				tweenconfig["onupdate"] = "OnMoveTweenUpdate";
                tweenconfig["onupdatetarget"] = gameObject;
				tweenconfig["easetype"] = masterCoverCloseTweenEaseType;
				tweenconfig["time"] = masterCoverTweenTime;
				iTween.ValueTo(gameObject, tweenconfig);
				break;
			}
        }
    }

	/// <summary>
	/// Replaces only the y component of the texture offset and keeps x.
	/// </summary>
	private void OnMoveTweenUpdate(float newValue) {
        Material m = masterCover.GetComponent<Renderer>().material;
        Vector2 _mainTexOffset = m.GetTextureOffset("_MainTex");
        _mainTexOffset.y = newValue;
        m.SetTextureOffset("_MainTex", _mainTexOffset);
	}

	private void OnMoveTweenComplete() {
		masterCover.SetActive(false);
	}

    public bool IsStarted() {
        return _started;
    }

    private void OnStateSnapshotRestored() {
    }

    /// <summary>
    /// Catchers ignore this call. Icons with index below count are shown, so a count of 3 with five
    /// icons shows icons 0 to 2, and a negative count hides them all. Update calls this every frame
    /// for the primary shooter.
    /// </summary>
    public void SetRemainingBalls(int count) {
        if (!canCatchBall) {
            _remainingBalls = count;
            for (int i = 0, balls_length = balls.Length; i < balls_length; i++) {
                balls[i].SetActive(i < _remainingBalls);
            }
        }
    }

    /// <summary>
    /// During a boss battle the count goes to the duel counters instead, to the player side
    /// whenever the boss is not controlling the shooter. Otherwise the count is lowered and the
    /// icon at the new count is hidden; for example, 3 becomes 2 and hides balls[2].
    /// </summary>
    public void DecrementRemainingBalls() {
        if (!canCatchBall) {
            BossBattleManager bossBattleManager = Managers.bossBattleManager;
            if (bossBattleManager.isBossBattleActive) {
                DecrementRemainingBallsForDuel(!bossBattleManager.isBossControllingShooter);
            } else {
                _remainingBalls--;
                // A gap of one from the board's count is tolerated, matching the -1 that Update
                // applies while a ball is loaded; only larger gaps are logged.
                if (Math.Abs(_remainingBalls - Managers.boardManager.ballCount) > 1) {
                    PDebug.LogWarning("Decrementing balls, count in Shooter = " + _remainingBalls + " but BoardManager count = " + Managers.boardManager.ballCount + ", something is wrong");
                }
                if (_remainingBalls >= 0 && _remainingBalls < balls.Length) {
                    balls[_remainingBalls].SetActive(false);
                } else {
                    PDebug.LogWarning("Remaining ball count is " + _remainingBalls + ", something is wrong");
                }
            }
        }
    }

    /// <summary>
    /// Shows the icon at the current count before raising it; for example, 2 shows balls[2] and
    /// then becomes 3. Catchers ignore this call.
    /// </summary>
    public void IncrementRemainingBalls() {
        if (!canCatchBall) {
            if (_remainingBalls >= 0 && _remainingBalls < balls.Length) {
                balls[_remainingBalls].SetActive(true);
            } else {
                PDebug.LogWarning("Too many balls for UI to display");
            }
            _remainingBalls++;
        }
    }

    /// <summary>
    /// Unlike the non-duel version, this does not check canCatchBall. The local balls array hides
    /// the field of the same name and selects the player or boss icons.
    /// </summary>
    public void SetRemainingBallsForDuel(int count, bool isPlayer) {
        if (isPlayer) {
            _duelPlayerRemainingBalls = count;
        } else {
            _duelBossRemainingBalls = count;
        }

        GameObject[] balls = (isPlayer ? duelPlayerBalls : duelBossBalls);

        for (int i = 0, ballsLength = balls.Length; i < ballsLength; i++) {
            balls[i].SetActive(i < count);
        }
    }

    /// <summary>
    /// Pre-decrements the chosen side's counter and hides the icon at the new value, skipping
    /// silently when the value is outside the array.
    /// </summary>
    public void DecrementRemainingBallsForDuel(bool isPlayer) {
        if (!canCatchBall) {
            int remainingBalls = 0;
            GameObject[] balls = (isPlayer ? duelPlayerBalls : duelBossBalls);
            if (isPlayer) {
                remainingBalls = --_duelPlayerRemainingBalls;
            } else {
                remainingBalls = --_duelBossRemainingBalls;
            }
            if (remainingBalls >= 0 && remainingBalls < balls.Length) {
                balls[remainingBalls].SetActive(false);
            }
        }
    }

    /// <summary>
    /// Loads a ball at firePoint: a new one, or a live ball taken over by a catcher. It clears the
    /// per-shot disable flag, puts the front animator back at its stored z, and marks the ball as
    /// shot from this cannon. It also applies an optional sprite override and the fever flag.
    /// </summary>
    public void SpawnNextBall(GameObject alreadyCreatedBall = null, string overrideSpriteID = null, bool isFeverBall = false) {
        _isShooterDisabledForCurrentShot = false;

        // When a caught ball is passed in, the previous _nextBall is not destroyed.
        if (_nextBall != null && alreadyCreatedBall == null) Destroy(_nextBall);

        if (cannonAnimatorFront != null) {
            cannonAnimatorFront.gameObject.transform.position = new Vector3(cannonAnimatorFront.transform.position.x, cannonAnimatorFront.transform.position.y, originalCannonAnimatorFrontZ);
        }

        _nextBall = SpawnBall(firePoint.transform.position, firePoint.transform, alreadyCreatedBall);

        Ball ballScript = _nextBall.GetComponent<Ball>();
        ballScript.lastShotFrom = this;

        if (!string.IsNullOrEmpty(overrideSpriteID)) {
            tk2dSprite ballSprite = _nextBall.GetComponent<tk2dSprite>();
            ballSprite.SetSprite(overrideSpriteID);
        }

        ballScript.isFeverBall = isFeverBall;

        // Reads the radius that SpawnBall has just set from the colliderSize chosen there.
        _ballRadius       = _nextBall.GetComponent<SphereCollider>().radius;
        if (isFeverBall) {
            ballScript.ActivateExtraFeverBallTrail();
        }
    }

    /// <summary>
    /// Adopts the given ball, or instantiates the prefab, then resets its position and rotation to
    /// the prefab's rotation, sets the collider radius and parents it under parent. The local scale
    /// is divided by this shooter's x scale; for example, a graphics scale of 0.65 with
    /// localScale.x 0.5 gives a local scale of 1.3.
    /// </summary>
    public GameObject SpawnBall(Vector3 position, Transform parent, GameObject alreadyCreatedBall) {
        float graphicsScale = ballGraphicsScale;
        float colliderSize = ballColliderSize;
        if (Preferences.Should("Use smaller ball")) {
            graphicsScale = smallBallTestGraphicsScale;
            colliderSize = smallBallTestColliderSize;
        }

        GameObject ball = alreadyCreatedBall ?? Instantiate(ballPrefab, position, ballPrefab.transform.rotation);
        ball.transform.position = position;
        ball.transform.rotation = ballPrefab.transform.rotation;

        SphereCollider collider = ball.GetComponent<SphereCollider>();
        collider.radius = colliderSize;

        ball.transform.parent = parent;
        ball.transform.localScale = Vector3.one * graphicsScale / transform.localScale.x;

        return ball;
    }

    public GameObject SpawnBall(Vector3 position, Transform parent) {
        return SpawnBall(position, parent, null);
    }

    /// <summary>
    /// Converts a screen point to world space with the main camera before aiming.
    /// </summary>
    public void AimAt(Vector3 aimPoint) {
        Vector3 worldAimPoint = Camera.main.ScreenToWorldPoint(aimPoint);
        AimAtWorldPoint(worldAimPoint);
    }

    /// <summary>
    /// Aims at a world point. The start angle is measured with y flipped, so a target straight
    /// below the pivot gives π/2, which maps to 0 degrees of z rotation, and a target level to the
    /// right maps to 90. Far targets then get a 20-step search for the angle whose arc passes
    /// through the target. The cannon turns by the difference through Rotate, so boss control and
    /// the rotation limits still apply.
    /// </summary>
    public void AimAtWorldPoint(Vector3 worldAimPoint) {
        // worldAimPoint2D is the tap point. the shooter aims at the tap point
        float orgX = rotationPoint.transform.position.x;
        float orgY = rotationPoint.transform.position.y;
        float aimX = worldAimPoint.x;
        float aimY = worldAimPoint.y;

        float angle = (float)Math.Atan2(orgY - aimY, aimX - orgX);

        SexyVector2 v = new SexyVector2(aimX - orgX, aimY - orgY);

        // invert the shot back up to match the tap a little bit
        float horizontalInversionAngle = Math.Abs((float)Math.Atan2(v.x, v.y));
        // The nudge grows with the square of the tap distance and is capped at 1 radian. For a tap
        // 100 units to the right: π/2 × 10000 × 0.0000013 ≈ 0.020 rad, added with the sign of v.x.
        horizontalInversionAngle *= v.MagnitudeSquared() * 0.0000013f;
        if (horizontalInversionAngle > 1) horizontalInversionAngle = 1;
        if (v.x < 0) horizontalInversionAngle *= -1;
        angle += horizontalInversionAngle;

        // we start our brute force search with this angle
        float bestAngle = angle;
        float bestScore = 1000000f;

        // set up a vertical plane, think 2D, that goes from the tap position to the ball
        float startXZ = orgX;
        // The reference launch point sits one unit above the pivot and, in the next step, the
        // barrel length plus the ball radius to its right; each candidate angle rotates it into
        // place.
        float startYZ = orgY + 1;

        // find ballX and ballY on the vertical plane
        float ballDistance    = Vector3.Distance(firePoint.transform.position, rotationPoint.transform.position);
        float ballX = startXZ + ballDistance + _ballRadius;
        float ballY = startYZ;

        // find the distance between ball and the tap position in the ball's vertical plane
        float ballToWorldAimPoint = Vector3.Distance(new Vector3(ballX, ballY),
                                                     new Vector3(aimX,  aimY));
        // Targets closer than the barrel length plus the ball radius plus 10 from the reference
        // point skip the search and keep the nudged angle.
        float hoop = ballDistance + _ballRadius + 10;

        // no need to brute force at all if the tap is beyond the ball by a good margin
        if (ballToWorldAimPoint > hoop) {
            // brute force a little bit to figure out where in the vertical plane the shot
            // has to come out to cross between ball and tap
            for (int i = -10; i < 10; i ++) {
                // Samples i from -10 to 9 give 20 angles, from the start angle minus 0.10 to plus
                // 0.09 radians in 0.01 steps.
                float a = angle + (i * 0.01f);

                float bx = ballX;
                float by = ballY;
                RotateXY (ref bx, ref by, orgX, orgY, a);

                float tx = aimX - bx;
                float ty = aimY - by;

                float v2 = ballVelocity;
                float cosA = (float)Math.Cos (a);

                float score;
                // A near-vertical shot has no usable flight time, so it scores 0 only if the
                // target has exactly the same x.
                if (Math.Abs(cosA) < 0.001f) {
                    score = tx == 0 ? 0 : 1000000;
                } else {
                    // t is the time needed to cover the horizontal gap at speed ballVelocity. A
                    // negative t means the angle points away from the target, so that candidate
                    // gets the penalty score.
                    float t = tx / (v2 * cosA);
                    if (t >= 0) {
                        float g = Managers.physLibManager.gravityStrength;
                        // Vertical offset of the arc at time t, from the launch component -v·sin a
                        // and gravityStrength. The score is how far this misses the target's
                        // vertical offset.
                        float y = -v2 * t * (float)Math.Sin(a) + 0.5f * g * (t * t);
                        score = Math.Abs(y - ty);
                    } else {
                        score = 1000000;
                    }
                }

                if (score < bestScore) {
                    bestAngle = a;
                    bestScore = score;
                }
            }
        }

        // Converts radians to degrees (57.29578 per radian) and turns the flipped-y angle into z
        // rotation, where 0 points straight down.
        float rotationDegrees = 90 - bestAngle * 57.29578f;

        float currentZ = rotationPoint.transform.eulerAngles.z;
        // eulerAngles lies in [0, 360), so values above 180 are mapped to negative ones to make a
        // signed difference. For example, current 350 becomes -10, and a target of 20 then gives
        // +30 instead of -330.
        if (currentZ > 180) currentZ -= 360;
        float diffZ = rotationDegrees - currentZ;

        Rotate(diffZ, true);

        if (_character) {
            _character.UpdateDirection();
        }
    }

    /// <summary>
    /// Rotates (x, y) about (cx, cy) by rad clockwise in y-up coordinates, which is the direction
    /// that matches the flipped-y aim angle.
    /// </summary>
    private static void RotateXY (ref float x, ref float y, float cx, float cy, float rad) {
        float relX = x - cx;
        float relY = y - cy;

        x = cx + relX * (float)Math.Cos (rad) + relY * (float)Math.Sin (rad);
        y = cy + relY * (float)Math.Cos (rad) - relX * (float)Math.Sin (rad);
    }

    /// <summary>
    /// Human input is ignored while the boss controls the shooter. The new local z is clamped to
    /// ±maxAngle (unbounded by default), wrapped into [0, 360), and, if it lands in a forbidden
    /// band, degrees is replaced by the step that ends exactly on the boundary. Attached balls, the
    /// split cannon, the character and rotationEvent then follow.
    /// </summary>
    public void Rotate(float degrees, bool isHuman = true, float maxAngle = float.MaxValue) {
        if (isHuman && Managers.bossBattleManager.isBossControllingShooter) return;

        Transform t = rotationPoint.transform;
        float newZ = t.localRotation.eulerAngles.z + degrees;

        newZ = Math.Min(maxAngle, Math.Max(-maxAngle, newZ));

        float rightBoundary = maxRotationDegrees;
        float leftBoundary = maxRotationDegrees;

        // For a right-side catcher, the right limit is maxRotationSideUp and the left limit is
        // maxRotationSideDown; a left-side catcher gets them the other way round.
        if (canCatchBall) {
            rightBoundary = (_isRightSideShooter ? maxRotationSideUp : maxRotationSideDown);
            leftBoundary = (_isRightSideShooter ? maxRotationSideDown : maxRotationSideUp);
        }

        while (newZ >= 360) newZ -= 360;
        while (newZ < 0) newZ += 360;

        // Example with a boundary of 110: current 100 plus 20 gives 120, which is inside (110,
        // 180), so degrees becomes 10 and the cannon stops at 110. The right side works the same
        // way, with the band running from 180 to 360 minus the boundary.
        if (newZ > leftBoundary && newZ < 180) {
            degrees = leftBoundary - t.localRotation.eulerAngles.z;
        }
        if (newZ > 180 && newZ < (360 - rightBoundary)) {
            degrees = (360 - rightBoundary) - t.localRotation.eulerAngles.z;
        }

        t.Rotate(Vector3.forward, degrees);
        if (_splitCannonEnabled) {
            // The split cannon turns the opposite way, mirroring the main barrel, and its ball
            // gets the opposite turn again so that it cancels the cannon's turn.
            splitCannon.transform.Rotate(Vector3.forward, -degrees);
            if (_splitCannonBall != null) {
                _splitCannonBall.transform.Rotate(Vector3.forward, degrees);
            }
        }

        if (_nextBall) {
            // The loaded ball is a child of firePoint, so counter-rotating it keeps its sprite at
            // a fixed world orientation while the barrel turns.
            _nextBall.transform.Rotate(Vector3.forward, -degrees);
        }

        if (_character) {
            _character.UpdateDirection();
        }

        if (rotationEvent != null) {
            rotationEvent(gameObject, t.localRotation.eulerAngles.z);
        }
    }

    /// <summary>
    /// Sets the world rotation directly. Unlike Rotate, it applies no limits, moves no attached
    /// objects and raises no rotationEvent.
    /// </summary>
    public void RotateTo(Quaternion quaternion, bool isHuman=true) {
        this.rotationPoint.transform.rotation = quaternion;
    }

    public Quaternion GetRotation() {
        return this.rotationPoint.transform.rotation;
    }

    /// <summary>
    /// Each time the action is invoked, it interpolates from the starting rotation toward target by
    /// elapsed time divided by seconds; for a 2-second ease, the cannon is halfway after 1 second.
    /// The condition keeps _aimingTimeToGo updated for Shoot's delayed fire, and once time runs out
    /// it sets the value to -1 and snaps to target.
    /// </summary>
    public void EaseCannonToRotation(Quaternion target, float seconds) {
        float startTime = Time.time;
        float finishTime = startTime + seconds;
        Quaternion startQuaternion = GetRotation();

        Action action = () => {
            Quaternion newQuaternion = Quaternion.Lerp(startQuaternion, target, (Time.time - startTime) / seconds);
            RotateTo(newQuaternion);
        };

        Func<bool> condition = () => {
            bool cond = Time.time < finishTime;
            _aimingTimeToGo = finishTime - Time.time;
            if (_aimingTimeToGo < 0) {
                _aimingTimeToGo = -1;
                RotateTo(target);
            }
            return cond;
        };

        this.InvokeWhileConditionIsTrue(action, condition);
    }

    /// <summary>
    /// Returns true when the shot is accepted. Unless forced, this requires that the board allows
    /// shooting, that no refinement is pending, that the cannon animation is idle and that no
    /// transaction is in progress. The call sets up refinement, then either fires at once or
    /// schedules the animated shot. It also records the guide-hit position once, on the first
    /// accepted shot.
    /// </summary>
    public bool Shoot(bool force=false, bool immediate=false) {
        if (SharedManagers.transactionManager.IsTransactionInProgress()) {
            Debug.Log("---------- TRANSACTION IN PROGRESS! ----------");
        }

        if (force || (Managers.boardManager.canShoot
            && _shotRefinementIterationsToGo < 0
            && !cannonAnimator.Playing
            && !SharedManagers.transactionManager.IsTransactionInProgress())) {

            // Used by Ball.cs to ignore multiple collisions with walls
            justShotBall = true;
            // Clears justShotBall again through a delayed action on this component.
            this.InvokeAsync(1, () => { justShotBall = false; });

            // decide on number of refinements and the best shot refinement samples based on shots taken so far
            if (Managers.bossBattleManager.isBossControllingShooter) {
                // A scripted loss points the cannon at the fixed boss angle and uses the scripted
                // refinement range, so refinement searches around that angle.
                if (Managers.bossBattleManager.scriptedLossParams.isScriptedLoss) {
                    RotateTo(Quaternion.Euler(0, 0, Managers.bossBattleManager.scriptedLossParams.bossShotAngle));
                    _shotRefinementAngularRange = Managers.bossBattleManager.scriptedLossParams.bossShotRefinementRange;
                } else {
                    _shotRefinementAngularRange = Managers.bossBattleManager.maxDegreeRangeForShotRefinement;
                }
                RefineShot(Managers.bossBattleManager.shotRefinementIterations, Managers.bossBattleManager.shotRefinementQualityFraction, Managers.bossBattleManager.timeToSpendAiming);
                // Once the boss refinement reaches 0, the cannon eases to the best shot over the
                // boss aiming time, which makes _aimingTimeToGo positive until the ease ends.
                this.InvokeWhenConditionIsTrue(() => {
                    EaseCannonToRotation(_bestShot.GetRotation(this), Managers.bossBattleManager.timeToSpendAiming);
                }, () => {
                    return _shotRefinementIterationsToGo == 0;
                });
            } else {
                // Players refine over the small configured range, with a quality fraction of 1 and
                // no aiming delay.
                _shotRefinementAngularRange = playerShotRefinementAngularRange;
                RefineShot(shotRefinementIterationsTotal);
            }

            // The immediate path launches straight away without the animation.
            // PreAnimationShotSetup resets the refinement counters that were just set, so no
            // refinement samples are used.
            if (immediate) {
                PreAnimationShotSetup();
                PostAnimationShootBall();
                Managers.soundManager.PlayCannonShot();
            } else {
                // wait for all the shot refinements to finish before actually shooting the ball
                this.InvokeWhenConditionIsTrue(() => {
                    // if a shot refinement was actually requested
                    if (_bestShot != null) {
                        RotateTo(_bestShot.GetRotation(this), false);
                    }

                    PreAnimationShotSetup();

                    cannonAnimator.Play(_animationClip);
                    if (cannonAnimatorFront != null) {
                        cannonAnimatorFront.Play(_animationClipFront);
                    }

                    Managers.soundManager.PlayCannonShot();
                }, () => {
                    return _shotRefinementIterationsToGo == 0 && _aimingTimeToGo <= 0;
                });
            }

            // Formats the guide-hit position to 8 decimals and keeps 10 characters; 1.5 gives
            // "1.50000000", and -1.5 gives "-1.5000000".
            if (!_hasFiredFirstShot) {
                _hasFiredFirstShot = true;
                Vector3 pos = guideHitObject.transform.position;
                string x = pos.x.ToString("F8").Substring(0, 10);
                string y = pos.y.ToString("F8").Substring(0, 10);

                MetricsManager.telemetry_xyc = x + "_" + y;
                PDebug.Log("telemetry call: first shot coordinates = " + MetricsManager.telemetry_xyc);
            }

            return true;
        }
        return false;
    }

    /// <summary>
    /// Ensures there is a ball to launch and ends refinement. A shooter that spawns at start but is
    /// empty gets a new ball with every renderer disabled; PostAnimationShootBallHelper turns the
    /// root MeshRenderer back on. Resetting the counter to -1 is what allows Shoot to accept the
    /// next shot.
    /// </summary>
    private void PreAnimationShotSetup() {
        if (_nextBall == null && spawnBallAtStart) {
            SpawnNextBall();
            _nextBall.GetComponent<MeshRenderer>().enabled = false;
            foreach (MeshRenderer renderer in _nextBall.GetComponentsInChildren<MeshRenderer>()) {
                renderer.enabled = false;
            }
        }
        _shotRefinementIterationsToGo = -1;
        _bestShot = null;
    }

    /// <summary>
    /// Runs only while shooting is blocked and physics is not paused, which is when a shot is in
    /// flight; the guides are then consumed one point per step.
    /// </summary>
    public void FixedUpdate() {
        if (!Managers.boardManager.canShoot && !Managers.physLibManager.paused) {
            FixedUpdateGuide(ref _simulationPath, ref _guideOffset);
            FixedUpdateGuide(ref _splitCannonSimulationPath, ref _splitCannonGuideOffset);
        }
    }

    /// <summary>
    /// Removing the first point would shift the dashes, so the offset grows by that segment's
    /// length to keep the rest in place; for example, a first segment from (0,0) to (0,3) adds 3.
    /// When only one point is left, the offset resets to 0.
    /// </summary>
    private void FixedUpdateGuide(ref List<SexyVector2> simulationPath, ref float guideOffset) {
        if (simulationPath != null && simulationPath.Count > 0) {
            if (simulationPath.Count > 1) {
                guideOffset += (simulationPath[0] - simulationPath[1]).Magnitude();
            } else {
                guideOffset = 0;
            }
            simulationPath.RemoveAt(0);
        }
    }

    /// <summary>
    /// Only records the request; Update carries it out one batch per frame through
    /// RefineShotIncremental.
    /// </summary>
    private void RefineShot(int iterations, float fractionOfBestShotToPick=1f, float timeToSpendAiming=0f) {
        Managers.shotRefinementManager.ClearShotList();
        _shotRefinementQualityFraction = fractionOfBestShotToPick;
        _shotRefinementIterationsToGo = iterations;
        _aimingTimeToGo = timeToSpendAiming;
    }

    /// <summary>
    /// Keeps the previous best shot while physics is paused. Otherwise it samples up to
    /// shotRefinementIterationsPerFrame angles, narrows the range and lowers the remaining count,
    /// which reaches exactly 0 because the batch never exceeds it.
    /// </summary>
    private ShotDetails RefineShotIncremental() {
        if (Managers.physLibManager.paused) {
            return _bestShot;
        }
        int numSamples = Math.Min(_shotRefinementIterationsToGo, shotRefinementIterationsPerFrame);
        ShotDetails bestShot = Managers.shotRefinementManager.RefineShot(numSamples, _shotRefinementAngularRange, _shotRefinementQualityFraction, applyImmediate: false);
        _shotRefinementAngularRange *= 0.8f;
        _shotRefinementIterationsToGo -= numSamples;
        return bestShot;
    }

    private void SetupBallCaptureRadius() {
        if (canCatchBall)
            _ballCaptureRadius = GetComponent<SphereCollider>().bounds.extents.x;
    }

	/// <summary>
	/// Makes Update return early and, by default, destroys the loaded ball and adds one back to
	/// _remainingBalls without changing the icons. SpawnNextBall and EnableShooterForCurrentShot
	/// clear the flag.
	/// </summary>
	public void DisableShooterForCurrentShot(bool destroyBall = true) {
		_isShooterDisabledForCurrentShot = true;
		if (destroyBall && _nextBall != null) {
			Destroy(_nextBall);
			_nextBall = null;
			_remainingBalls++;
		}
	}

	public void EnableShooterForCurrentShot() {
		_isShooterDisabledForCurrentShot = false;
	}
	
	private bool _isShooterDisabledForCurrentShot = false;

    /// <summary>
    /// Per frame, in order: it returns early when disabled, shows the primary shooter's icons, lets
    /// a catcher take over nearby balls, and for the active shooter it refines, picks guide limits
    /// and simulates the guide. Otherwise it hides the guide objects. Last, it draws whatever paths
    /// exist and advances their scroll.
    /// </summary>
    public void Update() {
		if (_isShooterDisabledForCurrentShot) {
			 return;
		}

        // Measures the capture radius lazily; for non-catchers it stays 0, so this check repeats
        // every frame.
        if (_ballCaptureRadius == 0f) SetupBallCaptureRadius();

        // Update balls text
        if (this == Managers.objectRegistry.primaryShooter) {
            // Excludes the loaded ball from the icons: a board count of 5 with a ball loaded shows
            // 4.
            int offset = (_nextBall != null) ? -1 : 0;
            SetRemainingBalls(Managers.boardManager.ballCount + offset);
        }

        if (canCatchBall) {
            // A catcher captures balls only while a shot is in flight and fever mode is off.
            if (Managers.boardManager.state == BoardManager.State.ShotInProgress && !Managers.feverManager.IsFeverModeActive()) {
                List<Ball> ballList = Managers.boardManager.GetBallList();
                int ballListCount = ballList.Count;

                float sqrRadius = _ballCaptureRadius * _ballCaptureRadius;

                var pos = transform.position;
                for (int i = 0; i < ballListCount; i++) {
                    Ball ball = ballList[i];
                    if (!ball.isInWarp) {
                        var otherPos = ball.transform.position;
                        // Uses a squared 2D distance to avoid a square root; balls travelling
                        // through a warp are skipped.
                        if (VectorUtils.Get2DDistanceSquared(otherPos, pos) < sqrRadius) {
                            // Making this the secondary shooter and switching the board state
                            // hands the next shot to this catcher. The board is then crumbled, for
                            // real or as a fake when curated randomness asks for it.
                            Managers.objectRegistry.secondaryShooter = this;
                            Managers.boardManager.SetState(BoardManager.State.ReadyToShootFromSecondaryCannon);
                            if (Managers.curatedRandomnessManager.refillPegs && Managers.curatedRandomnessManager.doFakeCrumble)
                                Managers.pegManager.FakeCrumbleBoard();
                            else
                                Managers.boardManager.DoCrumbleBoard(false);

                            ball.ClearStyleShotHistory();
                            ball.BallAffectedBoard();

                            // Adopts the live ball as the loaded ball, so it is reparented to this
                            // fire point rather than destroyed.
                            SpawnNextBall(ball.gameObject);
                        }
                    }
                }
            }
        }

        // actual aiming
        if (Managers.boardManager.canShoot && Managers.objectRegistry.activeShooter == this) {
            // Guide and refinement work only for the active shooter while shooting is allowed.
            if (_shotRefinementIterationsToGo > 0) {
                _bestShot = RefineShotIncremental();
            }

            int trailMaxCollisions  = defaultTrailMaxCollisions;
            float trailTimeLimit    = defaultTrailTimeLimit;

			bool shouldFollowSlides = false;
			// Guide limits follow a fixed precedence: BJORN first, then EVIL_BJORN, then
			// GOOD_FNORD. Each of these also makes the simulation follow slides.
			if (Managers.boardManager.IsMasterPowerActive(MasterPowersManager.MasterPowerID.BJORN)) {
                trailTimeLimit   = superGuideTrailTimeLimit;
                trailMaxCollisions = superGuideTrailMaxCollisions;
                shouldFollowSlides = true;
            } else if (Managers.boardManager.IsMasterPowerActive(MasterPowersManager.MasterPowerID.EVIL_BJORN)) {
                trailTimeLimit   = evilBjornTrailTimeLimit;
                trailMaxCollisions = evilBjornTrailMaxCollisions;
                shouldFollowSlides = true;
            } else if (Managers.boardManager.IsMasterPowerActive(MasterPowersManager.MasterPowerID.GOOD_FNORD)) {
                trailTimeLimit   = goodFnordTrailTimeLimit;
                trailMaxCollisions = goodFnordTrailMaxCollisions;
                shouldFollowSlides = true;
            }

            // Reaganing or the "Show full guide" preference overrides any power with the longest
            // limits, 25 seconds and 100 collisions by default.
            if (Managers.boardManager.IsReaganing() || Preferences.Should("Show full guide")) {
                trailTimeLimit   = reaganingTrailTimeLimit;
                trailMaxCollisions = reaganingTrailMaxCollisions;
                shouldFollowSlides = true;
            }

            // With the split cannon on, only the split guide is recomputed and the main path keeps
            // its last contents. The shotgun power draws its own guide instead of simulating one.
            if (_splitCannonEnabled) {
                _splitCannonSimulationPath = UpdateSimulationPath(true, trailMaxCollisions, trailTimeLimit, shouldFollowSlides, out _splitCannonSlidePegCount);
            } else if (Managers.boardManager.IsMasterPowerActive(MasterPowersManager.MasterPowerID.SHOTGUN)) {
                _guideRenderer.DrawShotgunGuide();
            } else {
                _simulationPath = UpdateSimulationPath(false, trailMaxCollisions, trailTimeLimit, shouldFollowSlides, out _slidePegCount);
            }
        } else {
            if (_lineRenderer != null) {
                _lineRenderer.enabled = false;
            }
            if (guideHitObject != null) {
                guideHitObject.SetActive(false);
            }
            if (splitCannonGuideHitObject != null) {
                splitCannonGuideHitObject.SetActive(false);
            }
        }

        // When shooting is allowed but no ball is loaded, the path is emptied so no stale guide is
        // drawn.
        if (_simulationPath != null) {
            if (Managers.boardManager.canShoot && _nextBall == null)
                _simulationPath.Clear();
            if (_guideRenderer) {
                // The slide style is used when the slide peg count reaches minSlidePegCount. Both
                // offsets then fall by motionSpeed each frame, which makes the dashes scroll.
                _guideRenderer.DrawGuideForPath(_simulationPath, _guideOffset, _collisionPoints, _slidePegCount >= minSlidePegCount);
                _guideOffset -= _guideRenderer.motionSpeed;

                if (_splitCannonSimulationPath != null) {
                    _guideRenderer.DrawGuideForPath(_splitCannonSimulationPath, _splitCannonGuideOffset, _collisionPoints,
                                                    _splitCannonSlidePegCount >= minSlidePegCount);
                    _splitCannonGuideOffset -= _guideRenderer.motionSpeed;
                }
            }
        }
    }

    /// <summary>
    /// Returns the storage list, not _simulationPath, so a valid list exists even before Update has
    /// assigned _simulationPath.
    /// </summary>
    public List<SexyVector2> GetSimulationPath() {
        return _splitCannonEnabled ? _splitCannonSimulationPath : _simulationPathStorage;
    }

    /// <summary>
    /// Reuses the existing path list, clears the shared collision state and simulates the ball with
    /// a step of the fixed timestep times the physics multiplier. The guide-hit marker then goes on
    /// the last collision point, or is hidden when there are none or hiding was requested.
    /// </summary>
    private List<SexyVector2> UpdateSimulationPath(bool isSplitCannonBall, int maxCollisions, float maxTime, bool shouldFollowSlides, out int slidePegCount) {
        List<SexyVector2> simulationPath = isSplitCannonBall ? _splitCannonSimulationPath : _simulationPathStorage;
        _collisionPoints.Clear();
        _collisionObjectList.Clear();
        simulationPath.Clear();
        SimulateOneBall(isSplitCannonBall, Time.fixedDeltaTime * Managers.physLibManager.defaultTimeStepMultiplier, maxTime, maxCollisions,
                        _collisionPoints, _collisionObjectList, out slidePegCount, shouldFollowSlides, simulationPath);
        // When the recorded collision points number exactly maxCollisions, the last one is added
        // to the end of the path.
        if (maxCollisions == _collisionPoints.Count) {
            simulationPath.Add(_collisionPoints[maxCollisions - 1]);
        }
        GameObject guideObject = isSplitCannonBall ? splitCannonGuideHitObject : guideHitObject;
        if (guideObject != null && _collisionPoints.Count > 0 && !_hideGuideHitObject) {
            guideObject.SetActive(true);
            Vector3 position = _collisionPoints[_collisionPoints.Count - 1].ToUnityVec();
            Transform t = guideObject.transform;
            // Keeps the marker's own z, and its scale undoes this shooter's x scale, as SpawnBall
            // does for balls.
            t.position = new Vector3(position.x, position.y, t.position.z);
            t.localScale = Vector3.one / transform.localScale.x;
            guideObject.GetComponent<tk2dSprite>().color = guideHitColor;
        } else if (guideObject != null) {
            guideObject.SetActive(false);
        }

        return simulationPath;
    }

    /// <summary>
    /// Shorthand for simulating the main cannon's loaded ball.
    /// </summary>
    public void SimulateOneBall(float deltaT, float totalTime, int maxCollisions,
                                List<SexyVector2> collisionPoints, HashSet<MonoBehaviour> collisionObjectSet,
                                out int slidePegCount, bool shouldFollowSlides=false, List<SexyVector2> resultFrames=null) {
        SimulateOneBall(false, deltaT, totalTime, maxCollisions, collisionPoints, collisionObjectSet,
                        out slidePegCount, shouldFollowSlides, resultFrames);
    }

    /// <summary>
    /// Picks the split or main ball and its unit fire direction in the xy plane, measured from the
    /// pivot to the fire point.
    /// </summary>
    public void SimulateOneBall(bool isSplitCannonBall, float deltaT, float totalTime, int maxCollisions,
                                List<SexyVector2> collisionPoints, HashSet<MonoBehaviour> collisionObjectSet,
                                out int slidePegCount, bool shouldFollowSlides=false, List<SexyVector2> resultFrames=null) {
        GameObject oneBall = isSplitCannonBall ? _splitCannonBall : _nextBall;
        Vector3 fireDirection;
        if (isSplitCannonBall) {
            fireDirection = splitCannonFirePoint.transform.position - splitCannon.transform.position;
        } else {
            fireDirection = firePoint.transform.position - rotationPoint.transform.position;
        }
        fireDirection.z = 0;
        fireDirection.Normalize();
        SimulateOneBall(oneBall, fireDirection, deltaT, totalTime, maxCollisions, collisionPoints, collisionObjectSet,
                        out slidePegCount, shouldFollowSlides, resultFrames);
    }

    /// <summary>
    /// Steps the real ball's physics shape through a temporary world until totalTime or
    /// maxCollisions is reached, it falls below the board floor, or it touches an ending object.
    /// Frames and collision points are recorded only when resultFrames is given. slidePegCount is 0
    /// unless BJORN or GOOD_FNORD is active.
    /// </summary>
    public void SimulateOneBall(GameObject oneBall, Vector3 fireDirection, float deltaT, float totalTime, int maxCollisions,
                                List<SexyVector2> collisionPoints, HashSet<MonoBehaviour> collisionObjectSet,
                                out int slidePegCount, bool shouldFollowSlides=false, List<SexyVector2> resultFrames=null) {
        int numCollisions = 0;
        slidePegCount = 0;

        // With no ball or no physics component, the method returns at once with zero slides and
        // nothing recorded.
        if (oneBall == null) return;

        Ball ballScript = oneBall.GetComponent<Ball>();
        bool ringOfFireEnabled = ballScript.ringOfFireEnabled;
        bool slimeEnabled = ballScript.slimeEnabled;

        PegglePhysicsComponent pegglePhysicsComponent = oneBall.GetComponent<PegglePhysicsComponent>();

        if (!pegglePhysicsComponent) return;

        pegglePhysicsComponent.MarkDirty();

        // Each simulation builds its own world and tears it down at the end, so consecutive calls
        // do not share physics state.
        Managers.physLibManager.SetupWorld();

        PhysWorld world = Managers.physLibManager.GetWorld();
        // Catcher circles are added so that the guide stops where a catcher would take the ball.
        if (_shooterCatchers != null && _shooterCatchers.Count > 0) {
            AddShooterCatchersToSimulation(world);
        }

        Vector3 velocity = fireDirection * ballVelocity;
        SexyVector2 velocityVec = PegglePhysicsComponent.UnityToSexyVec(velocity);

        // set up for the physics simulation
        PhysShapeCircle pegglePhysicsShape = (PhysShapeCircle)pegglePhysicsComponent.GetPhysShape();
        pegglePhysicsShape.SetVelocity(velocityVec);

        // Slime balls are simulated at their slime radius; the original radius is restored after
        // the loop.
        float originalRadius = pegglePhysicsShape.GetRadius();
        if (slimeEnabled) {
            pegglePhysicsShape.SetRadius(ballScript.slimeSimulationRadius);
        }

        // simulation
        float simulationTime = 0f;

        bool recordFrames = false;
        if (resultFrames != null) {
            recordFrames = true;
            // Reserves room for the expected frame count, capped at 1000; for example, 2 seconds
            // at a 0.02 step reserves 100.
            int capacity = Math.Min((int) (totalTime / deltaT), 1000);
            if (resultFrames.Capacity < capacity) {
                resultFrames.Capacity = capacity;
            }
        }

        SexyVector2 prevVelocity = velocityVec;
        var boardFloorY = Managers.boardManager.floorY;
        int numPegsHit = 0;
        int numNonConsecutiveSlides = 0;
        while (simulationTime <= totalTime &&
               numCollisions < maxCollisions) {

            // The position is recorded before each step, so the first frame is the launch point.
            if (recordFrames) {
                resultFrames.Add(pegglePhysicsShape.GetPos());
            }

            SexyVector2 position = new SexyVector2();

            // Advances the ball one step, writes the contact position and adds anything touched to
            // collisionObjectSet.
            bool didCollide = world.UpdateOneBall(deltaT, pegglePhysicsShape, ref position, collisionObjectSet);

            simulationTime += deltaT;

            bool isFinished = false;
            // feedback from the physics about the actual collision
            if (didCollide) {
                int newCollisionObjectCount = collisionObjectSet.Count;
                // A slide counts as non-consecutive only when the set of touched objects has grown
                // since the previous collision, meaning a new peg was reached.
                if (pegglePhysicsShape.IsSliding() && newCollisionObjectCount > numPegsHit) {
                    numNonConsecutiveSlides += 1;
                }
                numPegsHit = newCollisionObjectCount;
                // When following slides, a sliding contact that turns the direction by less than
                // 0.5 between unit vectors (about 29 degrees) is not counted as a collision, so
                // long slides do not use up the collision limit.
                if (!shouldFollowSlides || !pegglePhysicsShape.IsSliding() || !(((pegglePhysicsShape.GetVelocity().Normalize() - prevVelocity.Normalize()).Magnitude() < 0.5f))) {
                    numCollisions++;
                }

                // Collision points are kept only when frames are recorded; the contact is added to
                // the frames unless it repeats the last one.
                if (recordFrames) {
                    collisionPoints.Add(position);
                    if (position != resultFrames[resultFrames.Count - 1])
                        resultFrames.Add(position);
                }

                // Any shooter, any auto cannon or warp, a fire pit when ring of fire is off, or a
                // bucket that contains the ball while the draggable-bucket power is on ends the
                // simulation.
                foreach (MonoBehaviour mb in collisionObjectSet) {
                    if (mb is Shooter
                       || (!ringOfFireEnabled && mb is FirePit)
                       || mb is AutoCannon
                       || mb is Warp
                       || (mb is Bucket && Managers.masterPowersManager.IsActive(MasterPowersManager.MasterPowerID.DRAGGABLE_BUCKET) &&
                           (mb as Bucket).ContainsPhysShape(pegglePhysicsShape))
                    ) {
                        isFinished = true;
                        break;
                    }
                }
            }
            // The velocity is stored after each step so that the next collision can measure how
            // far the direction turned.
            prevVelocity = pegglePhysicsShape.GetVelocity();
            if (isFinished) {
                break;
            }

            if (pegglePhysicsShape.GetYPos() < boardFloorY) {
                break;
            }
        }

        // Under these powers, the slide count is the smaller of the destructible pegs touched and
        // the non-consecutive slides; for example, 3 pegs and 2 slides give 2, which meets
        // minSlidePegCount.
        if (Managers.masterPowersManager.IsActive(MasterPowersManager.MasterPowerID.BJORN) ||
            Managers.masterPowersManager.IsActive(MasterPowersManager.MasterPowerID.GOOD_FNORD)) {
            int numDestructiblePegsHit = 0;
            foreach (MonoBehaviour mb in collisionObjectSet) {
                Peg peg = mb as Peg;
                if (peg != null && !peg.isIndestructible) {
                    numDestructiblePegsHit += 1;
                }
            }
            slidePegCount = Math.Min(numDestructiblePegsHit, numNonConsecutiveSlides);
        }

        if (slimeEnabled) {
            pegglePhysicsShape.SetRadius(originalRadius);
        }

        Managers.physLibManager.TeardownWorld(true);
    }

    /// <summary>
    /// Adds a capture circle for each registered catcher except the current secondary shooter, the
    /// one already holding the ball, and except destroyed entries.
    /// </summary>
    private static void AddShooterCatchersToSimulation(PhysWorld world) {
        if (_shooterCatchers != null) {
            for (int i = 0, n = _shooterCatchers.Count; i < n; i++) {
                if (Managers.objectRegistry.secondaryShooter != _shooterCatchers[i] && _shooterCatchers[i] != null) {
                    _shooterCatchers[i].AddShooterCatcherPhysics(world);
                }
            }
        }
    }

    /// <summary>
    /// The circle's user data is this Shooter, so a contact adds a Shooter to the touched set and
    /// ends the simulation. Its radius is scaled by the board scale.
    /// </summary>
    private void AddShooterCatcherPhysics(PhysWorld world) {
        PhysShapeCircle circle = world.CreateShape_Circle(false);
        circle.SetUserData(this);
        if (_ballCaptureRadius == 0f) SetupBallCaptureRadius();
        circle.SetRadius(_ballCaptureRadius * Managers.boardManager.boardScale);
        circle.SetPos(transform.position.x, transform.position.y);
        world.AddShape(circle);
    }

    /// <summary>
    /// Intro and Outro clips are ignored; any other clip that completes is taken as the shot and
    /// launches the ball.
    /// </summary>
    private void ShootAnimationCompleted(tk2dSpriteAnimator animator, tk2dSpriteAnimationClip clip) {
        if (clip.name != "Intro" && clip.name != "Outro") {
            animator.StopAndResetFrame();

            if (cannonAnimatorFront != null) {
                cannonAnimatorFront.StopAndResetFrame();
                // Stores the front animator's z, then moves it to 0.001 below the rear animator's
                // z until SpawnNextBall restores it.
                originalCannonAnimatorFrontZ = cannonAnimatorFront.gameObject.transform.position.z;
                cannonAnimatorFront.gameObject.transform.position = new Vector3(cannonAnimatorFront.transform.position.x, cannonAnimatorFront.transform.position.y, cannonAnimator.transform.position.z - 0.001f);
            }

            PostAnimationShootBall();
        }
    }

    /// <summary>
    /// Launches the main ball and reports it to the board before clearing _nextBall, then launches
    /// the split ball if that cannon is on. A catcher gives up the secondary-shooter role once it
    /// has fired.
    /// </summary>
    private void PostAnimationShootBall() {
        PostAnimationShootBallHelper(false);
        Managers.boardManager.BallShot(_nextBall);
        _nextBall = null;
        if (_splitCannonEnabled) {
            PostAnimationShootBallHelper(true);
            _splitCannonBall = null;
        }
        if (canCatchBall) {
            Managers.objectRegistry.secondaryShooter = null;
        }
    }

    /// <summary>
    /// Shows the ball again, then either hands it to the shotgun power (when that is active outside
    /// fever mode) or launches it directly. Finally it plays the BJORN muzzle effect, or pooled
    /// cannon smoke, parented to the fire point.
    /// </summary>
    private void PostAnimationShootBallHelper(bool isSplitCannonBall) {
        GameObject oneBall = isSplitCannonBall ? _splitCannonBall : _nextBall;
        oneBall.GetComponent<MeshRenderer>().enabled = true;

        Vector3 fireDirection = GetFireDirection(isSplitCannonBall);

        MasterPowersManager masterPowersManager = Managers.masterPowersManager;
        Shotgun shotgun = masterPowersManager.GetMasterPower(MasterPowersManager.MasterPowerID.SHOTGUN) as Shotgun;
        if (shotgun != null && shotgun.IsActive() && !Managers.feverManager.IsFeverModeActive()) {
            shotgun.ShootShotgunBalls(oneBall, fireDirection);
        } else {
            PegglePhysicsComponent pegglePhysicsComponent = oneBall.GetComponent<PegglePhysicsComponent>();
            pegglePhysicsComponent.MarkDirty();
            // The world for the top display is set up only for the main ball, and only while the
            // board is in one of the two ready-to-shoot states.
            if (!isSplitCannonBall &&
                (Managers.boardManager.state == BoardManager.State.ReadyToShoot ||
                Managers.boardManager.state == BoardManager.State.ReadyToShootFromSecondaryCannon)) {
                Managers.physLibManager.SetupWorld(forTopDisplay: true);
            }
            ShootBall(oneBall, pegglePhysicsComponent, fireDirection);
        }

        Transform firePointTransform = (isSplitCannonBall ? splitCannonFirePoint : firePoint).transform;
        if (masterPowersManager.IsActive(MasterPowersManager.MasterPowerID.BJORN)) {
            Managers.effectManager.PlayParticleEffect(bjornCannonShotEffectPrefab, firePointTransform.position, localParent: firePointTransform, lifetime: -1);
        } else {
            Managers.effectManager.PlayPooledParticleEffect(ObjectPoolManager.PoolType.CannonSmoke, firePointTransform.position, localParent: firePointTransform, lifetime: -1);
        }
    }

    /// <summary>
    /// Unit fire direction in the xy plane; a fire point one unit straight above its pivot gives
    /// (0, 1, 0).
    /// </summary>
    public Vector3 GetFireDirection(bool isSplitCannonBall) {
        Vector3 fireDirection;
        if (isSplitCannonBall) {
            fireDirection = splitCannonFirePoint.transform.position - splitCannon.transform.position;
        } else {
            fireDirection = firePoint.transform.position - rotationPoint.transform.position;
        }
        fireDirection.z = 0;
        fireDirection.Normalize();
        return fireDirection;
    }

    /// <summary>
    /// Gives the ball's physics shape a velocity of the unit direction times ballVelocity, then
    /// detaches it from the cannon with identity rotation, so the counter-rotation applied while it
    /// was loaded no longer matters.
    /// </summary>
    public void ShootBall(GameObject ball, PegglePhysicsComponent pegglePhysicsComponent, Vector3 fireDirection) {
        Vector3 velocity = fireDirection * ballVelocity;
        SexyVector2 velocityVec = PegglePhysicsComponent.UnityToSexyVec(velocity);
        PhysShape pegglePhysicsShape = pegglePhysicsComponent.GetPhysShape();
        pegglePhysicsShape.SetVelocity(velocityVec);

        // detach ball off of shooter and set it to identity
        Transform ballTransform = ball.transform;
        ballTransform.parent = null;
        Vector3 position = ballTransform.position;
        ballTransform.position = position;
        ballTransform.rotation = Quaternion.identity;
    }

    /// <summary>
    /// Does nothing unless a free-ball threshold was passed. The text shows on the first
    /// overlapping call, the named tween restarts from 0, and each call starts its own countdown.
    /// With a display time of 2 seconds and two calls 0.5 seconds apart, the text hides 2.5 seconds
    /// after the first call.
    /// </summary>
    public void ShowFreeBallText(int freeBallScoreThresholdPassed) {
        if (freeBallScoreThresholdPassed > 0) {
            _freeBallTextCounter++;
            if (_freeBallTextCounter == 1) {
                freeBallText.gameObject.SetActive(true);
            }
            freeBallMeter.UpdateText(true);

            freeBallText.text = SharedManagers.localizationManager.GetLocalizedString(FreeBallTextKey);
            freeBallText.Commit();

            string tweenName = "freeBallTextTween";
            // Stopping the tween by name first means a new call restarts the rise and fade instead
            // of running two tweens at once.
            iTween.StopByName(tweenName);
            Hashtable tween = new Hashtable();
            tween.Add("name", tweenName);
            tween.Add("from", 0f);
            tween.Add("to", 1f);
            tween.Add("time", freeBallTextTime);
            tween.Add("onupdate", "UpdateFreeBallTextTween");
            tween.Add("onupdatetarget", gameObject);
            iTween.ValueTo(gameObject, tween);

            StartCoroutine(ShowFreeBallTextCoroutine());
        }
    }

    /// <summary>
    /// Raises the text by val times freeBallTextTweenY and fades it; at val 0.5 with a rise of 1,
    /// it sits 0.5 higher at half alpha.
    /// </summary>
    private void UpdateFreeBallTextTween(float val) {
        Vector3 p = _freeBallTextInitialPosition;
        p.y += val*freeBallTextTweenY;
        freeBallText.transform.localPosition = p;
        Color c = freeBallText.color;
        c.a = 1 - val;
        freeBallText.color = c;
        freeBallText.Commit();
    }

    /// <summary>
    /// After the display time, lowers the counter. Only the last overlapping call restores the
    /// character, hides the text and sets the backing sprite and meter back to normal.
    /// </summary>
    private IEnumerator ShowFreeBallTextCoroutine() {
        yield return new WaitForSeconds(freeBallTextTime);

        _freeBallTextCounter--;
        if (_freeBallTextCounter == 0) {
            characterRoot.SetActive(true);
            freeBallText.gameObject.SetActive(false);
            // make the UI ball look like the normal ball
            backingSprite.color = Color.white;
            backingSprite.ForceBuild();
            freeBallMeter.UpdateText(false);
        }
    }

    /// <summary>
    /// Turns the split cannon on or off. When on, it is set to the inverse of the main barrel's
    /// rotation, the same angle about the same axis negated, which mirrors it as Rotate does. It
    /// gets a ball only while shooting is allowed and it has none. Turning it off drops the split
    /// path and hides its marker.
    /// </summary>
    public void EnableSplitCannon(bool enable) {
        _splitCannonEnabled = enable;
        splitCannon.SetActive(enable);
        if (enable) {
            float angle = 0;
            Vector3 axis = Vector3.zero;
            rotationPoint.transform.rotation.ToAngleAxis(out angle, out axis);
            splitCannon.transform.rotation = Quaternion.AngleAxis(-angle, axis);

            if (Managers.boardManager.canShoot && _splitCannonBall == null) {
                _splitCannonBall = SpawnBall(splitCannonFirePoint.transform.position, splitCannonFirePoint.transform);
                _splitCannonBall.GetComponent<Ball>().lastShotFrom = this;
            }
            if (_splitCannonSimulationPath == null) {
                _splitCannonSimulationPath = new List<SexyVector2>();
            }
        } else {
            if (_splitCannonSimulationPath != null) {
                _splitCannonSimulationPath.Clear();
                _splitCannonSimulationPath = null;
            }
            if (splitCannonGuideHitObject != null) {
                splitCannonGuideHitObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Measures the capture radius lazily and returns the pegs inside it around this shooter.
    /// </summary>
    public List<Peg> GetCollidingPegs() {
        if (_ballCaptureRadius == 0)  SetupBallCaptureRadius();
        return Managers.pegManager.FindAllPegsInRadius(transform.position, _ballCaptureRadius);
    }

    public void SetGuideHitObjectInvisible(bool value) {
        _hideGuideHitObject = value;
    }

    /// <summary>
    /// An empty name restores the default sprite and scale captured in Start. Otherwise the given
    /// collection, or the default one, is used and the current scale is kept.
    /// </summary>
    public void SetGuideHitSprite(string spriteName, tk2dSpriteCollectionData collection=null) {
        tk2dSprite sprite = guideHitObject.GetComponent<tk2dSprite>();
        if (collection == null) collection = _defaultGuideHitSpriteCollection;
        if (string.IsNullOrEmpty(spriteName)) {
            sprite.SetSprite(_defaultGuideHitSpriteCollection, _defaultGuideHitSpriteName);
            sprite.scale = _defaultGuideHitSpriteScale;
        } else {
            sprite.SetSprite(collection, spriteName);
        }
    }

    public void SetGuideHitScale(Vector3 scale) {
        tk2dSprite sprite = guideHitObject.GetComponent<tk2dSprite>();
        sprite.scale = scale;
    }

    public void PlayReactionAnimation(CharacterAnimation.State animationState){
        MasterPowersManager masterPowersManager = Managers.masterPowersManager;
        // Reaction animations play only when no master power is active and the default master
        // power ID is not 0.
        if (!masterPowersManager.currentMasterPower.IsActive() && masterPowersManager.defaultMasterPowerID != 0) {
            _character.PlayAnimationState(animationState, forceIdleUntilStateChange: false);
        }
    }
}
