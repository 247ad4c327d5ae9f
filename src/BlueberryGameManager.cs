/*
 * Runs the berry minigame. Awake gathers spawn points from the bonus buckets' backs, moves the
 * spawn circle to the shooter's position and registers CanLevelComplete with the board manager.
 * Each frame, Update adds elapsed time and may spawn a berry at a source point, aimed toward a
 * random point around the shooter's x. Each Blueberry's squish and miss events update the counters
 * and award points. Together these decide when the level may finish: after misses reach
 * missesUntilGameEnds and no berries are still counted on screen.
 */
using UnityEngine;

public class BlueberryGameManager : MonoBehaviour 
{
	public float minigameDuration;
	private float _timeInMinigame = 0.0f;
	private bool _isMinigameComplete = false;

	public GameObject blueberryPrefab;

	public GameObject spawnCircle;

	public float averageTimeToBlueberrySpawnMin;
	public float averageTimeToBlueberrySpawnMax;
	public float fadeTime;
	public float minBlueberryScale;
	public float maxBlueberryScale;

	public float minShootSpeed;
	public float maxShootSpeed;

	public float targetRadius;	//the maximum distance away from the Batter that blueberries will shoot towards
	
	public int missesUntilGameEnds = 3;
	public int pointsPerInteraction = 1000;

	private float _timeSinceBlueberrySpawn;

	private int _squishedCount;
	private int _missedCount;

	[HideInInspector]
	public EffectManager effectManager;

	private int _blueberriesOnScreen = 0;
	private bool _playerIsEngaged = false;

	private GameObject[] blueberrySources;

	private void Awake()
	{	
		// Without initialised Managers, an EffectManager is added to this object, and Awake
		// returns before any registry-based setup.
		effectManager = Managers.InstanceInitialized() ? Managers.effectManager : gameObject.AddComponent<EffectManager>();

		if( !Managers.InstanceInitialized() ) 
		{
			return;
		}

		BonusBuckets batter = Managers.objectRegistry.bonusBuckets.GetComponent<BonusBuckets>(); // ugly
		
		//get blueberry sources
		int size = batter.backs.Length;
		blueberrySources = new GameObject[size];

		for( int i = 0; i < size; ++i )
		{
			blueberrySources[i] = batter.backs[i].gameObject;
		}

		// Only the shooter's x and y are used. The spawn circle keeps its own z, so berries
		// spawned on it share that depth.
		Vector3 pos = Managers.objectRegistry.primaryShooter.transform.position;
		pos.z = spawnCircle.transform.position.z;
		spawnCircle.transform.position = pos;

		Managers.boardManager.AllowLevelToComplete += CanLevelComplete;
	}

	private void Update()
	{
		if( _isMinigameComplete )
		{
			return;
		}
		
		_timeInMinigame += Time.deltaTime;

		//if the game is completed (or all blueberries were missed)
		if (_missedCount >= missesUntilGameEnds && !_isMinigameComplete)
		{
			OnMinigameComplete ();
			return;
		}
		
		_timeSinceBlueberrySpawn += Time.deltaTime;
		float r = Random.Range (0, 1.0f);
		// Mathf.Lerp clamps its t to between 0 and 1. So the interval moves from the Min to the
		// Max value over minigameDuration, then stays at the Max value.
		float time = Mathf.Lerp (averageTimeToBlueberrySpawnMin, averageTimeToBlueberrySpawnMax, _timeInMinigame / minigameDuration);

		// The spawn chance per frame grows with the time since the last spawn. For example, with
		// deltaTime 0.02, 1 second since the last spawn and time 2, the threshold is 0.02 × 0.5 ×
		// 1 / 2 = 0.005, so there is a 0.5% chance this frame.
		if (r < Time.deltaTime * 0.5f * _timeSinceBlueberrySpawn / time) { //pseudo-Poisson Distribution
			SpawnBlueberry ();
			_timeSinceBlueberrySpawn = 0.0f;
		}

	}

	private void OnMinigameComplete()
	{
		_isMinigameComplete = true;
	}

	public bool CanLevelComplete()
	{
		// A squished berry is removed from the count at squish time, so berries still fading out
		// do not block completion.
		return _isMinigameComplete && this._blueberriesOnScreen == 0;
	}

