/*
 * Drives a LinearMeter that tracks accumulated ball score against ScoreManager's free-ball
 * thresholds, with one meter object per stage plus a label and effects for an earned ball.
 * GetThresholds puts 0 in front of the thresholds, and GetCurrentValue supplies the score.
 * SetMarkerStateByIndex moves _currentMeterIndex, which then picks the threshold shown by
 * UpdateText, the colors and the meter that SetClippedFillFraction clips. A cover texture scrolls
 * open when the board is revealed and closed when fever starts, in both cases only outside boss
 * battles.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FreeBallMeter : LinearMeter
{
	public tk2dTextMesh freeBallText;
	public tk2dTextMesh freeBallThresholdPassedText;
	public tk2dSprite meterFlash;
	public tk2dSprite meterGlow;
	public tk2dSprite meterBeamGlow;
	public tk2dSprite ballCounter;
	public Color32[] textColors;
	public Color32[] meterFlashColors;
	public GameObject[] meters;
	public GameObject trailEffectPrefab;
	public GameObject freeBallMeterCover;

	public iTween.EaseType freeBallMeterCoverOpenTweenEaseType;
	public iTween.EaseType freeBallMeterCoverCloseTweenEaseType;
	public float freeBallMeterCoverTweenTime;

	public float tweenTime = 0.4f;
	public float thickness = 0.2f;
	public float trailEffectDuration = 0.5f;

	private int _currentMeterIndex;
	private float _radius = -1.0f;
	private string _localizedText;

	private const string FreeBallKey = "FreeBallMeter";
	private const string FreeBallEarned = "FreeBallEarned";

	protected override void Start()
	{
		base.Start();

		foreach (var meter in meters)
		{
			meter.SetActive(false);
		}

		_currentMeterIndex = 0;
		// Meter 0 stays hidden; SetMarkerStateByIndex only toggles meters from index 1 up.
		meters[_currentMeterIndex].SetActive(false);
		UpdateText();

		Managers.boardManager.OnStateChanged += OnBoardStateChanged;
		Managers.feverManager.OnFeverStateChanged += OnFeverStateChanged;
	}

	private void OnDestroy()
	{
		Managers.boardManager.OnStateChanged -= OnBoardStateChanged;
		Managers.feverManager.OnFeverStateChanged -= OnFeverStateChanged;
	}

	protected override void Reset()
	{
		Start();
	}

	void OnBoardStateChanged(BoardManager.State newState)
	{
		if (newState == BoardManager.State.RevealBoard && !Managers.bossBattleManager.isBossBattleActive)
		{
			UpdateFreeBallMeterCover(true);
		}
	}

	void OnFeverStateChanged(FeverManager.State newState)
	{
		if (newState == FeverManager.State.Fevering && !Managers.bossBattleManager.isBossBattleActive)
		{
			UpdateFreeBallMeterCover(false);
		}
	}

	void UpdateFreeBallMeterCover(bool reveal)
	{
		// The cover moves by tweening its texture's vertical offset one full unit. Opening ends in
		// OnMoveTweenComplete, which hides the cover, while closing activates it first and has no
		// completion callback.
		Vector2 offset = freeBallMeterCover.GetComponent<Renderer>().material.GetTextureOffset("_MainTex");

		Hashtable args;
		if (reveal)
		{
			args = new Hashtable();
			args["from"] = offset.y;
			args["to"] = offset.y + 1.0f;
			args["easetype"] = freeBallMeterCoverOpenTweenEaseType;
			args["time"] = freeBallMeterCoverTweenTime;
			args["onupdate"] = "OnMoveTweenUpdate";
			args["onupdatetarget"] = gameObject;
			args["oncomplete"] = "OnMoveTweenComplete";
			args["oncompletetarget"] = gameObject;

			iTween.ValueTo(gameObject, args);
		}
		else
		{
			freeBallMeterCover.SetActive(true);
			args = new Hashtable();
			args["from"] = offset.y;
			args["to"] = offset.y - 1.0f;
			args["onupdate"] = "OnMoveTweenUpdate";
			args["onupdatetarget"] = gameObject;
			args["easetype"] = freeBallMeterCoverCloseTweenEaseType;
			args["time"] = freeBallMeterCoverTweenTime;

			iTween.ValueTo(gameObject, args);
		}
	}

	void OnMoveTweenUpdate(float newValue)
	{
		Material material = freeBallMeterCover.GetComponent<Renderer>().material;
		Vector2 offset = material.GetTextureOffset("_MainTex");
		offset.y = newValue;
		material.SetTextureOffset("_MainTex", offset);
	}

	void OnMoveTweenComplete()
	{
		freeBallMeterCover.SetActive(false);
	}

	public void UpdateText(bool isThresholdPassed = false)
	{
		// _currentMeterIndex must be a valid index into freeBallThresholds, textColors and
		// meterFlashColors.
		int thresholdValue = Managers.scoreManager.freeBallThresholds[_currentMeterIndex];

		Dictionary<string, string> args = new Dictionary<string, string> { { "{SCORE}", ScoreUIController.FormatScoreString(thresholdValue) } };

		const string tweenName = "freeBallTween";

		// Any running pulse is stopped by name so repeated calls don't stack tweens.
		iTween.StopByName(tweenName);

		tk2dTextMesh text;
		if (isThresholdPassed)
		{
			text = freeBallThresholdPassedText;
			Color meterColor = meterFlashColors[_currentMeterIndex];
			meterFlash.color = meterColor;
			ballCounter.color = meterColor;

			// The beam glow's alpha ping-pongs between 0.4 and 1, each leg taking tweenTime,
			// through UpdateTween.
			Hashtable tweenArgs = new Hashtable
			{
				{ "name", tweenName },
				{ "from", 0.4f },
				{ "to", 1.0f },
				{ "looptype", "pingpong" },
				{ "time", tweenTime },
				{ "onupdate", "UpdateTween" },
				{ "onupdatetarget", gameObject }
			};

			iTween.ValueTo(gameObject, tweenArgs);

			// A particle trail runs from the meter to the ball counter text, tinted with the
			// stage's flash color.
			GameObject textObj = Managers.objectRegistry.ballCounterText.gameObject;
			List<Vector3> nodes = new List<Vector3>();
			nodes.Add(transform.position);
			nodes.Add(textObj.transform.position);

			GameObject trailPrefab = Managers.effectManager.DoParticleWipe(trailEffectPrefab, nodes, trailEffectDuration);

			trailPrefab.GetComponent<ParticleSystem>().startColor = meterColor;
		}
		else
		{
			text = freeBallText;
			text.color = textColors[_currentMeterIndex];
		}

		string key = isThresholdPassed ? FreeBallEarned : FreeBallKey;
		_localizedText = SharedManagers.localizationManager.GetLocalizedString(key, args);

		text.text = _localizedText;
		text.Commit();

		// Either the normal label or the earned label with its flash, glows and counter is shown,
		// never both.
		freeBallText.gameObject.SetActive(!isThresholdPassed);
		freeBallThresholdPassedText.gameObject.SetActive(isThresholdPassed);
		meterFlash.gameObject.SetActive(isThresholdPassed);
		meterGlow.gameObject.SetActive(isThresholdPassed);
		meterBeamGlow.gameObject.SetActive(isThresholdPassed);
		ballCounter.gameObject.SetActive(isThresholdPassed);
	}

	void UpdateTween(float newValue)
	{
		Color color = meterBeamGlow.color;
		color.a = newValue;
		meterBeamGlow.color = color;
	}

	protected void SetupCircularMeter(GameObject obj, float fraction)
	{
		obj.SetActive(true);

		//Get the raidus
		if (_radius < 0)
		{
			_radius = (obj.GetComponent<MeshFilter>().mesh.bounds.extents.x
			           - thickness * 0.5f) * Managers.boardManager.boardScale;
		}

		//Get the old rotation and then rotate it to "vertical" so the mesh generation is easier.
		Quaternion oldRotate = obj.transform.rotation;
		// The object is set to zero rotation while the mesh is generated and restored afterwards.
		obj.transform.rotation = Quaternion.AngleAxis(0.0f, new Vector3(0, 0, 1));

		//Generate the mesh
		Mesh mesh = MeshUtil.CreateCircularCurveMesh(
			Mathf.PI * 2 * fraction, 0, obj.transform.position,
			_radius, thickness, obj);

		//Get the color from the sprite and apply it to the mesh
		var color = (Color32)obj.GetComponent<tk2dSprite>().color;
		MeshUtil.SetMeshColor(mesh, color);

		//Apply the mesh and restore the rotation
		MeshUtil.ReplaceMesh(obj, mesh);
		obj.transform.rotation = oldRotate;
	}

	protected void SetupSquareMeter(GameObject obj, float fraction)
	{
		obj.SetActive(true);
		var item = obj.GetComponent<tk2dClippedSprite>();
		item.clipTopRight = new Vector2(fraction, 1);
	}

	public override int[] GetThresholds()
	{
		var thresholds = Managers.scoreManager.freeBallThresholds;
		// A leading 0 marks the meter's start: thresholds {1000, 5000} become {0, 1000, 5000}.
		var mappedThresholds = new int[thresholds.Length + 1];

		mappedThresholds[0] = 0;
		for (int i = 0; i < thresholds.Length; ++i)
		{
			mappedThresholds[i + 1] = thresholds[i];
		}

		return mappedThresholds;
	}

	public override int GetCurrentValue()
	{
		return Managers.scoreManager.accumulatedBallScore;
	}

	protected override void SetMarkerStateByIndex(int index, bool active)
	{
		// Marker index i maps to meter i+1. Activating makes that meter current, while
		// deactivating hides it and caps the current index at i: deactivating marker 1 while meter
		// 2 is current gives min(2, 1) = 1. Indexes below 0 or past the last meter are ignored.
		if (active && index + 1 < meters.Length && index + 1 > 0)
		{
			_currentMeterIndex = index + 1;
			meters[_currentMeterIndex].SetActive(true);
		}

		if (!active && index + 1 < meters.Length && index + 1 > 0)
		{
			meters[index + 1].SetActive(false);
			_currentMeterIndex = Mathf.Min(_currentMeterIndex, index);
		}
	}

	protected override void SetClippedFillFraction(float fraction)
	{
		// Only the current meter fills, clipped from the right: 0.5 shows its left half.
		SetupSquareMeter(meters[_currentMeterIndex], fraction);
	}
}
