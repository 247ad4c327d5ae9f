/*
 * A board obstacle that, at the start of a turn, shoots a web at a chosen peg, and when the ball
 * hits it, stays dizzy for a number of main-cannon shots shown as orbiting stars. Start builds the
 * hidden projectile and subscribes to board state changes. OnBoardStateChanged either picks a
 * target through SelectPegToArmor, FilterSelectablePegs and SetTargetPeg, or counts down
 * dizziness. The iTween callbacks move the projectile and add the web when it arrives.
 * RegisterHit, reached from physics collisions, raises the dizzy count, and Update animates the
 * active stars. Spiders share claimed targets through the baddie manager's targetPegs list.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using LanroNix;

public class Spider : PegglePhysicsComponent
{
	[ SerializeField ]
	public float projectileFlightTime = 1.0f;

	[ SerializeField ]
	public float webZOffset = -0.1f;

	[ SerializeField ]
	public float starAnimationDuration = 2.0f;

	[ SerializeField ]
	public float starAnimationWidth = 0.7f;

	[ SerializeField ]
	public float starAnimationHeight = 0.2f;

	[ SerializeField ]
	public float minStarScale = 0.75f;

	[ SerializeField ]
	public float maxStarScale = 1.25f;

	/// <summary>
	/// The per-type weights are read by weightFunction only when useWeights is set and at least one
	/// selectable peg exists.
	/// </summary>
	[ SerializeField ]
	public float bluePegWeight = 1.0f;

	[ SerializeField ]
	public float orangePegWeight = 1.0f;

	[ SerializeField ]
	public float greenPegWeight = 1.0f;

	[ SerializeField ]
	public float purplePegWeight = 1.0f;

	// Inspector
	public float resitution;
	public float rolly;
	public bool shootWebBeforeFirstShot;
	/// <summary>
	/// Caps _currentDizzyTurns. Start indexes starSprites up to this count and also reads
	/// starSprites[1], so the list needs at least maxDizzyTurns entries and at least two.
	/// </summary>
	public int maxDizzyTurns;
	public Animation spiderAnimation;
	public GameObject webProjectilePrefab;
	public GameObject webTrailFXPrefab;
	public GameObject previewObject;
	public List <GameObject> starSprites;
	public bool useWeights;

	// Local
	private int _currentDizzyTurns = 0;
	private Peg _targetPeg;
	private GameObject _webProjectile;
	private TweenHelper _tween;
	/// <summary>
	/// Set on each ReadyToShoot only after CanShoot is checked, so the very first turn fires a web
	/// only when shootWebBeforeFirstShot is true.
	/// </summary>
	private bool _afterFirstShot;
	private Vector3 _starAnimationCenter;
	private float _starScaleDiff;
	/// <summary>
	/// True after ReadyToShoot and false after ReadyToShootFromSecondaryCannon, so only shots from
	/// the main cannon wear off dizziness.
	/// </summary>
	private bool _shotFromMainCannon;

	const float TWO_PI = Mathf.PI * 2.0f;

	public override PeggleSerializable.SerializableType serializableType { get { return PeggleSerializable.SerializableType.NotSerializable; } }

	public override bool hasDependencies { get { return true; } }

	//--------------------------------
	#region Unity Methods
	//--------------------------------
	void Start()
	{
		SetState( SpiderState.SPIDER_READY );

		_webProjectile = Instantiate( webProjectilePrefab ) as GameObject;
		_webProjectile.SetActive( false );

		if ( webTrailFXPrefab != null )
		{
			GameObject webTrailFX = Instantiate( webTrailFXPrefab ) as GameObject;
			Transform trailFXTransform = webTrailFX.transform;
			trailFXTransform.parent = _webProjectile.transform;
			trailFXTransform.localPosition = Vector3.zero;
		}

		Managers.boardManager.OnStateChanged += OnBoardStateChanged;

		// make all of the stars inactive for now
		for ( int i = 0; i < maxDizzyTurns; ++i )
		{
			starSprites[ i ].SetActive( false );
		}

		// Star 1's editor placement becomes the orbit centre. It is read before Update starts
		// moving the stars.
		_starAnimationCenter = starSprites[ 1 ].transform.localPosition;
		_starScaleDiff = maxStarScale - minStarScale;

		if ( previewObject != null )
		{
			previewObject.SetActive( false );
		}
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
		Managers.boardManager.OnStateChanged -= OnBoardStateChanged;
	}

	void Update()
	{
		if ( this._state == SpiderState.SPIDER_DIZZY )
		{
			// Spreads the stars evenly around the orbit. With 3 turns this is 1/3, giving phases
			// of 0°, 120° and 240°.
			float deltaTime = 1.0f / (float)_currentDizzyTurns;
			for ( int i = 0; i < _currentDizzyTurns; ++ i )
			{
				GameObject star = starSprites[ i ];
				Vector3 starCenter = _starAnimationCenter;
				// One full revolution takes starAnimationDuration seconds, because Time.time /
				// duration advances by 1 per cycle.
				float angle = ( ( Time.time / starAnimationDuration ) + deltaTime * i ) * TWO_PI;
				float sinAngle = Mathf.Sin( angle );
				starCenter.x += Mathf.Cos( angle ) * starAnimationWidth;
				starCenter.y += sinAngle * starAnimationHeight;

				Transform transform = star.transform;
				transform.localPosition = starCenter;
				// The scale falls as the star rises. At the top (sin = 1) it is 1.25 - 0.5 * 1 =
				// 0.75. At the bottom (sin = -1) it is 1.25. At the sides it is 1.0.
				transform.localScale = Vector3.one * ( maxStarScale - _starScaleDiff * ( 0.5f + 0.5f * sinAngle ) );
			}
		}
	}
	#endregion

	//--------------------------------
	#region State Handling 
	//--------------------------------
	enum SpiderState
	{
		SPIDER_READY,
		SPIDER_DIZZY
	}

	private SpiderState _state;

	void OnBoardStateChanged( BoardManager.State currentState )
	{
		// While a lightning strike is active, every state change is ignored, including the dizzy
		// countdown.
		if ( SharedManagers.boostManager.IsLightningStrikeActive() )
		{
			return;
		}
		
		switch ( currentState )
		{
			case BoardManager.State.ReadyToShoot:
				if ( CanShoot() )
				{    
					SelectPegToArmor();
				}
				_afterFirstShot = true;
				_shotFromMainCannon = true;
				break;

			case BoardManager.State.ReadyToShootFromSecondaryCannon:
				_shotFromMainCannon = false;
				break;

			case BoardManager.State.ShotInProgress:
				if ( _shotFromMainCannon )
				{
					if ( _state == SpiderState.SPIDER_DIZZY )
					{
						// Hides the highest-index star, which is the one RegisterHit activated
						// last, before the count drops.
						starSprites[ _currentDizzyTurns - 1 ].SetActive( false );
						--_currentDizzyTurns;

						if ( _currentDizzyTurns == 0 )
						{
							SetState( SpiderState.SPIDER_READY );
							Managers.soundManager.SpiderReady( gameObject );
						}
					}
				}
				break;
		}
	}

	bool CanShoot()
	{
		// Returns false while dizzy, and before the first ReadyToShoot unless
		// shootWebBeforeFirstShot allows it.
		if ( ( _state == SpiderState.SPIDER_DIZZY ) || ( !_afterFirstShot && !shootWebBeforeFirstShot ) )
		{
			return false;
		}

		return true;       
	}

	void SetState( SpiderState newState )
	{
		_state = newState;
		if ( _state == SpiderState.SPIDER_DIZZY )
		{
			spiderAnimation.Play( "dazed" );
		}
		else
		{
			spiderAnimation.Play( "idle" );
		}
	}
	#endregion

	//--------------------------------
	#region Peg Armoring Methods
	//--------------------------------
	void SelectPegToArmor()
	{
		List <Peg> allPegsAndBricks = Managers.pegManager.allPegsAndBricks;
		List <Peg> safePegs = FilterSelectablePegs( allPegsAndBricks );
		// If no peg is free, any peg or brick may be chosen at random, even one already targeted
		// or untouchable. If the board has none, nothing is targeted.
		if ( safePegs.Count <= 0 )
		{
			int totalPegBrickCount = allPegsAndBricks.Count;
			if ( totalPegBrickCount > 0 )
			{
				int selectedPeg = UnityEngine.Random.Range( 0, totalPegBrickCount );
				SetTargetPeg( allPegsAndBricks[ selectedPeg ] );
			}
		}
		else if ( useWeights )
		{
			// weightFunction supplies each candidate's weight from its peg type.
			Peg selectedPeg = PMMathUtils.WeightedSelect( safePegs, weightFunction ); 
			SetTargetPeg( selectedPeg );
		}
		else
		{
			int selectedPeg = UnityEngine.Random.Range( 0, safePegs.Count );
			SetTargetPeg( safePegs[ selectedPeg ] );
		}
	}

	private float weightFunction( Peg peg )
	{
		switch ( peg.type)
		{
			case Peg.Type.Green: return greenPegWeight;
			case Peg.Type.Red: return orangePegWeight;
			case Peg.Type.Purple: return purplePegWeight;
			case Peg.Type.Default:
			// Default pegs and any type not listed use the blue weight.
			default: return bluePegWeight;
		}
	}

	/// <summary>
	/// Sets the target peg and activates the web projectile that will blob the peg
	/// </summary>
	/// <param name="targetPeg">target peg</param>
	void SetTargetPeg( Peg targetPeg )
	{
		_targetPeg = targetPeg;
		// Registering the peg in the shared list makes FilterSelectablePegs, here and in any other
		// spider, skip it while it stays listed.
		Managers.baddieManager.targetPegs.Add( _targetPeg );

		// Shoot Web Sound
		Managers.soundManager.SpiderWebShoot( this.gameObject );

		float tweenScale = 1.3f;
		// Stored in _tween, which RegisterHit checks before starting its own punch.
		_tween = EffectManager.PunchScale( this.gameObject, tweenScale, 0.2f, 0.2f, iTween.EaseType.linear, iTween.EaseType.linear, null, null );

		_webProjectile.transform.position = this.transform.position;
		_webProjectile.SetActive( true );
		Hashtable hashTable = new Hashtable();
		hashTable.Add( "from", 0.0f );
		hashTable.Add( "to", 1.0f );
		hashTable.Add( "time", projectileFlightTime );
		hashTable.Add( "onupdate", "OnWebProjectileUpdate" );
		hashTable.Add( "onupdatetarget", this.gameObject );
		hashTable.Add( "oncomplete", "OnWebProjectileComplete" );
		hashTable.Add( "oncompletetarget", this.gameObject );
		// iTween drives a value from 0 to 1 over projectileFlightTime. It calls
		// OnWebProjectileUpdate by name on this object as the value changes, then
		// OnWebProjectileComplete at the end.
		iTween.ValueTo( this.gameObject, hashTable );
	}

	void OnWebProjectileUpdate( float value )
	{
		Vector3 source = this.gameObject.transform.position;
		Vector3 target = _targetPeg.transform.position;
		// Linear interpolation. At value 0.5 the web sits halfway between the spider and the peg.
		// The target is re-read on every update, so the projectile follows a peg that moves.
		_webProjectile.transform.position = source + value * ( target - source );
	}

	void OnWebProjectileComplete()
	{
		_targetPeg.AddWeb( webZOffset );
		_webProjectile.SetActive( false );

		//Web Shot Complete Sound
		Managers.soundManager.SpiderWebShotComplete( _targetPeg );
	}

	/// <summary>
	/// Creates a list of pegs that are totally able to be touched and that
	/// are not currently targeted by another baddie
	/// </summary>
	List <Peg> FilterSelectablePegs( List <Peg> sourcePegs )
	{
		// Works on a copy so the peg manager's list is left unchanged.
		List <Peg> selectablePegs = new List<Peg>( sourcePegs );

		selectablePegs.RemoveAll( ( peg ) => { return !peg.CanBeTouched(); } ); 

		List <Peg> targetedPegs = Managers.baddieManager.targetPegs;
		int targetCount = targetedPegs.Count;
		for ( int i = 0; i < targetCount; ++i )
		{
			// Remove takes out only the first match, which is enough as long as each peg appears
			// once in the copy.
			selectablePegs.Remove( targetedPegs[ i ] );
		}

		return selectablePegs;
	}
	#endregion

	//--------------------------------
	#region Collision Connection
	//--------------------------------
	protected override void CreatePhysicsObject( PhysWorld world )
	{
		// The first call creates and configures the circle. Later calls re-add the existing shape
		// to the world without rebuilding it.
		if( _physShape == null )
		{
			PhysShapeCircle circle = world.CreateShape_Circle( false );
			circle.SetUserData( this );
			circle.SetRadius(GetRadius());
			circle.SetRestitution(resitution);
			circle.SetRolly(rolly);
			_physShape = circle;
		}
		else
		{ 
			world.AddShape( _physShape );
		}

		Vector3 position = _transform.position;
		// Only x and y are synced. The physics world ignores depth.
		_physShape.SetPos(position.x, position.y);
	}

	public override void OnCollision( PhysShape shape )
	{
		RegisterHit();
	}

	/// <summary>
	/// Sets the spider into the dizzy state and adds a star
	/// </summary>
	public void RegisterHit()
	{
		SetState( SpiderState.SPIDER_DIZZY );

		int previousTurns = _currentDizzyTurns;
		// Clamped at maxDizzyTurns. With a maximum of 3, a hit at 3 keeps the count at 3, records
		// no challenge hit, and just re-activates the third star.
		_currentDizzyTurns = Mathf.Min( _currentDizzyTurns + 1, maxDizzyTurns );
		if ( _currentDizzyTurns > previousTurns )
		{
			SharedManagers.challengeManager.RecordSpiderHit();
		}

		starSprites[ _currentDizzyTurns - 1 ].SetActive( true );
		// The punch only starts when no tween is stored. Its completion callback cancels the tween
		// and clears the field so later hits can punch again.
		if ( _tween == null )
		{
			float tweenScale = 1.3f;
			_tween = EffectManager.PunchScale( this.gameObject, tweenScale, 0.1f, 0.1f, iTween.EaseType.linear, iTween.EaseType.linear, this, () =>
			{
				_tween.Cancel( true );
				_tween = null;
			} );
		}
	}
	#endregion

	#region PhysShape
	/// <summary>
	/// -1 means the radius is not computed yet. GetRadius fills it on first use.
	/// </summary>
	float _radius = -1;
	#endregion

	private float GetRadius()
	{
		if ( _radius < 0 )
		{
			// Scales the collider radius to board space. For example, 0.5 with a boardScale of 2
			// gives 1.0.
			_radius = GetComponent<SphereCollider>().radius * Managers.boardManager.boardScale;
		}

		return _radius;
	}
}
