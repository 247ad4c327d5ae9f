/*
 * Runs a board hazard that destroys balls touching its circular physics shape, up to a kill limit,
 * and also hatches egg hatchers and explodes barrels that touch it. Start sets the remaining count
 * to ballKillLimit, reads the radius from killSphere and draws the first stage. A ball hit goes
 * from OnCollision to BurnBall, then RegisterHit, then UpdateStateAndVisuals. That last method
 * shows the sprite and effect for the current stage, or, once no kills remain, removes the physics
 * shape and leaves a pooled scorch mark. The collisions flag and remaining count are serialized in
 * a fixed order, and an A/B test variable can turn the kill limit off.
 */
using System.Collections.Generic;
using System;
using System.IO;
using UnityEngine;

public class FirePit : PegglePhysicsComponent, ABTestable
{
	public bool hasKillLimit = true;
	public int ballKillLimit = 3;
	public SphereCollider killSphere;
	public float restitution = 0.2f;
	public float rolly = 1f;
	public float mass = 1f;
	public GameObject burnEffect;
	public float burnEffectTime;
	public GameObject scorchEffectPrefab;
	public GameObject particleEmissionPoint;
	public string[] spriteIDs;
	public GameObject[] fxPrefabs;

	/// <summary>
	/// Key looked up in ApplyABTestVariables to override hasKillLimit.
	/// </summary>
	private const string ABTestVariableHasKillLimitAbsolute = "fireball_kill";

	private tk2dSprite _sprite;
	private Color _spriteColor;
	private int _ballsLeftToKill;
	/// <summary>
	/// Stays -1 until Start reads it from killSphere; CreatePhysicsObject multiplies it by the
	/// board scale.
	/// </summary>
	private float _killRadius = -1.0f;
	private GameObject _scorchMark;
	private GameObject _fxObject;

	public override PeggleSerializable.SerializableType serializableType
	{
		get { return PeggleSerializable.SerializableType.FirePit; }
	}

	protected override void Awake()
	{
		base.Awake();

		SharedManagers.abTestManager.RegisterTestable(this);
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();

		SharedManagers.abTestManager.UnregisterTestable(this);
	}

	private void Start()
	{
		_sprite = GetComponent<tk2dSprite>();
		// UpdateStateAndVisuals uses ballKillLimit minus this count as the stage index, so
		// spriteIDs and fxPrefabs need at least ballKillLimit entries: with a limit of 3, a full
		// pit uses index 0 and after two kills it uses index 2.
		_ballsLeftToKill = ballKillLimit;
		_spriteColor = new Color(1, 1, 1, 1);

		_killRadius = killSphere.bounds.extents.x;

		canHandleCollisions = true;

		UpdateStateAndVisuals();
	}

	protected override void CreatePhysicsObject(PhysWorld world)
	{
		// No shape is built or re-added while the fire is out or collisions are disabled.
		if (_ballsLeftToKill == 0 || !_collisionsEnabled)
		{
			return;
		}

		// The first call builds the circle, and later calls re-add the same shape and mark physics
		// dirty.
		if (_physShape == null)
		{
			PhysShapeCircle circle = world.CreateShape_Circle(false);
			circle.SetUserData(this);
			circle.SetRadius(_killRadius * Managers.boardManager.boardScale);
			circle.SetRestitution(restitution);
			circle.SetRolly(rolly);
			circle.SetMass(mass);
			circle.SetActive(false);
			// The Unity killSphere collider is switched off once the physics circle exists; it
			// still supplies the radius read in Start.
			killSphere.enabled = false;

			_physShape = circle;
			Vector3 p = _transform.position;
			_physShape.SetPos(p.x, p.y);
		}
		else
		{
			world.AddShape(_physShape);
			_physicsDirty = true;
		}
	}

	protected override void Update()
	{
		base.Update();

		// Keeps the physics circle on the transform's x and y every frame.
		if (_physShape != null)
		{
			Vector3 loc = _transform.position;
			_physShape.SetPos(loc.x, loc.y);
		}
	}

	public void Extinguish()
	{
		_ballsLeftToKill = 0;
		UpdateStateAndVisuals();
	}

	public override void OnCollision(PhysShape shape)
	{
		// The other shape's user data identifies what touched the pit.
		object origObject = shape != null ? shape.GetUserData() : null;

		if (origObject != null)
		{
			// Balls burn only while kills remain; a ball with ringOfFireEnabled passes through,
			// and a ball already marked for destruction is not reported again.
			if (origObject is Ball && _ballsLeftToKill > 0)
			{
				Ball ball = origObject as Ball;
				if (ball.ringOfFireEnabled)
				{
					return;
				}

				if (!ball.WillBeDestroyed())
				{
					BurnBall(ball);
				}
			}
			else if (origObject is EggHatcher)
			{
				EggHatcher eggHatcher = origObject as EggHatcher;
				if (!eggHatcher.Hatched)
				{
					eggHatcher.Hatch();
				}
			}
			else if (origObject is ExplodingBarrel)
			{
				ExplodingBarrel barrel = origObject as ExplodingBarrel;
				if (!barrel.Exploded)
				{
					barrel.Explode();
				}
			}
		}
	}

