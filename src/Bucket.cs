/*
 * Moves a catching bucket side to side on a sine curve and mirrors that motion into a polygon
 * shape in the game's own physics world. Awake applies any tunable width and registers for A/B
 * tests, and Start records the rest height and hides or shows the bucket to match the board.
 * PhysicsUpdate places the bucket from the timer, then pushes position and velocity into the
 * shape. Manual control rebuilds the shape from another outline, shows the minecart and leaves
 * placement to SetPositionX. Leaving manual control solves the sine for a timer, so swinging
 * resumes from where the bucket stands.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Collections;

public class Bucket : PegglePhysicsComponent, ABTestable
{
	/// <summary>
	/// Length in seconds of the sinking tween in Deactivate, after which the object is disabled.
	/// </summary>
	public const float DeactivateTweenTime = 1.0f;
	/// <summary>
	/// A/B test keys matched in ApplyABTestVariables; any other key is ignored.
	/// </summary>
	private const string ABTestVariableBucketSpeedMultiplier = "bucket_speed_multiplier";
	private const string ABTestVariableBucketScale = "bucket_scale";
	/// <summary>
	/// Lower bounds passed as the minimum argument of TryConvertValueAbsolute.
	/// </summary>
	private const float MinBucketSpeedMultiplier = 0.0f;
	private const float MinBucketScale = 0.1f;

	public GameObject coverSprite;
	public GameObject textPlacement;
	public GameObject glowEffectPrefab;

	public GameObject bucket_sprite_front;
	public GameObject bucket_sprite_back;
	public GameObject bucket_cover;
	public GameObject bucketRoot;


	// when you activate the master power, the bucket's sprite will change to the custom sprite
	public tk2dSprite masterPowerCustomSprite;

	/// <summary>
	/// Half-range for SetPositionX before board scaling; a value of 4 at board scale 1.5 clamps x
	/// to [-6, 6].
	/// </summary>
	public float draggableRange;

	public bool showDebugCatchingArea = false;
	/// <summary>
	/// While manually controlled, its min and max become the catching box that ContainsPhysShape
	/// tests, relative to the bucket's position.
	/// </summary>
	public Bounds minecartCatchingArea = new Bounds();

	/// <summary>
	/// Phase input of the sine in PhysicsUpdate; it only advances while not paused, at a rate
	/// scaled by _movementScale.
	/// </summary>
	protected float timer = 0.0f;
	/// <summary>
	/// Half of the swing before board scaling; also bounds the clamp and the Asin when manual
	/// control ends.
	/// </summary>
	public float movementAmplitude = 5.0f;
	public float movementFrequency = 1.0f;

	public bool isOpen = true;

	/// <summary>
	/// Cleared by Deactivate, which stops PhysicsUpdate for good.
	/// </summary>
	private bool _activated = true;
	/// <summary>
	/// Speed multiplier for the timer, set by the bucket_speed_multiplier A/B variable.
	/// </summary>
	private float _movementScale = 1.0f;

	private bool paused = false;

	/// <summary>
	/// Rest height captured in Start; GoAway and ComeBack offset from it.
	/// </summary>
	private float _originalYPosition;
	/// <summary>
	/// Front sprite's authored depth, put back on the first ReadyToShoot state.
	/// </summary>
	private float _originalSpriteFrontZPosition;

	#region minecart-related stuff

	public GameObject minecart;
	public GameObject draggableBucketRoot;
	public GameObject manuallyControlledHandle;
	public GameObject rocketPreview;
	public tk2dSprite rocketFlash;
	public Transform rocketExplosionPlaceholder;
	public Transform smallDynamites;

	#endregion

	/// <summary>
	/// Outlines in bucket-relative units shared by every instance: x runs 0 to 1 across the sprite
	/// width, y counts sprite heights. TransformPoints builds scaled copies and never changes these
	/// lists.
	/// </summary>
	protected static List<SexyVector2> openBucketPoints = new List<SexyVector2>();
	protected static List<SexyVector2> closedBucketPoints = new List<SexyVector2>();
	protected static List<SexyVector2> insideOfBucket = new List<SexyVector2>();

	/// <summary>
	/// Min in x and max in y of the catching box, as offsets from the bucket position; they are set
	/// only when TransformPoints runs.
	/// </summary>
	protected SexyVector2 innerXOffsets;
	protected SexyVector2 innerYOffsets;
	/// <summary>
	/// The sprite size is measured on the first TransformPoints call and reused after that.
	/// </summary>
	private bool _hasBucketDimensions = false;
	private Vector2 _bucketDimensions;

	protected static List<SexyVector2> draggableBucketPoints = new List<SexyVector2>();

	/// <summary>
	/// Works out to 0.12, so the lips sit at 0.12 and at 0.88, the same distance from the right
	/// edge.
	/// </summary>
	private const float _lipOffsetProportion = (1.0f - 0.76f) / 2;
	
	/// <summary>
	/// When true, PhysicsUpdate and PunchGlow do nothing and CreatePhysicsObject uses the draggable
	/// outline.
	/// </summary>
	private bool _isManuallyControlled = false;
	/// <summary>
	/// Saved in Awake before the handle is shrunk to zero, so the grow tween has a size to return
	/// to.
	/// </summary>
	private Vector3 _manuallyControlledHandleStartingScale;

	/// <summary>
	/// The open outline has an inner floor at -5.0 between lips. The closed outline runs straight
	/// across at -0.3 like a lid. The draggable outline raises the outer walls to 0.5, above the
	/// sprite's top.
	/// </summary>
	static Bucket()
	{
		openBucketPoints.Add(new SexyVector2(0.00f, -6f));
		openBucketPoints.Add(new SexyVector2(0.00f, -1.0f));
		openBucketPoints.Add(new SexyVector2(_lipOffsetProportion, -0.3f));
		openBucketPoints.Add(new SexyVector2(_lipOffsetProportion, -0.65f));
		openBucketPoints.Add(new SexyVector2(_lipOffsetProportion, -1.0f));
		openBucketPoints.Add(new SexyVector2(0.18f, -5.0f ));
		openBucketPoints.Add(new SexyVector2(0.82f, -5.0f));
		openBucketPoints.Add(new SexyVector2(0.88f, -1.0f));
		openBucketPoints.Add(new SexyVector2(0.88f, -0.65f));
		openBucketPoints.Add(new SexyVector2(0.88f, -0.3f ));
		openBucketPoints.Add(new SexyVector2(1f, -1.0f));
		openBucketPoints.Add(new SexyVector2(1f, -6f));

		closedBucketPoints.Add(new SexyVector2(0f, -6f));
		closedBucketPoints.Add(new SexyVector2(0.00f, -1.0f));
		closedBucketPoints.Add(new SexyVector2(_lipOffsetProportion, -0.3f));
		closedBucketPoints.Add(new SexyVector2(0.88f, -0.3f));
		closedBucketPoints.Add(new SexyVector2(1f, -1.0f));
		closedBucketPoints.Add(new SexyVector2(1f, -6f));

		draggableBucketPoints.Add(new SexyVector2(0f, -6f));
		draggableBucketPoints.Add(new SexyVector2(0.00f, 0.5f));
		draggableBucketPoints.Add(new SexyVector2(_lipOffsetProportion, -0.4f));
		draggableBucketPoints.Add(new SexyVector2(0.88f, -0.4f));
		draggableBucketPoints.Add(new SexyVector2(1f, 0.5f));
		draggableBucketPoints.Add(new SexyVector2(1f, -6f));
	}

	public override PeggleSerializable.SerializableType serializableType
	{
		get
		{
			return PeggleSerializable.SerializableType.NotSerializable;
		}
	}

	protected override void Awake()
	{
		base.Awake();

		// Per-level tunable widens only the x scale; a missing value falls back to 1.
		if (GameDataTunables.IsGameDataTunablesEnabled()) {
			float? bucketScale;
			GameDataTunables.GetBucketScale(Managers.boardManager.levelDescriptiveName, out bucketScale);
			Vector3 scale = _transform.localScale;
			scale.x *= bucketScale != null && bucketScale != null ? (float) bucketScale : 1.0f;
			_transform.localScale = scale;

			// Dropping the shape makes the next CreatePhysicsObject build a new polygon at the new
			// width instead of re-adding the old one.
			_physShape = null;
			MarkDirty();
		}

		// Paired with UnregisterTestable in OnDestroy.
		SharedManagers.abTestManager.RegisterTestable(this);
		
		if (manuallyControlledHandle != null) {
			manuallyControlledHandle.SetActive(false);
			_manuallyControlledHandleStartingScale = manuallyControlledHandle.transform.localScale;
			manuallyControlledHandle.transform.localScale = Vector3.zero;
		}
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();

		SharedManagers.abTestManager.UnregisterTestable(this);
	}

	public void Start()
	{
		// Captured before UpdateBucketEnabled at the end of Start can move the bucket down.
		_originalYPosition = gameObject.transform.localPosition.y;

		if (isOpen) {
			bucket_cover.SetActive(false);
		} else {
			bucket_cover.SetActive(true);
		}
		
		Transform spriteTransform = bucket_sprite_front.transform;
		Vector3 spritePosition = spriteTransform.localPosition;
		_originalSpriteFrontZPosition = spritePosition.z;
		// The front sprite sits 0.01 below the back sprite's z until OnStateChanged restores its
		// own depth.
		spritePosition.z = bucket_sprite_back.transform.localPosition.z - 0.01f;
		spriteTransform.localPosition = spritePosition;

		Managers.boardManager.OnStateChanged += OnStateChanged;

		UpdateBucketEnabled();
	}

	public void SetBucketPaused(bool pauseBucket)
	{
		paused = pauseBucket;
	}

	private void OnStateChanged(BoardManager.State currentState)
	{
		switch (currentState)
		{
			case BoardManager.State.ReadyToShoot:
			{
				Transform spriteTransform = bucket_sprite_front.transform;
				Vector3 spritePosition = spriteTransform.localPosition;
				spritePosition.z = _originalSpriteFrontZPosition;
				spriteTransform.localPosition = spritePosition;
				
				// Unsubscribing here makes the depth restore run only once.
				Managers.boardManager.OnStateChanged -= OnStateChanged;

				break;
			}

			default:
				break;
		}
	}

	public void UpdateBucketEnabled()
	{
		if (!Managers.boardManager.isBucketEnabled)
		{
			GoAway();
		}
		else
		{
			ComeBack();
		}
	}

	public void GoAway()
	{
		Vector3 position = gameObject.transform.localPosition;
		// Drops the bucket 10 local units below its rest height; neither this nor ComeBack touches
		// the physics shape.
		gameObject.transform.localPosition = new Vector3(position.x, _originalYPosition - 10.0f, position.z);
	}

	public void ComeBack()
	{
		Vector3 position = gameObject.transform.localPosition;
		gameObject.transform.localPosition = new Vector3(position.x, _originalYPosition, position.z);
	}

	public void PunchGlow()
	{
		if (_isManuallyControlled)
		{
			return;
		}
		Managers.effectManager.PlayParticleEffect(glowEffectPrefab, base.transform.position, null, base.transform, null, -1);
	}
	
	public void ShowCustomSprite(string customSpriteName = null)
	{
		// A null or empty name keeps whatever sprite is already set.
		if (!string.IsNullOrEmpty(customSpriteName)) {
			masterPowerCustomSprite.SetSprite(customSpriteName);
		}

		masterPowerCustomSprite.gameObject.SetActive(true);
		bucketRoot.SetActive(false);
	}

	public void RestoreOriginalSprite()
	{
		masterPowerCustomSprite.gameObject.SetActive(false);
		bucketRoot.SetActive(true);
	}

	/// <summary>
	/// Left empty: movement happens in PhysicsUpdate.
	/// </summary>
	protected override void Update()
	{
	}

	/// <summary>
	/// x = boardScale * amplitude * sin(2π * frequency * timer); with amplitude 5, frequency 1,
	/// scale 1 and timer 0.25, x is 5. The timer moves forward after the position is set, so each
	/// call uses the last step's timer. A paused bucket stays put but its shape still gets position
	/// and velocity.
	/// </summary>
	public void PhysicsUpdate(float dt = 1.0f)
	{
		if (!_activated || _isManuallyControlled)
		{
			return;
		}
		float t = timer;
		float xPos = Managers.boardManager.boardScale * movementAmplitude * (float)Math.Sin(2.0f * Mathf.PI * movementFrequency * t);
		Vector3 currentPosition = _transform.position;
		Vector3 newPosition = new Vector3(xPos, currentPosition.y, currentPosition.z);
		_transform.position = newPosition;

		if (_physShape != null)
		{
			PhysShapePoly physPoly = (PhysShapePoly)_physShape;
			physPoly.SetPos(UnityToSexyVec(newPosition));
			
			// Passing the wall speed to the shape lets collisions account for the bucket's motion.
			float velocity = GetBucketVelocity();
			physPoly.SetVelocity(velocity, 0.0f);
		}

		if (!paused)
		{
			timer += dt * _movementScale;
		}
	}

	public float GetBucketVelocity()
	{
		// Derivative of the sine with respect to timer, amplitude * 2πf * cos(2πf * timer); at
		// timer 0 with amplitude 5 and frequency 1 it is about 31.4.
		return movementAmplitude * 2 * Mathf.PI * movementFrequency * (float)Math.Cos(2.0f * Mathf.PI * movementFrequency * timer);
	}

	protected List<SexyVector2> TransformPoints(List<SexyVector2> points)
	{
		// The bounds are read from the back sprite's renderer, so the result is in world size.
		List<SexyVector2> result = new List<SexyVector2>(points.Count);

		// Since the bucket's mesh is generated on the fly, we cannot get accurate dimensions by just
		// asking for its bounds. At the time of this code, the mesh is generated after awake.
		if (!_hasBucketDimensions) {
			MeshRenderer bucketRenderer = bucket_sprite_back.GetComponent<MeshRenderer>();
			_bucketDimensions = new Vector2(2 * bucketRenderer.bounds.extents.x,
			                                            2 * bucketRenderer.bounds.extents.y);
			_hasBucketDimensions = true;
		}

		for (int i = 0; i < points.Count; ++i) {
			SexyVector2 point = points[i];

			// Centers x and shifts y by half a height, then scales: with size (2, 1.5), point
			// (0.12, -1.0) becomes (-0.76, -0.75).
			point = point - new SexyVector2(0.5f, -0.5f);
			point = new SexyVector2(point.x * _bucketDimensions.x, point.y * _bucketDimensions.y);

			result.Add(point);
		}

		if (_isManuallyControlled) {
			innerXOffsets = new SexyVector2(minecartCatchingArea.min.x, minecartCatchingArea.max.x);
			innerYOffsets = new SexyVector2(minecartCatchingArea.min.y, minecartCatchingArea.max.y);
		} else {
			// The default box spans ±0.38 widths in x and from -4.5 to -0.5 heights in y around
			// the bucket position.
			innerXOffsets = new SexyVector2(-0.38f * _bucketDimensions.x, 0.38f * _bucketDimensions.x);
			innerYOffsets = new SexyVector2(-4.5f * _bucketDimensions.y, -0.5f * _bucketDimensions.y);
		}

		return result;
	}

	/// <summary>
	/// Inclusive test of the other shape's position against the catching box at the bucket's
	/// current world position.
	/// </summary>
	public bool ContainsPhysShape(PhysShape physShape)
	{
		SexyVector2 pos = physShape.GetPos();
		Vector3 bucketPos = transform.position;
		float xMin = innerXOffsets.x + bucketPos.x;
		float xMax = innerXOffsets.y + bucketPos.x;
		float yMin = innerYOffsets.x + bucketPos.y;
		float yMax = innerYOffsets.y + bucketPos.y;
		bool result = (xMin <= pos.x) && (pos.x <= xMax) && (yMin <= pos.y) && (pos.y <= yMax);
		return result;
	}

	protected override void CreatePhysicsObject(PhysWorld world)
	{
		if (_physShape == null)
		{
			// Manual control takes priority over isOpen when picking the outline.
			List<SexyVector2> points = _isManuallyControlled ? draggableBucketPoints : (isOpen ? openBucketPoints : closedBucketPoints);
			PhysShapePoly poly = world.CreateShape_Poly(false, points.Count + 1);

			poly.SetUserData(this);
			poly.InitFromPoints(TransformPoints(points));

			_physShape = poly;
		}
		else
		{
			// An existing shape is re-added as is; its position is refreshed in both branches.
			world.AddShape(_physShape);
		}
		_physShape.SetPos(UnityToSexyVec(_transform.position));
	}

	public void Deactivate()
	{
		// Stops swinging and takes the shape out of the world, then sinks the bucket by 2
		// board-scaled units and disables it when the tween ends.
		_activated = false;

		PhysWorld world = Managers.physLibManager.GetWorld();
		if (world != null)
			world.RemoveShape(_physShape);

		Hashtable args = new Hashtable();
		args.Add("y", -2.0f * Managers.boardManager.boardScale);
		args.Add("space", Space.Self);
		args.Add("time", Bucket.DeactivateTweenTime);
		args.Add("oncomplete", "OnDeactivateTweenComplete");
		args.Add("oncompletetarget", gameObject);
		iTween.MoveBy(gameObject, args);
	}

	private void OnDeactivateTweenComplete()
	{
		gameObject.SetActive(false);
	}

	public void SetManuallyControlled(bool isManuallyControlled)
	{
		// Repeating the current mode does nothing, which avoids rebuilding the shape and replaying
		// the sounds.
		if (_isManuallyControlled == isManuallyControlled)
		{
			return;
		}

		_isManuallyControlled = isManuallyControlled;

		// The rebuild comes first so the outline and catching box match the new mode.
		RebuildPhysics();

		if (_isManuallyControlled)
		{
			minecart.SetActive(true);
			// using bucketRoot.SetActive(false) instead of bucketSprite.SetActive(false)
			// since sometimes other merged active buckets can also be set manually controlled
			// and using bucket's active property is easier
			bucketRoot.SetActive(false);
			Managers.soundManager.BuddyActivateMineCart();

			if (manuallyControlledHandle != null)
			{
				manuallyControlledHandle.SetActive(true);

				Hashtable tweenArgs = new Hashtable();
				tweenArgs.Add("x", _manuallyControlledHandleStartingScale.x);
				tweenArgs.Add("y", _manuallyControlledHandleStartingScale.y);
				tweenArgs.Add("z", _manuallyControlledHandleStartingScale.z);
				tweenArgs.Add("delay", 0.2f);
				tweenArgs.Add("time", 1.4f);
				tweenArgs.Add("easetype", iTween.EaseType.easeOutElastic);
				iTween.ScaleTo(manuallyControlledHandle, tweenArgs);
			}

			// Slides to x = 0 over 0.3 seconds; the update callback keeps the shape following the
			// tween every frame.
			Vector3 newPosition = new Vector3(0, base.transform.position.y, base.transform.position.z);
			Hashtable args = new Hashtable();
			args.Add("position", newPosition);
			args.Add("time", 0.3f);
			args.Add("onupdate", "OnMoveToTweenUpdate");
			args.Add("onupdatetarget", gameObject);
			iTween.MoveTo(gameObject, args);

			// need to make sure the bucket phys shape is internally consistent
			if (_physShape != null)
			{
				PhysShapePoly physPoly = (PhysShapePoly)_physShape;
				// Velocity is zeroed because the bucket no longer swings while dragged.
				physPoly.SetVelocity(0, 0.0f);
				physPoly.EnsureLines();
			}
		}
		else
		{
			if (manuallyControlledHandle != null)
			{
				Hashtable tweenArgs = new Hashtable();
				tweenArgs.Add("x", 0f);
				tweenArgs.Add("y", 0f);
				tweenArgs.Add("z", 0f);
				tweenArgs.Add("time", 0.5f);
				tweenArgs.Add("easetype", iTween.EaseType.easeInBack);
				tweenArgs.Add("oncomplete", "onManuallyControlledHandleScaleDownComplete");
				tweenArgs.Add("oncompletetarget", gameObject);
				iTween.ScaleTo(manuallyControlledHandle, tweenArgs);
			}
			else
			{
				// Without a handle there is no tween to wait for, so the minecart is swapped back
				// at once.
				onManuallyControlledHandleScaleDownComplete();
			}

			float halfBoardWidth = Managers.boardManager.boardScale * movementAmplitude;
			Vector3 bucketConstrainedPosition = base.transform.position;
			// Clamping to ±boardScale * amplitude keeps the Asin argument within [-1, 1].
			bucketConstrainedPosition.x = Mathf.Clamp(bucketConstrainedPosition.x, -halfBoardWidth, halfBoardWidth);
			base.transform.position = bucketConstrainedPosition;

			// Inverts the sine: with scale 1, amplitude 5, frequency 1 and x 2.5, Asin(0.5) = π/6
			// gives timer ≈ 0.083. Asin returns values in [-π/2, π/2], so swinging resumes moving
			// right.
			timer = (float) Math.Asin((base.transform.position.x)/(Managers.boardManager.boardScale * movementAmplitude)) / 
																	(2.0f * Mathf.PI * movementFrequency);
		}
	}

	private void OnMoveToTweenUpdate()
	{
		RefreshPhysics();
	}

	private void RebuildPhysics()
	{
		// The shape is built again rather than re-added so CreatePhysicsObject picks the outline
		// for the current mode.
		Managers.physLibManager.GetWorld().RemoveShape(_physShape);
		_physShape = null;
		CreatePhysicsObject(Managers.physLibManager.GetWorld());
	}

	/// <summary>
	/// Reached from the end of the shrink tween, or directly when there is no handle.
	/// </summary>
	private void onManuallyControlledHandleScaleDownComplete()
	{
		minecart.SetActive(false);
		bucketRoot.SetActive(true);
		Managers.soundManager.BuddyDeactivateMineCart();
	}

	/// <summary>
	/// Clamps to ±boardScale * draggableRange, then moves the shape to match.
	/// </summary>
	public void SetPositionX(float posX)
	{
		float halfBoardWidth = Managers.boardManager.boardScale * draggableRange;
		float bucketConstrainedPosX = Mathf.Clamp(posX, -halfBoardWidth, halfBoardWidth);
		Vector3 currentPosition = base.transform.position;
		currentPosition.x = bucketConstrainedPosX;
		base.transform.position = currentPosition;
		RefreshPhysics();
	}

	private void RefreshPhysics()
	{
		if (_physShape != null)
		{
			PhysShapePoly physPoly = (PhysShapePoly) _physShape;
			physPoly.SetPos(UnityToSexyVec(base.transform.position));
			physPoly.EnsureLines();
		}
	}

	public void SetCollidable(bool collidable)
	{
		// Needs a shape to exist, so it can only be called after CreatePhysicsObject has run.
		_physShape.SetCollidable(collidable);
	}

	public string GetABTestResourceID()
	{
		return null;
	}

	public void ApplyABTestVariables(Dictionary<string, string> variables)
	{
		// Unknown keys are skipped. The speed multiplier goes straight into _movementScale. The
		// scale multiplies the current x scale, on top of any tunable scale, and forces a rebuild
		// just as Awake does, but only if conversion succeeded.
		foreach (string variableName in variables.Keys)
		{
			string value = variables[variableName];
			switch (variableName)
			{
				case ABTestVariableBucketSpeedMultiplier:
				{
					ABTestManager.TryConvertValueAbsolute(value, ref _movementScale, MinBucketSpeedMultiplier);
					break;
				}

				case ABTestVariableBucketScale:
				{
					float bucketScale = 1.0f;
					bool success = ABTestManager.TryConvertValueAbsolute(value, ref bucketScale, MinBucketScale);
					if (success)
					{
						Vector3 scale = _transform.localScale;
						scale.x *= bucketScale;
						_transform.localScale = scale;

						_physShape = null;
						MarkDirty();
					}
					break;
				}
			}
		}
	}
}
