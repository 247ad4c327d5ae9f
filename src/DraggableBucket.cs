/*
 * Lets the player drag the bucket sideways during shots while this master power is active, and
 * launches a phoenix after a rocket countdown whenever the bucket frees a ball. ActivationSetup
 * and OnShotSetup subscribe to board and fever events and put the bucket under manual control.
 * CleanupBucketForShotEnd undoes that setup, and _bucketSetup records whether it is in place. Pan
 * and release gestures move and tilt the bucket. OnBucketFreeBall acquires the shot-complete lock,
 * which is released only after the phoenix reports its move is complete plus shotLockReleaseDelay.
 * DeactivatePower waits for any flying phoenix before cleaning up.
 */
using System.Collections;
using UnityEngine;

public class DraggableBucket : MasterPower
{
	/// <summary>
	/// Sets where the 3-2-1 countdown text appears relative to the rocket explosion placeholder.
	/// With NONE, DoRocketCountdown skips the text and just waits phoenixActivationDelay.
	/// </summary>
	public enum CountdownTextOptions
	{
		NONE,
		ON_ROCKET,
		ABOVE_ROCKET
	}

	public GameObject touchTargetBucketPrefab;
	public GameObject bucketPhoenixPrefab;
	public GameObject bucketRailPrefab;
	public GameObject rocketExplosionFXPrefab;
	public GameObject minecartGlowFXPrefab;
	public CountdownTextOptions showCountdownText = CountdownTextOptions.NONE;

	/// <summary>
	/// Seconds from a freed ball to the phoenix launch. It also sets the pulse tween length and the
	/// countdown spacing of one third per digit. It is the divisor of 1 in the pulse setup, so it
	/// must stay above zero.
	/// </summary>
	public float phoenixActivationDelay = 0.2f;
	public float bucketTiltAngle = 4f;
	public float smallDynamiteOffset = 0.1f;
	/// <summary>
	/// Seconds the shot-complete lock stays held after the phoenix finishes moving.
	/// </summary>
	public float shotLockReleaseDelay = 1f;
	public bool showCountdownPulse = true;
	public float rocketTiltAngle = 4f;
	/// <summary>
	/// Extra seconds each countdown digit stays on screen beyond the digit spacing, so consecutive
	/// digits overlap.
	/// </summary>
	public float countdownTextOverlap = 0.2f;

	/// <summary>
	/// Only the z component is written, by OnPanGesture.
	/// </summary>
	private Vector3 _bucketRotation = Vector3.zero;
	private MasterPowerInShotTouchTargetController _bucketTouchTarget = null;
	/// <summary>
	/// True from OnBucketFreeBall until OnPhoenixMoveComplete. DeactivatePower defers cleanup while
	/// it is set.
	/// </summary>
	private bool _isPhoenixActive = false;
	private GameObject _railObject = null;
	/// <summary>
	/// Captured on every SetupBucket. It is the base that pan offsets are added to and that release
	/// restores.
	/// </summary>
	private Vector3 _smallDynamitesOriginalPosition;
	private Ball _currentBall = null;
	private bool _bucketSetup = false;
	private ParticleSystem _glowFX = null;
	private Vector3 _originalRocketPosition;
	private Quaternion _originalRocketRotation;

	/// <summary>
	/// Does nothing while fever mode is active. Otherwise it clears any tilt left from a drag and
	/// takes control of the bucket. Only on the shot where the power is newly activated does it
	/// also show the rail and rocket preview, play the title cinematic and enable the master-power
	/// touch target.
	/// </summary>
	public override void ActivationSetup(Peg activatingPeg, PhysShape activatingCollider)
	{
		if (Managers.feverManager.IsFeverModeActive())
		{
			return;
		}
		GetBucket().draggableBucketRoot.transform.rotation = Quaternion.identity;
		SetupBucket();
		if (_wasNewlyActivatedDuringThisShot)
		{
			FirstTimeSetup();
			DoActivationCinematic();
			Managers.masterPowersManager.SetTouchTargetEnabled(true);
		}
		if (_currentBall != null)
		{
			_currentBall.ActivateExtraFeverBallTrail();
		}
	}

	/// <summary>
	/// The rail is instantiated once and then reused by toggling it active on later activations.
	/// </summary>
	private void FirstTimeSetup()
	{
		if (_railObject == null)
		{
			_railObject = Object.Instantiate(bucketRailPrefab);
		}
		else
		{
			_railObject.SetActive(true);
		}
		GetBucket().rocketPreview.SetActive(true);
	}

