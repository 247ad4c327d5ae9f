/*
 * Finds the scene's key game objects and components once in Awake, by tag or by hierarchy path,
 * and exposes them through properties so other code does not search the scene itself. A few
 * properties choose between player and boss versions of an object from
 * Managers.bossBattleManager's state at the moment they are read. ObjectPool.Initialize reads
 * levelObjects, so this Awake has to run before any pool is initialized. Only secondaryShooter can
 * be reassigned after Awake.
 */
using UnityEngine;

/// <summary>
/// Overarching class to manage the registration of key game objects.
/// </summary>
public class ObjectRegistry : MonoBehaviour
{
	#region Public Data

	/// <summary>
	/// Each tag must exist in the project's tag settings and sit on the matching scene object;
	/// FindGameObjectWithTag returns null when no active object carries the tag, and the chained
	/// GetComponent call on that null throws.
	/// </summary>
	public const string BallTag = "ball";
	public const string PegTag = "peg";
	public const string CeilingTag = "ceiling";
	public const string LeftWallTag = "left_wall";
	public const string RightWallTag = "right_wall";
	public const string BrickTag = "brick";
	public const string BucketTag = "bucket";
	public const string FloorTag = "floor";
	public const string RootTag = "root";
	public const string ShooterTag = "shooter";
	public const string WheelTag = "wheel";
	public const string BallCounterTextTag = "ballCounterText";
	public const string YourBallCounterTextTag = "yourBallCounterText";
	public const string BossBallCounterTextTag = "bossBallCounterText";
	public const string LevelMonitorTag = "levelMonitor";
	public const string TouchTargetTag = "touchTarget";
	public const string ScoreUITag = "score_ui";
	public const string BossScoreUITag = "boss_score_ui";
	public const string CoinFlipTag = "coin_flip";
	public const string BonusBucketsTag = "bonus_buckets";
	public const string BoardManagersTag = "board_managers";
	public const string UltraExtremeFeverTextTag = "ultra_extreme_fever";
	public const string FeverStarUITag = "fever_star_ui";
	public const string StarMeterTag = "star_meter";
	public const string BossScoreMeterTag = "boss_score_meter";
	public const string SpecialPhysicsObjectTag = "special_physics_object";
	public const string MasterTVScreenTag = "master_tv_screen";
	public const string FeverRainbowTag = "fever_rainbow";
	public const string FeverScoreTallyTag = "fever_score_tally";
	public const string ObjectivesUITag = "objectives_display";
	public const string DebugDisplayTag = "debug_display";
	public const string MinigamePromptTag = "minigame_prompt";
	public const string FeverMeterTag = "fever_meter";
	public const string BallReturnedPromptTag = "ball_returned_prompt";
	public const string FeverUICameraTag = "fever_ui_camera";
	public const string ServerTunablesManagerTag = "serverTunablesManager";
	public const string AppInfoManagerTag = "appInfoManager";
	public const string SpawnedShooterPreviewTag = "spawnedShooterPreviews";
	public const string HudBoostButton = "hud_boost_button";

	#endregion Public Data

	#region Private Data

	private GameObject _levelObjects;
	private Transform _levelObjectsTransform;
	private GameObject _floor;
	private GameObject _root;
	private Shooter _primaryShooter;
	/// <summary>
	/// Unlike the primary shooter, this one is not looked up in Awake; it stays null until
	/// something assigns it through the secondaryShooter property.
	/// </summary>
	private Shooter _secondaryShooter;
	private Bucket _bucket;
	private WheelController _wheel;
	private TouchTargetController _touchTarget;
	private ScoreUIController _scoreUI;
	private ScoreUIController _bossScoreUI;
	private CoinFlip _coinFlip;
	private BonusBuckets _bonusBuckets;
	private UltraExtremeFeverText _ultraExtremeFeverText;
	private FeverStarUI _feverStarUI;
	private StarMeter _starMeter;
	private GameObject _bossScoreMeter;
	private tk2dTextMesh _ballCounterText;
	private tk2dTextMesh _yourBallCounterText;
	private tk2dTextMesh _bossBallCounterText;
	private FeverMasterTV _masterTVScreen;
	private GameObject[] _specialPhysicsObjects;
	private FeverRainbow _feverRainbow;
	private FeverScoreTally _feverScoreTally;
	private ObjectivesUIController _objectivesUI;
	private DebugDisplay _debugDisplay;
	private MinigamePrompt _minigamePrompt;
	private FeverMeter _feverMeter;
	private BallReturnedPrompt _ballReturnedPrompt;
	private Camera _feverUICamera;
	private GameObject _ceiling;
	private GameObject _leftWall;
	private GameObject _rightWall;
	private SpawnedShooterRoot _spawnedShooterRoot;
	private GameObject[] _boostButtons;

	#endregion Private Data

	#region Properties

