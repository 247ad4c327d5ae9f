/*
 * A time-bomb variant of the baddie that hops to a random touchable, untargeted peg each time the
 * board reaches ReadyToShoot, unless it has been hit or a lightning strike boost is active. The
 * hop is a delayed iTween from 0 to 1 whose update callback lerps both the transform and the
 * physics shape from the start point to one radius above the peg, while a timed call plays the
 * landing animation near the end. When struck it drops its shape and plays an explode animation;
 * when that finishes it plays effects, hits nearby pegs and other physics objects, records the hit
 * and removes the bomb. Target ID and position are serialized, and a restored bomb skips its next
 * automatic selection.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using SharedCommon;
using UnityEngine;

public class BaddieTimebomb : TimeBomb
{
  public float moveTime = 1f;
  public float explosionRadius = 0.9f;
  /// <summary>
  /// The most collisions dealt to each peg in the blast; the loop stops sooner once a peg is
  /// touched.
  /// </summary>
  public int numberOfHitsByBall = 4;

  private const string IdleAnimation = "idle";
  private const string JumpAnimation = "jump";
  private const string LandAnimation = "land";
  private const string ExplodeAnimation = "explode";
  private const float LandDistanceSquared = 0.010000001f;
  private const float JumpDelayTime = 0.3f;
  private const float LandDelayTime = 0.2f;

  Peg _targetPeg;
  Vector3 _targetPosition = Vector3.zero;
  bool _isTargetMoving;
  bool _pegSelectionEnabled = true;
  tk2dSpriteAnimator _animator;
  float _actualMoveTime;
  float _landDelayTime;
  Vector3 _moveStartPosition;
  bool _isTweening;

  public override PeggleSerializable.SerializableType serializableType
  {
    get { return PeggleSerializable.SerializableType.BaddieTimeBomb; }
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

    tk2dSpriteAnimationClip landClip = _animator.GetClipByName(LandAnimation);
    // Clip length in seconds; for example, 6 frames at 12 fps gives 0.5.
    float landAnimationTime = landClip.frames.Length / landClip.fps;
    // With moveTime 1, movement lasts 0.7 after the 0.3 jump delay, so arrival lands at moveTime.
    _actualMoveTime = moveTime - JumpDelayTime;
    // With moveTime 1 and a 0.5 clip, land starts at 1 - 0.5 + 0.2 = 0.7 and ends 0.2 after
    // arrival.
    _landDelayTime = moveTime - landAnimationTime + LandDelayTime;
  }

  protected override void Start()
  {
    base.Start();

    Managers.boardManager.OnStateChanged += OnBoardStateChanged;
    Managers.pegManager.OnPegRemoved += OnPegRemoved;
  }

  protected override void OnDestroy()
  {
    base.OnDestroy();
    Managers.boardManager.OnStateChanged -= OnBoardStateChanged;
    Managers.pegManager.OnPegRemoved -= OnPegRemoved;
  }

  protected override void CreatePhysicsObject(PhysWorld world)
  {
    base.CreatePhysicsObject(world);

    // Set custom collision rules; baddie bomb should only collide w/ cannon balls
    if(_physShape != null) {
      PhysShapeCircle circle = _physShape as PhysShapeCircle;
      // Same grouping as Baddie: group 2, and shapes in group 1 pass through.
      circle.mGroupID = 2;
      circle.mDoNotCollideWithGroupID = 1;
    }
  }

  void OnBoardStateChanged(BoardManager.State currentState)
  {
    if(currentState == BoardManager.State.ReadyToShoot && !SharedManagers.boostManager.IsLightningStrikeActive()) {
      // A bomb that has been hit stops choosing pegs; that branch also re-enables selection.
      if(_pegSelectionEnabled && !_wasHit) {
        SelectTargetPeg();
      } else {
        // Skip one boardStart selection once explicitly set via OnDeserialize
        _pegSelectionEnabled = true;
      }
    }
  }

  private void OnPegRemoved(Peg peg)
  {
    if(peg == _targetPeg) {
      _targetPosition = _targetPeg.transform.position;
      _targetPeg = null;
    }
  }

  public void SelectTargetPeg()
  {
    List<Peg> sourcePegs = FilterSelectablePegs(Managers.pegManager.allPegsAndBricks);

    // With no eligible peg there is no fallback, and the bomb stays where it is, keeping any
    // current target.
    if(sourcePegs.Count <= 0)
      return;

    int randomIndex = Random.Range(0, sourcePegs.Count);
    SetTargetPeg(sourcePegs[randomIndex]);
  }

  private void SetTargetPeg(Peg targetPeg)
  {
    _targetPeg = targetPeg;

    _isTargetMoving = targetPeg.IsMoving;
    SetMoving(_isTargetMoving);

    // The destination is fixed here at selection time; only Update refreshes it, and only for
    // moving pegs.
    _targetPosition = _targetPeg.transform.position;
    _targetPosition.y += radius;
    _targetPosition.z = _transform.position.z;

    Managers.baddieManager.targetPegs.Add(_targetPeg);

    DoMoveTween();
  }

  List<Peg> FilterSelectablePegs(List<Peg> sourcePegs)
  {
    List<Peg> filteredPegList = new List<Peg>(sourcePegs);
    filteredPegList.RemoveAll(peg => !peg.CanBeTouched() || !peg.isTargetableByBaddies);

    List<Peg> targetPegs = Managers.baddieManager.targetPegs;
    foreach(var peg in targetPegs) {
      filteredPegList.Remove(peg);
    }

    // Excludes the peg the bomb already sits on, so a new pick is always a different peg.
    if(_targetPeg != null) {
      filteredPegList.Remove(_targetPeg);
    }

    return filteredPegList;
  }

  void DoMoveTween()
  {
    _isTweening = true;

    // The start point is captured once, so the hop is linear in t from here to the target.
    _moveStartPosition = _transform.position;

    _animator.Play(JumpAnimation);
    // Land is timed by _landDelayTime rather than distance, so it plays even if the target moves.
    this.InvokeAsync(_landDelayTime, () =>
      {
        _animator.Play(LandAnimation);
      });

    Hashtable tweenParams = new Hashtable();
    tweenParams.Add("from", 0f);
    tweenParams.Add("to", 1f);
    // The delay lets the jump animation wind up before the body moves.
    tweenParams.Add("delay", JumpDelayTime);
    tweenParams.Add("time", _actualMoveTime);
    tweenParams.Add("onupdate", "OnMoveTweenUpdate");
    tweenParams.Add("onupdatetarget", gameObject);
    tweenParams.Add("oncomplete", "OnMoveTweenComplete");
    tweenParams.Add("oncompletetarget", gameObject);
    iTween.ValueTo(gameObject, tweenParams);

    Managers.soundManager.FrogMoving(gameObject);
  }

  void OnMoveTweenUpdate(float t)
  {
    Vector3 newPosition = Vector3.Lerp(_moveStartPosition, _targetPosition, t);
    _transform.position = newPosition;

    if(_physShape != null) {
      _physShape.SetPos(newPosition.x, newPosition.y);
    }
  }

  void OnMoveTweenComplete()
  {
    _isTweening = false;

    // Toggle runs only when collisions are currently off, so arrival turns them back on.
    if(!_collisionsEnabled) {
      Toggle(Managers.physLibManager.GetWorld());
      MarkDirty();
    }
  }

  protected override void Update()
  {
    if(!Managers.physLibManager.paused && _isTargetMoving && _targetPeg != null) {
      _targetPosition = _targetPeg.transform.position;
      _targetPosition.y += radius;
      _targetPosition.z = _transform.position.z;

      // While the hop tween runs it owns the position; following a moving peg resumes afterwards.
      if(!_isTweening) {
        _transform.position = _targetPosition;
        if(_physShape != null) {
          _physShape.SetPos(_targetPosition.x, _targetPosition.y);
        }
      }
    }

    base.Update();
  }

  private void OnAnimationCompleted(tk2dSpriteAnimator animator, tk2dSpriteAnimationClip clip)
  {
    // Only land returns to idle, because land is always scheduled to follow jump.
    if(clip.name == LandAnimation) {
      _animator.Play(IdleAnimation);
    }
  }

  public override void OnCollision(PhysShape shape)
  {
    _wasHit = true;

    RemoveShape(Managers.physLibManager.GetWorld());

    _animator.Play(ExplodeAnimation);
    // Assignment replaces the handler, so the idle switch no longer runs and this callback fires
    // when the explode clip ends.
    _animator.AnimationCompleted = OnExplodeAnimationCompleted;
  }

  private void OnExplodeAnimationCompleted(tk2dSpriteAnimator sprite, tk2dSpriteAnimationClip clip)
  {
    Managers.effectManager.PlayParticleEffect(explosionEffect, _transform.position);
    Managers.soundManager.FrogExplode(gameObject);
    HitObjectsInExplosionRadius();
    SharedManagers.challengeManager.RecordFrogHit();

    RemoveBomb();
  }

  /// <summary>
  /// Pegs come from the peg manager's radius search and other objects from the physics manager;
  /// fire pits, egg hatchers and exploding barrels are removed before the generic explode effect.
  /// </summary>
  void HitObjectsInExplosionRadius()
  {
    Vector3 frogPosition = transform.position;

    // Find the pegs
    List<Peg> pegs = Managers.pegManager.FindAllPegsInRadius(frogPosition, explosionRadius);

    // Find the other things
    List<PegglePhysicsComponent> components =
      Managers.physLibManager.GetPhysicsComponentsInRadius(
        explosionRadius,
        PegglePhysicsComponent.UnityToSexyVec(frogPosition));

    // Pretend pegs aren't physics components
    components.RemoveAll(ppc => ppc is FirePit || ppc is EggHatcher || ppc is ExplodingBarrel);

    // Explosion effect for other things (not pegs)
    Managers.effectManager.ExplodePhysicsObjects(components);

    // Explosion effect for pegs
    int pegCount = pegs.Count;
    if(pegCount > 0) {
      pegCount = pegs.Count;
      for(int ii = 0; ii < pegCount; ++ii) {
        Peg peg = pegs[ii];
        // For example, with 4 hits allowed, a peg that becomes touched on the second call gets
        // only 2.
        for(int jj = 0; jj < numberOfHitsByBall; ++jj) {
          peg.OnCollision(null);
          if(peg.IsTouched()) {
            break;
          }
        }
      }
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
    // Read after SetTargetPeg, so the saved position replaces the one SetTargetPeg computed.
    _targetPosition = reader.ReadVector3();
    _pegSelectionEnabled = false;
  }
}
