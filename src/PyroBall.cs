/*
 * Turns the ring-of-fire boost into a sized variant that stays on for the rest of the level.
 * Activate picks the radius and ball effect from ballSize, reskins every shooter ball and the
 * counter and tube sprites, and listens for board state changes. Each time the board reaches
 * ReadyToShoot, the next ball (or every shotgun ball) is collected again into the inherited
 * _boostedBalls and _lastBallUpdatePosition lists and given the fire effect. The inherited Update
 * then burns pegs around those balls. A ball fired by the boss is left unboosted.
 */
using UnityEngine;

public class PyroBall : RingOfFire
{
    public enum PyroBallSize
    {
        SMALL,
        MEDIUM,
        LARGE
    }

    public float smallFireRadius = 0.5f;
    public float mediumFireRadius = 1.0f;
    public float largeFireRadius = 1.5f;

    public tk2dSpriteCollection ballSpriteCollection;
    public string ballSpriteName;
    public string ballCounterSpriteName;
    public string ballTubeSpriteName;
    public GameObject ballTubeFXPrefab;
    public GameObject smallBallFXPrefab;
    public GameObject mediumBallFXPrefab;
    public GameObject largeBallFXPrefab;

    /// <summary>
    /// Read only by UpdateBallSize during Activate, so changing it afterwards leaves radius and
    /// effect prefab unchanged until the next activation.
    /// </summary>
    public PyroBallSize ballSize = PyroBallSize.LARGE;

    /// <summary>
    /// Effect prefab chosen by UpdateBallSize and handed to each ball's EnableRingOfFire on every
    /// ReadyToShoot.
    /// </summary>
    private GameObject _ballFXPrefab;

	public override Boost.BoostType boostType { get { return Boost.BoostType.PyroBall; } }

	public override void Activate()
	{
        // Must run before the direct OnBoardStateChanged call below, which uses the chosen
        // _ballFXPrefab; the fireRadius set here is what the inherited peg search uses.
        UpdateBallSize();
        Managers.boardManager.OnStateChanged += OnBoardStateChanged;
        // Called once directly so that a ball already waiting in ReadyToShoot is boosted now, not
        // only after the next state change.
        OnBoardStateChanged(Managers.boardManager.state);

        Shooter shooter = Managers.objectRegistry.primaryShooter;
        GameObject[] allBallsAvailable = shooter.balls;
        int numBalls = allBallsAvailable.Length;
        for (int i = 0; i < numBalls; ++i)
        {
            GameObject ball = allBallsAvailable[i];
            tk2dSprite ballSprite = ball.GetComponent<tk2dSprite>();
            ballSprite.SetSprite(ballSpriteName);
            ballSprite.scale = Vector3.one;

            GameObject ballTubeFX = (GameObject)GameObject.Instantiate(ballTubeFXPrefab);
            Transform ballTubeFXTransform = ballTubeFX.transform;
            Transform ballTransform = ball.transform;
            // Keeps the effect's own z so it layers as authored, taking only x and y from the
            // ball; parenting it afterwards makes it follow the ball.
            Vector3 tubeFXPosition = new Vector3(ballTransform.position.x, ballTransform.position.y, ballTubeFXTransform.position.z);
            ballTubeFXTransform.position = tubeFXPosition;
            ballTubeFXTransform.parent = ballTransform;
        }

        shooter.ballCounterBgSprite.SetSprite(ballCounterSpriteName);
        shooter.ballTubeSprite.SetSprite(ballTubeSpriteName);

        // Inherited setup sizes the peg-effect pool and starts pruning removed pegs from
        // _touchedPegs; base Activate is not called, so ring of fire is enabled per ball in
        // OnBoardStateChanged instead.
        SetupEffectEffectAndPegTracking();
    }

    private void UpdateBallSize()
    {
        // Example: MEDIUM sets fireRadius to mediumFireRadius (1.0 by default) and uses
        // mediumBallFXPrefab.
        switch (ballSize)
        {
            case PyroBallSize.SMALL:
                fireRadius = smallFireRadius;
                _ballFXPrefab = smallBallFXPrefab;
                break;
            case PyroBallSize.MEDIUM:
                fireRadius = mediumFireRadius;
                _ballFXPrefab = mediumBallFXPrefab;
                break;
            case PyroBallSize.LARGE:
                fireRadius = largeFireRadius;
                _ballFXPrefab = largeBallFXPrefab;
                break;
        }
    }

