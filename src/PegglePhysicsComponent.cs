/*
 * Ties a Unity object to a shape in the custom physics world and keeps the two in step. Awake
 * registers the component in physLibManager.physicsComponents, and OnDestroy removes the shape
 * from the world and drops that registration. While moving, Update turns the transform's per-frame
 * displacement into a shape velocity. PushPhysicsStateToGameObject copies the shape's x and y back
 * to the transform. AddPhysicsToWorld, MarkDirty and the toggle methods decide whether the shape
 * is rebuilt through CreatePhysicsObject, re-added or removed; the file also holds shared physics
 * math and two ball-versus-peg velocity rules.
 */
using System;
using System.IO;
using UnityEngine;

public abstract class PegglePhysicsComponent : PeggleSerializable
{
	protected PhysShape _physShape;
	protected Transform _transform;

	protected bool _moving;

	public bool IsMoving { get { return _moving; } }
	public float radiusReductionForAreaEffects;
	public bool collideableByDefault = true;
	/// <summary>
	/// Starts true so the first AddPhysicsToWorld builds the shape; MarkDirty sets it again to
	/// force a rebuild.
	/// </summary>
	protected bool _physicsDirty = true;
	protected bool _collisionsEnabled = true;
	public bool areCollisionsEnabled { get { return _collisionsEnabled; } }
	protected Vector3 _lastPosition = Vector3.zero;
	[HideInInspector]
	public bool canHandleCollisions;
	[NonSerialized]
	public bool isInWarp;
	

	// we set this during setup of each component based on the initial rotation and scale.
	protected Quaternion _defaultRotation = Quaternion.identity;

	public void SetMoving(bool moving)
	{
		_moving = moving;
		// Resetting the reference position keeps the first moving frame from reading an earlier
		// jump as velocity.
		_lastPosition = _transform.position;
	}

	// Use this for initialization
	protected override void Awake()
	{
		base.Awake();
		_transform = transform;

		if (Managers.InstanceInitialized() && !Managers.physLibManager.physicsComponents.Contains(this))
		{
			Managers.physLibManager.physicsComponents.Add(this);
		}

		_collisionsEnabled = collideableByDefault;
	}

	// Update is called once per frame
	protected virtual void Update()
	{
		Vector3 currentPosition = _transform.position;

		// Velocity is the displacement since last frame times timeStepModifierReciprocal, e.g. a
		// move of 0.1 with a reciprocal of 2 gives 0.2. While paused nothing is pushed, but
		// _lastPosition still updates below, so resuming does not produce a jump.
		if (_moving && _physShape != null && !Managers.physLibManager.paused)
		{
			Vector3 velocity = currentPosition - _lastPosition;
			velocity *= Managers.physLibManager.timeStepModifierReciprocal;
			_physShape.SetVelocity(velocity.x, velocity.y);
		}

		_lastPosition = currentPosition;
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();

		if (Managers.InstanceInitialized())
		{
			if (_physShape != null)
			{
				PhysWorld pWorld = Managers.physLibManager.GetWorld();
				if (pWorld != null)
				{
					pWorld.RemoveShape(_physShape);
				}

				_physShape = null;
			}

			if(Managers.physLibManager.physicsComponents.Contains(this))
			{
				Managers.physLibManager.physicsComponents.Remove(this);
			}
		}
	}

	public void SetPhysShape(PhysShape shape)
	{
		_physShape = shape;
	}

	public PhysShape GetPhysShape()
	{
		return _physShape;
	}

	public void PushPhysicsStateToGameObject()
	{
		// Null-ref on physShape was exposed when external code disabled one or more PhysShape's from being added to the world.
		if (_physShape != null)
		{
			Vector3 objectPosition = _transform.position;
			objectPosition.x = _physShape.GetXPos();
			objectPosition.y = _physShape.GetYPos();
			_transform.position = objectPosition;
		}
	}

	/// <summary>
	/// A dirty or missing shape is rebuilt through CreatePhysicsObject only while collisions are
	/// enabled; a clean shape is just re-added. The dirty flag is cleared either way, even when
	/// nothing was built.
	/// </summary>
	public void AddPhysicsToWorld(PhysWorld world)
	{
		if (_physicsDirty || _physShape == null)
		{
			if (_collisionsEnabled)
			{
				CreatePhysicsObject(world);
			}
		}
		else
		{
			AddShapeIfCollisionsEnabled(world);
		}

		_physicsDirty = false;
	}

