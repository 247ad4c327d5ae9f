/*
 * Burns pegs and physics objects around boosted balls during a shot. Activate records the next
 * ball, or every shotgun ball, in _boostedBalls, keeps a parallel list of last scanned positions
 * and subscribes to peg removal. On each frame of ShotInProgress, Update scans around a ball again
 * only after it has moved far enough. Each peg gets its flame effect and sound once, tracked in
 * _touchedPegs, and Deactivate turns the effect off and unsubscribes. Subclasses reuse the lists
 * and the effect-and-tracking setup.
 */
using UnityEngine;
using System.Collections.Generic;

public class RingOfFire : Boost
{
    /// <summary>
    /// Size applied to the pegEffectPoolType pool on each activation.
    /// </summary>
    private const int InitialEffectPoolSize = 25;
    /// <summary>
    /// Minimum world distance a ball must travel between scans.
    /// </summary>
    private const float updateDistanceThreshold = 0.1f;
    public float fireRadius = 1.75f;
    public float activationDelay = 0.1f;
    public ObjectPoolManager.PoolType pegEffectPoolType = ObjectPoolManager.PoolType.PegFlame;

    protected List<Ball> _boostedBalls = new List<Ball>();
    /// <summary>
    /// Pegs that already got the flame effect and sound; an entry leaves only when the peg manager
    /// reports that peg removed.
    /// </summary>
    protected HashSet<Peg> _touchedPegs = new HashSet<Peg>();
    /// <summary>
    /// Same length and order as _boostedBalls; holds where each ball was last scanned.
    /// </summary>
    protected List<Vector3> _lastBallUpdatePosition = new List<Vector3>();

    public override Boost.BoostType boostType { get { return Boost.BoostType.RingOfFire; } }

    public override bool CanActivate()
	{
        // False during lightning strike or a boss battle, outside ReadyToShoot, with no next ball,
        // or when that ball already has ring of fire.
        bool canActivate = false;
        // ring of fire is disabled during the bossbattle
        if (SharedManagers.boostManager.IsLightningStrikeActive() == false && Managers.bossBattleManager.isBossBattleActive == false &&
            Managers.boardManager.state == BoardManager.State.ReadyToShoot)
        {
            GameObject primaryShooter = Managers.objectRegistry.primaryShooter.nextBall;
            if (primaryShooter != null)
            {
                Ball ball = primaryShooter.GetComponent<Ball>();
                canActivate = !ball.ringOfFireEnabled;
            }
        }
		return canActivate;
	}

    public override void Activate()
    {
        _boostedBalls.Clear();
        _lastBallUpdatePosition.Clear();
        Shotgun shotgun = Managers.masterPowersManager.GetMasterPower(MasterPowersManager.MasterPowerID.SHOTGUN) as Shotgun;
        // With shotgun active, all of its balls are boosted; otherwise the next ball, which
        // CanActivate found non-null.
        if (shotgun.IsActive())
        {
            PegglePhysicsComponent[] ballPhysics = shotgun.GetBallPhysics();
            int numBalls = ballPhysics.Length;
            for(int i = 0; i < numBalls; i++)
            {
                Ball boostedBall = ballPhysics[i].gameObject.GetComponent<Ball>();
                boostedBall.EnableRingOfFire(true);
                _boostedBalls.Add(boostedBall);
                // Seeding with the start position means the first scan waits until the ball is
                // updateDistanceThreshold away from where it was activated.
                _lastBallUpdatePosition.Add(boostedBall.transform.position);
            }
        }
        else
        {
            GameObject primaryShooter = Managers.objectRegistry.primaryShooter.nextBall;
            Ball boostedBall = primaryShooter.GetComponent<Ball>();
            boostedBall.EnableRingOfFire(true);
            _boostedBalls.Add(boostedBall);
            _lastBallUpdatePosition.Add(boostedBall.transform.position);
        }

        // Use boosted ball 0 in case there were multiple balls
        Managers.soundManager.FireballCreated(_boostedBalls[0].gameObject);

        SetupEffectEffectAndPegTracking();
    }

    protected void SetupEffectEffectAndPegTracking()
    {
        // Unknown means no per-peg effect pool; otherwise the enum value cast to int indexes the
        // pools array.
        if (pegEffectPoolType != ObjectPoolManager.PoolType.Unknown)
        {
            int pegEffectPoolTypeIndex = (int)pegEffectPoolType;
            Managers.objectPoolManager.pools[pegEffectPoolTypeIndex].SetPoolSize(InitialEffectPoolSize);
        }

        // Paired with the removal in Deactivate.
        Managers.pegManager.OnPegRemoved += OnPegRemoved;
    }

