/*
 * Runs a one-time wheel dialog that picks a helper master by weight and spins slot sprites along a
 * spline until the chosen slot lands at the spline start. It then fades the shooter's character in
 * over that slot and starts play. Start loads the weights and pauses the bucket. The spin button
 * picks a master and slot and launches an iTween value tween whose updates place every slot. Its
 * completion runs the reveal tween, and the end of the reveal schedules StartGame, which unpauses
 * the bucket, raises OnPlay and destroys the dialog.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using BoneAnimation = CustomBoneAnimation.BoneAnimation;

public class StageRemixSpinDialog : MonoBehaviour
{
	private const string SpinButtonLocalizationID = "Remix_dialog_btn_spin";
	
	public UIButton spinButton;
	public float speed;
	public float startDropAnimationThreshold;		//How close to the end of the spin animation to start the slowing down animation
	public iTween.EaseType spinEaseType;
	public iTween.EaseType revealEaseType;
	
	public List<MasterPowersManager.MasterPowerID> stageRemixMasters;
	
	public GameObject inputBlocker;
	public float inputBlockerYDuringSpin;
	
	public GameObject[] masterSlots;			//Sequential list of the gameobject slots - we're going to cycle these through a path
	
	public CurvySpline spline;

    public UIButton[] cheatButtons;

    public UILabel[] cheatButtonLabels;

    public string abTestGroup;
	private int _mastersCount;
	private int _slotCount;
	private float _slotCountReciprocal;
	
	private MasterPowersManager.MasterPowerID _chosenMaster;
	private int _chosenSlot;
	private UISprite _chosenSprite;
	private Transform _chosenSpriteTransform;
	private Vector3 _chosenSpriteStartingScale;
	private Color _revealTweenColor;
	
	/// <summary>
	/// Spin length in spline revolutions: whole spins, plus the chosen slot's offset, plus a half.
	/// The tween animates from 0 to this value.
	/// </summary>
	private float _totalSpinDistance;
	
	private float _fallYVelocity;
	private float _fallYDistance;
	private bool _finalSpin;
	
	public float closeDelay = 2.0f;
	public float revealTime = 1.5f;
	public float revealScaleFactor = 1.5f;
	public int minimumFullSpins = 2;
	
	private BoneAnimation _shooterCharAnim;
	
	public UIWidget fxTargetWidgets;
	private UIPanel _panel;
	
	/// <summary>
	/// Set once a spin starts and never cleared here, so later button presses are ignored until the
	/// dialog is destroyed.
	/// </summary>
	private bool _isSpinning;
	
	public event Action OnPlay;

	/// <summary>
	/// Weight per master ID. _sumOfWeights is their total and sets the range of the random pick.
	/// </summary>
	Dictionary<MasterPowersManager.MasterPowerID, int> _masterWeights;
	int _sumOfWeights;
	
	void Awake()
	{
		_panel = GetComponent<UIPanel>();
	}
	
	void Start()
	{
		UILabel label = spinButton.GetComponentInChildren<UILabel>();
		label.text = SharedManagers.localizationManager.GetLocalizedString(SpinButtonLocalizationID);
		
		_mastersCount = stageRemixMasters.Count;
		_slotCount = masterSlots.Length;
		_slotCountReciprocal = 1 / (float)_slotCount;
		_revealTweenColor = new Color(1.0f, 1.0f, 1.0f, 0.0f);
		
		// The slot effects are re-queued only once the target widget has a draw call whose render
		// queue exceeds the panel's starting queue. Until then GetRenderQueue falls back to the
		// starting queue and the condition stays false.
		this.InvokeWhenConditionIsTrue(MoveSlotFXToFront, IsDrawOrderAvailableForFX);
		SetMasterWeights();

		Managers.soundManager.RemixDialogOpen();

		// hide master cover so it doesn't occlude the reveal of the chosen master
		Managers.objectRegistry.primaryShooter.masterCover.SetActive(false);

		// pause bucket (also looks for master cover to dissolve)
		Managers.objectRegistry.bucket.SetBucketPaused(true);
	}

	void SetMasterWeights()
	{
		_masterWeights = new Dictionary<MasterPowersManager.MasterPowerID, int>();
		_sumOfWeights=0;
		
		// Check for Tunables:
		bool wroteWeights=false;
		if (GameDataTunables.IsGameDataTunablesEnabled()) {
			// Try to get weights from GDT:
			string weightsString = GameDataTunables.GetStageRemixWeights(Application.loadedLevelName, this.abTestGroup);
			if (!string.IsNullOrEmpty(weightsString)) {
				try {
					string[] pairStrings = weightsString.Split(new []{','});
					if (pairStrings!=null) {
						int len = pairStrings.Length;
						if (len!=_mastersCount) {
							PDebug.LogError("Remix weights don't match number of masters available! Falling back to defaults");
						} else {
							for (int i=0; i<len; i++) {
								string[] pair = pairStrings[i].Split(new []{':'});
								// An entry that does not split into exactly two parts rejects
								// the whole set, so the defaults are used.
								if (pair.Length==2) {
									MasterPowersManager.MasterPowerID masterPowerID = (MasterPowersManager.MasterPowerID)Enum.Parse(typeof(MasterPowersManager.MasterPowerID), pair[0]);
									int weight = int.Parse(pair[1]);
									_masterWeights[masterPowerID] = weight;
									_sumOfWeights+=weight;
								} else {
									throw new FormatException(pairStrings[i]);
								}
							}
							wroteWeights=true;
						}
					}
				} catch {
					PDebug.LogError("Couldn't parse level weight string "+weightsString);
				}
			} else {
				PDebug.Log("No tunable weight data, will use defaults");
			}
		}
		if (!wroteWeights) {
			// Cleared because a parse failure partway through can leave some tunable weights
			// already stored.
			_masterWeights.Clear();
			for (int i=0; i<_mastersCount; i++) {
				_masterWeights[stageRemixMasters[i]] = 1;
			}
			_sumOfWeights = _mastersCount;
		}
	}
	
	private void StartGame()
	{
		Managers.objectRegistry.bucket.SetBucketPaused(false);
		
		if (OnPlay != null)
			OnPlay();

		Destroy(gameObject);
	}
	
	public void OnSpinButtonRelease()
	{
		if (_isSpinning)
			return;
		
		Vector3 inputPos = inputBlocker.transform.localPosition;
		inputPos.y = inputBlockerYDuringSpin;
		inputBlocker.transform.localPosition = inputPos;

		//
		//Select master & associated slot:
		//
		
		_chosenMaster = MasterPowersManager.MasterPowerID.NONE;
		// Walks the cumulative weights until the pick falls below the running total, and takes the
		// last master if the loop reaches it. Example: with weights 3,1,2 (sum 6) and a pick of 3,
		// the running totals are 3 then 4, so index 1 is chosen.
		int pick = UnityEngine.Random.Range(0, _sumOfWeights);
		int seen = 0;
		int j = -1;
		for (int i=0; i<_mastersCount; i++) {
			seen+=_masterWeights[stageRemixMasters[i]];
			if ((i==(_mastersCount-1)) || (pick<seen)) {
				_chosenMaster=stageRemixMasters[i];
				j=i;
				break;
			}
		}
		_chosenSlot = j;
		// With more slots than masters, a master may appear twice. If the copy at j + mastersCount
		// exists, it is used half the time. Example: 3 masters and 6 slots with j = 1 gives slot 1
		// or slot 4.
		if ((this._slotCount > this._mastersCount) && (j + this._mastersCount < this._slotCount))
		{
			// 50% chance of using the lower slot OR...
			// if we have extra slots for extra master
			if (UnityEngine.Random.Range(0.0f, 1.0f) > 0.5f) _chosenSlot += this._mastersCount;
		}

		// Calculate base revolutions:
		_totalSpinDistance = this.minimumFullSpins + _chosenSlot * _slotCountReciprocal;		

		// Prepare to stare at that masters slot for 2x as long as the others, all the time no matter the accuracy:
		_totalSpinDistance += 0.5f;


		_isSpinning = true;
		spinButton.gameObject.SetActive(false);
		
		DoSpinTween();
	}

	private void DoSpinTween()
	{
		Hashtable spinTween = new Hashtable();
		
		spinTween.Add("from", 0f);
		spinTween.Add("to", _totalSpinDistance);
		
		// Duration grows with distance, so speed is the average revolutions per second. Example:
		// slot 4 of 6 with 2 full spins gives 2 + 0.667 + 0.5 ≈ 3.17 revolutions.
		spinTween.Add("time", _totalSpinDistance / speed);
		
		spinTween.Add("easetype", spinEaseType);

		spinTween.Add("onupdate", "OnSpinTweenUpdate");
		spinTween.Add("onupdatetarget", gameObject);
		
		spinTween.Add("oncomplete", "OnSpinTweenComplete");
		spinTween.Add("oncompletetarget", gameObject);
		
		iTween.ValueTo(gameObject, spinTween);
		Managers.soundManager.RemixSpinStart();
	}
	
	private void OnSpinTweenUpdate(float distance)
	{
		DoSpinTweenUpdate(distance);
		Managers.soundManager.RemixSpinTick(distance);
	}

	private void DoSpinTweenUpdate(float distance, bool isStartup = false)
	{
		float speedFactor = 1;
		
		//keep spinning quickly until the drop speed kicks in
		if (_totalSpinDistance - distance <= startDropAnimationThreshold)
		{
			// Within the last startDropAnimationThreshold revolutions, the factor falls from 1 to
			// 0 along a fourth root, so it stays high until near the end. Example: a threshold of
			// 1 with 0.0625 left gives 0.5.
			speedFactor = Mathf.Min(1,Mathf.Pow( (_totalSpinDistance - distance) / startDropAnimationThreshold, 0.25f ));
		}
		
		for (int i = 0; i < _slotCount; i++)
		{
			// Slot i stays still until the spin has covered i/slotCount revolutions, which
			// staggers the slots along the path.
			if (distance >= i * _slotCountReciprocal)
			{
				// The offsets make the chosen slot land exactly at spline parameter 0. Its final
				// distance minus i/slotCount minus 0.5 is a whole number of spins, and that number
				// % 1 is 0.
				float normalizedDist = (distance - i * _slotCountReciprocal - 0.5f) %1;
				//Slow down and close the distance between where the slot object is currently and its normal location
				//Not doing this on the chosen slot makes the chosen slot stop while the others continue to come to a rest
				if (i != _chosenSlot)
				{
					// Other slots are blended toward the spline midpoint 0.5 as the factor falls,
					// so they settle while the chosen slot keeps its true position.
					normalizedDist = speedFactor * normalizedDist + (1 - speedFactor) * 0.5f;
				}
				//The normalized dist needs to stay positive otherwise the object will go backwards and look goofy
				if (normalizedDist < 0)
				{
					normalizedDist ++;
				}
				
				UpdateMasterSlotPosition(i,normalizedDist);
			}
		}
	}

	private void UpdateMasterSlotPosition(int index, float interpolationValue)
	{
		masterSlots[index].transform.position = spline.Interpolate(interpolationValue);
	}

	private void OnSpinTweenComplete()
	{
		// These must be cached before DoRevealTween runs, because its SetupMaster call already
		// invokes OnRevealTweenUpdate(0).
		_chosenSprite = masterSlots[_chosenSlot].GetComponent<UISprite>();
		_chosenSpriteTransform = _chosenSprite.transform;
		_chosenSpriteStartingScale = _chosenSpriteTransform.localScale;
		
		MasterPowersManager masterPowersManager = Managers.masterPowersManager;
		
		masterPowersManager.defaultMasterPowerID = _chosenMaster;
		masterPowersManager.SetCurrentMaster(_chosenMaster, false);
		Managers.bossBattleManager.RefreshPlayerMasterPower();

		Managers.soundManager.RemixSpinStop(_chosenMaster);
		
		DoRevealTween();
	}
	
	private void DoRevealTween()
	{
		SetupMaster(_chosenMaster);
		
		Hashtable revealTween = new Hashtable();
		
		revealTween.Add("from", 0f);
		revealTween.Add("to", 1f);
		
		revealTween.Add("time", revealTime);
		
		revealTween.Add("easetype", revealEaseType);

		revealTween.Add("onupdate", "OnRevealTweenUpdate");
		revealTween.Add("onupdatetarget", gameObject);
		
		revealTween.Add("oncomplete", "OnRevealTweenComplete");
		revealTween.Add("oncompletetarget", gameObject);
		
		iTween.ValueTo(gameObject, revealTween);
	}
	
	private void OnRevealTweenUpdate(float alpha)
	{
		// As alpha goes from 0 to 1, the shooter character fades in while the chosen slot sprite
		// fades out and grows. Example: revealScaleFactor 1.5 at alpha 0.5 scales the sprite to
		// 1.25 times its start.
		_revealTweenColor.a = alpha;

		_shooterCharAnim.SetMeshColor(_revealTweenColor);
		_shooterCharAnim.updateColors = true;
		
		_chosenSprite.alpha = 1 - alpha;
		_chosenSpriteTransform.localScale = _chosenSpriteStartingScale * (1 + (revealScaleFactor - 1) * alpha);
	}
	
	private void OnRevealTweenComplete()
	{
		this.InvokeAsync(closeDelay, StartGame);
	}
	
	private void SetupMaster(MasterPowersManager.MasterPowerID masterPowerID)
	{
		MasterPower cMasterPower = Managers.masterPowersManager.SetCurrentMaster(masterPowerID, false);
		
		CharacterAnimation charAnim = Managers.objectRegistry.primaryShooter.character.GetCharacterAnimation();
		charAnim.gameObject.SetActive(true);
		// Keeps the character's bone animation so the reveal can tint it. The update at 0 makes it
		// fully transparent before the first tween frame.
		_shooterCharAnim = charAnim.GetComponent<BoneAnimation>();
		
		OnRevealTweenUpdate(0);
	}
	
	private bool IsDrawOrderAvailableForFX()
	{
		//fxTargetWidget should be set in the inspector
		return GetRenderQueue(fxTargetWidgets) > _panel.startingRenderQueue;
	}
	
	private bool IsDrawOrderAvailableForCharacter()
	{
		//fxTargetWidget should be set in the inspector
		return GetRenderQueue(fxTargetWidgets) > _panel.startingRenderQueue;
	}
	
	private void MoveSlotFXToFront()
	{
		// Every renderer in each slot's spawned effect gets the target widget's render queue, so
		// the effects draw at that widget's depth.
		int renderQueue = GetRenderQueue(fxTargetWidgets);
		
		for (int i = 0; i < _slotCount; i++)
		{
			//get the effect
			InstantiateOnAwake effectHolder = masterSlots[i].GetComponentInChildren<InstantiateOnAwake>();
			GameObject fxGameObject = effectHolder.instance;
			Renderer[] renderers = fxGameObject.GetComponentsInChildren<Renderer>();
			int rendererCount = renderers.Length;
			int targetRenderQueue = renderQueue;
			for (int j = 0; j < rendererCount; j++)
			{
				renderers[j].material.renderQueue = targetRenderQueue;
			}
		}
	}
	
	private int GetRenderQueue(UIWidget widget)
	{
		int retVal = _panel.startingRenderQueue;
		
		if (widget != null && widget.drawCall != null)
		{
			retVal = widget.drawCall.renderQueue;
		}
		
		return retVal;
	}
}
