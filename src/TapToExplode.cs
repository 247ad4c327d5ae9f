/*
 * Lets the player detonate a ball in flight with a tap, in slow motion with a sunburst backdrop
 * following the ball. When the shot is set up, SetupActivePower starts tracking the next ball and
 * shows the sunburst. Launching it enables the touch target, slows physics and shows a tap prompt.
 * A tap calls OnTapGesture, which stops tracking and explodes the pegs and physics objects within
 * ExplosionRadius. Physics then freezes while up to maxPegBlooms blooms scale in, and normal time
 * returns when that tween completes. Fever mode, the RockIt boost and the end of a shot all go
 * through cleanupActivePower to hide the effects and restore the default time step.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class TapToExplode : MasterPower
{
	public GameObject sunburstBGPrefab;
	public GameObject explosionFXPrefab;
	public GameObject petalsFXPrefab;
	public int maxPegBlooms = 5;
	public float bloomZ = 0.1f;
	public float bloomTime = 1.0f;
	public float ExplosionRadius = 1.0f;
	public float SlowMotionTimeScale = 1.0f;
	public float explosionPauseTime = 0.4f;
	public ExtraHitParams extraHitParams;

	private const string TapToExplodeStringID = "TapToExplodeText";

	private const float _explosionScaleFactor = 5.5f;

	private Transform		_explosionBallTransform;

	private bool 			_ballInSlowMotion;
	private SunburstBG		_sunburstBG;
	private GameTextController _gameText;
	private List<GameObject> _blooms = new List<GameObject>();
	/// <summary>
	/// Number of entries at the front of _blooms that OnBloomTweenUpdate scales; it is reset on
	/// each explosion.
	/// </summary>
	private int _bloomCount;

	private static Vector3 _tapTextPosition = new Vector3( 0.0f, -6.7f, -1.0f );

	void Start()
	{
		Managers.feverManager.OnFeverStateChanged += OnFeverStateChanged;
		SharedManagers.boostManager.OnBoostActivated += OnBoostActivated;
		SharedManagers.boostManager.OnBoostDeactivated += OnBoostDeactivated;
	}

	void OnDestroy()
	{
		SharedManagers.boostManager.OnBoostActivated -= OnBoostActivated;
		SharedManagers.boostManager.OnBoostDeactivated -= OnBoostDeactivated;
	}

	public override void ActivationSetup( Peg activatingPeg, PhysShape activatingCollider )
	{
		// The sunburst is built once and kept hidden until SetupActivePower shows it, so later
		// activations reuse the same object.
		if ( _sunburstBG == null )
		{
			GameObject sunburstBGGameObject = (GameObject)GameObject.Instantiate( sunburstBGPrefab );
			_sunburstBG = sunburstBGGameObject.GetComponent< SunburstBG >();
			_sunburstBG.transform.parent = Managers.objectRegistry.levelObjectsTransform;
			_sunburstBG.transform.localScale = Vector3.one;

			sunburstBGGameObject.SetActive( false );
		}
	}

	void Update()
	{
		if ( _activeDuringThisShot && _sunburstBG != null && _sunburstBG.gameObject.activeSelf && _explosionBallTransform != null )
		{
			_sunburstBG.UpdatePosition( _explosionBallTransform.position );

			// Puts slow motion back if something raised the time step modifier above
			// SlowMotionTimeScale while the ball is still waiting for a tap.
			if ( _ballInSlowMotion && Managers.physLibManager.timeStepModifier > SlowMotionTimeScale )
			{
				Managers.physLibManager.ApplyTimeStepModifier( SlowMotionTimeScale );
			}
		}
	}

	void OnBoostActivated( Boost.BoostType boostType )
	{
		if ( boostType == Boost.BoostType.RockIt )
		{
			if ( _activeDuringThisShot )
			{
				// RockIt hides the power while it runs, and OnBoostDeactivated restores it if the
				// power is still active this shot.
				cleanupActivePower();
			}
		}
	}

	void OnBoostDeactivated( Boost.BoostType boostType )
	{
		if ( boostType == Boost.BoostType.RockIt )
		{
			if ( _activeDuringThisShot )
			{
				SetupActivePower();
			}
		}
	}

	public override void OnShotSetup()
	{
		base.OnShotSetup();

		if ( !_activeDuringThisShot )
		{
			return;
		}

		if ( SharedManagers.boostManager.IsLightningStrikeActive() )
		{
			// Makes sure the sunburst exists before SetupActivePower dereferences it when a
			// lightning strike boost is active.
			ActivationSetup( null, null );
		}

		SetupActivePower();
	}

	public override void DeactivatePower()
	{
		cleanupActivePower();
		base.DeactivatePower();
	}

	private void OnFeverStateChanged( FeverManager.State state )
	{
		if ( state == FeverManager.State.Fevering )
		{
			cleanupActivePower();
		}
	}

	private void SetupActivePower()
	{
		Shooter shooter = Managers.objectRegistry.primaryShooter;
		_explosionBallTransform = shooter.nextBall.transform;
		_sunburstBG.gameObject.SetActive( true );
		_sunburstBG.UpdatePosition ( _explosionBallTransform.position );
	}

	private void cleanupActivePower()
	{
		if ( _sunburstBG != null )
		{
			_sunburstBG.gameObject.SetActive( false );
		}

		if ( _gameText != null )
		{
			_gameText.Deactivate();
			_gameText = null;
		}
		Managers.masterPowersManager.SetTouchTargetEnabled( false );
		Managers.physLibManager.UseDefaultTimeStep();
		_ballInSlowMotion = false;
	}

	public override void OnBallShot( bool fromPrimaryShooter )
	{
		base.OnBallShot( fromPrimaryShooter );

		if ( _activeDuringThisShot && !Managers.feverManager.IsFeverModeActive() )
		{
			Managers.masterPowersManager.SetTouchTargetEnabled( true );
			Managers.physLibManager.ApplyTimeStepModifier( SlowMotionTimeScale );
			_ballInSlowMotion = true;
			
			// The display time of 1000000 keeps the prompt up until cleanupActivePower deactivates
			// it.
			_gameText = Managers.gameTextManager.ActivateGameText( SharedManagers.localizationManager.GetLocalizedString( TapToExplodeStringID ), _tapTextPosition , 1000000f, ObjectPoolManager.PoolType.GameText_CoinFlip );
		}
	}

	public override void OnShotEnd()
	{
		// With a lightning strike boost active the effects are left running at the end of the
		// shot; _activeDuringThisShot is read before base.OnShotEnd runs.
		if ( _activeDuringThisShot && !SharedManagers.boostManager.IsLightningStrikeActive() )
		{
			cleanupActivePower();
		}
		base.OnShotEnd();
	}

	public override void OnTapGesture( TouchScript.Gestures.TapGesture tapGesture )
	{
		// Cleanup clears the slow motion and the prompt first; the ball's position is read
		// afterwards, and nulling the transform stops Update from moving the sunburst.
		cleanupActivePower();

		Vector3 explosionPosition = _explosionBallTransform.position;
		explosionPosition.z = 0.0f; // ignore the ball's z position

		// Stop tracking the ball
		_explosionBallTransform = null;
		hitObjectsInExplosionRadius( explosionPosition );
	}

	private void hitObjectsInExplosionRadius( Vector3 explosionPosition )
	{
		List< PegglePhysicsComponent > physicsComponentsInRadius = Managers.physLibManager.GetPhysicsComponentsInRadiusByUnityPosition( ExplosionRadius, explosionPosition );
		Managers.effectManager.ExplodePhysicsObjects( physicsComponentsInRadius );

		List< Peg > pegsInRadius = Managers.pegManager.FindPegsInRadius( explosionPosition, ExplosionRadius );
		// The same pegs are passed to ShowExplosionAnimation, which picks from them the ones that
		// get blooms.
		Managers.effectManager.ExplodePegs( pegsInRadius, -1f, null, null, 2 );
		
		int i;
		int count;
		count = physicsComponentsInRadius.Count;
		for (i = 0; i < count; i++ )
		{
			extraHitParams.HitPhysicsObject( physicsComponentsInRadius[ i ] );
		}

		ShowExplosionAnimation( explosionPosition, pegsInRadius );
	}

	private void ShowExplosionAnimation( Vector3 explosionPosition, List<Peg> pegs )
	{
		//Need to stop time here even though we've just exploded all the stuff so we don't keep going
		Managers.physLibManager.ApplyTimeStepModifier( 0.0f );

		Managers.effectManager.PlayParticleEffect( explosionFXPrefab, explosionPosition );
		Managers.soundManager.TulaSunBurst( explosionPosition.x );

		pegs.Sort( PegSort );

		_bloomCount = 0;
		int pegCount = pegs.Count;
		// Only non-indestructible pegs with collisions enabled get a bloom, so with maxPegBlooms 5
		// and eight such pegs, only the first five in sorted order bloom.
		for (int i = 0; _bloomCount < maxPegBlooms && i < pegCount; i++ )
		{
			if (!pegs[i].isIndestructible && pegs[i].areCollisionsEnabled)
			{
				_bloomCount++;

				Vector3 bloomPosition = pegs[i].transform.position;
				bloomPosition.z += bloomZ;

				GameObject bloom = Managers.objectPoolManager.GetObject( ObjectPoolManager.PoolType.PegFlower, bloomPosition, Quaternion.identity );
				bloom.transform.parent = pegs[i].transform;
				pegs[i].bloom = bloom;
				_blooms.Add(bloom);
			}
		}
		
		Hashtable hash 					= new Hashtable();
		hash.Add("from", 0.0f);
		hash.Add("to", 1.0f);
		hash.Add("time", bloomTime);
		hash.Add("onupdate", "OnBloomTweenUpdate");
		hash.Add("onupdatetarget", gameObject);
		hash.Add("oncomplete", "ClearExplosionAnimation");
		hash.Add("oncompletetarget", gameObject);

		iTween.ValueTo(gameObject, hash);
	}
	
	void OnBloomTweenUpdate(float value)
	{
		// The tween runs value from 0 to 1 over bloomTime, so each bloom grows in x and y from
		// nothing to full size while its z scale stays 1.
		Vector3 scale = new Vector3(value, value, 1.0f);
		
		for(int i = 0; i < _bloomCount; ++i )
		{
			_blooms[i].transform.localScale = scale;
		}	
	}
	
	/// <summary>
	/// Orders pegs that are not bricks before bricks, and within each group puts pegs whose type is
	/// not Default first; for example a Default round peg sorts ahead of a non-Default brick. Equal
	/// pegs return 0, and List.Sort does not keep their order.
	/// </summary>
	private int PegSort( Peg a, Peg b )
	{
		var aIsBrick = a.isBrick;
		var bIsBrick = b.isBrick;
		var aIsRed = a.type != Peg.Type.Default;
		var bIsRed = b.type != Peg.Type.Default;
		if ( aIsBrick && !bIsBrick ) return 1;
		if ( bIsBrick && !aIsBrick ) return -1;
		if ( aIsRed && !bIsRed ) return -1;
		if ( bIsRed && !aIsRed ) return 1;
		return 0;
	}

	private void ClearExplosionAnimation()
	{
		_blooms.Clear();
		Managers.physLibManager.UseDefaultTimeStep();
	}
}