    private void OnPegRemoved(Peg peg)
    {
        // Pegs in this hash set could have been used in the HitPegs call and subsequently removed
        //  by the end of the shot. Remove them from the hash set when they aren't useful anymore
        _touchedPegs.Remove(peg);
    }
    
    public override void Deactivate()
    {
        int totalBallCount = _boostedBalls.Count;
        for (int i = 0; i < totalBallCount; ++i)
        {
            _boostedBalls[i].EnableRingOfFire(false);
        }
        _boostedBalls.Clear();

        Managers.pegManager.OnPegRemoved -= OnPegRemoved;
    }
	
	public override bool CanDeactivate()
	{
        int numActiveBoostedBalls = 0;
		int numBoostedBalls = _boostedBalls.Count;
		for( int i = 0; i < numBoostedBalls; ++i )
		{
            Ball boostedBall = _boostedBalls[i];
            if (boostedBall != null && !boostedBall.WillBeDestroyed())
            {
                numActiveBoostedBalls += 1;
            }
		}
		return numActiveBoostedBalls > 0;
	}
		
    public void Update()
	{
        // Balls are only scanned while a shot is in flight.
        if (Managers.InstanceInitialized() == false || Managers.boardManager.state != BoardManager.State.ShotInProgress)
        {
            return;
        }

        int numBalls = _boostedBalls.Count;
        for( int i = 0; i < numBalls; i++)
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

        // Example: a ball last scanned at (0,0,0) and now at (0.05,0,0) is 0.05 away and skipped;
        // at (0.12,0,0) it is scanned and that point becomes the new reference.
        float distanceFromLastUpdatePosition = Vector3.Distance(ballPosition, _lastBallUpdatePosition[ballIndex]);
        if (distanceFromLastUpdatePosition < updateDistanceThreshold)
        {
            // Skip updating this ball, it has not moved far enough away from its previous position since the last update
            return;
        }

        _lastBallUpdatePosition[ballIndex] = ballPosition;

        List<Peg> pegsInRange = Managers.pegManager.FindPegsInRadius(ballPosition, fireRadius);

        // Every peg in range goes to ExplodePegs on each scan, including ones already in
        // _touchedPegs; only the effect and sound below are limited to first contact.
        Managers.effectManager.ExplodePegs(pegsInRange, activationDelay, null, null);

        int numPegsInRange = pegsInRange.Count;
        if (numPegsInRange != 0)
        {
            // The ball counts as having affected the board whenever any peg is in range, even an
            // indestructible one.
            ball.BallAffectedBoard();
        }

        EffectManager effectManager = Managers.effectManager;
        for (int i = 0; i < numPegsInRange; i++)
        {
            Peg peg = pegsInRange[i];
            // Indestructible and collision-disabled pegs get no effect or sound and are not
            // recorded, so later scans check them again.
            if (!peg.isIndestructible && peg.areCollisionsEnabled && !_touchedPegs.Contains(peg))
            {
                effectManager.PlayPooledParticleEffect(pegEffectPoolType, peg.transform.position);
                Managers.soundManager.FireballHitPeg(ball.gameObject);
                _touchedPegs.Add(peg);
            }
        }

        List<PegglePhysicsComponent> physObjectsInRange = Managers.physLibManager.GetPhysicsComponentsInRadius(fireRadius, PegglePhysicsComponent.UnityToSexyVec(ballPosition));
        Managers.effectManager.ExplodePhysicsObjects(physObjectsInRange, activationDelay);

        int physCount = physObjectsInRange.Count;
        for (int i = 0; i < physCount; i++ )
        {
            PegglePhysicsComponent physObj = physObjectsInRange[i];
            if (physObj is EggHatcher)
            {
                EggHatcher eggHatcher = physObj as EggHatcher;
                if (!eggHatcher.Hatched)
                {
                    // Hatching an unhatched egg or exploding a barrel also counts as affecting the
                    // board and blocks the coin flip; an already hatched egg does neither.
                    eggHatcher.Hatch();
                    ball.BallAffectedBoard();
                    Managers.boardManager.PreventCoinFlip();
                }
            }
            else if (physObj is ExplodingBarrel)
            {
                ExplodingBarrel barrel = physObj as ExplodingBarrel;
                barrel.Explode();
                ball.BallAffectedBoard();
                Managers.boardManager.PreventCoinFlip();
            }
        }
    }
}