    public override bool CanActivate()
	{
        return true;
	}

	/// <summary>
	/// Returning false keeps the boost on for the whole level.
	/// </summary>
	public override bool CanDeactivate()
	{
		return false;
	}

    private void OnBoardStateChanged(BoardManager.State currentState)
    {
        if (currentState == BoardManager.State.ReadyToShoot)
        {
            Shooter shooter = Managers.objectRegistry.primaryShooter;
            GameObject ball = shooter.nextBall;
            // A null next ball while the shooter still holds balls means the ball is not ready
            // yet; the else branch retries that case.
            if (ball != null)
            {
                BossBattleManager bossBattleManager = Managers.bossBattleManager;
                if (bossBattleManager.isBossBattleActive && bossBattleManager.isBossControllingShooter)
                {
                    // Don't add ring of fire effect on this ball if boss is firing since it's not directly controlled
                    //  by the player and we don't want to get the dependencies in place to send the action through
                    //  the GameRequest. The boss's ball will still affect pegs as long as it passes through the ring 
                    //  of fire created by the player. This also means that we won't play the boost button's animation
                    //  when the boss fires.
                    return;
                }

                // Rebuilds the boosted lists from scratch, so balls from the previous shot stop
                // being tracked.
                AddNextBalls();

                int numBoostedBalls = _boostedBalls.Count;
                for (int i = 0; i < numBoostedBalls; ++i)
                {
                    Ball boostedBall = _boostedBalls[i];
                    boostedBall.EnableRingOfFire(true, _ballFXPrefab);
                    // The trail is switched off while the ring effect is on.
                    boostedBall.EnableTrailRenderer(false);

                    tk2dSprite ballSprite = boostedBall.GetComponent<tk2dSprite>();
                    // Only balls whose sprite draws from the pyro collection are reskinned; a ball
                    // using another collection keeps its sprite.
                    if (ballSpriteCollection != null && ballSprite.UsesSpriteCollection(ballSpriteCollection.spriteCollection))
                    {
                        ballSprite.SetSprite(ballSpriteName);
                        ballSprite.scale = Vector3.one;
                    }
                }
            }
            else if (shooter.balls.Length > 0)
            {
                // Shotgun beams are still spinning, delay Pyroballification
                this.InvokeWhenConditionIsTrue(
                    () =>
                    {
                        // Runs once the condition below holds and re-enters with the same state,
                        // so the boss check and boosting happen at that point.
                        OnBoardStateChanged(currentState);
                    },
                    () =>
                    {
                        return Managers.objectRegistry.primaryShooter.nextBall != null;
                    });
            }
        }
    }

    private void AddNextBalls()
    {
        // Both lists are cleared together because the inherited UpdateBoostedBall reads
        // _lastBallUpdatePosition at the same index as _boostedBalls.
        _boostedBalls.Clear();
        _lastBallUpdatePosition.Clear();
        Shotgun shotgun = Managers.masterPowersManager.GetMasterPower(MasterPowersManager.MasterPowerID.SHOTGUN) as Shotgun;
        // With shotgun active, every shotgun ball is boosted; otherwise only the next ball, which
        // OnBoardStateChanged has already checked for null.
        if (shotgun.IsActive())
        {
            PegglePhysicsComponent[] ballPhysics = shotgun.GetBallPhysics();
            int numBalls = ballPhysics.Length;
            for (int i = 0; i < numBalls; i++)
            {
                Ball boostedBall = ballPhysics[i].gameObject.GetComponent<Ball>();
                _boostedBalls.Add(boostedBall);
                _lastBallUpdatePosition.Add(boostedBall.transform.position);
            }
        }
        else
        {
            GameObject ball = Managers.objectRegistry.primaryShooter.nextBall;
            Ball boostedBall = ball.GetComponent<Ball>();
            _boostedBalls.Add(boostedBall);
            _lastBallUpdatePosition.Add(boostedBall.transform.position);
        }
    }
}
