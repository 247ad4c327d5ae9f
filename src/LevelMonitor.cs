using UnityEngine;

[ExecuteInEditMode]
public class LevelMonitor : MonoBehaviour
{
	public const string SceneRootPath = "/Scene Root";
	public const string LevelObjectsPath = "/Scene Root/Level Objects";
	public const string LevelPrefabsPath = "/Scene Root/Level Prefabs";

	const string SceneRootName = "Scene Root";
	const string LevelObjectsName = "Level Objects";
	const string LevelPrefabsName = "Level Prefabs";
	const string GlobalObjectsName = "_GlobalObjects"; //this name starts with an underscore-- this is important!
	const string GlobalObjectsResourcePath = "GlobalObjects"; //This prefab is not stored in the root, it is in a resources folder
	const string GASystemTrackerPath = "/GA_SystemTracker";
	const string MasterCelebrationPath = "/Scene Root/Level Prefabs/MasterCelebration";
	const string SharedDataPath = "/SharedData";
	const string FireButtonPath = "/Scene Root/Level Prefabs/FireButton";

	static GameObject _globalObjects = null;
	
	//Overrideable prefabs, If they are empty at runtime...just put something there.
	public GameObject pegPrefab;
	public GameObject brickPrefab;

	public GameObject[] corePrefabs; //These are instantiated at the instance level, their own manager is expected to deal with the platform specifics
	public GameObject[] levelPrefabs; //These are instantiated at the level level, they are level specific and will not persist

	#pragma warning disable 0414
	private bool _ignoreBrokenPrefabs = false;
	#pragma warning restore 0414

	public Mesh[] meshesToClear;

	public Material[] materialsToReset;

	#pragma warning disable 0414
	private bool _prefabsLocked = true;
	#pragma warning restore 0414
	

	private void Awake()
	{
		if (Application.isPlaying)
		{
			CreateGlobalObjects();
		}
	}

	private void Update()
	{
	}

	public static void CreateGlobalObjects()
	{
		//Re-opened scene with an music player, the GameObject instantiated is the existing global object
		if(_globalObjects != null){
			return;
		}

		_globalObjects = Instantiate(Resources.Load<GameObject>(GlobalObjectsResourcePath)) as GameObject;
		_globalObjects.name = GlobalObjectsName;
		DontDestroyOnLoad(_globalObjects);
	}
}
