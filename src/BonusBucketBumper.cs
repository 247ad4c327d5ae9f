/*
 * Init registers a circle at the bumper's sphere collider with the physics library, plus a line
 * hanging BumperColumnHeight units below it. OnCollision activates the left or right bucket back
 * by comparing x positions, then lights sprite frame 1, and Update turns it back to frame 0 when
 * the timer runs out. Init must run before OnCollision or SetFlashState, because both use the
 * animator it fetches.
 */
using UnityEngine;

public class BonusBucketBumper : MonoBehaviour {
  private const float BumperColumnHeight = 3;

  private const float DefaultFlashTime = 0.25f;
  public const float QuickFlashTime = 0.1f;

  private tk2dSpriteAnimator _animator;
  private BonusBucketBack _leftBack;
  private BonusBucketBack _rightBack;
  private Vector3 _physCirclePos = Vector3.zero;
  private float _flashTimeRemaining = 0;

  public void Init(BonusBucketBack leftBack, BonusBucketBack rightBack) {
    _animator = GetComponent<tk2dSpriteAnimator>();
    _leftBack = leftBack;
    _rightBack = rightBack;

    var feverManager = Managers.feverManager;
    var world = Managers.physLibManager.GetWorld();
    
    var collider = GetComponent<SphereCollider>();
    var shape = world.CreateShape_Circle(false);
    shape.SetRadius(collider.radius);
    // The circle centre is the bumper's position plus the collider's centre offset, and only x and
    // y are passed to the physics shape.
    var pos = collider.transform.position + collider.center;
    shape.SetPos(pos.x, pos.y);
    shape.SetRestitution(feverManager.feverBumperRestitution);
    shape.SetRolly(feverManager.feverBumperRolly);
    shape.SetUserData(this);

    var lineShape = world.CreateShape_Line(false);
    // The line drops straight down from the circle centre, so a centre of (1, 5) gives a line from
    // (1, 5) to (1, 2).
    lineShape.Init(pos.x, pos.y, pos.x, pos.y - BumperColumnHeight);
    lineShape.SetPos(pos.x, pos.y);
    lineShape.SetRestitution(feverManager.feverBumperRestitution);
    lineShape.SetRolly(feverManager.feverBumperRolly);

    _physCirclePos = pos;
  }

  public void OnCollision(PhysShape colliderShape) {
    var lineX = colliderShape.GetXPos();
    var thisX = _physCirclePos.x;

    // A shape with exactly the circle's x counts as right. Edge bumpers may have a null back on
    // one side.
    var back = lineX < thisX ? _leftBack : _rightBack;
    Managers.soundManager.PlayFeverHaloCollide(this.gameObject);
    if (back != null) {
      back.Activate();
    }

    SetFlashState(true, false);
  }

  public void SetFlashState(bool on, bool quick) {
    _flashTimeRemaining = 0;

    var frame = 0;
    if (on) {
      // Turning the flash off leaves the timer at 0 so Update does nothing. Turning it on sets 0.1
      // or 0.25 seconds.
      _flashTimeRemaining = quick ? QuickFlashTime : DefaultFlashTime;
      frame = 1;
    }

    _animator.SetFrame(frame);
  }

  private void Update() {
    if (_flashTimeRemaining > 0) {
      _flashTimeRemaining -= Time.deltaTime;
      // Once the countdown reaches or passes zero it is clamped to 0 and frame 0 is restored.
      if (_flashTimeRemaining <= 0) {
        _flashTimeRemaining = 0;
        _animator.SetFrame(0);
      }
    }
  }
}
