/*
 * Catches a ball that touches the cannon, hides it and freezes its physics shape, then after
 * delayTime relaunches it from firePoint along the cannon's up direction at ballVelocity.
 * OnCollision starts DoCannonCoroutine, which sets _hasBall so that later collisions are ignored
 * until the shot and the following firePunchTime wait have finished. The sprite swells during the
 * delay, then shrinks back and is punched as the ball fires. The cannon's circle shape is sized
 * from the SphereCollider radius read in Awake.
 */
using System.Collections;
using UnityEngine;

public class AutoCannon : PegglePhysicsComponent
{
  public float delayTime;
  public float swellScale;
  public float firePunchAmount;
  public float firePunchTime;
  public float ballVelocity;
  public Transform firePoint;
  public GameObject spriteObject;
  public bool lockRotation = false;

  /// <summary>
  /// Collider radius cached in Awake and applied only when the circle shape is first created.
  /// </summary>
  float _radius;
  /// <summary>
  /// Set from capture until firePunchTime after firing, so the cannon holds one ball at a time.
  /// </summary>
  bool _hasBall;
  float _swellSpriteScaleTarget;
  float _initialSpriteScale;
  Quaternion _initialRotation = Quaternion.identity;

  public override PeggleSerializable.SerializableType serializableType
  {
    get { return PeggleSerializable.SerializableType.AutoCannon; }
  }

  protected override void Awake()
  {
    base.Awake();

    SphereCollider sphereCollider = GetComponent<SphereCollider>();
    _radius = sphereCollider.radius;

    Transform spriteTransform = spriteObject.transform;
    _initialSpriteScale = spriteTransform.localScale.x;
    // Target is relative to the initial x scale; for example, initial 1 and swellScale 1.2 gives
    // 1.2, which both x and y tween to.
    _swellSpriteScaleTarget = _initialSpriteScale * swellScale;

    _initialRotation = _transform.rotation;
  }

  protected override void CreatePhysicsObject(PhysWorld world)
  {
    // The shape is built once and kept; on later calls the same shape is re-added to the world
    // with its user data and radius intact.
    if(_physShape == null) {
      PhysShapeCircle shape = world.CreateShape_Circle(false);
      shape.SetUserData(this);
      shape.SetRadius(_radius);
      _physShape = shape;
    } else {
      world.AddShape(_physShape);
    }

    _physShape.SetPos(UnityToSexyVec(_transform.position));
  }

  public override void OnCollision(PhysShape shape)
  {
    if(shape != null && !_hasBall) {
      Ball ball = shape.GetUserData() as Ball;
      if(ball != null) {
        StartCoroutine(DoCannonCoroutine(ball));
      }
    }
  }

  System.Collections.IEnumerator DoCannonCoroutine(Ball ball)
  {
    _hasBall = true;

    Managers.soundManager.AutoCannonCollision(gameObject);

    PhysShape ballShape = ball.GetPhysShape();
    ballShape.SetVelocity(0f, 0f);
    // Flags are saved before being cleared so the ball sits inert while hidden and gets its own
    // state back when fired.
    bool wasActive = ballShape.mActive;
    bool wasCollidable = ballShape.mCollidable;
    bool wasMoving = ballShape.mMoving;
    ballShape.mActive = false;
    ballShape.mCollidable = false;
    ballShape.mMoving = false;

    ball.gameObject.SetActive(false);

    // With delayTime 0 there is no swell and no wait, so the ball fires in the same frame it was
    // caught.
    if(delayTime > 0f) {
      DoSwellTween();

      yield return new WaitForSeconds(delayTime);
    }

    ball.gameObject.SetActive(true);

    // Shoot the ball away.
    Vector3 firePosition = firePoint.position;
    ballShape.SetPos(firePosition.x, firePosition.y);
    // Direction comes from the cannon's up axis, so rotating the cannon aims it; only x and y
    // reach the 2D shape.
    Vector3 velocity = _transform.up * ballVelocity;
    ballShape.SetVelocity(velocity.x, velocity.y);

    ballShape.mActive = wasActive;
    ballShape.mCollidable = wasCollidable;
    ballShape.mMoving = wasMoving;

    Managers.effectManager.PlayPooledParticleEffect(ObjectPoolManager.PoolType.CannonSmoke, firePosition);

    DoShrinkTween();
    DoFirePunch();

    // Holding _hasBall through the recoil means a ball touching the cannon during the punch is not
    // captured.
    yield return new WaitForSeconds(firePunchTime);

    _hasBall = false;
  }

  void DoSwellTween()
  {
    Hashtable tweenParams = new Hashtable();
    tweenParams.Add("x", _swellSpriteScaleTarget);
    tweenParams.Add("y", _swellSpriteScaleTarget);
    // The swell takes half the delay, so the sprite reaches full size midway through the wait.
    tweenParams.Add("time", delayTime * 0.5f);
    iTween.ScaleTo(spriteObject, tweenParams);
  }

  void DoShrinkTween()
  {
    Hashtable tweenParams = new Hashtable();
    tweenParams.Add("x", _initialSpriteScale);
    tweenParams.Add("y", _initialSpriteScale);
    // The shrink also lasts half of delayTime, not firePunchTime.
    tweenParams.Add("time", delayTime * 0.5f);
    iTween.ScaleTo(spriteObject, tweenParams);
  }

  void DoFirePunch()
  {
    Hashtable tweenParams = new Hashtable();
    // A negative y amount kicks the sprite down briefly before iTween springs it back over
    // firePunchTime.
    tweenParams.Add("y", -firePunchAmount);
    tweenParams.Add("time", firePunchTime);
    iTween.PunchPosition(spriteObject, tweenParams);
  }

  protected override void Update()
  {
    base.Update();

    if(lockRotation) {
      // Reapplied every frame, overriding anything that rotated the transform.
      _transform.rotation = _initialRotation;
    }
  }
}
