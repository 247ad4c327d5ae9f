/*
 * Lets the player tap a board point to blast pegs and physics objects within blastRadius, then
 * crumbles the board. Activate shows tap text and installs a tap callback. The tap stores the
 * target and starts a coroutine that waits briefly, forces the board into ShotInProgress if
 * needed, holds the shot-complete lock and explodes everything in range. When the peg explosions
 * finish, the lock is released, and once the board is free FinishBoost crumbles it unless all
 * objectives are met. Three flags track the waiting, in-progress and used-last-shot phases across
 * board state changes.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

public class RockIt : Boost
{
    public const string StringID = "RockItTapTextID";

    public GameObject tapTextPrefab;
    public GameObject explosionEffectPrefab;

    public Vector3 rocketStartPosition;
    public ExtraHitParams extraHitParams;

    public float rocketSpeed = 10.0f;
    public float blastRadius = 2.0f;

    /// <summary>
    /// Only x and y are replaced by the tap; z stays -0.1 for every blast.
    /// </summary>
    private Vector3 _targetPosition = new Vector3(0.0f, 0.0f, -0.1f);
    private GameObject _tapText;
    private bool _isWaitingForTap = false;
    private bool _isInProgress = false;
    private bool _wasUsedLastShot = false;
    /// <summary>
    /// Stops OnBoardStateChanged from being added more than once; it is reset on level load so the
    /// handler is registered again on the next activation.
    /// </summary>
    private bool _stateListenerRegistered = false;

	public override Boost.BoostType boostType { get { return Boost.BoostType.RockIt; } }

    private void Awake()
    {
        // The boost will be in its destroyed state on boot, but it doesn't persist past boots so this is fine.
        _isInProgress = false;
        _isWaitingForTap = false;
        _wasUsedLastShot = false;
    }

    private void OnLevelWasLoaded(int unityLevelIndex)
    {
        _isInProgress = false;
        _isWaitingForTap = false;
        _wasUsedLastShot = false;
        // Cleared so that the next Activate registers the handler again.
        _stateListenerRegistered = false;
    }

	public override void Activate()
	{
        if (!_stateListenerRegistered)
        {
            Managers.boardManager.OnStateChanged += OnBoardStateChanged;
            _stateListenerRegistered = true;
        }

        // double ring of fire is useless
        RingOfFire ringOfFireBoost = SharedManagers.boostManager.boosts[5] as RingOfFire;
        Managers.soundManager.ActivateLightningBoltBoost();
        // The ring-of-fire boost's CanDeactivate is true only while it still has a live boosted
        // ball; in that case it is switched off both on its button and in the boost manager.
        if (ringOfFireBoost.CanDeactivate())
        {
            // remove icon from top bar (yes, this is a hack)
            GameObject[] boostButtons = Managers.objectRegistry.boostButtons;
            int numBoostButtons = boostButtons.Length;
            for( int i = 0; i < numBoostButtons; ++i )
            {
                BoostButton boostButton = boostButtons[i].GetComponent<BoostButton>();
                if (boostButton.boostType == Boost.BoostType.RingOfFire)
                {
                    boostButton.ForceDeactivate();
                    break;
                }
            }

            // deactivate boost for real
            SharedManagers.boostManager.DeactivateBoost(Boost.BoostType.RingOfFire);
        }

        // The text is written into the prefab before instantiation, so the instance created below
        // carries it; an existing _tapText is reused as is.
        tk2dTextMesh tm = tapTextPrefab.GetComponent<tk2dTextMesh>();
        tm.text = LocalizationManager.GetInstance().GetLocalizedString(StringID);
        tm.Commit();

        if (_tapText == null)
        {
            Transform levelContainer = Managers.objectRegistry.levelObjects.transform;
            _tapText = AddLevelObject(tapTextPrefab, levelContainer);
        }
        _tapText.SetActive(true);

        // Taps go to TapGestureCallback until Deactivate or OnExplodePegsComplete clears the
        // callback.
        Managers.objectRegistry.touchTarget.SetTapGestureCallback(TapGestureCallback);

        _isWaitingForTap = true;
	}
	
    public override void Deactivate()
	{
        _isInProgress = false;
        _isWaitingForTap = false;
        _wasUsedLastShot = false;

        if (_tapText != null)
        {
            _tapText.SetActive(false);
        }
        Managers.objectRegistry.touchTarget.SetTapGestureCallback(null);
	}
	
	public override bool CanActivate()
	{
        // Only one use at a time: blocked while a tap is awaited.
        return !_isWaitingForTap; // there is no other usage of this boost at the same time
	}
	
	public override bool CanDeactivate()
	{
        // Can be cancelled only before the tap; once the tap sets _isInProgress, this returns
        // false.
        return _isWaitingForTap && !_isInProgress; // Any time before the tap gets registered, but not during player turn
	}

    public bool IsActive()
    {
        // True from activation until the next OnReadyToShoot after the blast, covering the wait,
        // the blast shot and the shot that follows.
        return _isWaitingForTap || _isInProgress || _wasUsedLastShot;
    }

    void OnBoardStateChanged(BoardManager.State newState)
    {
        if (newState == BoardManager.State.ShotComplete)
        {
            // Only a shot started by this boost sets _wasUsedLastShot and re-enables the shooter.
            if (_isInProgress)
            {
                // At this point the shooter has been disabled, but we want the player to be able to see
                //  the previous shot location until they shoot again.
                _wasUsedLastShot = true;
                Managers.objectRegistry.primaryShooter.EnableShooterForCurrentShot();
            }
            _isInProgress = false;
        }
    }

    public void OnReadyToShoot()
    {
        // Ends the used-last-shot phase, so IsActive turns false unless a new activation is
        // waiting.
        _wasUsedLastShot = false;
    }

    private GameObject AddLevelObject(GameObject prefab, Transform parent)
    {
        GameObject go = (GameObject)GameObject.Instantiate(prefab);
        Transform goTransform = go.transform;
        // Setting parent keeps the world scale, which changes localScale under a scaled parent;
        // restoring the saved value keeps the prefab's local size inside the container.
        Vector3 scale = goTransform.localScale;
        goTransform.parent = parent;
        goTransform.localScale = scale;
        return go;
    }

    private void TapGestureCallback(Vector2 tapScreenPosition)
    {
        // Taps arriving when no tap is awaited are ignored.
        if (_isWaitingForTap)
        {
            _isInProgress = true;
            _isWaitingForTap = false;
            
            // The Vector2 cast gives a screen z of zero; only x and y of the result are used.
            Vector3 worldPos = Camera.main.ScreenToWorldPoint((Vector3)tapScreenPosition);
            _targetPosition.x = worldPos.x;
            _targetPosition.y = worldPos.y;
            _tapText.SetActive(false);
            
            StartCoroutine(ExplodePegsCoroutine());
		}
    }
	
    private IEnumerator ExplodePegsCoroutine()
    {
        yield return new WaitForSeconds(0.2f);

        BoardManager boardManager = Managers.boardManager;
        // If no shot is in flight, the boost starts one itself: it disables the shooter for this
        // shot, sets up the physics world and moves the board to ShotInProgress.
        if (boardManager.state != BoardManager.State.ShotInProgress)
        {
            Shotgun shotgun = Managers.masterPowersManager.currentMasterPower as Shotgun;
            Managers.objectRegistry.primaryShooter.DisableShooterForCurrentShot(shotgun == null || !shotgun.isSpinning);
            Managers.physLibManager.SetupWorld(false);
            boardManager.SetState(BoardManager.State.ShotInProgress);

            // Disable Shotgun's BeeSummoner so that any bees summoned won't actually be used by the lightning strike boost
            if (shotgun != null)
            {
                shotgun.DisableBeesForLightningStrike();
            }
        }

        // Holding the lock keeps the shot from completing while pegs explode;
        // OnExplodePegsComplete, passed to ExplodePegs as its callback, releases it.
        boardManager.shotCompleteLock.Acquire(this);
        EffectManager effectManager = Managers.effectManager;
        effectManager.PlayParticleEffect(explosionEffectPrefab, _targetPosition);
        Managers.soundManager.TriggerLightningBolt(explosionEffectPrefab, _targetPosition.x);
        List<Peg> pegsInRange = Managers.pegManager.FindPegsInRadius(_targetPosition, blastRadius);
        effectManager.ExplodePegs(pegsInRange, 0.0f, null, OnExplodePegsComplete);

        // Physics objects in range explode at once, and each one also goes through extraHitParams.
        List<PegglePhysicsComponent> physObjectsInRange = Managers.physLibManager.GetPhysicsComponentsInRadiusByUnityPosition(blastRadius, _targetPosition, null, true);
        Managers.effectManager.ExplodePhysicsObjects(physObjectsInRange, 0.0f);

        int physCount = physObjectsInRange.Count;
        for ( int i = 0; i < physCount; i++ )
        {
            extraHitParams.HitPhysicsObject(physObjectsInRange[i]);
        }
    }

    private void OnExplodePegsComplete()
    {
        BoardManager boardManager = Managers.boardManager;
        boardManager.shotCompleteLock.Release(this);
        // With JIMMY as the current master power, finishing also waits until no active balls
        // remain.
        bool checkMultiball = Managers.masterPowersManager.currentMasterPower.masterPowerID == MasterPowersManager.MasterPowerID.JIMMY;
        this.InvokeWhenConditionIsTrue(FinishBoost, 
            () => 
            {
                return !boardManager.shotCompleteLock.IsLocked() && 
                    !(checkMultiball && boardManager.GetActiveBallCount() > 0);
            });
        // With the callback removed, taps do nothing until the next Activate.
        Managers.objectRegistry.touchTarget.SetTapGestureCallback(null);
    }

    private void FinishBoost()
    {
        // When all objectives are met, the board is not crumbled, so the level can complete.
        if (Managers.objectivesManager.AreAllObjectivesSatisfied())
        {
            return; // Let the level complete
        }

        // Activate a crumble board
        BoardManager boardManager = Managers.boardManager;
        boardManager.DoCrumbleBoard(true);

        // If Shotgun is the currentMasterPower, re-create the Shotgun Ball
        Shotgun shotgun = Managers.masterPowersManager.currentMasterPower as Shotgun;
        if (shotgun != null)
        {
            shotgun.SetupShotgunBallPrefab();
        }
    }
}
