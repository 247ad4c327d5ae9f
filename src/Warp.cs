/*
 * Makes a portal pair that teleports any physics shape hitting it to the warpTo exit. Awake sizes
 * the collision circle from the SphereCollider, colors both end sprites from the color index, and
 * spawns tinted idle effects at both ends. It then hides both sprite renderers. On a collision, a
 * coroutine hides the object, disables its physics flags and waits warpTime. It then moves the
 * object to the exit, restores its saved velocity and flags, and clears isInWarp.
 */
using System.Collections;

using UnityEngine;

public class Warp : PegglePhysicsComponent
{
	// There are up to 4 rainbow warps on a level and they all look fine as just different hardcoded colors
	public enum WarpColor
	{
		COLOR_A = 0,
		COLOR_B = 1,
		COLOR_C = 2,
		COLOR_D = 3
	}
	
	public Transform warpTo;
    public GameObject warpEffectPrefab;
    public GameObject objectEffectPrefab;
    public GameObject idleEffectPrefab;
    public GameObject targetIdleEffectPrefab;
    
    public bool maintainBallVelocity = true;
    public float warpTime;
    
    public Vector3 effectOffsetZ;
    public Vector3 idleEffectOffsetZ;

	public Warp.WarpColor color;
	public Color[] colorOptions;
	public Color[] targetColorOptions; // these can be diff

	/// <summary>
	/// Read from the SphereCollider in Awake and used as the physics circle radius.
	/// </summary>
	private float _radius;
	private GameObject _idleEffectA;
	private GameObject _idleEffectB;
	
	public override PeggleSerializable.SerializableType serializableType
	{
		get { return PeggleSerializable.SerializableType.Warp; }
	}

	private void Awake()
    {
        base.Awake();

		SphereCollider c = GetComponent<SphereCollider>();
		_radius = c.radius;
		// Runs before the idle effects are spawned, because SetPortalColor reads the sprite colors
		// set here.
		UpdateColor();

		if (idleEffectPrefab != null)
		{
			Quaternion q = idleEffectPrefab.transform.localRotation;
			_idleEffectA = GameObject.Instantiate(idleEffectPrefab, transform.position + idleEffectOffsetZ, q) as GameObject;
			_idleEffectA.transform.parent = transform;
			
			// The exit effect is parented to warpTo so it follows the exit.
			_idleEffectB = GameObject.Instantiate(targetIdleEffectPrefab, warpTo.position + idleEffectOffsetZ, q) as GameObject;
			_idleEffectB.transform.parent = warpTo;
			
			SetPortalColor(_idleEffectA.transform, gameObject);
			SetPortalColor(_idleEffectB.transform, warpTo.gameObject);
		}
		
		// Both sprites are hidden after coloring, so only the idle effects show. Their colors stay
		// readable for later tinting.
		GetComponent<Renderer>().enabled = false;
		warpTo.GetComponent<Renderer>().enabled = false;
    }

	public void UpdateColor()
	{
		tk2dSprite sprite = GetComponent<tk2dSprite>();
		// The enum value is used as an index. A missing entry in either color array falls back to
		// white.
		int colorIndex = (int)color;
		
		if (colorIndex < colorOptions.Length)
		{
			sprite.color = colorOptions[colorIndex];
		}
		else
		{
			sprite.color = Color.white;
		}
		
		if (warpTo != null)
		{
			tk2dSprite exitSprite = warpTo.GetComponent<tk2dSprite>();
			
			if (colorIndex < targetColorOptions.Length)
			{
				exitSprite.color = targetColorOptions[colorIndex];
			}
			else
			{
				exitSprite.color = Color.white;
			}
		}
	}
	
	// Find the portal child so we can set its color
	private void SetPortalColor(Transform warpTransform, GameObject target)
	{
		tk2dSprite targetSprite = target.GetComponent<tk2dSprite>();
		if (targetSprite == null)
		{
			return;
		}
		
		Color col = targetSprite.color;
		
		Transform portal = warpTransform.Find("portal");
		if (portal != null && portal.GetComponent<ParticleSystem>() != null)
		{
			portal.GetComponent<ParticleSystem>().startColor = col;
		}
	}

