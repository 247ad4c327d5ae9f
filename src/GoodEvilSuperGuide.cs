/*
 * While active, gives each shot's ball a ring of fire that explodes pegs and physics objects
 * within fireRadius whenever the ball has moved at least 0.1 units. Setup subscribes to peg
 * removal once and enables the ring on the next ball. OnShotEnd drops the ball and the
 * subscription only if the power will not be active next shot. _touchedPegs makes effects, sounds
 * and ball bookkeeping happen once per peg, and removal events prune it.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class GoodEvilSuperGuide : SuperGuide
{
	private const int InitialEffectPoolSize = 25;

	public float guideZCoordinate = 0.6f;
	public Material frontGuideMaterial;
	public float fireRadius = 1.75f;
	public GameObject radiusFX;
	public float activationDelay = 0.1f;
	public ObjectPoolManager.PoolType pegEffectPoolType = ObjectPoolManager.PoolType.PegFlame;

	protected Ball _ball = null;
	/// <summary>
	/// Never cleared in OnShotEnd, so a peg touched in an earlier shot stays skipped until it is
	/// removed.
	/// </summary>
	protected HashSet<Peg> _touchedPegs = new HashSet<Peg>();
	protected Vector3 _lastBallUpdatePosition;
	private bool _setup = false;
    private const float updateDistanceThreshold = 0.1f;

	public override void OnShotSetup()
	{
		base.OnShotSetup();
		if (_activeDuringThisShot)
		{
			if (!_setup)
			{
				SetupEffectEffectAndPegTracking();
				_setup = true;
			}
			GameObject nextBall = Managers.objectRegistry.primaryShooter.nextBall;
			_ball = nextBall.GetComponent<Ball>();
			_ball.EnableRingOfFire(true, radiusFX);
			_lastBallUpdatePosition = _ball.transform.position;
		}
	}

	public override void OnShotEnd()
	{
		base.OnShotEnd();
		if (_setup && !WillBeActiveDuringNextShot())
		{
			_ball = null;
			Managers.pegManager.OnPegRemoved -= OnPegRemoved;
			_setup = false;
		}
	}

	protected void SetupEffectEffectAndPegTracking()
	{
		// The pool is resized only for a known pool type, indexed by the enum's integer value.
		if (pegEffectPoolType != ObjectPoolManager.PoolType.Unknown)
		{
			int index = (int)pegEffectPoolType;
			Managers.objectPoolManager.pools[index].SetPoolSize(InitialEffectPoolSize);
		}
		Managers.pegManager.OnPegRemoved += OnPegRemoved;
	}

	private void OnPegRemoved(Peg peg)
	{
		_touchedPegs.Remove(peg);
	}

	public void Update()
	{
		// Runs only during a shot in progress, with a ball whose ring of fire is enabled.
		if (!Managers.InstanceInitialized() || Managers.boardManager.state != BoardManager.State.ShotInProgress || !(_ball != null) || !_ball.ringOfFireEnabled)
		{
			return;
		}
		Vector3 position = _ball.transform.position;
		float num = Vector3.Distance(position, _lastBallUpdatePosition);
		// Throttle: if the ball is under 0.1 from the last processed position, nothing happens.
		// Moving 0.05 per frame processes every second frame.
		if (!(num < updateDistanceThreshold))
		{
			_lastBallUpdatePosition = position;
			List<Peg> list = Managers.pegManager.FindPegsInRadius(position, fireRadius);
			// Every peg in the radius is passed to ExplodePegs, touched or not. The loop below
			// filters only the effect, sound and ball bookkeeping.
			Managers.effectManager.ExplodePegs(list, activationDelay, null, null, 2);
			int count = list.Count;
			if (count != 0)
			{
				_ball.BallAffectedBoard();
				EffectManager effectManager = Managers.effectManager;
				for (int i = 0; i < count; i++)
				{
					Peg peg = list[i];
					if (!peg.isIndestructible && peg.areCollisionsEnabled && !_touchedPegs.Contains(peg))
					{
						effectManager.PlayPooledParticleEffect(pegEffectPoolType, peg.transform.position);
						Managers.soundManager.FireballHitPeg(_ball.gameObject);
						_touchedPegs.Add(peg);
						_ball.SetLastPegTouched(peg);
						_ball.AddPegToSlide(peg);
					}
				}
			}
			List<PegglePhysicsComponent> physicsComponentsInRadius = Managers.physLibManager.GetPhysicsComponentsInRadius(fireRadius, PegglePhysicsComponent.UnityToSexyVec(position));
			Managers.effectManager.ExplodePhysicsObjects(physicsComponentsInRadius, activationDelay);
			int count2 = physicsComponentsInRadius.Count;
			for (int j = 0; j < count2; j++)
			{
				PegglePhysicsComponent pegglePhysicsComponent = physicsComponentsInRadius[j];
				// An egg hatches once, while a barrel explodes each time it is in the radius. Both
				// mark the board as affected and block the coin flip.
				if (pegglePhysicsComponent is EggHatcher)
				{
					EggHatcher eggHatcher = pegglePhysicsComponent as EggHatcher;
					if (!eggHatcher.Hatched)
					{
						eggHatcher.Hatch();
						_ball.BallAffectedBoard();
						Managers.boardManager.PreventCoinFlip();
					}
				}
				else if (pegglePhysicsComponent is ExplodingBarrel)
				{
					ExplodingBarrel explodingBarrel = pegglePhysicsComponent as ExplodingBarrel;
					explodingBarrel.Explode();
					_ball.BallAffectedBoard();
					Managers.boardManager.PreventCoinFlip();
				}
			}
		}
	}
}