	/// <summary>
	/// Hides the rail even when the bucket is not set up, but runs the full bucket teardown only if
	/// setup is in place.
	/// </summary>
	private void FinalCleanup()
	{
		if (_railObject != null)
		{
			_railObject.SetActive(false);
		}
		if (_bucketSetup)
		{
			CleanupBucketForShotEnd();
		}
	}

	/// <summary>
	/// If the board has the bucket disabled, it is brought back so the power has something to drag.
	/// CleanupBucketForShotEnd sends it away again under the same condition.
	/// </summary>
	private void SetupBucket()
	{
		Managers.boardManager.OnBucketFreeBall += OnBucketFreeBall;
		Managers.feverManager.OnFeverModeChanged += OnFeverModeChanged;
		Bucket bucket = GetBucket();
		if (!Managers.boardManager.isBucketEnabled)
		{
			bucket.ComeBack();
		}
		bucket.SetManuallyControlled(true);
		_smallDynamitesOriginalPosition = GetBucket().smallDynamites.localPosition;
		if (_railObject != null)
		{
			_railObject.SetActive(true);
		}
		_bucketSetup = true;
	}

	/// <summary>
	/// Mirrors SetupBucket. It unsubscribes the same two events, hands the bucket back to automatic
	/// control, turns off the master-power touch target, and hides the preview and rail.
	/// </summary>
	private void CleanupBucketForShotEnd()
	{
		Managers.boardManager.OnBucketFreeBall -= OnBucketFreeBall;
		Managers.feverManager.OnFeverModeChanged -= OnFeverModeChanged;
		if (!Managers.boardManager.isBucketEnabled)
		{
			GetBucket().GoAway();
		}
		GetBucket().SetManuallyControlled(false);
		Managers.masterPowersManager.SetTouchTargetEnabled(false);
		GetBucket().rocketPreview.SetActive(false);
		if (_railObject != null)
		{
			_railObject.SetActive(false);
		}
		_bucketSetup = false;
	}

	/// <summary>
	/// While a phoenix is still flying, deactivation is deferred until OnPhoenixMoveComplete clears
	/// the flag, so the bucket and rail stay in place until then.
	/// </summary>
	public override void DeactivatePower()
	{
		if (_isPhoenixActive)
		{
			this.InvokeWhenConditionIsTrue(DoDeactivatePower, () => !_isPhoenixActive);
		}
		else
		{
			DoDeactivatePower();
		}
	}

	private void DoDeactivatePower()
	{
		// Cleanup happens only once no turns remain. Otherwise the bucket stays set up for the
		// next shot.
		if (_turnsLeftWithMasterPower <= 0)
		{
			FinalCleanup();
		}
	}

	private void OnFeverModeChanged(FeverManager.Mode newMode)
	{
		// Any mode other than the enum's zero value ends the power's control of the bucket.
		if (newMode != 0)
		{
			FinalCleanup();
		}
	}

	private void DoActivationCinematic()
	{
		float textTime = 1f;
		// Centres the title horizontally (x = 0), one unit above the bucket and 0.5 lower in z. It
		// then rises one more unit over one second.
		Vector3 vector = GetBucket().transform.position + new Vector3(0f, 1f, -0.5f);
		vector.x = 0f;
		GameTextController gameTextController = Managers.gameTextManager.ActivateGameText(SharedManagers.localizationManager.GetLocalizedString("DraggableBucketTitleID"), vector, textTime, ObjectPoolManager.PoolType.GameText_CoinFlip);
		gameTextController.SetPositionTween(vector, vector + Vector3.up, 1f);
		// Unless a lightning strike is active, time scale drops to 0.25 almost at once (factor 1
		// to 0 in 0.01 s) and the physics step is set to zero. After textTime, the factor eases
		// from 0.3 to 1 over one second and the default step returns.
		if (!SharedManagers.boostManager.IsLightningStrikeActive())
		{
			DoSlowdownTween(1f, 0f, 0.01f);
			Managers.physLibManager.ApplyTimeStepModifier(0f);
			this.InvokeAsync(textTime, delegate
			{
				DoSlowdownTween(0.3f, 1f, 1f);
				Managers.physLibManager.UseDefaultTimeStep();
			});
		}
	}

