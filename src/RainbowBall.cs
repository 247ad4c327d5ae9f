/*
 * Gives the next ball, or every shotgun ball, a rainbow effect that blasts pegs and physics
 * objects within fireRadius on each frame of a shot. It can only be activated during a boss battle
 * while the player controls the shooter. Activate fills _boostedBalls, Update walks them while the
 * shot is in progress, and Deactivate switches the effect off and clears the list.
 */
using UnityEngine;
using System.Collections.Generic;

public class RainbowBall : Boost
{
    public float fireRadius = 1.75f;
    public float activationDelay = 0.1f;

    /// <summary>
    /// Balls marked by Activate; entries can turn null when their object is destroyed, and Update
    /// and CanDeactivate skip those.
    /// </summary>
    private List<Ball> _boostedBalls = new List<Ball>();

    public override Boost.BoostType boostType { get { return Boost.BoostType.RainbowBall; } }

	public override bool CanActivate()
	{
        bool canActivate = false;
        BossBattleManager bbm = Managers.bossBattleManager;
        // Unlike RingOfFire, this requires an active boss battle with the player, not the boss,
        // firing.
        if (bbm.isBossBattleActive && bbm.isBossControllingShooter == false)
        {
            BoardManager boardManager = Managers.boardManager;
            if (boardManager.state == BoardManager.State.ReadyToShoot)
            {
                GameObject primaryShooter = Managers.objectRegistry.primaryShooter.nextBall;
                if (primaryShooter != null)
                {
                    Ball ball = primaryShooter.GetComponent<Ball>();
                    // A ball that already has ring of fire enabled cannot take this boost.
                    canActivate = !ball.ringOfFireEnabled;
                }
            }
		}
        return canActivate;
	}
	
	public override bool CanDeactivate()
	{
        int numActiveBoostedBalls = 0;
        int numBoostedBalls = _boostedBalls.Count;
        for (int i = 0; i < numBoostedBalls; ++i)
        {
            Ball boostedBall = _boostedBalls[i];
            if (boostedBall != null && !boostedBall.WillBeDestroyed())
            {
                numActiveBoostedBalls += 1;
            }
        }
        // Stays deactivatable while at least one tracked ball is alive and not about to be
        // destroyed; an empty list gives false.
        return numActiveBoostedBalls > 0;
	}

    public override void Activate()
    {
        _boostedBalls.Clear();
        Shotgun shotgun = Managers.masterPowersManager.GetMasterPower(MasterPowersManager.MasterPowerID.SHOTGUN) as Shotgun;
        // The single-ball path relies on CanActivate having found a non-null next ball.
        if (shotgun.IsActive())
        {
            PegglePhysicsComponent[] ballPhysics = shotgun.GetBallPhysics();
            int numBalls = ballPhysics.Length;
            for(int i = 0; i < numBalls; i++)
            {
                Ball ball = ballPhysics[i].gameObject.GetComponent<Ball>();
                ball.EnableRainbowBall(true, fireRadius);
                _boostedBalls.Add(ball);
            }
        }
        else
        {
            GameObject primaryShooter = Managers.objectRegistry.primaryShooter.nextBall;
            Ball ball = primaryShooter.GetComponent<Ball>();
            ball.EnableRainbowBall(true, fireRadius);
            _boostedBalls.Add(ball);
        }

        // Use boosted ball 0 in case there were multiple balls
        Managers.soundManager.RainbowBallCreated(_boostedBalls[0].gameObject);
    }

    public override void Deactivate()
    {
        int totalBallCount = _boostedBalls.Count;
        for (int i = 0; i < totalBallCount; ++i)
        {
            _boostedBalls[i].EnableRainbowBall(false, 0.0f);
        }
        _boostedBalls.Clear();
    }

    public void Update()
    {
        // Outside ShotInProgress nothing is scanned, so balls still in the shooter never blast
        // pegs.
        if (Managers.InstanceInitialized() == false || Managers.boardManager.state != BoardManager.State.ShotInProgress)
        {
            return;
        }

        int numBalls = _boostedBalls.Count;
        for (int i = 0; i < numBalls; i++)
        {
            UpdateBoostedBall(i);
        }
    }

    private void UpdateBoostedBall(int ballIndex)
    {
        Ball ball = _boostedBalls[ballIndex];
        if (ball == null || !ball.ringOfFireEnabled)
        {
            return;
        }

        Vector3 ballPosition = ball.transform.position;
        // There is no movement threshold and no touched-peg set here, so pegs that stay in range
        // are passed to ExplodePegs again on every frame.
        List<Peg> pegsInRange = Managers.pegManager.FindPegsInRadius(ballPosition, fireRadius);
        Managers.effectManager.ExplodePegs(pegsInRange, activationDelay, null, null);
        // Play SFX for hitting each peg.
        int numPegsInExplosion = pegsInRange.Count;
        // The hit sound plays once per peg found this frame. Example: three pegs in range for two
        // frames give six calls.
        for (int i = 0; i < numPegsInExplosion; ++i)
        {
            Managers.soundManager.RainbowBallHitPeg(ball.gameObject);
        }
        List<PegglePhysicsComponent> physObjectsInRange = Managers.physLibManager.GetPhysicsComponentsInRadius(fireRadius, PegglePhysicsComponent.UnityToSexyVec(ballPosition));
        Managers.effectManager.ExplodePhysicsObjects(physObjectsInRange, activationDelay);
        
        int physCount = physObjectsInRange.Count;
        for (int i = 0; i < physCount; i++)
        {
            PegglePhysicsComponent physObj = physObjectsInRange[i];
            // An egg is hatched only while not yet hatched; a barrel gets Explode on each frame it
            // is found in range.
            if (physObj is EggHatcher)
            {
                EggHatcher eggHatcher = physObj as EggHatcher;
                if (!eggHatcher.Hatched)
                {
                    eggHatcher.Hatch();
                }
            }
            else if (physObj is ExplodingBarrel)
            {
                ExplodingBarrel barrel = physObj as ExplodingBarrel;
                barrel.Explode();
            }
        }
    }
}
