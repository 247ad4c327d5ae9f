using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


// Sets the next shot's ball to the SlimeBall, and adds slime to the pegs it hits
public class SuperSlime : MasterPower
{
	public GameObject slimeDropPrefab;
	public GameObject slimeResiduePrefab;
	public GameObject slimeBallPrefab;
	
	// Temporary solution to scaling the slimed guide hit image to match what would have been
	// displayed in the default case, i.e. scale [ballRadius * 2] * (1.0 / ratioRadiusToGraphicSize)/40.
	// In other words, it might need various tuning, but is 2x the ballRadius reasonable?
	public Vector3 customGuideHitScale;  
	
	public float slimeRadius;  // The radius for pegs and breakables contacted by blobs and balls
	public float simulationRadius;  // radius for slime blobs when the ball hits pegs
	public int numberOfHitsByBall = 4;
	public float velocityMultiplierPerHit;
	public float slimeWobbleTime;
	public Vector3 slimeWobbleAmount;

	const ObjectPoolManager.PoolType _hitEffectPoolType = ObjectPoolManager.PoolType.SlimeHit;
	const int _hitEffectPoolSize = 10;

	List<Peg> _pegsWithSlime = new List<Peg>();
	GameObject _originalBallPrefab;
	bool _isSlimeWobbling;
	Ball _slimedBall;
	string _newGuideHitSpriteName;
	tk2dSpriteCollectionData _newGuideHitSpriteCollection;

	const int _radiusToGraphicScaleFactor = 4;

	void Start()
	{
		Shooter shooter = Managers.objectRegistry.primaryShooter;
		_originalBallPrefab = shooter.ballPrefab;

		tk2dSprite slimeBallSprite = slimeBallPrefab.GetComponent<tk2dSprite>();
		_newGuideHitSpriteName = slimeBallSprite.CurrentSprite.name;
		_newGuideHitSpriteCollection = slimeBallSprite.Collection;
	}

	public override void OnShotSetup()
	{
		base.OnShotSetup();

		if (_activeDuringThisShot)
		{
			Shooter shooter = Managers.objectRegistry.primaryShooter;

			// Show different shot guideline during ShellAt
			Ball ball = shooter.nextBall.GetComponent<Ball>();
			// Used when balls in motion are wobbling
			_slimedBall = ball;
			_isSlimeWobbling = false;

			// Initializing this ball
			ball.EnableSuperSlime(true, slimeRadius, simulationRadius);

			// Make changes to shooter
			shooter.SetGuideHitSprite(_newGuideHitSpriteName, _newGuideHitSpriteCollection);
			shooter.SetGuideHitScale(customGuideHitScale);
			shooter.guideHitSlimeFX.SetActive(true);
			Managers.objectPoolManager.pools[(int)_hitEffectPoolType].SetPoolSize(_hitEffectPoolSize);

			Managers.soundManager.ShelldonGoopGuide(true);
		}
	}

	public override void OnBallShot(bool fromPrimaryShooter)
	{
		base.OnBallShot(fromPrimaryShooter);

		if (_activeDuringThisShot)
		{
			Shooter shooter = Managers.objectRegistry.primaryShooter;
			// Restore the original shot guideline
			shooter.ballPrefab = _originalBallPrefab;
			shooter.SetGuideHitSprite(null, null);
			shooter.guideHitSlimeFX.SetActive(false);

			Managers.soundManager.ShelldonGoopGuide(false);
		}
	}

	public override void OnShotEnd()
	{
		base.OnShotEnd();

		_pegsWithSlime.Clear();
		_slimedBall = null;
		PegManager pegManager = Managers.pegManager;
		pegManager.ResetIndestructibleTouchedState();

		Shooter shooter = Managers.objectRegistry.primaryShooter;

		// Check if the power will be in effect for the next shot
		if (WillBeActiveDuringNextShot())
		{
			// Change the ball type to slime ball for the next shooter
			shooter.ballPrefab = slimeBallPrefab;

			// Begin receiving events
			pegManager.OnPegTouched += OnPegHit;
		}
		else if (_activeDuringThisShot)
		{
			pegManager.OnPegTouched -= OnPegHit;
		}
	}

	public void Update()
	{
		// Always update during the shot in case a peg was hit late
		if (!_activeDuringThisShot || _slimedBall == null || !_slimedBall.slimeEnabled || Managers.boardManager.state != BoardManager.State.ShotInProgress)
		{
			return;
		}

		HitObjectsInSlimeRadius();
	}

	void HitSpecialCasePhysicsObjects(List<PegglePhysicsComponent> physObjects)
	{
		int count = physObjects.Count;
		for (int i = 0; i < count; i++)
		{
			PegglePhysicsComponent physicsComponent = physObjects[i];

			EggHatcher eggHatcher = physicsComponent as EggHatcher;
			if (eggHatcher != null && !eggHatcher.Hatched)
			{
				eggHatcher.Hatch();
				_slimedBall.BallAffectedBoard();
				Managers.boardManager.PreventCoinFlip();
				continue;
			}

			ExplodingBarrel explodingBarrel = physicsComponent as ExplodingBarrel;
			if (explodingBarrel != null && !explodingBarrel.Exploded)
			{
				explodingBarrel.Explode();
				_slimedBall.BallAffectedBoard();
				Managers.boardManager.PreventCoinFlip();
				continue;
			}

			FirePit firePit = physicsComponent as FirePit;
			if (firePit != null)
			{
				firePit.Extinguish();
				_slimedBall.BallAffectedBoard();
				Managers.boardManager.PreventCoinFlip();
				continue;
			}
		}
	}