	public GameObject levelObjects { get { return _levelObjects; } }
	public Transform levelObjectsTransform { get { return _levelObjectsTransform; } }
	public GameObject floor { get { return _floor; } }
	public GameObject root { get { return _root; } }
	/// <summary>
	/// Returns the secondary shooter while one is set and the primary otherwise; setting
	/// secondaryShooter back to null makes the primary active again. The ?? operator tests the
	/// plain C# reference, not Unity's destroyed-object check, so a destroyed secondary shooter
	/// still counts as set until it is cleared.
	/// </summary>
	public Shooter activeShooter { get { return _secondaryShooter ?? _primaryShooter; } }
	public Shooter secondaryShooter { get { return _secondaryShooter; } set { _secondaryShooter = value; } }
	public Shooter primaryShooter { get { return _primaryShooter; } }
	public Bucket bucket { get { return _bucket; } }
	public WheelController wheel { get { return _wheel; } }
	public TouchTargetController touchTarget { get { return _touchTarget; } }
	public ScoreUIController scoreUI
	{
		get
		{
			// The boss's score UI is chosen only when a boss battle is active and the boss is
			// controlling the shooter; in every other case, including a boss battle on the
			// player's turn, the player's score UI is returned.
			return Managers.bossBattleManager.isBossBattleActive && Managers.bossBattleManager.isBossControllingShooter ?
				_bossScoreUI : _scoreUI;
		}
	}
	/// <summary>
	/// playerScoreUI and bossScoreUI skip that turn-based choice, for callers that must address one
	/// side whoever is shooting.
	/// </summary>
	public ScoreUIController playerScoreUI { get { return _scoreUI; } }
	public ScoreUIController bossScoreUI { get { return _bossScoreUI; } }
	public CoinFlip coinFlip { get { return _coinFlip; } }
	public BonusBuckets bonusBuckets { get { return _bonusBuckets; } }
	public UltraExtremeFeverText ultraExtremeFeverText { get { return _ultraExtremeFeverText; } }
	public FeverStarUI feverStarUI { get { return _feverStarUI; } }
	public StarMeter starMeter { get { return _starMeter; } }
	public GameObject bossScoreMeter { get { return _bossScoreMeter; } }
	public tk2dTextMesh ballCounterText 
	{ 
		get
		{
			// Three-way choice: outside a boss battle the default counter; inside one, the boss's
			// counter on the boss's turn and the player's own counter otherwise.
			if (Managers.bossBattleManager.isBossBattleActive)
			{
				return Managers.bossBattleManager.isBossControllingShooter ? _bossBallCounterText : _yourBallCounterText;
			}
			else
			{
				return _ballCounterText;
			}
		} 
	}
	/// <summary>
	/// Each of these returns one fixed counter, for callers that must update that particular
	/// counter rather than the current shooter's.
	/// </summary>
	public tk2dTextMesh defaultBallCounterText { get { return _ballCounterText; } }
	public tk2dTextMesh yourBallCounterText { get { return _yourBallCounterText; } }
	public tk2dTextMesh bossBallCounterText { get { return _bossBallCounterText; } }
	public FeverMasterTV masterTVScreen { get { return _masterTVScreen; } }
	public FeverRainbow feverRainbow { get { return _feverRainbow; } }
	public FeverScoreTally feverScoreTally { get { return _feverScoreTally; } }
	public ObjectivesUIController objectivesUI { get { return _objectivesUI; } }
	public DebugDisplay debugDisplay { get { return _debugDisplay; } }
	public MinigamePrompt minigamePrompt { get { return _minigamePrompt; } }
	public FeverMeter feverMeter { get { return _feverMeter; } }
	public BallReturnedPrompt ballReturnedPrompt { get { return _ballReturnedPrompt; } }
	public Camera feverUICamera { get { return _feverUICamera; } }
	public GameObject ceiling { get { return _ceiling; } }
	public GameObject leftWall { get { return _leftWall; } }
	public GameObject rightWall { get { return _rightWall; } }
	public SpawnedShooterRoot spawnedShooterRoot { get { return _spawnedShooterRoot; } }
	public GameObject[] boostButtons { get { return _boostButtons; } }

	#endregion Properties

	#region Unity Methods