	public virtual void Toggle(PhysWorld world)
	{
		ToggleCollisionsEnabled(world);
	}

	/// <summary>
	/// Sets the flag to the given value instead of flipping it, then adds or removes the shape to
	/// match.
	/// </summary>
	public virtual void ForceToggleState(bool state, PhysWorld world)
	{
		_collisionsEnabled = state;

		if (_collisionsEnabled)
		{
			AddShapeIfCollisionsEnabled(world);
		}
		else
		{
			RemoveShape(world);
		}
	}

	protected virtual void ToggleCollisionsEnabled(PhysWorld world)
	{
		_collisionsEnabled = !_collisionsEnabled;

		if (_collisionsEnabled)
		{
			AddShapeIfCollisionsEnabled(world);
		}
		else
		{
			RemoveShape(world);
		}
	}

	protected void AddShapeIfCollisionsEnabled(PhysWorld world)
	{
		if (_collisionsEnabled && _physShape != null)
		{
			world.AddShape(_physShape);
		}
	}

	protected void RemoveShape(PhysWorld world)
	{
		if (_physShape != null)
		{
			world.RemoveShape(_physShape);
		}
	}

	/// <summary>
	/// The base body is empty, so without an override AddPhysicsToWorld creates no shape.
	/// </summary>
	protected virtual void CreatePhysicsObject(PhysWorld world)
	{
	}

	public virtual void OnCollision(PhysShape shape)
	{
	}

	/// <summary>
	/// Reuses the collision handler with a null shape, so OnCollision overrides must accept null.
	/// </summary>
	public virtual void OnAreaEffect()
	{
		OnCollision(null);
	}

	public static Vector3 SexyToUnityVec(SexyVector2 vec)
	{
		return new Vector3(vec.x, vec.y, 0f);
	}

	public static SexyVector2 UnityToSexyVec(Vector3 vec)
	{
		return new SexyVector2(vec.x, vec.y);
	}

	/// <summary>
	/// Outside a shot in progress the rebuild waits for the next AddPhysicsToWorld. During a shot
	/// the old shape leaves the world at once and, if collisions are enabled, AddPhysicsToWorld
	/// rebuilds it through CreatePhysicsObject because the flag was just set.
	/// </summary>
	public void MarkDirty()
	{
		_physicsDirty = true;

		if (Managers.InstanceInitialized() && Managers.boardManager.state == BoardManager.State.ShotInProgress)
		{
			PhysWorld physWorld = Managers.physLibManager.GetWorld();
			physWorld.RemoveShape(_physShape);

			if (_collisionsEnabled)
			{
				this.AddPhysicsToWorld(physWorld);
			}
		}
	}

	//Since we just set the position of the object directly, there will be a large change in position from
	//one update loop to the next that may cause weird physics collisions.  Call this immediately AFTER moving the
	//object to prevent weird physics collisions from being triggered.
	public void ResetLastPosition()
	{
		_lastPosition = _transform.position;
	}

	protected override void Deserialize(BinaryReader reader)
	{
		base.Deserialize(reader);

		// Moves the shape to the loaded transform position before MarkDirty requests a rebuild.
		if (_physShape != null)
		{
			Vector3 objectPosition = this.transform.position;
			_physShape.SetPos(objectPosition.x, objectPosition.y);
		}

		this.MarkDirty();
	}

	/// <summary>
	/// A negative world y scale becomes a 180 degree turn about z, stored as the default rotation,
	/// with the local x scale negated to match; local y scale is untouched. The rotation is then
	/// set to _defaultRotation, identity unless set before.
	/// </summary>
	protected void SetupDefaultRotation()
    {
		if (_transform.lossyScale.y < 0.0f)
        {
			_transform.Rotate(Vector3.forward, 180);
			_defaultRotation = _transform.rotation;

			//Flip the X coordinate of the scale because of the 180 rotation
			Vector3 scale = _transform.localScale;
			scale.x = -scale.x;
			_transform.localScale = scale;
		}

		_transform.rotation = _defaultRotation;
	}
}

