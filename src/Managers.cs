/*
 * Gives static access to the game's manager components from one scene object. Awake stores the
 * object in the static _instance and caches each manager found on its GameObject, with the
 * objectives looked up through GetComponentInChildren. Every static getter reads its cached field
 * through _instance, so the getters work only after Awake has run. scoreManager is the only getter
 * that chooses between fields: it hands out the boss score manager while a boss battle is active
 * and the boss controls the shooter, and the player one otherwise.
 */
using TouchScript;
using TouchScript.Gestures;
using UnityEngine;

public class Managers : MonoBehaviour {
	/// <summary>
	/// Static, so each Managers that runs Awake replaces it, and the getters read from the most
	/// recently awakened instance.
	/// </summary>
	private static Managers _instance;
	private TouchManager _touchManager;
	private BoardManager _boardManager;
	private PhysLibManager _physLibManager;
	private SoundManager _soundManager;
	private ScoreManager _scoreManager;
	/// <summary>
	/// Holds the ScoreManager whose isPlayerScoreManager is false, as sorted by the loop in Awake.
	/// </summary>
	private ScoreManager _bossScoreManager;
	private MasterPowersManager _masterPowersManager;
	private GameTextManager _gameTextManager;
	private StyleShotsManager _styleShotsManager;
	private FeverManager _feverManager;
	private DebugMenuManager _debugMenuManager;
	private ObjectRegistry _objectRegistry;
	private PegManager _pegManager;
	private BaddieManager _baddieManager;
	private CameraFXManager _cameraFXManager;
	private EffectManager _effectManager;
	private MinigameManager _minigameManager;
	private BossBattleManager _bossBattleManager;
	private ShotRefinementManager _shotRefinementManager;
	private EggHatcherObjective _eggHatcherObjective;
	private DropTheThingObjective _dropTheThingObjective;
	private StyleShotObjective _styleShotObjective;
	private ScoreFeedbackManager _scoreFeedbackManager;
	private ObjectivesManager _objectivesManager;
	private FramerateManager _framerateManager;
	private AdaptiveDifficultyManager _adaptiveDifficultyManager;
	private SerializationManager _serializationManager;
	private TimeBombManager _timeBombManager;
	private MasterDialogManager _masterDialogManager;
	private InstructionsDialogManager _instructionsDialogManager;
	private ObjectPoolManager _objectPoolManager;
	private CuratedRandomnessManager _curatedRandomnessManager;
	private PointOfLossPurchaseManager _pointOfLossPurchaseManager;

	/// <summary>
	/// Lets callers check whether any Managers has run Awake before using the getters, since each
	/// of them dereferences _instance.
	/// </summary>
	public static bool InstanceInitialized() {
		return _instance != null;
	}
	public static DebugMenuManager debugMenuManager {
		get { return _instance._debugMenuManager; }
	}
	public static MasterPowersManager masterPowersManager {
		get { return _instance._masterPowersManager; }
	}
	public static SoundManager soundManager {
		get { return _instance._soundManager; }
	}
	public static TouchManager touchManager {
		get { return _instance._touchManager; }
	}
	public static BoardManager boardManager {
		get { return _instance._boardManager; }
	}
	public static PhysLibManager physLibManager {
		get { return _instance._physLibManager; }
	}
	public static GameTextManager gameTextManager {
		get { return _instance._gameTextManager; }
	}
	public static StyleShotsManager styleShotsManager {
		get { return _instance._styleShotsManager; }
	}
	public static FeverManager feverManager {
		get { return _instance._feverManager; }
	}
	public static ObjectRegistry objectRegistry {
		get { return _instance._objectRegistry; }
	}
	public static PegManager pegManager {
		get { return _instance._pegManager; }
	}
	public static BaddieManager baddieManager {
		get { return _instance._baddieManager; }
	}
	public static CameraFXManager cameraFXManager {
		get { return _instance._cameraFXManager; }
	}
	public static EffectManager effectManager {
		get { return _instance._effectManager; }
	}
	public static MinigameManager minigameManager {
		get { return _instance._minigameManager; }
	}
	public static BossBattleManager bossBattleManager {
		get { return _instance._bossBattleManager; }
	}
	public static ShotRefinementManager shotRefinementManager {
		get { return _instance._shotRefinementManager; }
	}
	public static EggHatcherObjective eggHatcherObjective {
		get { return _instance._eggHatcherObjective; }
	}
	public static DropTheThingObjective dropTheThingObjective {
		get { return _instance._dropTheThingObjective; }
	}
	public static StyleShotObjective styleShotObjective {
		get { return _instance._styleShotObjective; }
	}
	public static ScoreManager scoreManager {
		// Decided on every call, so the answer can change mid-level. Example: during an active
		// boss battle where the player, not the boss, controls the shooter, this returns the
		// player manager. playerScoreManager and bossScoreManager always return their fixed one.
		get { return (bossBattleManager.isBossBattleActive && bossBattleManager.isBossControllingShooter) ? _instance._bossScoreManager : _instance._scoreManager; }
	}
	/// <summary>
	/// The player's manager no matter who controls the shooter.
	/// </summary>
	public static ScoreManager playerScoreManager {
		get { return _instance._scoreManager; }
	}
	public static ScoreManager bossScoreManager {
		get { return _instance._bossScoreManager; }
	}
	public static ScoreFeedbackManager scoreFeedbackManager {
		get { return _instance._scoreFeedbackManager; }
	}
	public static ObjectivesManager objectivesManager {
		get { return _instance._objectivesManager; }
	}
	public static FramerateManager framerateManager {
		get { return _instance._framerateManager; }
	}
	public static AdaptiveDifficultyManager adaptiveDifficultyManager {
		get { return _instance._adaptiveDifficultyManager; }
	}
	public static SerializationManager serializationManager {
		get { return _instance._serializationManager; }
	}
	public static TimeBombManager timeBombManager {
		get { return _instance._timeBombManager; }
	}
  	public static MasterDialogManager masterDialogManager {
		get { return _instance._masterDialogManager; }
	}
  	public static InstructionsDialogManager instructionsDialogManager {
      	get { return _instance._instructionsDialogManager; }
  	}
	public static ObjectPoolManager objectPoolManager {
		get { return _instance._objectPoolManager; }
	}
	public static CuratedRandomnessManager curatedRandomnessManager {
  		get { return _instance._curatedRandomnessManager; }
  	}
	public static PointOfLossPurchaseManager pointOfLossPurchaseManager {
		get { return _instance._pointOfLossPurchaseManager; }
	}
  
