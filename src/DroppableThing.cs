using System.IO;
using UnityEngine;

/// <summary>
/// A thing on the board to drop into the bucket: a loose physics ball that falls once the ball frees it.
/// One that drops into the bucket counts for the DropTheThingObjective; one that falls below the floor is
/// lost, and when the things left can no longer meet the objective the level is lost.
/// </summary>
public class DroppableThing : PegglePhysicsComponent {
	public bool isDynamicPhysicsObject = true;
	public float restitution = 0.2f;
	public float rolly = 1.0f;
	public float slidingDrag = 0.5f;

	public SphereCollider sphereCollider;

	private bool _dropped;
	private bool _lost;

	public override PeggleSerializable.SerializableType serializableType {
		get { return PeggleSerializable.SerializableType.DroppableThing; }
	}

	protected override void CreatePhysicsObject(PhysWorld world) {
		if (_physShape == null) {
			_physShape = EggHatcher.CreateLooseCircle(this, world, isDynamicPhysicsObject, sphereCollider, restitution, rolly, slidingDrag);
		} else {
			world.AddShape(_physShape);
			_physicsDirty = true;
		}
	}

	protected override void Update() {
		if (_physShape != null) {
			PushPhysicsStateToGameObject();
		}

		if (_dropped || _lost) {
			return;
		}

		Bucket bucket = Managers.objectRegistry.bucket;
		if (_physShape != null && bucket && bucket.gameObject.activeSelf && bucket.ContainsPhysShape(_physShape)) {
			DropIntoBucket(bucket);
		} else if (_transform.position.y < Managers.boardManager.floorY) {
			LoseBelowFloor();
		}
	}

	public override void OnCollision(PhysShape shape) {
		if (shape != null && shape.GetUserData() is Ball) {
			Managers.boardManager.PreventCoinFlip();
		}
	}

	private void DropIntoBucket(Bucket bucket) {
		_dropped = true;
		bucket.PunchGlow();
		Managers.dropTheThingObjective.ModifyCurrentValue(1);
		Destroy(gameObject);
	}

	/// <summary>
	/// A lost thing ends the level when the things still on the board can no longer make up the objective.
	/// </summary>
	private void LoseBelowFloor() {
		_lost = true;
		int thingsLeft = 0;
		foreach (PegglePhysicsComponent component in Managers.physLibManager.physicsComponents) {
			DroppableThing thing = component as DroppableThing;
			if (thing != null && !thing._dropped && !thing._lost) {
				thingsLeft++;
			}
		}

		DropTheThingObjective objective = Managers.dropTheThingObjective;
		if (objective.GetCurrentValue() + thingsLeft < objective.GetGoalValue()) {
			Managers.boardManager.DroppedThingImpossibleObjective();
		}
		Destroy(gameObject);
	}

	// Serialization

	public override void Serialize(BinaryWriter writer) {
		base.Serialize(writer);

		writer.Write(_dropped);
		writer.Write(_lost);
	}

	protected override void Deserialize(BinaryReader reader) {
		base.Deserialize(reader);

		_dropped = reader.ReadBoolean();
		_lost = reader.ReadBoolean();
	}
}