	void HitObjectsInSlimeRadius()
	{		
		Vector3 pos = _slimedBall.transform.position;
		pos.z = 0f;

		List<Peg> pegsInRadius = Managers.pegManager.FindAllPegsInRadius(pos, slimeRadius);
		List<PegglePhysicsComponent> physicsComponentsInRadius = Managers.physLibManager.GetPhysicsComponentsInRadius(slimeRadius, PegglePhysicsComponent.UnityToSexyVec(pos));
		Managers.effectManager.ExplodePhysicsObjects(physicsComponentsInRadius, -1); // Need to use same time step as phys managers
		HitSpecialCasePhysicsObjects(physicsComponentsInRadius);

		// The slime has no effect on trampolines, since they are permanent.

		List<Peg> indestructibeBrickList = Managers.pegManager.FindIndestructibleBricksInRadius(pos, slimeRadius);
		ProcessIndestructibleBricks(indestructibeBrickList);

		if (pegsInRadius.Count + indestructibeBrickList.Count > 0)
		{
			// We did hit something!
			_slimedBall.BallAffectedBoard();

			// Alert pegs of the blob's hit
			int numberOfPegsInRadius = pegsInRadius.Count;
			for (int i = 0; i < numberOfPegsInRadius; i++)
			{
				// Hit pegs with the blob multiple times (don't use the blob, since the event must be consistent)
				Peg pegInRadius = pegsInRadius[i];
				for (int j = 0; j < numberOfHitsByBall; j++)
				{
					pegInRadius.OnCollision(null);
					if (pegInRadius.IsTouched())
					{
						break;
					}
				}

				// Trigger the slime to be dropped off in response
				OnPegHit(pegInRadius, _slimedBall.GetPhysShape());
			}

			// Do a wobble to simulate this movement
			if (!_isSlimeWobbling)
			{
				Hashtable hash = new Hashtable();
				hash.Add("amount", slimeWobbleAmount);
				hash.Add("time", slimeWobbleTime);
				hash.Add("looptype", iTween.LoopType.loop);
				if (_slimedBall != null && _slimedBall.slimeBallFX != null)
				{					
					iTween.ShakeScale(_slimedBall.slimeBallFX, hash);
				}
				_isSlimeWobbling = true;
			}
		}
	}

	void ProcessIndestructibleBricks(List<Peg> indestructibleBrickList)
	{
		int indestructibleCount = indestructibleBrickList.Count;
		for (int i = 0; i < indestructibleCount; i++)
		{
			Peg indestructibleBrick = indestructibleBrickList[i];
			indestructibleBrick.ForceTouchedState(true); // Treat this as the peg being hit - this will not be iterated through the OnBlobHit event
			OnPegHit(indestructibleBrick, _slimedBall.GetPhysShape());
		}
	}

	void OnPegHit(Peg peg, PhysShape toucher)
	{
		if (!_activeDuringThisShot ||
		    Managers.boardManager.state != BoardManager.State.ShotInProgress ||
		    toucher == null)
		{
			return;
		}

		object intersectObject = toucher.GetUserData();
		Ball ball = intersectObject as Ball;

		bool ignoreCollision = (ball != null && ball.isFeverBall) || intersectObject is SlimeDrop;
		if (ignoreCollision)
		{
			return;
		}

		if (!_pegsWithSlime.Contains(peg) && peg.areCollisionsEnabled)
		{
			SlimePeg(peg); // Mark this peg as having slime on it, so its collision response is the same
			AdjustBallVelocity(); // Add a bit of velocity to the ball when it slimes a peg

			// If this is hit by a ball, and not a slime blob, play the sound
			Managers.soundManager.ShelldonSlimeBallHit(peg, toucher, peg.IsArmored);
		}
	}

	void AdjustBallVelocity()
	{
		if (_slimedBall != null)
		{
			PhysShape ballPhysShape = _slimedBall.GetPhysShape();
			SexyVector2 currentVelocity = ballPhysShape.GetVelocity();
			ballPhysShape.SetVelocity(currentVelocity * velocityMultiplierPerHit);
		}
	}

	void SlimePeg(Peg peg)
	{
		_pegsWithSlime.Add(peg);

		GameObject residue = slimeResiduePrefab;

		GameObject residueInstance = (GameObject)GameObject.Instantiate(residue);
		residueInstance.transform.parent = peg.transform;
		residueInstance.transform.localPosition = Vector3.zero;

		CreateDrip(peg);
		
		Transform pegTransform = peg.gameObject.transform;
		// Play particle effect under the slimed peg
		Managers.effectManager.PlayPooledParticleEffect(_hitEffectPoolType, pegTransform.position, null, pegTransform);
	}

	void CreateDrip(Peg peg)
	{
		GameObject drip = (GameObject)GameObject.Instantiate(slimeDropPrefab);
		Transform levelObjectsTransform = Managers.objectRegistry.levelObjects.transform;
		drip.transform.parent = levelObjectsTransform;
		SlimeDrop dripScript = drip.GetComponent<SlimeDrop>();

		Vector3 dripPosition = peg.transform.position;
		SphereCollider collider = drip.GetComponent<SphereCollider>();
		dripScript.anchorPeg = peg;
		dripPosition.y -= collider.radius + peg.size.y; // Move the drip off from center so it starts dripping nicely
		dripPosition.z = slimeDropPrefab.transform.position.z; // Reset z so it shows up in front of the walls
		drip.transform.position = dripPosition;
		dripScript.StartDrip();

		Managers.soundManager.ShelldonSlimeDrip(peg.gameObject);
	}
}