    protected override void CreatePhysicsObject(PhysWorld world)
    {
		// A shape that already exists is re-added to the new world instead of rebuilt. Its
		// position is taken from the transform every time.
		if ( _physShape == null )
		{
			PhysShapeCircle circ = world.CreateShape_Circle(false);
			circ.SetUserData(this);
			circ.SetRadius( _radius );
			
			_physShape = circ;
		}
		else
		{
			world.AddShape(_physShape);
		}
		
		_physShape.SetPos(UnityToSexyVec(_transform.position));
    }
    
    public override void OnCollision(PhysShape shape)
    {
        if ((shape != null) && (warpTo != null))
		{
			PegglePhysicsComponent ppc = shape.GetUserData() as PegglePhysicsComponent;
			// Shapes whose user data is not a PegglePhysicsComponent carry no isInWarp flag, so
			// they always start a warp.
			if (ppc == null || ppc.isInWarp == false)
			{
				StartCoroutine(DoWarpCoroutine(shape));
			}
			else
			{
				PDebug.LogWarning("Shape was already in a warp! Ignoring collision");
			}
		}
    }
    
    private IEnumerator DoWarpCoroutine(PhysShape shape)
    {
		EffectManager effectManager = Managers.effectManager;
		Component shapeComponent = shape.GetUserData() as Component;
		PegglePhysicsComponent ppc = shapeComponent as PegglePhysicsComponent;
		Ball ball = shapeComponent as Ball;
		if (ppc != null)
		{
			ppc.isInWarp = true;
			if (ball != null)
			{
				Managers.soundManager.BallEnterWarp(ball.gameObject);
				SharedManagers.challengeManager.RecordWarpEntered();
			}
		}
		
		PhysWorld world = Managers.physLibManager.GetWorld();
        // Velocity is captured before the object is hidden. When maintainBallVelocity is false,
        // the object leaves the exit at rest.
        SexyVector2 lastVel = maintainBallVelocity ? shape.GetLastVelocity() : new SexyVector2(0, 0);

		if (shapeComponent != null)
		{
			Transform shapeTransform = shapeComponent.gameObject.transform;
			
			effectManager.PlayParticleEffect(objectEffectPrefab, shapeTransform.position + effectOffsetZ, null, shapeTransform);

			shapeComponent.gameObject.SetActive(false);
		}

		yield return null;

		// set the ball inactive to ignore all collisions
		bool wasActive = shape.mActive;
		bool wasCollidable = shape.mCollidable;
		bool wasMoving = shape.mMoving;

		shape.mActive = false;
		shape.mCollidable = false;
		shape.mMoving = false;
		
		if (shapeComponent != null) shapeComponent.gameObject.SetActive(false);

		// The warp effect plays at the entrance now and at the exit after warpTime.
		effectManager.PlayParticleEffect(warpEffectPrefab, _transform.position + effectOffsetZ, null, _transform);

		yield return new WaitForSeconds(warpTime);

		//move the ball to after this one...
		if (shapeComponent != null) shapeComponent.gameObject.SetActive(true);

		Vector3 warpToPosition = warpTo.position; // copying to a local variable for a minor performance gain should this be called multiple times
		
		// Only x and y are set, so the physics shape keeps its 2D position at the exit.
		shape.SetPos(warpToPosition.x, warpToPosition.y);

		effectManager.PlayParticleEffect(warpEffectPrefab, warpToPosition + effectOffsetZ, null, warpTo);

		shape.SetVelocity(lastVel);
		shape.mActive = wasActive;
		shape.mCollidable = wasCollidable;
		shape.mMoving = wasMoving;

		if (shapeComponent != null)
		{
			shapeComponent.gameObject.SetActive(true);
		}
		
		if (ppc != null)
		{
			// Cleared last, so the object can enter another warp only after it has fully exited
			// this one.
			ppc.isInWarp = false;
		}
		if (ball != null)
		{
			Managers.soundManager.BallExitWarp(ball.gameObject);
		}
    }
}