	/// <summary>
	/// FindGameObjectWithTag only sees active objects, so each tagged object looked up here must be
	/// active when this runs; results are cached, so objects created or re-tagged later are not
	/// picked up.
	/// </summary>
	void Awake()
	{
		// Found by absolute hierarchy path rather than by tag; renaming or moving Scene Root or
		// Level Objects makes Find return null, and the .transform access on the next line then
		// throws.
		_levelObjects = (GameObject)GameObject.Find("/Scene Root/Level Objects");
		_levelObjectsTransform = _levelObjects.transform;
		_floor = GameObject.FindGameObjectWithTag(ObjectRegistry.FloorTag);
		_root = GameObject.FindGameObjectWithTag(ObjectRegistry.RootTag);
		// Only the primary shooter is found here, and its tagged object must carry a Shooter
		// component or _primaryShooter stays null.
		_primaryShooter = GameObject.FindGameObjectWithTag(ObjectRegistry.ShooterTag).GetComponent<Shooter>();
		_bucket = GameObject.FindGameObjectWithTag(ObjectRegistry.BucketTag).GetComponent<Bucket>();
		_wheel = GameObject.FindGameObjectWithTag(ObjectRegistry.WheelTag).GetComponent<WheelController>();
		_touchTarget = GameObject.FindGameObjectWithTag(ObjectRegistry.TouchTargetTag).GetComponent<TouchTargetController>();
		_scoreUI = GameObject.FindGameObjectWithTag(ObjectRegistry.ScoreUITag).GetComponent<ScoreUIController>();
		_bossScoreUI = GameObject.FindGameObjectWithTag(ObjectRegistry.BossScoreUITag).GetComponent<ScoreUIController>();
		_coinFlip = GameObject.FindGameObjectWithTag(ObjectRegistry.CoinFlipTag).GetComponent<CoinFlip>();
		_bonusBuckets = GameObject.FindGameObjectWithTag(ObjectRegistry.BonusBucketsTag).GetComponent<BonusBuckets>();
		_ultraExtremeFeverText = GameObject.FindGameObjectWithTag(ObjectRegistry.UltraExtremeFeverTextTag).GetComponent<UltraExtremeFeverText>();
		_feverStarUI = GameObject.FindGameObjectWithTag(ObjectRegistry.FeverStarUITag).GetComponent<FeverStarUI>();
		_starMeter = GameObject.FindGameObjectWithTag(ObjectRegistry.StarMeterTag).GetComponent<StarMeter>();
		_ballCounterText = GameObject.FindGameObjectWithTag(ObjectRegistry.BallCounterTextTag).GetComponent<tk2dTextMesh>();
		_yourBallCounterText = GameObject.FindGameObjectWithTag(ObjectRegistry.YourBallCounterTextTag).GetComponent<tk2dTextMesh>();
		_bossBallCounterText = GameObject.FindGameObjectWithTag(ObjectRegistry.BossBallCounterTextTag).GetComponent<tk2dTextMesh>();
		_masterTVScreen = GameObject.FindGameObjectWithTag(ObjectRegistry.MasterTVScreenTag).GetComponent<FeverMasterTV>();
		_feverRainbow = GameObject.FindGameObjectWithTag(ObjectRegistry.FeverRainbowTag).GetComponent<FeverRainbow>();
		_feverScoreTally = GameObject.FindGameObjectWithTag(ObjectRegistry.FeverScoreTallyTag).GetComponent<FeverScoreTally>();
		// Stored as the GameObject itself with no component fetched, as are the floor, root,
		// ceiling and walls.
		_bossScoreMeter = GameObject.FindGameObjectWithTag(ObjectRegistry.BossScoreMeterTag);
		_objectivesUI = GameObject.FindGameObjectWithTag(ObjectRegistry.ObjectivesUITag).GetComponent<ObjectivesUIController>();
		_debugDisplay = GameObject.FindGameObjectWithTag(DebugDisplayTag).GetComponent<DebugDisplay>();
		_feverMeter = GameObject.FindGameObjectWithTag(FeverMeterTag).GetComponent<FeverMeter>();
		_minigamePrompt = GameObject.FindGameObjectWithTag(MinigamePromptTag).GetComponent<MinigamePrompt>();
		_ballReturnedPrompt = GameObject.FindGameObjectWithTag(BallReturnedPromptTag).GetComponent<BallReturnedPrompt>();
		// The Camera is fetched from the tagged object, so the tag must sit on the camera's own
		// GameObject.
		_feverUICamera = GameObject.FindGameObjectWithTag(FeverUICameraTag).GetComponent<Camera>();
		_ceiling = GameObject.FindGameObjectWithTag(CeilingTag);
		_leftWall = GameObject.FindGameObjectWithTag(LeftWallTag);
		_rightWall = GameObject.FindGameObjectWithTag(RightWallTag);
		_spawnedShooterRoot = GameObject.FindGameObjectWithTag(SpawnedShooterPreviewTag).GetComponent<SpawnedShooterRoot>();
		// The plural lookup returns every active object with the tag as an array, empty when there
		// are none, so the HUD may have any number of boost buttons.
		_boostButtons = GameObject.FindGameObjectsWithTag(HudBoostButton);
	}

	#endregion Unity Methods

	#region Public Methods
	/// <summary>
	/// Searches the scene on every call instead of caching, so the result reflects whichever
	/// special physics objects are active at that moment.
	/// </summary>
	public GameObject[] FindSpecialPhysicsObjects()
	{
		return GameObject.FindGameObjectsWithTag(SpecialPhysicsObjectTag);
	}
	#endregion
}