	public void OnBlueberrySquished( GameObject blueberry )
	{
		++_squishedCount;
		--_blueberriesOnScreen;

		// After fadeTime, DestroyBlueberry fades the sprite over 0.5 s and destroys the object 1 s
		// later, so the object lives for fadeTime plus 1 s after the squish.
		this.InvokeAsync(fadeTime, ()=>{
			DestroyBlueberry( blueberry );
		});

		effectManager.PlayParticleEffect(blueberry.GetComponent<Blueberry>().squishEffectPrefab, 
		                                 blueberry.transform.position, null, blueberry.transform);

		// The berry moves 0.2 along z, and its collider and UI item are disabled, so a squished
		// berry no longer takes taps.
		blueberry.transform.position += new Vector3(0,0,0.2f);
		blueberry.GetComponent<Collider>().enabled = false;
		blueberry.GetComponent<tk2dUIItem>().enabled = false;
		this._playerIsEngaged = true;

		Managers.scoreManager.AddMinigamePoints( pointsPerInteraction );
	}

	public void OnBlueberryMissed( GameObject blueberry )
	{
		--_blueberriesOnScreen;
		++_missedCount;
	}

	public void DestroyBlueberry( GameObject blueberry )
	{
		EffectManager.FadeSprite(blueberry.GetComponent<tk2dSprite>(), 0.5f);
		this.InvokeAsync(1f, ()=>{
			Destroy( blueberry );
		});
	}

	private void SpawnBlueberry()
	{	
		// The count is raised before the berry exists. The matching decrement comes from the
		// squish or miss event.
		++_blueberriesOnScreen;

		GameObject blueberry = Instantiate( blueberryPrefab );

		//set a random position
		Vector3 position = GetSourcePosition();
		position.z = spawnCircle.transform.position.z;

		blueberry.transform.position = position;
		// The world position is set before parenting. Unity's parent setter keeps the world
		// position, so the berry stays at its source point.
		blueberry.transform.parent = spawnCircle.transform;

		//set a random size
		float size = Random.Range( minBlueberryScale, maxBlueberryScale );
		blueberry.transform.localScale = size * Vector3.one;

		//animate from 0
		iTween.ScaleFrom( blueberry, Vector3.zero, 0.5f );
	
		blueberry.GetComponent<Blueberry>().OnBlueberrySquished += OnBlueberrySquished;
		blueberry.GetComponent<Blueberry>().OnBlueberryMissed += OnBlueberryMissed;
		blueberry.GetComponent<Blueberry>().manager = this;

		//set an initial velocity
		float speed = Random.Range( minShootSpeed, maxShootSpeed );
		// The velocity points from the spawn point toward the chosen target, with its length a
		// random speed between minShootSpeed and maxShootSpeed.
		blueberry.GetComponent<Rigidbody>().velocity = speed * (GetTargetPosition(position) - blueberry.transform.position).normalized;

        blueberry.GetComponent<Rigidbody>().angularVelocity = new Vector3(0f, 0f, Random.Range(-1f, 1f));
	}

	private Vector3 GetSourcePosition()
	{
		// The integer Random.Range excludes its upper bound, so the index always falls within
		// blueberrySources.
		int sourceIndex = Random.Range( 0, blueberrySources.Length );
		
		Vector3 pos = blueberrySources[sourceIndex].transform.position + new Vector3( 0, 0, Random.Range(-0.02f, 0.02f));

		return pos;
	}

	private Vector3 GetTargetPosition( Vector3 sourcePosition )
	{
		float r = targetRadius;

		//choose random position; doing it this way gives a uniform distribution
		Vector2 insideCircle = Random.insideUnitCircle * r;

		Vector3 position = spawnCircle.transform.position;
		position.x = sourcePosition.x;
		position += (Vector3)insideCircle;
				
		//bounds checking
		
		Vector3 viewPoint = Camera.main.WorldToViewportPoint( position );
		
		// A target left or right of the camera's view has its x moved to that side's viewport edge
		// in world space.
		if (viewPoint.x < 0)
		{
			position.x = Camera.main.ViewportToWorldPoint(Vector3.zero).x;
		}
		else if (viewPoint.x > 1)
		{
            position.x = Camera.main.ViewportToWorldPoint(Vector3.one).x;
		}
		
		return position;
	}
}