public class PhysCommon
{
  /// <summary>
  /// ePhysShapeType_COUNT takes the value 3, the number of members before it.
  /// </summary>
  public enum PhysShapeType
  {
    ePhysShapeType_Circle,
    ePhysShapeType_Line,
    ePhysShapeType_Poly,
    ePhysShapeType_COUNT
  }
  
  public const float PHYS_MaxFloat = 3.40282347E+38f;
  public const float PHYS_Epsilon = 0.00178571427f;
  public const float PHYS_PI = 3.14159274f;
  public const float PHYS_PI_DIV_2 = 1.57079637f;
  public const float PHYS_PI_DIV_4 = 0.7853982f;
  public const int PHYS_NUM_CHECKS_PER_TIME_UNIT = 10;
  public const float PHYS_DEFAULT_TIME_UNIT = 0.02f;
  public const float PHYS_COLLISION_TOL = 3.5714285f;
  public const float PHYS_INFINITE_MASS = 1E+12f;
  public static float PHYS_MAX_VELOCITY = 100f;
    
  public static float square(float x)
  { 
	return x*x;
  }

  public static int square(int x)
  {
	return x*x;
  }

  /// <summary>
  /// Squared distance, e.g. (0,0) to (3,4) gives 25; comparing squares avoids a square root.
  /// </summary>
  public static float distsqr(float x1, float y1, float x2, float y2)
  {
	return square(x2-x1) + square(y2-y1);
  }
  
  /// <summary>
  /// Wraps an angle into [0, 2π). C# % keeps the dividend's sign, so a negative remainder gets 2π
  /// added: -π/2 becomes 3π/2.
  /// </summary>
  public static float GetCanonicalAngleRad(float theRad)
  {
	  if (theRad < 0 || theRad >= 2.0f*PhysCommon.PHYS_PI)
	  {
		  float aRad = theRad%(2.0f*PhysCommon.PHYS_PI);
		  return aRad < 0 ? aRad + 2.0f*PhysCommon.PHYS_PI : aRad;
	  }
	  return theRad;
  }
}

public class StandardCollisionForceStrategy : IPhysCollisionForceStrategy
{
  /// <summary>
  /// With ball mass m, peg mass M and force F, the ball's velocity changes by -F·M/(m+M) along the
  /// normal. Example: m = 1, M = 1, F = 4 gives ballVelocityDelta 2 and pegVelocityDelta -2;
  /// against PHYS_INFINITE_MASS the change is about -F. The peg is not changed.
  /// </summary>
  public void ApplyForce(PhysShape io_Ball, PhysShape io_Peg, float in_impactForce, SexyVector2 in_collisionNormal)
  {
    // Impart force on the ball.
    float ballMass = io_Ball.GetMass();
    float pegMass = io_Peg.GetMass();
    float ballVelocityDelta = ballMass * in_impactForce / (ballMass + pegMass);
    float pegVelocityDelta = (-ballVelocityDelta * pegMass) / ballMass;
    SexyVector2 ballVelocity = io_Ball.GetVelocity();
    SexyVector2 newBallVelocity = ballVelocity + (in_collisionNormal * pegVelocityDelta);
    io_Ball.SetVelocity(newBallVelocity);
  }
}

public class BumperCollisionForceStrategy : IPhysCollisionForceStrategy
{
  public void ApplyForce(PhysShape io_Ball, PhysShape io_Peg, float in_impactForce, SexyVector2 in_collisionNormal)
  {
    // Impart force on the ball, using the bumper force equation.
    SexyVector2 pegForce = in_collisionNormal * -1 * io_Peg.GetRestitution();
    SexyVector2 ballVelocity = io_Ball.GetVelocity();
    // Subtracts the velocity component along the normal, exact for a unit normal, keeping the
    // tangential part; adding pegForce then sets the outgoing normal speed from restitution alone,
    // independent of impact force or mass.
    SexyVector2 projectionOntoNormal = ballVelocity - in_collisionNormal.Normalize() * ballVelocity.Dot(in_collisionNormal);
    SexyVector2 newBallVelocity = projectionOntoNormal + pegForce;
    io_Ball.SetVelocity(newBallVelocity);
  }
}
