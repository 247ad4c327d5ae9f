using System.Collections;
using UnityEngine;

/// <summary>
/// A drop of slime left under a slimed peg: it hangs from its anchor peg for dripDelay, then falls as a
/// loose physics ball that hits the pegs below it, and is gone once it leaves the board. The shot does
/// not complete while a drop is hanging or falling.
/// </summary>
public class SlimeDrop : PegglePhysicsComponent {
	public Peg anchorPeg;
	public float dripDelay = 0.5f;
	public float maxFallTime = 5f;
	public float restitution = 0.1f;
	public float slidingDrag = 0.5f;

	private bool _falling;
	private float _fallTime;

	public override PeggleSerializable.SerializableType serializableType {
		get { return PeggleSerializable.SerializableType.NotSerializable; }
	}

	public void StartDrip() {
		Managers.boardManager.shotCompleteLock.Acquire(this);
		StartCoroutine(DripCoroutine());
	}

	private IEnumerator DripCoroutine() {
		yield return new WaitForSeconds(dripDelay);

		PhysWorld world = Managers.physLibManager.GetWorld();
		if (world == null) {
			Finish();
			yield break;
		}
		AddPhysicsToWorld(world);
		_falling = true;
	}

	protected override void CreatePhysicsObject(PhysWorld world) {
		if (_physShape == null) {
			SphereCollider sphereCollider = GetComponent<SphereCollider>();
			sphereCollider.enabled = false;

			PhysShapeCircle circleShape = world.CreateShape_Circle(true);
			circleShape.SetUserData(this);
			circleShape.SetActive(true);
			circleShape.SetRadius(sphereCollider.radius);
			circleShape.SetRestitution(restitution);
			circleShape.SetMass(1.0f);
			circleShape.SetSlidingDrag(slidingDrag);
			_physShape = circleShape;
		} else {
			world.AddShape(_physShape);
		}

		Vector3 position = _transform.position;
		_physShape.SetPos(position.x, position.y);
	}

	protected override void Update() {
		if (!_falling) {
			return;
		}

		PushPhysicsStateToGameObject();
		_fallTime += Time.deltaTime;
		if (_transform.position.y < Managers.boardManager.floorY || _fallTime > maxFallTime) {
			Finish();
		}
	}

	private void Finish() {
		_falling = false;
		Managers.boardManager.shotCompleteLock.Release(this);
		Destroy(gameObject);
	}
}