	private void DoSlowdownTween(float slowdownFrom, float slowdownTo, float time)
	{
		Hashtable hashtable = new Hashtable();
		hashtable.Add("from", slowdownFrom);
		hashtable.Add("to", slowdownTo);
		hashtable.Add("time", time);
		hashtable.Add("onupdate", "OnStyleShotSlowdownTweenUpdate");
		hashtable.Add("onupdatetarget", base.gameObject);
		iTween.ValueTo(base.gameObject, hashtable);
	}

	/// <summary>
	/// Maps factor 0 to a time scale of 0.25 and factor 1 to 1. For example, 0.3 gives 0.25 + 0.75
	/// × 0.3 = 0.475.
	/// </summary>
	private void OnStyleShotSlowdownTweenUpdate(float newSlowdownFactor)
	{
		Time.timeScale = Mathf.Lerp(0.25f, 1f, newSlowdownFactor);
	}

	/// <summary>
	/// Caches the next ball before anything else. If the power applies this shot, it makes sure the
	/// bucket is set up and shows the drag target and rocket preview. Otherwise it tears down any
	/// leftover setup. The master-power touch target is always off while aiming, and OnBallShot
	/// turns it back on.
	/// </summary>
	public override void OnShotSetup()
	{
		base.OnShotSetup();
		_currentBall = Managers.objectRegistry.primaryShooter.nextBall.GetComponent<Ball>();
		if (_activeDuringThisShot || _wasNewlyActivatedDuringThisShot)
		{
			if (!_bucketSetup)
			{
				SetupBucket();
			}
			SetBucketTouchTargetEnabled(true);
			GetBucket().rocketPreview.SetActive(true);
			if (_currentBall != null)
			{
				_currentBall.ActivateExtraFeverBallTrail();
			}
		}
		else if (_bucketSetup)
		{
			CleanupBucketForShotEnd();
		}
		Managers.masterPowersManager.SetTouchTargetEnabled(false);
	}

	/// <summary>
	/// Once the ball is fired the bucket can no longer be dragged. The master-power touch target
	/// comes back only if the power is active this shot.
	/// </summary>
	public override void OnBallShot(bool fromPrimaryShooter)
	{
		base.OnBallShot(fromPrimaryShooter);
		if (_activeDuringThisShot)
		{
			Managers.masterPowersManager.SetTouchTargetEnabled(true);
		}
		SetBucketTouchTargetEnabled(false);
	}

	public override void OnPanGesture(TouchScript.Gestures.TransformGestures.TransformGesture panGesture)
	{
		Bucket bucket = GetBucket();
		// Moves the bucket by the horizontal pan delta and tilts it against the drag direction.
		// For example, a delta of +0.3 gives num = -1, a tilt of -4° and small dynamites shifted
		// 0.1 left. A zero delta tilts the same way as a negative one.
		float x = panGesture.DeltaPosition.x;
		float x2 = bucket.transform.position.x + x;
		bucket.SetPositionX(x2);
		float num = ((x > 0f) ? (-1f) : 1f);
		_bucketRotation.z = num * bucketTiltAngle;
		bucket.draggableBucketRoot.transform.rotation = Quaternion.Euler(_bucketRotation);
		bucket.smallDynamites.localPosition = _smallDynamitesOriginalPosition + num * smallDynamiteOffset * Vector3.right;
	}

	/// <summary>
	/// Removes the tilt and the dynamite offset but leaves the bucket at its dragged x.
	/// </summary>
	public override void OnReleaseGesture(TouchScript.Gestures.ReleaseGesture releaseGesture)
	{
		Bucket bucket = GetBucket();
		bucket.draggableBucketRoot.transform.rotation = Quaternion.identity;
		bucket.smallDynamites.localPosition = _smallDynamitesOriginalPosition;
	}

