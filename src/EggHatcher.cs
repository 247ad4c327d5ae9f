/*
 * Eggs are loose physics circles, the same kind DroppableThing uses through CreateLooseCircle.
 * Each egg registers with the EggHatcherObjective in Start. Update copies the physics state onto
 * the object and, until the egg hatches or is dropped, reports a fall below the floor. A ball's
 * hit moves the egg one step along stateProgression, and the last step hatches it. After
 * hatchedRemovalDelay, the egg is taken out of the physics world and the physics component list.
 */
using System.IO;
using UnityEngine;

/// <summary>
/// An egg on the board: a loose physics ball that cracks with each hit (one state of stateProgression
/// per hit) and hatches on the last. Hatching counts for the EggHatcherObjective; an egg that falls
/// below the floor is reported to it as dropped.
/// </summary>
public class EggHatcher : PegglePhysicsComponent {
	public bool isDynamicPhysicsObject = true;
	public float timeUntilCollisionAllowed = 0.25f;
	public float restitution = 0.2f;
	public float rolly = 1.0f;
	public float slidingDrag = 0.5f;
	public float hatchedRemovalDelay = 0.5f;

	public GameObject[] stateProgression;
	public GameObject hatchFX;
	public SphereCollider sphereCollider;

	private int _currentState;
	private bool _hatched;
	private bool _dropped;

	public override PeggleSerializable.SerializableType serializableType {
		get { return PeggleSerializable.SerializableType.Egg; }
	}

	public bool Hatched {
		get { return _hatched; }
	}

	public bool Dropped {
		get { return _dropped; }
	}

	private void Start() {
		if (Managers.eggHatcherObjective != null) {
			Managers.eggHatcherObjective.RegisterEgg(this);
		}
	}

	// A loose circle on the board for a component with a sphere collider (an egg, a droppable thing): the collider's
	// radius at the component's position, in place of the collider.
	public static PhysShapeCircle CreateLooseCircle(PegglePhysicsComponent owner, PhysWorld world, bool dynamic, SphereCollider collider,
		float restitution, float rolly, float slidingDrag) {
		PhysShapeCircle circleShape = world.CreateShape_Circle(dynamic);
		circleShape.SetUserData(owner);
		// The radius is the collider's world extent in x, multiplied by the board scale.
		circleShape.SetRadius(collider.bounds.extents.x * Managers.boardManager.boardScale);
		circleShape.SetRestitution(restitution);
		circleShape.SetRolly(rolly);
		circleShape.SetMass(5f);
		// A static egg's shape is made inactive.
		circleShape.SetActive(dynamic);
		circleShape.SetSlidingDrag(slidingDrag);
		circleShape.mGroupID = 1;
		circleShape.mDoNotCollideWithGroupID = 2;

		collider.enabled = false;

		Vector3 pos = owner.transform.position;
		circleShape.SetPos(pos.x, pos.y);
		return circleShape;
	}

	protected override void CreatePhysicsObject(PhysWorld world) {
		if (_physShape == null) {
			_physShape = CreateLooseCircle(this, world, isDynamicPhysicsObject, sphereCollider, restitution, rolly, slidingDrag);
		} else {
			world.AddShape(_physShape);
			_physicsDirty = true;
		}
	}

	protected override void Update() {
		if (_physShape != null) {
			PushPhysicsStateToGameObject();
		}

		if (_hatched || _dropped) {
			return;
		}

		// The countdown only runs while the egg is neither hatched nor dropped.
		timeUntilCollisionAllowed -= Time.deltaTime;

		// This is reported again on every frame below the floor until _dropped is set, for example
		// by Drop.
		if (_transform.position.y < Managers.boardManager.floorY) {
			Managers.eggHatcherObjective.EggDropped(this);
		}
	}

	public override void OnCollision(PhysShape shape) {
		if (timeUntilCollisionAllowed > 0f || shape == null || _hatched) {
			return;
		}

		Ball ball = shape.GetUserData() as Ball;
		if (ball == null) {
			return;
		}

		Managers.boardManager.PreventCoinFlip();
		// Any further hit in the next 0.25 s is ignored.
		timeUntilCollisionAllowed = 0.25f;

		// A ball with this flag skips the cracking steps and hatches the egg at once.
		if (ball.killsMultiHitPhysicsObjects) {
			Hatch();
		} else {
			RegisterHit();
		}
	}

	public void RegisterHit() {
		if (_hatched) {
			return;
		}
		// The indices 0 to Length-2 are cracked states, and the last index is the hatched state.
		// With four states, hits take the egg from 0 to 1 to 2, and the third hit hatches it into
		// state 3.
		if (_currentState < stateProgression.Length - 2) {
			SetState(_currentState + 1);
		} else {
			Hatch();
		}
	}

	public void Hatch() {
		if (_hatched) {
			return;
		}
		// The flag is set first, so a repeat hit or call does nothing.
		_hatched = true;
		SetState(stateProgression.Length - 1);

		if (hatchFX != null) {
			Managers.effectManager.PlayParticleEffect(hatchFX, _transform.position);
		}
		if (Managers.eggHatcherObjective != null) {
			Managers.eggHatcherObjective.EggHatched(this);
		}

		// The hatched state stays on screen for this delay before the egg leaves the board.
		this.InvokeAsync(hatchedRemovalDelay, RemoveFromBoard);
	}

	/// <summary>
	/// Takes a dropped egg off the board until it is put back with ResetPosition.
	/// </summary>
	public void Drop() {
		_dropped = true;
		RemoveShapeFromWorld();
		gameObject.SetActive(false);
	}

	public void ResetPosition(Vector3 position) {
		gameObject.SetActive(true);
		_transform.position = position;
		if (_physShape != null) {
			_physShape.SetPos(position.x, position.y);
			_physShape.SetVelocity(0f, 0f);
			PhysWorld world = Managers.physLibManager.GetWorld();
			// Drop took the shape out of the world, so it is added back only in that case and only
			// while collisions are enabled.
			if (_dropped && world != null && _collisionsEnabled) {
				world.AddShape(_physShape);
			}
		}
		_dropped = false;
		ResetLastPosition();
	}

	private void SetState(int state) {
		// A negative state is clamped to 0.
		_currentState = Mathf.Max(0, state);
		for (int i = 0; i < stateProgression.Length; i++) {
			stateProgression[i].SetActive(i == _currentState);
		}
	}

	private void RemoveShapeFromWorld() {
		PhysWorld world = Managers.physLibManager.GetWorld();
		if (_physShape != null && world != null) {
			world.RemoveShape(_physShape);
		}
	}

	private void RemoveFromBoard() {
		RemoveShapeFromWorld();
		// With no shape, Update stops copying physics state, and CreatePhysicsObject would build a
		// new one.
		_physShape = null;
		if (Managers.physLibManager.physicsComponents.Contains(this)) {
			Managers.physLibManager.physicsComponents.Remove(this);
		}
		gameObject.SetActive(false);
	}

	// Serialization

	public override void Serialize(BinaryWriter writer) {
		base.Serialize(writer);

		// Deserialize must read these values back in this same order.
		writer.Write(_hatched);
		writer.Write(_dropped);
		writer.Write(_currentState);
	}

	protected override void Deserialize(BinaryReader reader) {
		base.Deserialize(reader);

		_hatched = reader.ReadBoolean();
		_dropped = reader.ReadBoolean();
		// SetState also makes the matching state object visible.
		SetState(reader.ReadInt32());
	}
}