	protected void BurnBall(Ball ball)
	{
		//Emit a burning visual effect
		if (burnEffect != null)
		{
			GameObject burnObject = Instantiate(burnEffect) as GameObject;
			// While more than one kill remains, the effect is parented beside the emission point
			// so it follows the pit; on the last kill it stays unparented. It is destroyed
			// burnEffectTime seconds later.
			if (_ballsLeftToKill > 1)
			{
				burnObject.transform.parent = particleEmissionPoint.transform.parent;
			}
			burnObject.transform.position = particleEmissionPoint.transform.position;

			//Destroy the object when it's time
			this.InvokeAsync(burnEffectTime, delegate()
			{
				Destroy(burnObject);
			});
		}

		//Tell the game manager to stop waiting for the ball to nudge. This wouldn't be used for a normal burn
		BoardManager manager = Managers.boardManager;
		// The ball is reported as burned and then finished, after coin flips are blocked.
		manager.PreventCoinFlip();
		manager.BallBurned(ball);
		manager.BallFinished(ball);
		MetricsManager.telemetry_bls++;

		RegisterHit();

		Managers.objectRegistry.primaryShooter.PlayReactionAnimation(CharacterAnimation.State.ShooterDisappointed);

		//Extinguish the fire if it's required for the ball
		if (ball.killsMultiHitPhysicsObjects)
		{
			Extinguish();
		}
	}

	public void RegisterHit()
	{
		// With hasKillLimit off the count never drops, so the pit keeps burning, yet the visuals
		// and burn sound still refresh on each hit.
		if (hasKillLimit && _ballsLeftToKill > 0)
		{
			_ballsLeftToKill--;
		}

		UpdateStateAndVisuals();
	}

	private void UpdateStateAndVisuals()
	{
		if (_ballsLeftToKill > 0)
		{
			int index = ballKillLimit - _ballsLeftToKill;
			// A pit with collisions disabled is drawn at quarter opacity.
			_spriteColor.a = _collisionsEnabled ? 1 : 0.25f;
			_sprite.color = _spriteColor;
			_sprite.SetSprite(spriteIDs[index]);

			// The previous stage's effect is replaced by the one for the new index.
			if (_fxObject != null)
			{
				Destroy(_fxObject);
			}
			GameObject prefab = fxPrefabs[index];
			_fxObject = Instantiate(prefab) as GameObject;
			var fxTransform = _fxObject.transform;
			fxTransform.parent = _transform;
			// The effect takes the pit's x and y but keeps its own z.
			var localPosition = _transform.position;
			localPosition.z = fxTransform.position.z;
			fxTransform.position = localPosition;

			//Do not cleanup with pooling, since this fx is only active while the fire pit is burning
			var localScale = _transform.localScale.x;
			// Particle start sizes follow the pit's x scale when it differs from 1 by more than
			// 0.001; a scale of 2 doubles every start size.
			if(Math.Abs(localScale - 1.0f) > 0.001f)
			{
				//Scale particle effects appropriately
				var particleEmitters = _fxObject.GetComponentsInChildren<ParticleSystem>();
				for (int i = 0, e = particleEmitters.Length; i < e; ++i)
				{
					var system = particleEmitters[i];
					system.startSize *= localScale;
				}
			}

			// A relit pit returns its scorch mark to the pool.
			if (_scorchMark != null)
			{
				Managers.objectPoolManager.PutObject(ObjectPoolManager.PoolType.ScorchMark, _scorchMark);
				_scorchMark = null;
			}

			// This burn sound plays every time the burning branch runs, including from Start,
			// Toggle and Deserialize.
			Managers.soundManager.FirePitBurnBall(gameObject);

			var meshRenderer = GetComponent<MeshRenderer>();
			meshRenderer.enabled = true;
		}
		else
		{
			// Removing the shape stops further collisions, and CreatePhysicsObject will not
			// rebuild it while the count is 0.
			PhysWorld world = Managers.physLibManager.GetWorld();
			if (world != null && _physShape != null)
			{
				world.RemoveShape(_physShape);
				_physShape = null;
			}

			if (_fxObject != null)
			{
				Destroy(_fxObject);
				_fxObject = null;
			}

			// Only one scorch mark is placed, 0.5 further along z, with a random rotation and the
			// pit's scale.
			if (_scorchMark == null)
			{
				var pos = transform.position;
				pos.z += 0.5f;

				var rot = Quaternion.AngleAxis(UnityEngine.Random.Range(0, 360), Vector3.forward);
				_scorchMark = Managers.objectPoolManager.GetObject(ObjectPoolManager.PoolType.ScorchMark, pos, rot);
				_scorchMark.transform.localScale = transform.localScale;
			}

			// The scorch particles and destroyed sound play every time this branch runs.
			Managers.effectManager.PlayParticleEffect(scorchEffectPrefab, transform.position);

			Managers.soundManager.FirePitDestroyed(gameObject);

			var meshRenderer = GetComponent<MeshRenderer>();
			meshRenderer.enabled = false;
		}
	}

	public override void Toggle(PhysWorld world)
	{
		// Visuals are refreshed so the alpha matches the new collision state.
		ToggleCollisionsEnabled(world);
		UpdateStateAndVisuals();
	}

	public override void ForceToggleState(bool state, PhysWorld world)
	{
		base.ForceToggleState(state, world);
		UpdateStateAndVisuals();
	}

	public override void Serialize(BinaryWriter writer)
	{
		base.Serialize(writer);
		// The write order must match the read order in Deserialize.
		writer.Write(_collisionsEnabled);
		writer.Write(_ballsLeftToKill);
	}

	protected override void Deserialize(BinaryReader reader)
	{
		base.Deserialize(reader);
		_collisionsEnabled = reader.ReadBoolean();
		_ballsLeftToKill = reader.ReadInt32();

		// Redraws the stage from the restored count, removing the shape if it reached 0.
		UpdateStateAndVisuals();
	}

	public string GetABTestResourceID()
	{
		return null;
	}

	public void ApplyABTestVariables(Dictionary<string, string> variables)
	{
		string value;
		if (variables.TryGetValue(ABTestVariableHasKillLimitAbsolute, out value))
		{
			// The "fireball_kill" variable, when present, may overwrite hasKillLimit.
			ABTestManager.TryConvertValueAbsolute(value, ref hasKillLimit);
		}
	}
}