	private void SetBucketTouchTargetEnabled(bool isEnabled)
	{
		if (isEnabled)
		{
			// Created lazily, once. Instantiate places it without a parent, and setting parent
			// keeps world position, so the prefab's local position and scale are copied afterwards
			// to place it relative to levelObjectsTransform.
			if (_bucketTouchTarget == null)
			{
				GameObject gameObject = Object.Instantiate(touchTargetBucketPrefab);
				Transform transform = gameObject.transform;
				transform.parent = Managers.objectRegistry.levelObjectsTransform;
				Transform transform2 = touchTargetBucketPrefab.transform;
				transform.localPosition = transform2.localPosition;
				transform.localScale = transform2.localScale;
				_bucketTouchTarget = gameObject.GetComponent<MasterPowerInShotTouchTargetController>();
			}
			_bucketTouchTarget.gameObject.SetActive(true);
			_bucketTouchTarget.Activate(this);
		}
		else if (_bucketTouchTarget != null)
		{
			_bucketTouchTarget.Deactivate();
			_bucketTouchTarget.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Holds the shot-complete lock so the shot cannot finish while the phoenix sequence runs. The
	/// phoenix is created inactive and launched from the rocket explosion placeholder after
	/// phoenixActivationDelay. The countdown coroutine runs alongside it over that same delay.
	/// </summary>
	private void OnBucketFreeBall()
	{
		Managers.boardManager.shotCompleteLock.Acquire(this);
		GameObject phoenixGO = Object.Instantiate(bucketPhoenixPrefab);
		phoenixGO.SetActive(false);
		BucketPhoenix phoenix = phoenixGO.GetComponent<BucketPhoenix>();
		phoenix.OnPhoenixMoveComplete += OnPhoenixMoveComplete;
		_isPhoenixActive = true;
		this.InvokeAsync(phoenixActivationDelay, delegate
		{
			phoenixGO.SetActive(true);
			Bucket bucket = GetBucket();
			Vector3 position = bucket.rocketExplosionPlaceholder.position;
			phoenix.Activate(position);
			Managers.effectManager.PlayParticleEffect(rocketExplosionFXPrefab, position);
			Managers.soundManager.BuddyRocketFire();
			bucket.rocketPreview.SetActive(false);
		});
		StartCoroutine(DoRocketCountdown());
	}

	private IEnumerator DoRocketCountdown()
	{
		Bucket bucket = GetBucket();
		Transform effectParent = bucket.rocketExplosionPlaceholder.transform;
		// The glow is parented to the placeholder so it follows the bucket, and the coroutine
		// destroys it when the countdown ends.
		GameObject effectGO = Managers.effectManager.PlayParticleEffect(minecartGlowFXPrefab, effectParent.position, null, effectParent);
		_glowFX = effectGO.GetComponent<ParticleSystem>();
		Managers.soundManager.BuddyRocketCountdown();
		if (showCountdownPulse)
		{
			Transform rocketTransform = bucket.rocketPreview.transform;
			_originalRocketPosition = rocketTransform.localPosition;
			_originalRocketRotation = rocketTransform.localRotation;
			tk2dSprite rocketFlash = bucket.rocketFlash;
			rocketFlash.color = new Color(1f, 1f, 1f, 0f);
			rocketFlash.gameObject.SetActive(true);
			// With a delay of 0.2, time is 5, so the tween runs from 0 to 6 over 0.2 s.
			// OnPulseUpdate treats every value above 1 as fully lit.
			float time = 1f / phoenixActivationDelay;
			Hashtable hashtable = new Hashtable();
			hashtable.Add("from", 0f);
			hashtable.Add("to", 1f + time);
			hashtable.Add("onupdate", "OnPulseUpdate");
			hashtable.Add("onupdatetarget", base.gameObject);
			hashtable.Add("oncomplete", "OnPulseComplete");
			hashtable.Add("oncompletetarget", base.gameObject);
			hashtable.Add("time", phoenixActivationDelay);
			iTween.ValueTo(base.gameObject, hashtable);
		}
		if (showCountdownText != CountdownTextOptions.NONE)
		{
			ObjectPoolManager.PoolType poolType = ObjectPoolManager.PoolType.GameText_Minecart;
			Vector3 textOffset;
			if (showCountdownText == CountdownTextOptions.ABOVE_ROCKET)
			{
				textOffset = new Vector3(-0.1f, 0.95f, -0.5f);
			}
			else
			{
				textOffset = new Vector3(0f, 0f, -0.5f);
			}
			Vector3 gameTextPosition = effectParent.position + textOffset;
			// With a delay of 0.2 and an overlap of 0.2, digits start about 0.067 s apart. Each
			// shows for about 0.267 s and fades over the second half of that (fadeDelay and
			// fadeTime about 0.133 s each).
			float timeBetweenText = phoenixActivationDelay / 3f;
			float textDisplayTime = timeBetweenText + countdownTextOverlap;
			float fadeTime = 0.5f * textDisplayTime;
			float fadeDelay = textDisplayTime - fadeTime;
			GameTextController gameText3 = Managers.gameTextManager.ActivateGameText("3", gameTextPosition, textDisplayTime, poolType);
			// Parented so each digit follows the placeholder while the bucket is dragged.
			gameText3.transform.parent = effectParent;
			float gameTextOriginalScale = gameText3.gameObject.transform.localScale.x;
			// Each digit grows from half to full of the pooled text's original scale over one
			// second.
			float gameTextStartScale = 0.5f * gameTextOriginalScale;
			float gameTextFinalScale = 1f * gameTextOriginalScale;
			gameText3.SetScaleTween(gameTextStartScale, gameTextFinalScale, 1f);
			yield return new WaitForSeconds(fadeDelay);
			gameText3.SetFadeOut(fadeTime);
			yield return new WaitForSeconds(timeBetweenText - fadeDelay);
			// Recomputed for each digit to pick up any movement of the placeholder since the
			// previous digit.
			gameTextPosition = effectParent.position + textOffset;
			GameTextController gameText2 = Managers.gameTextManager.ActivateGameText("2", gameTextPosition, textDisplayTime, poolType);
			gameText2.transform.parent = effectParent;
			gameText2.SetScaleTween(gameTextStartScale, gameTextFinalScale, 1f);
			yield return new WaitForSeconds(fadeDelay);
			gameText2.SetFadeOut(fadeTime);
			yield return new WaitForSeconds(timeBetweenText - fadeDelay);
			gameTextPosition = effectParent.position + textOffset;
			GameTextController gameText1 = Managers.gameTextManager.ActivateGameText("1", gameTextPosition, textDisplayTime, poolType);
			gameText1.transform.parent = effectParent;
			gameText1.SetScaleTween(gameTextStartScale, gameTextFinalScale, 1f);
			yield return new WaitForSeconds(fadeDelay);
			gameText1.SetFadeOut(fadeTime);
			// Waits out the rest of the last digit's display before removing the glow.
			yield return new WaitForSeconds(textDisplayTime - fadeDelay);
			Object.Destroy(effectGO);
		}
		else
		{
			yield return new WaitForSeconds(phoenixActivationDelay);
			Object.Destroy(effectGO);
		}
	}

	/// <summary>
	/// n = 2·value, and the phase (1 + n²)·n·2π − π/2 speeds up as value grows, so the flash and
	/// wobble quicken. At value 0 the sine is −1 (alpha 0). At 0.25 the phase is 0.75π (alpha ≈
	/// 0.85). At 0.5 the phase is 3.5π (alpha 0). Above 1, alpha is held at 1 while rotation keeps
	/// oscillating, and glow emission is on whenever the sine is positive or value exceeds 1.
	/// </summary>
	private void OnPulseUpdate(float value)
	{
		float num = 2f * value;
		float num2 = (1f + num * num) * num;
		num2 *= 2f * (float)System.Math.PI;
		num2 -= (float)System.Math.PI / 2f;
		float num3 = Mathf.Sin(num2);
		float a = 0.5f * num3 + 0.5f;
		bool flag = value > 1f;
		if (flag)
		{
			a = 1f;
		}
		Bucket bucket = GetBucket();
		tk2dSprite rocketFlash = GetBucket().rocketFlash;
		rocketFlash.color = new Color(1f, 1f, 1f, a);
		bucket.rocketPreview.transform.localRotation = Quaternion.Euler(0f, 0f, rocketTiltAngle * num3);
		if (_glowFX != null)
		{
			_glowFX.enableEmission = flag || num3 > 0f;
		}
	}

	/// <summary>
	/// Hides the flash and restores the rocket pose captured when the pulse started, undoing the
	/// wobble.
	/// </summary>
	private void OnPulseComplete()
	{
		Bucket bucket = GetBucket();
		bucket.rocketFlash.gameObject.SetActive(false);
		Transform transform = bucket.rocketPreview.transform;
		transform.localPosition = _originalRocketPosition;
		transform.localRotation = _originalRocketRotation;
	}

	/// <summary>
	/// Clearing the flag lets a deferred DeactivatePower run. The shot-complete lock is released
	/// shotLockReleaseDelay later.
	/// </summary>
	private void OnPhoenixMoveComplete()
	{
		_isPhoenixActive = false;
		this.InvokeAsync(shotLockReleaseDelay, delegate
		{
			Managers.boardManager.shotCompleteLock.Release(this);
		});
	}
}
