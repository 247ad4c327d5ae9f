/*
 * Implements a bounceable board piece that is either a round peg or a brick, chosen by whether a
 * BoxCollider is present. Start reads the Unity collider sizes, disables those colliders and runs
 * PostStartInitialization; CreatePhysicsObject then builds an equivalent circle or polygon in the
 * PhysWorld. Ball hits arrive in OnCollision, which first strips one layer of web, goop or armour
 * through SetArmored and only then marks the piece touched and notifies the managers. Curved
 * bricks are meshed by BuildBrick, and the same outline becomes the collision polygon. Serialize
 * and Deserialize must read and write the same fields in the same order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

[ExecuteInEditMode]
public class Peg : PegglePhysicsComponent {
	/// <summary>
	/// Seconds after an armour layer breaks during which the same ball's last collision shape
	/// cannot touch the piece; Update clears _wasArmored once this has passed.
	/// </summary>
	private const float WasArmoredDelay = 0.25f;
	/// <summary>
	/// Used in BuildBrickOnCircle as the threshold below which a circle path's distanceBetweenPegs
	/// counts as zero.
	/// </summary>
	private const float SmallZOffset = 0.01f;
	/// <summary>
	/// Width and height in local units, copied from the disabled BoxCollider or, for pegs, set to
	/// the sphere diameter in Start; the fallback rectangle and circle physics shapes are built
	/// from it.
	/// </summary>
	private Vector2 _size = Vector2.zero;

	[System.Serializable]
	public enum AllowedState {
		Allowed = 0,
		Disallowed = 1,
		Forced = 2
	};

	[EnsurePrefabValue(true)]
	public bool ensureEvenDivisionOfCircle = true;

	[System.NonSerialized]
	public int gridX = -1;
	[System.NonSerialized]
	public int gridY = -1;

	[System.Serializable]
	public enum Type {
		Default = 0,
		Red = 1,
		Green = 2,
		Purple = 3,
		Bonus = 4
	};

	[SerializeField]
	private Type _type;
	/// <summary>
	/// Colour applied on start; Deserialize fills it from the saved byte, and
	/// PostStartInitialization copies it from _type only when that is Bonus.
	/// </summary>
	private Type _initialType;

#region Public properties and fields exposed in PegEditor.cs

	public Type type {
		get { return _type; }
		// Setting a different value refreshes the sprite through UpdateType; assigning the same
		// value does nothing.
		set {
			if (value != _type) {
				_type = value;
				UpdateType();
			}
		}
	}
	/// <summary>
	/// Depends on _boxCollider, which stays null until Start or Deserialize looks it up, so before
	/// then every piece reports as a peg.
	/// </summary>
	public bool isBrick { get { return _boxCollider != null; } }

	public Vector2 size { get { return _size; } }

	public bool IsRemoved { get { return _isRemoved; } }
	private bool _isRemoved = false;
	public float restitution;
	public float rolly;

	public PegPath path;
	[EnsurePrefabValue(-1f)]
	public float pathStartDistance = -1f;

	[EnsurePrefabValue(0f)]
	public float overrideCurveRadius = 0f;

	private float _radius;
	
	public float radius { get {return _radius;} }

	[HideInInspector]
	public float radians;

	[HideInInspector]
	public float startRadians;
	
	[HideInInspector]
	public float distToOvalCenter;
	[HideInInspector]
	public Vector3 vectorToCenter;

	[EnsurePrefabValue(false)]
	public bool crumbleOnTouch = false;
	/// <summary>
	/// Seconds between the first touch and removal when crumbleOnTouch is set; Update counts it
	/// down.
	/// </summary>
	public float crumbleOnTouchDelay = 0f;

	public GameObject normalPulsePrefab;
	public GameObject goalPulsePrefab;
	public GameObject scorePulsePrefab;
	public GameObject powerupPulsePrefab;
	public GameObject powerupPulse2Prefab;

	public GameObject xMarkPrefab;

	public GameObject petalsFXPrefab;

	public PegGroup pegGroup;

	[System.Serializable]
	public enum PegGroup {
		None = 0,
		A = 1,
		B = 2,
		C = 3,
		D = 4
	};

	public bool startArmored = false;

	[System.Serializable]
	public enum ArmorType {
		Goop = 0,
		HalfArmor = 1,
		GoopedHalfArmor = 2,
		FullArmor = 3,
		GoopedFullArmor = 4,
		Webbed = 5,
		WebbedGoop = 6,
		WebbedHalfArmor = 7,
		WebbedGoopedHalfArmor = 8,
		WebbedFullArmor = 9,
		WebbedGoopedFullArmor = 10,
		None = -1,
	};
	public ArmorType armorType;

	private const int _armorEffectPoolSize = 10;
	/// <summary>
	/// One pool type per ArmorType value, indexed by the state being left when a layer breaks.
	/// </summary>
	public ObjectPoolManager.PoolType[] armorExplosionEffectPoolTypes;
	public float[] armorExplosionTime;

	public float[] armoredRestitution;
	public float[] armoredRolly;

	public bool isIndestructible = false;

	[System.NonSerialized]
	public bool beingDropped = false;
	[System.NonSerialized] public bool isSecretPeg = false;


	public bool IsArmored {
		get {
			return (_currentArmorState != ArmorType.None);
		}
	}

	public bool IsBonusPeg {
		get {
			return (type == Type.Bonus);
		}
	}

	public override PeggleSerializable.SerializableType serializableType {
		get {
			return isBrick ? PeggleSerializable.SerializableType.Brick : PeggleSerializable.SerializableType.Peg;
		}
	}

	[System.Serializable]
	public enum BrickStyle {
		Normal = 0,
		Gold = 1,
		Silver = 2,
		Stone = 3,
		Wood = 4
	};
	public BrickStyle brickStyle;

	// Behaviors
	public GameObject activateOnTouch;
	public AllowedState orangeStatus = AllowedState.Allowed;
	public AllowedState greenStatus = AllowedState.Allowed;
	public AllowedState purpleStatus = AllowedState.Allowed;

	[HideInInspector] public bool stampedBrick = false;

	public bool canRefill = false;

	/// <summary>
	/// Sprite names per colour, indexed by ArmorType, used by UpdateSpriteHelper while the piece is
	/// armoured.
	/// </summary>
	public string[] bluePegArmorSpriteIDs;
	public string[] blueBrickArmorSpriteIDs;
	public string[] greenPegArmorSpriteIDs;
	public string[] greenBrickArmorSpriteIDs;
	public string[] orangePegArmorSpriteIDs;
	public string[] orangeBrickArmorSpriteIDs;
	public string[] purplePegArmorSpriteIDs;
	public string[] purpleBrickArmorSpriteIDs;
#endregion

	/// <summary>
	/// Current layer stack; GetNextArmorState peels it one step per hit.
	/// </summary>
	private ArmorType _currentArmorState;

	private bool _touched = false;

	private Mesh _mesh;
	private MeshFilter _meshFilter;
	
	private Vector3[] _collisionVerts;
	private Vector3[] _collisionVertsTransformed;
	private tk2dSpriteAnimator _animator;
	private float _crumbleDelayTimeRemaining = 0;
	private bool _shouldBuildBrick;

	private CurvySpline _spline;

	private tk2dSprite _sprite;

	/// <summary>
	/// True when the last SetArmored call left an armoured state; combined with _armorRemovedTime
	/// it blocks repeat touches for WasArmoredDelay seconds.
	/// </summary>
	private bool _wasArmored;

	private float _armorRemovedTime;

	/// Need this, because mark physics dirty is called OnRenderObject, when game is not running.
	private bool _shouldSetPhysicsProperties;

	private bool _started = false;

	private GameObject _blueExplosion;

	private GameObject _xMark;

	/// <summary>
	/// UVs as first built, in the 0..1 range across the brick, kept so MarkBrickDirty can remap
	/// them whenever the sprite changes.
	/// </summary>
	private Vector2[] _originalUVs;

	private GameObject _spiderWeb;

	private GameObject _explosionEffect;

	[System.NonSerialized]
	public GameObject bloom = null;

	private BoxCollider _boxCollider;

	public bool isTargetableByBaddies = true;

	protected override void Awake() {
		// Need this fix because someone added Component and messed up existing prefabs
		PegglePhysicsComponent[] components = GetComponents<PegglePhysicsComponent>();
		if (components.Length > 1) {
			foreach(PegglePhysicsComponent component in components) {
				if (component != this) {
					DestroyImmediate(component);
				}
			}
		}

		// Sizes the object pool for this armour state's explosion effect before any layer can
		// break.
		if (Application.isPlaying && IsArmored) {
			if (armorExplosionEffectPoolTypes != null) {
				int armorIndex = (int)_currentArmorState;
				int poolArrayIndex = (int)armorExplosionEffectPoolTypes[armorIndex];
				Managers.objectPoolManager.pools[poolArrayIndex].SetPoolSize(_armorEffectPoolSize);
			}
		}

		base.Awake();
	}

	public void Start() {
		// UpdateType and RebuildIfBrick call Start directly, so this guard stops the setup from
		// running twice.
		if (_started) return;

		_boxCollider = GetComponent<BoxCollider>();
		SphereCollider sphereCollider = GetComponent<SphereCollider>();
		_meshFilter = GetComponent<MeshFilter>();
		_sprite = GetComponent<tk2dSprite>();

		UpdateBrickSprite();

		if (path) {
			_spline = path.gameObject.GetComponent<CurvySpline>();
		}
		
		_animator = GetComponent<tk2dSpriteAnimator>();
		_animator.AnimationCompleted += PegAnimationCompleted;

		// Only bricks on a curve, oval or circle get a generated mesh; straight bricks keep the
		// sprite.
		if (_boxCollider != null) {

			if (path is PegPathCurve || path is PegPathOval || IsCircularBrick() ) {
				_shouldBuildBrick = true;
			}
		}

		if (_boxCollider) {
			// The Unity colliders are switched off and used only for their sizes; collisions go
			// through the PhysWorld shape built in CreatePhysicsObject.
			_boxCollider.enabled = false;
			_size.x = _boxCollider.size.x;
			_size.y = _boxCollider.size.y;

		} else if(sphereCollider) {
			sphereCollider.enabled = false;

			// A peg's size is its diameter, for example a collider radius of 0.25 gives a size of
			// 0.5 by 0.5.
			_size.x = sphereCollider.radius * 2;
			_size.y = _size.x;

			SetupDefaultRotation();
		}

		PostStartInitialization();

		_started = true;
	}

	private void PostStartInitialization() {
		// Applies the saved colour and starting armour. It runs on Start and again after
		// Deserialize on a piece that has already started.
		_lastPosition = _transform.position;
		
		if(_type == Type.Bonus) {
			_initialType = _type;
		}
		// Unless the piece was Bonus or a saved type was read, _initialType is Default, so this
		// resets the colour to Default.
		type = _initialType;

		// Starting armour is applied without an effect, so _armorRemovedTime is not set.
		SetArmored(startArmored ? armorType : ArmorType.None, false);

		if(Application.isPlaying && _currentArmorState == ArmorType.Webbed && _spiderWeb == null) {
			AddWeb(0.1f);
		}
	}

	private void PegAnimationCompleted(tk2dSpriteAnimator animator, tk2dSpriteAnimationClip clip) {
		// When an animation finishes the sprite frame has changed, so the brick mesh UVs are
		// remapped to match.
		MarkBrickDirty();
	}

	public bool IsCircularBrick() {
		return (isBrick && (path is PegPathCircle || stampedBrick));
	}

	private void MarkBrickDirty() {
		if(isBrick && _mesh != null) {
			// Remaps from _originalUVs into a new array, so the 0..1 originals stay intact for the
			// next sprite change.
			_mesh.uv = GenerateUVs(_originalUVs, _sprite, false);
		}
	}

	public bool IsTouched() {
		return _touched;
	}

	public void StartExplosion(float explosionTime, float explosionRadius, Color color) {
		Vector3 position = new Vector3(this.transform.position.x, this.transform.position.y, -0.01f);
		_blueExplosion = Managers.objectPoolManager.GetObject(ObjectPoolManager.PoolType.PegBlueExplosion, position, Quaternion.identity);
		tk2dSprite blueExplosionSprite = _blueExplosion.GetComponent<tk2dSprite>();
		blueExplosionSprite.color = color;

		_blueExplosion.transform.localScale = Vector3.one;
		float collisionRadius = _blueExplosion.GetComponent<SphereCollider>().radius;

		// Scales the pooled effect so that its collider radius equals explosionRadius: a collider
		// radius of 0.5 and an explosionRadius of 2 give a scale of 4. It starts at zero and grows
		// over explosionTime.
		Vector3 destScale = Vector3.one * (explosionRadius / collisionRadius);
		_blueExplosion.transform.localScale = Vector3.zero;

		iTween.ScaleTo(_blueExplosion, destScale, explosionTime);

		ReturnToPoolAfterDelay delayComponent = _blueExplosion.GetComponent<ReturnToPoolAfterDelay>();
		// The effect returns to its pool when its growth ends.
		delayComponent.delay = explosionTime;

	}

	private static IEnumerator WaitThenDo(float secondsToWait, System.Action action) {
		yield return new WaitForSeconds(secondsToWait);
		action.Invoke();
	}

	private void SpawnAtPeg(ObjectPoolManager.PoolType poolType, bool beingRemoved, float valueToAddToZPosition = -0.1f) {
		if (_transform == null) {
			return;
		}

		// The default offset of -0.1 moves the effect 0.1 along negative z from the piece.
		Vector3 spawnPosition = _transform.position + Vector3.forward * valueToAddToZPosition;
		GameObject effect = Managers.objectPoolManager.GetObject(poolType, spawnPosition, _transform.rotation);

		// Effects on a moving piece (one with a Mover) follow it, but once the piece is being
		// removed the effect is attached to its parent so that it outlives the piece.
		if(false == beingRemoved && GetComponent<Mover>()) {
			effect.transform.parent = this.transform;
		} else {
			effect.transform.parent = this.transform.parent;
		}
	}

	public void GoopPeg() {
		// Adds goop beneath any web and above any armour; states that already hold goop are left
		// unchanged. No burst effect is played.
		ArmorType newGoopType;

		switch (_currentArmorState) {
			case ArmorType.Webbed: newGoopType = ArmorType.WebbedGoop; break;
			case ArmorType.WebbedHalfArmor: newGoopType = ArmorType.WebbedGoopedHalfArmor; break;
			case ArmorType.WebbedFullArmor: newGoopType = ArmorType.WebbedGoopedFullArmor; break;

			case ArmorType.FullArmor: newGoopType = ArmorType.GoopedFullArmor; break;
			case ArmorType.HalfArmor: newGoopType = ArmorType.GoopedHalfArmor; break;
			case ArmorType.None: newGoopType = ArmorType.Goop; break;

			default: newGoopType = _currentArmorState; break;
		}
		
		if(newGoopType != _currentArmorState) {
			SetArmored(newGoopType, false);
		}
	}

	public void AddWeb(float zOffset) {
		// Adds a web on top of the current layers, for example HalfArmor becomes WebbedHalfArmor;
		// states that are already webbed are unchanged.
		ArmorType newWebbedType;

		switch (_currentArmorState) {
			case ArmorType.Goop: newWebbedType = ArmorType.WebbedGoop; break;
			case ArmorType.GoopedHalfArmor: newWebbedType = ArmorType.WebbedGoopedHalfArmor; break;
			case ArmorType.GoopedFullArmor: newWebbedType = ArmorType.WebbedGoopedFullArmor; break;
			
			case ArmorType.FullArmor: newWebbedType = ArmorType.WebbedFullArmor; break;
			case ArmorType.HalfArmor: newWebbedType = ArmorType.WebbedHalfArmor; break;
			case ArmorType.None: newWebbedType = ArmorType.Webbed; break;

			default: newWebbedType = _currentArmorState; break;
		}
		
		if(newWebbedType != _currentArmorState) {
			SetArmored(newWebbedType, false);
		}

		// The web object is created at most once, and only when the peg manager shows webs behind
		// pegs; the armour state above changes either way.
		if (_spiderWeb != null || !Managers.pegManager.showSpiderWebBehindPegs) {
			return;
		}

		Vector3 position = _transform.position;
		position.z += zOffset;
		_spiderWeb = Managers.objectPoolManager.GetObject(ObjectPoolManager.PoolType.SpiderWeb, position, Quaternion.identity);

		Transform webTransform = _spiderWeb.transform;
		// The web is attached to the piece so it moves with it, and it copies the piece's
		// visibility.
		webTransform.parent = _transform;

		if(false == GetComponent<Renderer>().enabled) {
			_spiderWeb.GetComponent<Renderer>().enabled = false;
		} else {
			float scaleMax = 1.3f;
			EffectManager.PunchScale(_spiderWeb, scaleMax, 0.2f, 0.2f);
		}
	}

	private ArmorType GetNextArmorState() {
		// Removes the outermost layer in the order web, then goop, then armour level, with full
		// armour dropping to half. WebbedGoopedFullArmor therefore needs five hits to reach None:
		// GoopedFullArmor, FullArmor, HalfArmor, None.
		switch (_currentArmorState) {
			case ArmorType.GoopedFullArmor: return ArmorType.FullArmor;
			case ArmorType.FullArmor: return ArmorType.HalfArmor;
			case ArmorType.HalfArmor: return ArmorType.None;
			case ArmorType.GoopedHalfArmor: return ArmorType.HalfArmor;
			case ArmorType.Goop: return ArmorType.None;

			case ArmorType.Webbed: return ArmorType.None;
			case ArmorType.WebbedGoop: return ArmorType.Goop;
			case ArmorType.WebbedHalfArmor: return ArmorType.HalfArmor;
			case ArmorType.WebbedGoopedHalfArmor: return ArmorType.GoopedHalfArmor;
			case ArmorType.WebbedFullArmor: return ArmorType.FullArmor;
			case ArmorType.WebbedGoopedFullArmor: return ArmorType.GoopedFullArmor;
		}

		return ArmorType.None;
	}

	private bool IsArmorDelayActiveForThisCollision(PhysShape physShape) {
		// Nothing is blocked unless the armour was broken recently.
		if(false == _wasArmored) {
			return false;
		}

		// The last collision shape in the ball cannot remove the peg, nor can it remove any peg that just 
		// had its armor removed by another collision shape.
		// Do not set the last collision before the null check otherwise collisions with the secondary shape will remove armor
		PhysShape ballLastCollisionShape = null;
		if(null != physShape) {
			PegglePhysicsComponent physicsComp = (PegglePhysicsComponent)physShape.GetUserData();
			Ball ball = physicsComp.GetComponent<Ball>();

			if(ball) {
				ballLastCollisionShape = ball.lastCollision;
			}
		}

		// Blocks the touch only when the hitting ball's last collision shape is this piece's shape
		// and the armour broke less than WasArmoredDelay (0.25 s) ago.
		if(ballLastCollisionShape == _physShape && (Time.time - _armorRemovedTime < WasArmoredDelay)) {
			return true;
		}
		
		return false;
	}

	public override void OnCollision(PhysShape physShape) {
		// Indestructible or disabled pieces ignore hits completely.
		if(isIndestructible || false == _collisionsEnabled) {
			return;
		}


		if(IsArmored) {
			if(IsArmorDelayActiveForThisCollision(physShape)) {
				return;
			}

			if(_spiderWeb != null) {
				// Breaking the web also removes the piece from the baddie manager's targets and
				// returns the web object to its pool.
				Managers.baddieManager.targetPegs.Remove(this);

				Managers.objectPoolManager.PutObject(ObjectPoolManager.PoolType.SpiderWeb, _spiderWeb);

				Managers.soundManager.SpiderWebbedPegHit(this.gameObject);

				_spiderWeb = null;
			}

			// Plays the burst effect and records the removal time, so the delay check applies to
			// the next hits.
			SetArmored(GetNextArmorState());

			Managers.pegManager.ArmoredPegTouched();
			Managers.soundManager.RespondToArmoredPegHitByBall(this, physShape);
			
			// A hit that breaks armour ends here, except on a Default piece while the
			// BLUE_YOURSELF master power is active, which goes on to be touched by the same hit.
			if(type != Type.Default || Managers.masterPowersManager.IsActive(MasterPowersManager.MasterPowerID.BLUE_YOURSELF) == false) {
				return;
			}
		}

		// If the peg was armored during the physics step prior to this one, the armor would have been removed in the prior physics loop (but not the armor removal effects)
		// None of the armor checks above would have triggered because, well the armor was removed.
		if(_wasArmored && _currentArmorState == ArmorType.None) {

			// Treat ANY ball that hits the peg after the armor was broken as though armor was broken. 
			// (otherwise twice armored pegs can become frozen because the ball will bounce off the peg twice)
			if(IsArmorDelayActiveForThisCollision(physShape)) {
				Managers.pegManager.ArmoredPegTouched();
				return;
			}
			// The delay has expired for this ball, so the piece can now be touched normally.
			_wasArmored = false;
		}

		// Everything below runs only on the first touch; later hits do nothing until
		// ResetTouchedState or OnPegReAdded clears _touched.
		if (_touched == false) {
			_touched = true;

			// Bonus pieces play the blue animation; only the brick or peg variant of the name
			// changes.
			Managers.soundManager.RespondToPegHitByBall(this, physShape, _wasArmored);

			switch (_type) {
				case Type.Default:
				case Type.Bonus:
					_animator.Play(isBrick ? "brickBlue" : "pegBlue");
					break;
				case Type.Red:
					_animator.Play(isBrick ? "brickRed" : "pegRed");
					break;
				case Type.Green:
					_animator.Play(isBrick ? "brickGreen" : "pegGreen");
					break;
				case Type.Purple:
					_animator.Play(isBrick ? "brickPurple" : "pegPurple");
					break;
			}

			SpawnPulse();

			Managers.pegManager.PegTouched(this, physShape);
			if (isSecretPeg) {
				// Secret-peg progress is stored under the first level of a series, so any level in
				// that series records the same entry.
				string currentLevelName = Application.loadedLevelName;
				LevelManager levelManager = SharedManagers.levelManager;
				if (levelManager.isLevelInSeries(currentLevelName)) {
					currentLevelName = levelManager.GetFirstLevelInSeries(currentLevelName);
				}
				PersistedDataManager.instance.MarkSecretPegFoundOnLevel(currentLevelName);
				SharedManagers.achievementsManager.ProcessGenericAchievements();
				Managers.pegManager.ShowSecretPegAnimation(_transform.position);
			}

			if (crumbleOnTouch) {
				_crumbleDelayTimeRemaining = crumbleOnTouchDelay;
			}

			if (activateOnTouch != null) {
				activateOnTouch.SetActive(true);
			}

			if(IsBonusPeg) {
				Managers.minigameManager.SetShouldActivateMinigame(true);
			}
		}
	}

	internal void OnPegReAdded() {
		// Returns a removed piece to its untouched Default state and re-enables collisions
		// according to collideableByDefault before refreshing the sprite.
		_isRemoved = false;
		_touched = false;
		_crumbleDelayTimeRemaining = 0;
		_wasArmored = false;
		_animator.Stop();

		_type = Type.Default;
		_collisionsEnabled = collideableByDefault;

		MarkDirty();
		UpdateType();
	}

	public void SetCrumbleDelayTimeRemaining(float crumbleDelayTimeRemaining) {
		_crumbleDelayTimeRemaining = crumbleDelayTimeRemaining;
	}

	public void ResetTouchedState() {
		_touched = false;
		_animator.Stop();
		_type = Type.Default;
		UpdateType();
	}

	// Used to make bloom pegs light up again
	public void ForceTouchedState( bool touched ) {
		_touched = touched;
		// Indestructible pieces may show as touched but are not reported to the peg manager.
		if ( touched && !isIndestructible ) {
			Managers.pegManager.PegTouched( this, null );
		}
	}

	internal void OnPegRemoved() {
		// The removed flag stops Toggle and ForceToggleState from creating the physics shape
		// again.
		_isRemoved = true;
		_collisionsEnabled = false;

		// Passing true makes the pulse outlive the piece and picks the green removal pulse.
		SpawnPulse(true);

		if (bloom != null) {
			Managers.objectPoolManager.PutObject(ObjectPoolManager.PoolType.PegFlower, bloom);
			Managers.effectManager.PlayParticleEffect(petalsFXPrefab, _transform.position);
			Managers.soundManager.TulaPetalFall(bloom.transform.position.x);
			bloom = null;
		}

		// The shape leaves the world and is forgotten, so any later CreatePhysicsObject starts
		// from a new shape.
		PhysWorld world = Managers.physLibManager.GetWorld();

		if (world != null) {
			world.RemoveShape(_physShape);
			_physShape = null;
		}
	}

	public void SetVisible(bool isVisible) {
		GetComponent<Renderer>().enabled = isVisible;

		if(_spiderWeb != null) {
			_spiderWeb.GetComponent<Renderer>().enabled = isVisible;
		}
	}

	public void SpawnPulse(bool beingRemoved = false) {
		// Pulses are skipped completely when the peg manager has them disabled.
		if (!Managers.pegManager.isPulseFxEnabled) {
			return;
		}

		switch (_type) {
			case Type.Default:
			case Type.Bonus:
				SpawnAtPeg(ObjectPoolManager.PoolType.BluePegPulse, beingRemoved);
				break;
			case Type.Red:
				SpawnAtPeg(ObjectPoolManager.PoolType.RedPegPulse, beingRemoved);
				break;
			case Type.Green:
				if (beingRemoved) {
					SpawnAtPeg(ObjectPoolManager.PoolType.GreenPegPulseRemove, beingRemoved);
				} else {
					SpawnAtPeg(ObjectPoolManager.PoolType.GreenPegPulseAdd, beingRemoved);
				}
				break;
			case Type.Purple:
				SpawnAtPeg(ObjectPoolManager.PoolType.PurplePegPulse, beingRemoved);
				break;
		}
	}

	private void UpdateType() {
		if(_started == false) {
			// Type can be set before Start has run, so Start is forced here to make sure the
			// colliders and sprite are fetched.
			Start();	// Sometimes types is updated before start
		}

		UpdateSprite();
		
		// Purple pieces pulse every time they become purple.
		if(_type == Type.Purple) {
			SpawnPulse();
		}
	}

	private void UpdateSprite() {
		// Indestructible bricks keep the style sprite set by UpdateBrickSprite.
		if(isBrick && isIndestructible) {
			return;
		}

		// InvokeWhenConditionIsTrue is given IsStarted as its condition, so the sprite swap waits
		// until Start has finished.
		this.InvokeWhenConditionIsTrue(UpdateSpriteHelper, IsStarted);
	}

	private void UpdateSpriteHelper() {
		string brickSpriteString = "brick0";
		string pegSpriteString = "ballpeg0_l";

		// Read only when IsArmored is true, so the None value of -1 never indexes the arrays.
		int armorStateIndex = (int)_currentArmorState;

		switch (_type) {
			case Type.Default:
			case Type.Bonus:
				brickSpriteString = IsArmored ? blueBrickArmorSpriteIDs[armorStateIndex] : "brick0";
				pegSpriteString = IsArmored ? bluePegArmorSpriteIDs[armorStateIndex] : "ballpeg0_l";
				break;
			case Type.Red:
				brickSpriteString = IsArmored ? orangeBrickArmorSpriteIDs[armorStateIndex] : "brick1";
				pegSpriteString = IsArmored ? orangePegArmorSpriteIDs[armorStateIndex] : "ballpeg1_l";
				break;
			case Type.Green:
				brickSpriteString = IsArmored ? greenBrickArmorSpriteIDs[armorStateIndex] : "brick3";
				pegSpriteString = IsArmored ? greenPegArmorSpriteIDs[armorStateIndex] : "ballpeg3_l";
				break;
			case Type.Purple:
				brickSpriteString = IsArmored ? purpleBrickArmorSpriteIDs[armorStateIndex] : "brick2";
				pegSpriteString = IsArmored ? purplePegArmorSpriteIDs[armorStateIndex] : "ballpeg2_l";
				break;
		}

		string currentSpriteName = _sprite.CurrentSprite.name;
		// Returns early when the sprite already matches, which skips the SetSprite call and the UV
		// rebuild.
		if (currentSpriteName == brickSpriteString || currentSpriteName == pegSpriteString) {
			return;
		}

		_sprite.SetSprite(isBrick ? brickSpriteString : pegSpriteString);
		MarkBrickDirty();
	}

	private bool IsStarted() {
		bool val = true;
		return (_started == val);
	}

	public void BuildBrick(bool markPhysicsDirty = true) {

		// Curves take priority over ovals, and ovals over circles; a brick that matches none of
		// them gets no mesh, though MarkDirty still runs.
		if(path is PegPathCurve) {
			BuildBrickOnCurve();
		} else if(path is PegPathOval) {
			BuildBrickOnOval();
		} else if (IsCircularBrick()) {
			BuildBrickOnCircle();
		}

		if(markPhysicsDirty) {
			MarkDirty();
		}
	}


	void BuildBrickOnCurve() {

		// Six segments give 14 vertices (a start pair plus one pair per segment) and 12 triangles.
		int count = 6;
		
		// The board scale is forced to 1 in the editor or when managers exist without a board
		// manager.
		float boardScale = (!Application.isPlaying || (Managers.InstanceInitialized() && Managers.boardManager == null)) ? 1f : Managers.boardManager.boardScale;
		float yScale = (path != null) ? path.customBrickYScale : 1;
		float extentX = _boxCollider.size.x * boardScale;
		float extentY = _boxCollider.size.y * boardScale * yScale;

		// Each segment covers an equal part of the brick width along the spline, for example a
		// width of 1.2 gives segments of 0.2.
		float len = extentX / count;
		float offY = extentY / 2;

		float uvDelta = 1f / count;

		Vector3[] verts = new Vector3[2 + (count * 2)];
		Color32[] colors = new Color32[2 + (count * 2)];
		Vector2[] uvs = new Vector2[2 + (count * 2)];
		int[] tris = new int[count * 6];

		int vertIndex = 0;
		int triIndex = 0;

		for (int i = 0; i < count; ++i) {
			float s = (pathStartDistance * boardScale) + i * len;
			float t = s + len;

			Vector3 pts0 = _spline.InterpolateByDistance(s);
			Vector3 pts1 = _spline.InterpolateByDistance(t);

			float tf0 = _spline.DistanceToTF(s);
			Vector3 normal0 = _spline.GetOrientationUpFast(tf0);

			float tf1 = _spline.DistanceToTF(t);
			Vector3 normal1 = _spline.GetOrientationUpFast(tf1);

			float uv = (i * uvDelta);

			Color c = _sprite.color;

			// The first segment also emits the start pair, top (+normal) then bottom (-normal);
			// every later segment adds its end pair, bottom then top.
			if (i == 0) {
				verts[vertIndex] = pts0 + normal0 * offY;
				colors[vertIndex] = c;
				uvs[vertIndex] = new Vector2(uv, 1);
				++vertIndex;

				verts[vertIndex] = pts0 - normal0 * offY;;
				colors[vertIndex] = c;
				uvs[vertIndex] = new Vector2(uv, 0);
				++vertIndex;
			}

			uv += uvDelta;

			verts[vertIndex] = pts1 - normal1 * offY;
			colors[vertIndex] = c;
			uvs[vertIndex] = new Vector2(uv, 0);
			++vertIndex;

			verts[vertIndex] = pts1 + normal1 * offY;
			colors[vertIndex] = c;
			uvs[vertIndex] = new Vector2(uv, 1);
			++vertIndex;

			if (i == 0) {
				// The first quad uses vertices 0 to 3. For segment i=1, vertIndex is 6, so c0 is 3
				// and the triangles are (3,2,4) and (3,4,5), which join the previous end pair to
				// the new one.
				tris[triIndex++] = 0; tris[triIndex++] = 1; tris[triIndex++] = 2;
				tris[triIndex++] = 0; tris[triIndex++] = 2; tris[triIndex++] = 3;
			} else {
				int c0 = vertIndex - 3;
				tris[triIndex++] = c0 + 0; tris[triIndex++] = c0 - 1; tris[triIndex++] = c0 + 1;
				tris[triIndex++] = c0 + 0; tris[triIndex++] = c0 + 1; tris[triIndex++] = c0 + 2;
			}
		}
		
		FinalizeMesh(verts, colors, uvs, tris);
	}

	private void FinalizeMesh(Vector3[] verts, Color32[] colors, Vector2[] uvs, int[] tris) {
		if (_mesh == null) {
			_mesh = new Mesh();
			// The unmapped UVs are captured only on the first build and reused for every later
			// sprite remap.
			_originalUVs = new Vector2[uvs.Length];
			uvs.CopyTo(_originalUVs, 0);
		}

		// Make relative to parent (the path it's attached to)
		for(int i = 0, count = verts.Length; i < count; ++i) {
			// The mesh is built in world space and converted to the piece's local space; the
			// collision verts are kept local too, and AddBrickPhysics transforms them back to
			// world space.
			verts[i] = _transform.InverseTransformPoint(verts[i]);
		}

		// When unarmoured the UVs are remapped in place; when armoured a fresh array is mapped, so
		// uvs keeps its 0..1 values.
		Vector2[] modifedUVs = GenerateUVs(uvs, _sprite, IsArmored == false);
		GenerateCollisionVerts(verts);

		AssignDataToMesh(_mesh, _meshFilter, verts, colors, modifedUVs, tris);
	}

	private void AssignDataToMesh(Mesh mesh, MeshFilter meshFilter, Vector3[] verts, Color32[] colors, Vector2[] uvs, int[] tris) {
		mesh.vertices = verts;
		mesh.colors32 = colors;
		mesh.uv = uvs;
		// The brick mesh carries no normals or tangents.
		mesh.normals = new Vector3[0];
		mesh.tangents = new Vector4[0];
		mesh.triangles = tris;
		// Passing false keeps the mesh readable, which MarkBrickDirty needs when it assigns
		// mesh.uv later.
		mesh.UploadMeshData(false);

		meshFilter.mesh = mesh;
	}

	/// <summary>
	/// Maps 0..1 brick UVs into the bounding box of the current sprite's atlas UVs. With a box from
	/// (0.5,0.25) to (0.75,0.5), u=0.5 becomes 0.625. Sprites flipped in tk2d mode swap u and v
	/// first.
	/// </summary>
	private Vector2[] GenerateUVs(Vector2[] uvs, tk2dSprite sprite, bool modifyInPlace) {
		Vector2[] modifiedUVs = modifyInPlace ? uvs : new Vector2[uvs.Length];

		tk2dSpriteDefinition spriteDef = sprite.GetCurrentSpriteDef();

		Vector2 uvMin = Vector2.one;
		Vector2 uvMax = Vector2.zero;

		foreach(Vector2 uv in spriteDef.uvs) {
			uvMin.x = Math.Min(uvMin.x, uv.x);
			uvMin.y = Math.Min(uvMin.y, uv.y);

			uvMax.x = Math.Max(uvMax.x, uv.x);
			uvMax.y = Math.Max(uvMax.y, uv.y);
		}
		 			
		for (int i = 0; i < uvs.Length; ++i) {
			float u = uvs[i].x;
			float v = uvs[i].y;

			if (spriteDef.flipped == tk2dSpriteDefinition.FlipMode.Tk2d) {
				float temp = u;
				u = v;
				v = temp;
			}

			modifiedUVs[i].x = (uvMin.x + (uvMax.x - uvMin.x) * u);
			modifiedUVs[i].y = (uvMin.y + (uvMax.y - uvMin.y) * v);
		}

		return modifiedUVs;
	}

	void SetupCurvedBrickMeshes(float radianExtent, Vector3 ovalCenter, float startRadians, float ovalWidth, float ovalHeight, float rotation = 0f) {

		// Same strip layout as BuildBrickOnCurve, except the points come from an ellipse instead
		// of a spline.
		int count = 6;

		float boardScale = (!Application.isPlaying || (Managers.InstanceInitialized() && Managers.boardManager == null)) ? 1f : Managers.boardManager.boardScale;

		float yScale = (path != null) ? path.customBrickYScale : 1;
		float extentY = _boxCollider.size.y * boardScale * yScale;

		float offY = extentY / 2f;

		float uvDelta = 1f / count;

		Vector3[] verts = new Vector3[2 + (count * 2)];
		Color32[] colors = new Color32[2 + (count * 2)];
		Vector2[] uvs = new Vector2[2 + (count * 2)];
		int[] tris = new int[count * 6];

		int vertIndex = 0;
		int triIndex = 0;

		float totalRadians = radianExtent;
		float lenRadians = totalRadians / count;

		float ovalWidthSqrd = ovalWidth * ovalWidth;
		float ovalHeightSqrd = ovalHeight * ovalHeight;

		for (int i = 0; i < count; ++i) {

			float radians0 = startRadians + lenRadians * i;
			// Point on an axis-aligned ellipse with half-axes ovalWidth and ovalHeight, before
			// rotation and offset.
			Vector3 pts0 = new Vector3((float) Math.Cos(radians0) * ovalWidth, (float) Math.Sin(radians0) * ovalHeight);

			float radians1 = radians0 + lenRadians;
			Vector3 pts1 = new Vector3((float) Math.Cos(radians1) * ovalWidth, (float) Math.Sin(radians1) * ovalHeight);


			// The ellipse's outward normal is the gradient (x/w², y/h²); it is normalized and then
			// rotated with the points, so the brick thickness stays perpendicular to the curve.
			Vector3 normal0Unrotated = new Vector3(pts0.x / ovalWidthSqrd, pts0.y / ovalHeightSqrd, pts0.z);
			Vector3 normal0 = PMMathUtils.RotateVector3(Vector3.Normalize(normal0Unrotated), rotation);

			Vector3 normal1Unrotated = new Vector3(pts1.x / ovalWidthSqrd, pts1.y / ovalHeightSqrd, pts1.z);
			Vector3 normal1 = PMMathUtils.RotateVector3(Vector3.Normalize(normal1Unrotated), rotation);


			// The points are rotated about the ellipse's own origin and only then moved to
			// ovalCenter.
			pts0 = ovalCenter + PMMathUtils.RotateVector3(pts0, rotation);
			pts1 = ovalCenter + PMMathUtils.RotateVector3(pts1, rotation);


			float uv = (i * uvDelta);

			Color c = _sprite.color;

			if (i == 0) {
				verts[vertIndex] = pts0 + normal0 * offY;
				colors[vertIndex] = c;
				uvs[vertIndex] = new Vector2(uv, 1);
				++vertIndex;

				verts[vertIndex] = pts0 - normal0 * offY;;
				colors[vertIndex] = c;
				uvs[vertIndex] = new Vector2(uv, 0);
				++vertIndex;
			}

			uv += uvDelta;

			verts[vertIndex] = pts1 - normal1 * offY;
			colors[vertIndex] = c;
			uvs[vertIndex] = new Vector2(uv, 0);
			++vertIndex;

			verts[vertIndex] = pts1 + normal1 * offY;
			colors[vertIndex] = c;
			uvs[vertIndex] = new Vector2(uv, 1);
			++vertIndex;

			if (i == 0) {
				tris[triIndex++] = 0; tris[triIndex++] = 1; tris[triIndex++] = 2;
				tris[triIndex++] = 0; tris[triIndex++] = 2; tris[triIndex++] = 3;
			} else {
				int c0 = vertIndex - 3;
				tris[triIndex++] = c0 + 0; tris[triIndex++] = c0 - 1; tris[triIndex++] = c0 + 1;
				tris[triIndex++] = c0 + 0; tris[triIndex++] = c0 + 1; tris[triIndex++] = c0 + 2;
			}
		}

		FinalizeMesh(verts, colors, uvs, tris);
	}

	public void RebuildIfBrick() {
		if(isBrick) {
			// Start runs first (it is a no-op once started) so the collider, sprite and spline
			// exist before meshing; physics is not marked dirty.
			Start();
			BuildBrick(false);
		}
	}

	public void BuildBrickOnCircle() {

		PegPathCircle circlePath = (PegPathCircle) this.path;
		// Without a circle path the radius is 1; overrideCurveRadius then replaces it when
		// non-zero.
		_radius = circlePath != null ? circlePath.radius : 1;

		if (overrideCurveRadius != 0) {
			_radius = overrideCurveRadius;
		}
	

		float ringCircumference = Mathf.Abs(_radius) * 2.0f * (float) Math.PI;
		float pegBrickWidth = _boxCollider.size.x;

		// Clunky way of doing it. Essentially, the distance between pegs in the spline is the same as
		// the size (width) of the peg. We want to tweak this, so that any extra space at the end 
		// is distributed, so as to avoid a weird looking gap between the last peg and the first.
		if (circlePath != null && circlePath.distanceBetweenPegs <= Peg.SmallZOffset) {
			// Number of whole bricks that fit around the ring; used only when the path spacing is
			// effectively zero.
			int temp = (int)(ringCircumference / pegBrickWidth);

			// One other issue - for large radii (i.e. very large circumference), the spacing looks
			// really ugly becomes it is not always evenly distributed. Hence the ensure flag.
			if (ensureEvenDivisionOfCircle) {
				// Spreads the leftover arc across the bricks. A radius of 2 gives a circumference
				// of about 12.566; with a width of 1 there are 12 bricks, the width becomes about
				// 1.047, and each brick spans π/6, closing the ring with no gap.
				pegBrickWidth = pegBrickWidth  + ((ringCircumference % pegBrickWidth) / temp);
			}
		}

		float totalRadians = 2.0f * (float)Math.PI * ( Mathf.Abs(pegBrickWidth) / ringCircumference);
		float boardScale = 1f;
		if (Managers.InstanceInitialized() && Application.isPlaying) {
			boardScale = Managers.boardManager.boardScale;
		}
		
		Vector3 center = _transform.position;
		// The circle centre lies one radius below the piece along its up axis, and the brick's arc
		// is centred on that up direction.
		Vector3 up = _transform.up * radius * boardScale;
		float startRadians = (float) Math.Atan2(up.y, up.x);
		float ovalWidthAndHeight = up.magnitude;

		this.radians = totalRadians;
		SetupCurvedBrickMeshes(totalRadians, center - up, startRadians - totalRadians / 2.0f, ovalWidthAndHeight, ovalWidthAndHeight);
	}

	public void BuildBrickOnOval() {
		PegPathOval curvePath = (PegPathOval)this.path;

		float boardScale = 1f;
		if (Managers.InstanceInitialized() && Application.isPlaying) {
			boardScale = Managers.boardManager.boardScale;
		}

		Vector3 center = _transform.position;
		// The path's z rotation is converted from degrees to radians for the vector and mesh
		// rotation.
		float radianRotation = Mathf.PI * curvePath.transform.rotation.eulerAngles.z / 180.0f;
		// The centre is found by stepping from the piece back along its rotated, normalized centre
		// direction by distToOvalCenter at board scale.
		Vector3 vectorToCenterRotated = Vector3.Normalize(PMMathUtils.RotateVector3(this.vectorToCenter, radianRotation)) * boardScale * this.distToOvalCenter;

		float ovalWidth = curvePath.ovalWidth * boardScale;
		float ovalHeight = curvePath.ovalHeight * boardScale;

		// Uses the stored radians and startRadians rather than deriving them.
		SetupCurvedBrickMeshes(this.radians, center - vectorToCenterRotated, this.startRadians, ovalWidth, ovalHeight, radianRotation);
	}

	void GenerateCollisionVerts(Vector3[] verts) {

		// Swap first two verts, to mimic clockwise winding order and match graphics winding
		// In graphics this is used to define how to go between vertices to make a triangle, or mesh
		// for collision it is used so it matches what it is graphically displaying, and the render 
		// wont be cut off by the collision verts
		// For this reason they must be the same winding order because the verts are identical
		Vector3 temp = verts[0];
		verts[0] = verts[1];
		verts[1] = temp;

		int count = verts.Length;
		int index = 0;

		// With 14 mesh vertices the outline holds 15 points: 7 along one long edge, 7 back along
		// the other, and the first point repeated to close it.
		_collisionVerts = new Vector3[count + 1];	
		_collisionVertsTransformed = new Vector3[count + 1];	// We use this temp array every update, so allocate once

		// First side (up): Original 0, 2, 4, 6
		for (int i = 0; i < count; i += 2) {
			_collisionVerts[index++] = verts[i];
		}
		
		// Second side (down) : Original 7, 5, 3, 1
		for (int i = count - 1; i >= 0; i -= 2) {
			_collisionVerts[index++] = verts[i];
		}
		
		// Close the loop
		_collisionVerts[index++] = verts[0];


		// Swap back - we dont care about winding order in graphics right now, as shape is convex
		verts[1] = verts[0];
		verts[0] = temp;
	}
	
	protected override void Update() {
		base.Update();

		// Counts down the crumble delay set on touch and removes the piece through the peg manager
		// when it runs out; zero means no countdown.
		if(_crumbleDelayTimeRemaining > 0) {
			_crumbleDelayTimeRemaining -= Time.deltaTime;
			if (_crumbleDelayTimeRemaining <= 0) {
				Managers.pegManager.RemovePeg(this);
			}
		}

		// Ends the post-armour touch block after WasArmoredDelay seconds.
		if(_wasArmored) {
			if(Time.time - _armorRemovedTime >= WasArmoredDelay) {
				_wasArmored = false;
			}
		}

		// Physics properties are applied here, on a later frame, because SetArmored only raises
		// this flag.
		if(_shouldSetPhysicsProperties) {
			SetPhysicsProperties();
		}

		// Round pegs have their rotation forced back to the default every frame.
		if(_boxCollider == null) {
			// Fix rotation
			_transform.rotation = _defaultRotation;
		}
	}

	private void UpdateBrickSprite() {
		if(isBrick == false) {
			return;
		}
		
		// Indestructible bricks choose their sprite by brickStyle, with Normal falling back to the
		// generic one, and get faded by UpdateAlpha when collisions are off.
		if(isIndestructible) {
			string spriteName = string.Empty;
			switch(brickStyle) {
				case BrickStyle.Gold: spriteName = "indestructiblebrick_gold"; break;
				case BrickStyle.Silver: spriteName = "indestructiblebrick_silver"; break;
				case BrickStyle.Wood: spriteName = "indestructiblebrick_wood"; break;
				case BrickStyle.Stone: spriteName = "indestructiblebrick_stone"; break;
				default: spriteName = "indestructible"; break;
			}

			_sprite.SetSprite(spriteName);
			UpdateAlpha();
		} else {
			_sprite.SetSprite("brick0");
		}
	}

	private void OnWillRenderObject() {
		// Curved bricks are meshed lazily the first time they are about to render, which also
		// covers edit mode through ExecuteInEditMode.
		if(_shouldBuildBrick && _mesh == null) {
			BuildBrick();
		}
	}

	private void SetPhysicsProperties() {
		if(_physShape != null) {
			// Armoured pieces take restitution and rolly from the arrays indexed by armour state
			// instead of the base values.
			float r = restitution;
			float ro = rolly;

			if(_currentArmorState != ArmorType.None) {
				int armorTypeIndex = (int)_currentArmorState;
				r = armoredRestitution[armorTypeIndex];
				ro = armoredRolly[armorTypeIndex];
			}

			_physShape.SetRestitution(r);
			_physShape.SetRolly(ro);
		}

		_shouldSetPhysicsProperties = false;
	}

	protected override void CreatePhysicsObject(PhysWorld world) {
		// The choice between polygon and circle depends on the BoxCollider fetched in Start.
		if(_boxCollider) {
			AddBrickPhysics(world);
		} else {
			AddPegPhysics(world);
		}

		_physShape.SetUserData(this);

		// Legacy (may no longer be needed).
		// Issue is objects in physics world are not set until the next frame. If the peg is added as a shape
		// during the up() portion of the physics lib update, the ball can hit a peg not in the physics world,
		// and can calle one of it's setXX functions, which assumes it to be in the physics world, causing a crash
		SetPhysicsProperties();
	}

	private void AddBrickPhysics(PhysWorld world) {
		PhysShapePoly physShapePoly = (PhysShapePoly)_physShape;
		
		// A shape that already exists is added back to the world and its points are rebuilt, so a
		// toggled brick keeps the same shape object.
		if (physShapePoly == null ) {		
			// Five points form the closed rectangle used when there is no generated outline.
			int ptCount = 5;

			if(_collisionVerts != null) {
				ptCount = _collisionVerts.Length;
			}

			physShapePoly = world.CreateShape_Poly(false, ptCount);
			_physShape = physShapePoly;
		} else {
			world.AddShape(physShapePoly);

			physShapePoly.ClearPoints();
		}

		if(_collisionVerts != null) {
			// The stored local outline is moved to world space using the current transform,
			// reusing the preallocated array.
			for (int i = 0, count = _collisionVerts.Length; i < count; ++i)
				_collisionVertsTransformed[i] = _transform.TransformPoint(_collisionVerts[i]);

			physShapePoly.AddPoints(_collisionVertsTransformed);
		} else {

			float w = _size.x * 0.5f;
			float h = _size.y * 0.5f;

			// TL, TR, BR, BL, TL
			Vector3 p = _transform.TransformPoint(new Vector3(-w, h));
			physShapePoly.AddPoint(p.x, p.y);

			p = _transform.TransformPoint(new Vector3(w, h));
			physShapePoly.AddPoint(p.x, p.y);

			p = _transform.TransformPoint(new Vector3(w, -h));
			physShapePoly.AddPoint(p.x, p.y);

			p = _transform.TransformPoint(new Vector3(-w, -h));
			physShapePoly.AddPoint(p.x, p.y);

			p = _transform.TransformPoint(new Vector3(-w, h));
			physShapePoly.AddPoint(p.x, p.y);
		}

		// Ensure hand is computed
		if (physShapePoly.EnsureOutward(true) == false) {
			physShapePoly.InitFromPoints(false);
		}
	}

	private void AddPegPhysics(PhysWorld world) {
		// A peg's circle radius is half its width, and the shape is only created once; later calls
		// re-add it and update its position.
		if (_physShape == null) {

			PhysShapeCircle shapeCircle = world.CreateShape_Circle(false);
			shapeCircle.SetRadius(_size.x * 0.5f);

			_physShape = shapeCircle;
		} else {
			world.AddShape(_physShape);
		}

		Vector3 p = _transform.position;
		_physShape.SetPos(p.x, p.y);
	}

	public void OnDrawGizmos() {
	}

	public ArmorType GetArmorType() {
		return _currentArmorState;
	}

	public void SetArmored(ArmorType armoredState, bool playEffect = true) {
		// Whether the old state was armoured is decided before the state changes; this drives the
		// effect and the touch delay.
		bool wasArmored = (_currentArmorState != ArmorType.None);

		// The effect, the removal time and the unregistering only happen for a real change out of
		// an armoured state with playEffect set; silent changes from GoopPeg, AddWeb and
		// PostStartInitialization skip them.
		if (wasArmored && (armoredState != _currentArmorState) && playEffect) {
			_armorRemovedTime = Time.time;

			// Must run before _currentArmorState is updated, because the effect is chosen by the
			// state being left.
			EmitArmorBurstEffect();

			if (armoredState == ArmorType.None) {
				Managers.pegManager.armoredPegsAndBricks.Remove(this);
			}
		}

		_wasArmored = wasArmored;

		_currentArmorState = armoredState;

		UpdateSprite();

		_shouldSetPhysicsProperties = true;
	}

	private void EmitArmorBurstEffect() {
		if(armorExplosionEffectPoolTypes != null) {
			// No new burst starts while the previous one is still active.
			if (_explosionEffect != null && _explosionEffect.activeSelf) {
				return;
			}
			int index = (int)_currentArmorState;
			_explosionEffect = Managers.effectManager.PlayPooledParticleEffect(armorExplosionEffectPoolTypes[index], _transform.position, null, this.transform);
		}
	}
	
	public bool CanBeTouched() {
		return _currentArmorState == ArmorType.None && _wasArmored == false;
	}

	/// <summary>
	/// The field order here must match Deserialize exactly: base data, the type as a byte, six
	/// flags, then the brick block only when isBrick.
	/// </summary>
	public override void Serialize(BinaryWriter writer) {
		base.Serialize(writer);

		writer.Write((byte)_type);

		writer.Write((path != null));
		writer.Write(crumbleOnTouch);
		// Only whether the piece is armoured is stored; the kind of armour comes from the
		// armorType field already on the object when it loads.
		writer.Write(IsArmored);
		writer.Write(isIndestructible);
		writer.Write(collideableByDefault);
	
		bool isBrick = this.isBrick;
		writer.Write(isBrick);

		// Brick properties
		if(isBrick) {
			writer.Write(stampedBrick);

			writer.Write(pathStartDistance);
			writer.Write(radians);
			writer.Write(startRadians);

			writer.Write(distToOvalCenter);
			writer.Write(vectorToCenter.x);
			writer.Write(vectorToCenter.y);
			writer.Write(overrideCurveRadius);
			writer.Write(ensureEvenDivisionOfCircle);

			// The size is stored from _size and read back into the BoxCollider size.
			writer.Write(_size.x);
			writer.Write(_size.y);
		}
	}

	protected override void Deserialize(BinaryReader reader) {
		base.Deserialize(reader);

		// The saved type goes into _initialType and takes effect in PostStartInitialization.
		_initialType = (Type)reader.ReadByte();

		bool hasPath = reader.ReadBoolean();
		if(hasPath) {
			// A saved path is taken to be the PegPath on the transform's parent.
			path = _transform.parent.GetComponent<PegPath>();
		}

		crumbleOnTouch = reader.ReadBoolean();
		startArmored = reader.ReadBoolean();
		isIndestructible = reader.ReadBoolean();
		collideableByDefault = reader.ReadBoolean();

		// Brick
		bool isBrick = reader.ReadBoolean();
		if(isBrick) {
			stampedBrick = reader.ReadBoolean();

			pathStartDistance = reader.ReadSingle();
			radians = reader.ReadSingle();
			startRadians = reader.ReadSingle();

			distToOvalCenter = reader.ReadSingle();
			vectorToCenter.x = reader.ReadSingle();
			vectorToCenter.y = reader.ReadSingle();
			overrideCurveRadius = reader.ReadSingle();
			ensureEvenDivisionOfCircle = reader.ReadBoolean();

			_boxCollider = GetComponent<BoxCollider>();
			Vector3 size = _boxCollider.size;
			size.x = reader.ReadSingle();
			size.y = reader.ReadSingle();
			_boxCollider.size = size;
		}

		// Reset other state
		_touched = false;

		if (_animator != null) {
			_animator.StopAndResetFrame();
		}

		// A piece that has already started reapplies type, armour, alpha and UVs now, and drops
		// its physics shape so that a new one is created.
		if(_started) {
			PostStartInitialization();
			UpdateAlpha();

			MarkBrickDirty();
			_physShape = null;
		}
	}

	private void UpdateAlpha() {
		if(isIndestructible) {
			Color c = _sprite.color;
			if(_collisionsEnabled) {
				c.a = 1f;
			} else {
				// Indestructible pieces with collisions off are drawn at 0.2 alpha.
				c.a = 0.2f;
			}
			_sprite.color = c;
		}
	}

	public override void Toggle(PhysWorld world) {
		base.Toggle(world);
		UpdateAlpha();
		// The mesh is rebuilt without marking physics dirty, and a missing shape is recreated only
		// if the piece has not been removed.
		BuildBrick(false);

		if(_physShape == null && _isRemoved == false) {
			CreatePhysicsObject(world);
		}
	}

	public override void ForceToggleState(bool state, PhysWorld world) {
		base.ForceToggleState(state, world);
		UpdateAlpha();
		BuildBrick(false);

		if(_physShape == null && _isRemoved == false) {
			CreatePhysicsObject(world);
		}
	}
}
