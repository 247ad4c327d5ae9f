/*
 * A board enemy that, each time the board reaches ReadyToShoot without a lightning strike boost
 * active, picks a peg, hops onto it and goops it, then rides it if that peg is moving. Selection
 * prefers touchable, targetable red pegs not already in the baddie manager's shared targetPegs
 * list, then any such peg, then any peg at all, and adds the pick to that list. The hop is an
 * iTween value from 0 to 1 that Update uses to lerp toward the target while the physics circle
 * sits at the target spot. Any collision or area effect destroys it and counts it as destroyed.
 * Saved state keeps the target peg's ID and position, and loading it skips the next automatic
 * selection.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class Baddie : PegglePhysicsComponent
{
  public const int BaddieGroupID = 2;

  public float moveTime;
  public GameObject destroyEffectPrefab;
  public float resitution;
  public float rolly;

  private const string IdleAnimation = "idle";
  private const string JumpAnimation = "jump";
  private const string LandAnimation = "land";
  /// <summary>
  /// This is 0.1 squared, so landing is judged at a 2D distance of 0.1 units.
  /// </summary>
  private const float LandDistanceSquared = 0.010000001f;

  /// <summary>
  /// -1 means not yet computed; GetRadius fills it on first use, and the radius property returns
  /// the raw field, so it reads -1 until then.
  /// </summary>
  float _radius = -1.0f;
  Peg _targetPeg;
  Vector3 _targetPosition = Vector3.zero;
  bool _isTargetMoving;
  float _moveTweenValue;
  float _prevMoveTweenValue;
  bool _isTweening;
  /// <summary>
  /// Cleared by Deserialize so the restored target survives the next ReadyToShoot; that one skip
  /// sets it back to true.
  /// </summary>
  bool _pegSelectionEnabled = true;
  tk2dSpriteAnimator _animator;

  public float radius
  {
    get { return _radius; }
  }

  public override PeggleSerializable.SerializableType serializableType
  {
    get { return PeggleSerializable.SerializableType.Baddie; }
  }

  public override bool hasDependencies
  {
    get { return true; }
  }

  protected override void Awake()
  {
    base.Awake();

    _animator = GetComponentInChildren<tk2dSpriteAnimator>();
    _animator.AnimationCompleted += OnAnimationCompleted;
  }

  void Start()
  {
    Managers.boardManager.OnStateChanged += OnBoardStateChanged;
    Managers.pegManager.OnPegRemoved += OnPegRemoved;
  }

  protected override void OnDestroy()
  {
    base.OnDestroy();
    Managers.boardManager.OnStateChanged -= OnBoardStateChanged;
    Managers.pegManager.OnPegRemoved -= OnPegRemoved;
  }

  void OnBoardStateChanged(BoardManager.State currentState)
  {
    if(currentState == BoardManager.State.ReadyToShoot && !SharedManagers.boostManager.IsLightningStrikeActive()) {
      if(_pegSelectionEnabled) {
        SelectPegToArmor();
      } else {
        // Skip one boardStart selection once explicitly set via OnDeserialize
        _pegSelectionEnabled = true;
      }
    }
  }

  private void OnPegRemoved(Peg peg)
  {
    if(peg == _targetPeg) {
      // Keeps the removed peg's last position so the baddie still heads to where it was.
      _targetPosition = _targetPeg.transform.position;
      _targetPeg = null;
    }
  }

  void SelectPegToArmor()
  {
    List<Peg> sourcePegs = FilterSelectablePegs(Managers.pegManager.redPegsAndBricks);
    if(sourcePegs.Count <= 0) {
      sourcePegs = FilterSelectablePegs(Managers.pegManager.allPegsAndBricks);
      if(sourcePegs.Count <= 0) {
        // The last fallback is unfiltered, so an already targeted or untouchable peg may be
        // chosen.
        sourcePegs = Managers.pegManager.allPegsAndBricks;
      }
    }

    // The integer Random.Range excludes its upper bound, giving an index from 0 to Count - 1.
    int randomIndex = Random.Range(0, sourcePegs.Count);
    SetTargetPeg(sourcePegs[randomIndex]);
  }

  void SetTargetPeg(Peg targetPeg)
  {
    _targetPeg = targetPeg;

    _isTargetMoving = targetPeg.IsMoving;
    SetMoving(_isTargetMoving);

    // Entering the shared list keeps other baddies' FilterSelectablePegs calls from picking this
    // peg.
    Managers.baddieManager.targetPegs.Add(_targetPeg);

    DoMoveTween();
  }

  List<Peg> FilterSelectablePegs(List<Peg> sourcePegs)
  {
    // Working on a copy leaves the manager's lists unchanged by the removals.
    List<Peg> filteredPegList = new List<Peg>(sourcePegs);
    filteredPegList.RemoveAll(peg => !peg.CanBeTouched() || !peg.isTargetableByBaddies);

    List<Peg> targetPegs = Managers.baddieManager.targetPegs;
    foreach(var peg in targetPegs) {
      filteredPegList.Remove(peg);
    }

    return filteredPegList;
  }

  void DoMoveTween()
  {
    _isTweening = true;
    _moveTweenValue = 0f;
    _prevMoveTweenValue = 0f;

    _animator.Play(JumpAnimation);

    Hashtable moveParams = new Hashtable();
    moveParams.Add("from", 0f);
    moveParams.Add("to", 1f);
    moveParams.Add("time", moveTime);
    moveParams.Add("onupdate", "OnMoveTweenUpdate");
    moveParams.Add("onupdatetarget", gameObject);
    moveParams.Add("oncomplete", "OnMoveTweenComplete");
    moveParams.Add("oncompletetarget", gameObject);
    iTween.ValueTo(gameObject, moveParams);

    Managers.soundManager.BaddieMoving(gameObject);
  }

  void OnMoveTweenUpdate(float newValue)
  {
    _moveTweenValue = newValue;
  }

  void OnMoveTweenComplete()
  {
    if(_targetPeg != null) {
      _targetPeg.GoopPeg();
    }

    _moveTweenValue = 1.0f;
    _isTweening = false;
  }

  protected override void Update()
  {
    // Movement runs only in frames where the tween value changed; since each frame lerps from the
    // current position, t = 0.5 covers half the remaining gap.
    if(_moveTweenValue != _prevMoveTweenValue) {
      if(_targetPeg != null) {
        _targetPosition = _targetPeg.transform.position;
      }

      Vector3 transformPosition = _transform.position;
      Vector3 targetPosition = _targetPosition;
      // The target is the peg centre raised by the baddie's radius so it sits on top.
      targetPosition.y += GetRadius();
      targetPosition.z = transformPosition.z;

      Vector3 movedPosition = Vector3.Lerp(transformPosition, targetPosition, _moveTweenValue);
      _transform.position = movedPosition;

      var distance = VectorUtils.Get2DDistanceSquared(transformPosition, targetPosition);
      var distanceRemaining = VectorUtils.Get2DDistanceSquared(movedPosition, targetPosition);
      // Fires only in the frame that crosses from outside the threshold to inside, so land plays
      // once per hop.
      if(distance >= LandDistanceSquared && distanceRemaining < LandDistanceSquared) {
        _animator.Play(LandAnimation);
      }

      if(_physShape != null) {
        // The shape jumps straight to the destination, not the interpolated spot, so collisions
        // happen there throughout the hop.
        _physShape.SetPos(targetPosition.x, targetPosition.y);
      }

      _prevMoveTweenValue = _moveTweenValue;
    } else if(!Managers.physLibManager.paused && _isTargetMoving && _targetPeg != null) {
      _targetPosition = _targetPeg.transform.position;
      _targetPosition.y += radius;
      _targetPosition.z = _transform.position.z;

      if(!_isTweening) {
        _transform.position = _targetPosition;
        if(_physShape != null) {
          _physShape.SetPos(_targetPosition.x, _targetPosition.y);
        }
      }
    }

    base.Update();
  }

  protected override void CreatePhysicsObject(PhysWorld world)
  {
    if(_physShape == null) {
      PhysShapeCircle shape = world.CreateShape_Circle(false);
      shape.SetUserData(this);
      shape.SetRadius(GetRadius());
      shape.SetRestitution(resitution);
      shape.SetRolly(rolly);
      // Shapes in group 1 pass through this circle.
      shape.mGroupID = BaddieGroupID;
      shape.mDoNotCollideWithGroupID = 1;
      _physShape = shape;
    } else {
      world.AddShape(_physShape);
    }

    Vector3 transformPosition = _transform.position;
    _physShape.SetPos(transformPosition.x, transformPosition.y);
  }

  public override void OnAreaEffect()
  {
    // Make baddies go boom too.
    OnCollision(null);
  }

  public override void OnCollision(PhysShape shape)
  {
    // Create a particle effect.
    Managers.effectManager.PlayParticleEffect(destroyEffectPrefab, transform.position);

    Managers.physLibManager.GetWorld().RemoveShape(_physShape);
    _physShape = null;

    // Prevent the coin flip.
    Managers.boardManager.PreventCoinFlip();

    Managers.baddieManager.IncrementBaddiesDestroyed();

    Destroy(gameObject);
  }

  float GetRadius()
  {
    if(_radius < 0f) {
      // Scaled by board size; for example, a collider radius of 0.5 with boardScale 0.8 gives 0.4.
      _radius = GetComponent<SphereCollider>().radius * Managers.boardManager.boardScale;
    }
    return _radius;
  }

  private void OnAnimationCompleted(tk2dSpriteAnimator animator, tk2dSpriteAnimationClip clip)
  {
    // Both jump and land fall back to idle, so every hop ends idle.
    if(clip.name == JumpAnimation || clip.name == LandAnimation) {
      _animator.Play(IdleAnimation);
    }
  }

  /* Serialization */

  public override void Serialize(BinaryWriter writer)
  {
    base.Serialize(writer);
    if(_targetPeg != null) {
      writer.Write(_targetPeg.serializableID);
    } else {
      // -1 marks no target; Deserialize treats any negative ID as none.
      writer.Write(-1);
    }
    // Written after the ID, matching the read order in Deserialize.
    writer.Write(_targetPosition);
  }

  protected override void Deserialize(BinaryReader reader)
  {
    base.Deserialize(reader);
    int targetID = reader.ReadInt32();
    if(targetID >= 0) {
      PeggleSerializable targetSerializable = Managers.serializationManager.GetSerializableByID(targetID);
      Peg targetPeg = targetSerializable as Peg;
      if(targetPeg != null) {
        // Starts a new hop toward the restored peg and adds it to the shared target list again.
        SetTargetPeg(targetPeg);
      }
    }
    // Read after SetTargetPeg, so the saved position overrides whatever was set there.
    _targetPosition = reader.ReadVector3();
    _pegSelectionEnabled = false;
  }
}
