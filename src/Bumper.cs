/*
 * Gives a round bumper a circle shape in the game's physics world, sized from its SphereCollider
 * and tuned by restitution and rolly. When a ball hits it, a named punch-scale tween restarts
 * after a short delay, with a sound and a particle effect.
 */
using UnityEngine;

public class Bumper : PegglePhysicsComponent
{
	public float restitution = 1.2f;
	public float rolly = 1.0f;

	public float visualPulseStrength = 0.5f;
	public float visualPulseTime = 0.3f;

	public GameObject effectPrefab;

	public override PeggleSerializable.SerializableType serializableType
	{
		get
		{
			return PeggleSerializable.SerializableType.NotSerializable;
		}
	}

	private float _originalScale;

	protected void Start()
	{
		// x scale taken as the uniform base size that each hit restores.
		_originalScale = base.transform.localScale.x;
	}

	protected override void CreatePhysicsObject(PhysWorld world)
	{
		if(_physShape == null)
		{
			PhysShapeCircle circle = world.CreateShape_Circle(false);
			circle.SetUserData(this);
			// The collider's world-space bounds already include the transform scale; the collider
			// is then disabled, leaving only this shape to collide.
			circle.SetRadius(GetRadius() * Managers.boardManager.boardScale);
			circle.SetRestitution(restitution);
			circle.SetRolly(rolly);
			circle.SetMass(1.0f);
			circle.SetActive(false);

			var collider = GetComponent<SphereCollider>();
			collider.enabled = false;

			_physShape = circle;
      
			circle.SetCollisionForceStrategy(new BumperCollisionForceStrategy());
		}
		else
		{
			world.AddShape(_physShape);
			// Re-adding an existing shape marks physics dirty.
			_physicsDirty = true;
		}
		
		Vector3 position = _transform.position;
		_physShape.SetPos(position.x, position.y);
	}

	protected float GetRadius()
	{
		var collider = gameObject.GetComponent<SphereCollider>();
		return collider.bounds.extents.x;
	}

	/// <summary>
	/// Takes the shape out of the world and this component out of the manager's list; each step
	/// first checks that there is something to remove.
	/// </summary>
	private void RemovePhysicsObject()
	{
		if (_physShape != null)
		{
			PhysWorld world = Managers.physLibManager.GetWorld();
			if(world != null)
				world.RemoveShape(_physShape);
			_physShape = null;
		}
		
		if(Managers.physLibManager.physicsComponents.Contains(this))
		{
			Managers.physLibManager.physicsComponents.Remove(this);
		}
	}

	public override void OnCollision(PhysShape shape)
	{
		var ball = shape != null ? shape.GetUserData() : null;
		if(ball == null || !(ball is Ball))
			return;
		
		// Stopping the tween by its per-instance name keeps quick repeated hits from stacking
		// punches.
		iTween.StopByName(gameObject, "bumper-" + gameObject.GetInstanceID());

		this.InvokeAsync(0.02f, () =>
		{
			// The object may have been destroyed during the 0.02 second delay.
			if (gameObject)
			{
				iTween.PunchScale(gameObject, iTween.Hash(
					"name", "bumper-" + gameObject.GetInstanceID(),
					"amount", new Vector3(visualPulseStrength, visualPulseStrength, visualPulseStrength), 
					"time", visualPulseTime));
				
				// Workaround for iTween not always returning to base scale
				_transform.localScale = Vector3.one * _originalScale;
				Managers.soundManager.OnBumperHit(gameObject);
			}
		});
		Managers.effectManager.PlayParticleEffect(effectPrefab, base.transform.position, null, null, null, -1);
	}
}