	/// <summary>
	/// Awake runs before the Start of objects loaded with this one, so their Start can use the
	/// getters. GetComponent gives null for any manager type not present on this GameObject, and
	/// that getter then returns null.
	/// </summary>
	void Awake() {
		_instance = this;
		_touchManager = GetComponent<TouchManager>();
		_boardManager = GetComponent<BoardManager>();
		_physLibManager = GetComponent<PhysLibManager>();
		_soundManager = GetComponent<SoundManager>();

		// Sorts every ScoreManager on this object by its flag. With more than one of a kind, the
		// last one returned wins, and a kind with none leaves its field null.
		foreach (var manager in GetComponents<ScoreManager>()) {
			if (manager.isPlayerScoreManager) {
				_scoreManager = manager;
			} else {
				_bossScoreManager = manager;
			}
		}
		
		_masterPowersManager = GetComponent<MasterPowersManager>();
		_gameTextManager = GetComponent<GameTextManager>();
		_styleShotsManager = GetComponent<StyleShotsManager>();
		_feverManager = GetComponent<FeverManager>();
		_debugMenuManager = GetComponent<DebugMenuManager>();
		_objectRegistry = GetComponent<ObjectRegistry>();
		_pegManager = GetComponent<PegManager>();
		_baddieManager = GetComponent<BaddieManager>();
		_cameraFXManager = GetComponent<CameraFXManager>();
		_effectManager = GetComponent<EffectManager>();
		_minigameManager = GetComponent<MinigameManager>();
		_bossBattleManager = GetComponent<BossBattleManager>();
		_shotRefinementManager = GetComponent<ShotRefinementManager>();
		// These three and ObjectivesManager are searched on this object and its children; the
		// other managers must sit on this object itself.
		_eggHatcherObjective = GetComponentInChildren<EggHatcherObjective>();
		_dropTheThingObjective = GetComponentInChildren<DropTheThingObjective>();
		_styleShotObjective = GetComponentInChildren<StyleShotObjective>();
		_scoreFeedbackManager = GetComponent<ScoreFeedbackManager>();
		_objectivesManager = GetComponentInChildren<ObjectivesManager>();
		_framerateManager = GetComponent<FramerateManager>();
		_adaptiveDifficultyManager = GetComponent<AdaptiveDifficultyManager>();
		_serializationManager = GetComponent<SerializationManager>();
		_timeBombManager = GetComponent<TimeBombManager>();
	    _masterDialogManager = GetComponent<MasterDialogManager>();
	    _instructionsDialogManager = GetComponent<InstructionsDialogManager>();
		_objectPoolManager = GetComponent<ObjectPoolManager>();
		_curatedRandomnessManager = GetComponent<CuratedRandomnessManager>();
		_pointOfLossPurchaseManager = GetComponent<PointOfLossPurchaseManager>();
	}

	
}
