/*
 * Runs a match in which the player and an AI boss take turns shooting at one board, each scoring
 * separately, and decides the winner when balls run out. Awake either sets up the battle (tunable
 * overrides, master powers, board and peg event subscriptions, swapped UI, AI turn budget) or
 * hides the boss UI and disables the component. Board state events drive the flow: BeforeFirstShot
 * schedules a coin flip whose outcome hands control over through SwitchControl, and ShotComplete
 * counts boss turns and fines shots that touched no red peg. While the boss holds the shooter,
 * Update fires it every frame. A/B test variables tune the shot refinement settings, floored by
 * the minimum fields.
 */
using System.Collections.Generic;
using UnityEngine;

public class BossBattleManager : MonoBehaviour, ABTestable
{
	/// <summary>
	/// Read in Awake to pick between battle setup and disabling, and in GetStyleShotMultiplier.
	/// </summary>
	public bool isBossBattleActive;
	/// <summary>
	/// True during the boss's turn; it drives auto-fire in Update, which score manager is enabled,
	/// the turn text and the cannon frame sprite.
	/// </summary>
	public bool isBossControllingShooter;

	/// <summary>
	/// The minimums are floors passed to the A/B conversions in ApplyABTestVariables, and per-level
	/// tunables can replace them in Awake.
	/// </summary>
	public int MinimumShotRefinementIterations = 5;
	public float MinimumShotRefinementQualityFraction = 0.2f;
	/// <summary>
	/// Both refinement values can be changed by A/B tests and are reported to metrics in
	/// CompareScores.
	/// </summary>
	public int shotRefinementIterations = 50;
	public float shotRefinementQualityFraction = 0.7f;

	public float maxDegreeRangeForShotRefinement = 360f;
	public float styleShotMultiplier = 0.5f;
	public Sprite objectiveIconSprite;
	public GameObject objectiveBannerIconPrefab;
	public float probabilityPlayerGoesFirst = 0.6f;
	public float timeToSpendAiming = 2f;
	public string playerWinsCoinFlipText = "BossBattleCoinFlipWin";
	public string playerLosesCoinFlipText = "BossBattleCoinFlipLoss";
	public string objectiveDescription = "ObjectiveDescriptionBossBattle";
	public string yourTurnText = "BossBattleYourTurn";
	public string bossTurnText = "BossBattleBossTurn";
	public MasterPowersManager.MasterPowerID bossPowerID = MasterPowersManager.MasterPowerID.EVIL_BJORN;
	public BossBattleScriptedLossParameters scriptedLossParams;

	/// <summary>
	/// Starts at half the ball count and is moved only on boss shots in HandleShotComplete.
	/// </summary>
	[System.NonSerialized] public int aiTurnsRemaining;
	[System.NonSerialized] public int aiTurnsTaken;

	private ScoreManager _playerScoreManager;
	private ScoreManager _aiScoreManager;
	private int _greenPegsTouched;
	/// <summary>
	/// Set by the first green peg touch and cleared in HandleOnShotSetup once a new green peg has
	/// been colored.
	/// </summary>
	private bool _spawnGreenPegNextShot;

	private MasterPower _playerMasterPower;
	private MasterPower _bossMasterPower;

	private string _localizedObjectiveDesc;
	private string _localizedYourTurn;
	private string _localizedBossTurn;

	private bool _playerWonCoinToss;

	private const string ABTestVariableShotRefinementIterationsAbsolute = "shot_refinement_iterations_absolute";
	private const string ABTestVariableShotRefinementIterationsAdditive = "shot_refinement_iterations_additive";
	private const string ABTestVariableShotRefinementIterationsMultiplier = "shot_refinement_iterations_multiplier";
	private const string ABTestVariableShotRefinementQualityFractionAbsolute = "shot_refinement_quality_fraction_absolute";
	private const string ABTestVariableShotRefinementQualityFractionAdditive = "shot_refinement_quality_fraction_additive";
	private const string ABTestVariableShotRefinementQualityFractionMultiplier = "shot_refinement_quality_fraction_multiplier";
	private const float showTurnTextDelay = 1f;

	public MasterPower playerMasterPower
	{
		get { return _playerMasterPower; }
	}

	public MasterPower bossMasterPower
	{
		get { return _bossMasterPower; }
	}

	private void Awake ()
	{
		if (isBossBattleActive)
		{
			if (GameDataTunables.IsGameDataTunablesEnabled())
			{
				float? bossProbabilityPlayerGoesFirst;
				int? minimumShotRefinementIterations;
				float? minimumShotRefinementQualityFraction;

				// Each tunable replaces the inspector default only when it comes back non-null, so
				// a level can override any subset.
				GameDataTunables.GetBossBattleDetails(
					Managers.boardManager.levelDescriptiveName,
					out bossProbabilityPlayerGoesFirst,
					out minimumShotRefinementIterations,
					out minimumShotRefinementQualityFraction);

				MinimumShotRefinementIterations = minimumShotRefinementIterations != null ? minimumShotRefinementIterations.Value : MinimumShotRefinementIterations;
				MinimumShotRefinementQualityFraction = minimumShotRefinementQualityFraction != null ? minimumShotRefinementQualityFraction.Value : MinimumShotRefinementQualityFraction;
				probabilityPlayerGoesFirst = bossProbabilityPlayerGoesFirst != null ? bossProbabilityPlayerGoesFirst.Value : probabilityPlayerGoesFirst;
			}

			this.ActivateSecondaryTransforms(SecondaryTransform.Label.BOSS_BATTLE);

			// The first lambda stores both powers; the second is its gate, requiring a current
			// master power that exists and is not NONE.
			this.InvokeWhenConditionIsTrue(
				() =>
				{
					_playerMasterPower = Managers.masterPowersManager.currentMasterPower;
					_bossMasterPower = Managers.masterPowersManager.GetMasterPower(bossPowerID);
				},
				() =>
				{
					return Managers.masterPowersManager.currentMasterPower != null && !Managers.masterPowersManager.currentMasterPower.masterPowerID.Equals(MasterPowersManager.MasterPowerID.NONE);
				});

			SharedManagers.abTestManager.RegisterTestable(this);
			Managers.pegManager.greenPegsCount = 1;

			isBossControllingShooter = false;
			_playerScoreManager = Managers.playerScoreManager;
			_aiScoreManager = Managers.bossScoreManager;

			Managers.boardManager.OnStateChanged += HandleOnBoardStateChanged;
			Managers.boardManager.OnShotSetup += HandleOnShotSetup;
			Managers.pegManager.OnPegTouched += HandleOnPegTouched;

			SetupUI();

			aiTurnsTaken = 0;
			// Integer division, so 9 balls give the boss 4 turns and 10 give 5.
			aiTurnsRemaining = Managers.boardManager.ballCount / 2;
		}
		else
		{
			// Outside a battle the boss meters and ball counters are hidden, and disabling the
			// component keeps Update from auto-firing.
			var objRegistry = Managers.objectRegistry;
			objRegistry.bossScoreMeter.SetActive(false);
			Managers.bossScoreManager.enabled = false;
			objRegistry.bossScoreUI.gameObject.SetActive(false);
			objRegistry.yourBallCounterText.gameObject.SetActive(false);
			objRegistry.yourBallCounterText.transform.parent.gameObject.SetActive(false);
			objRegistry.bossBallCounterText.gameObject.SetActive(false);
			objRegistry.bossBallCounterText.transform.parent.gameObject.SetActive(false);
			enabled = false;
		}
	}

	public void RefreshPlayerMasterPower ()
	{
		_playerMasterPower = Managers.masterPowersManager.currentMasterPower;
	}

	private void OnDestroy ()
	{
		SharedManagers.abTestManager.UnregisterTestable(this);
	}

	private void HandleShotComplete ()
	{
		if (isBossControllingShooter)
		{
			// Turn counters change only for boss shots; player shots leave them alone.
			++aiTurnsTaken;
			--aiTurnsRemaining;
		}

		// A shot with no red peg touched loses a quarter of the running total; for example 1000
		// gives a fine of 250, shown as a negative style shot, and the score is set to 750 after
		// the ball score is reset.
		if (Managers.pegManager.redPegsTouchedThisShot < 1)
		{
			var scoreManager = Managers.scoreManager;
			var preFinesseScore = scoreManager.runningTotalScore;
			var finesseFine = preFinesseScore / 4;

			Managers.styleShotsManager.AddStyleShot(
				StyleShotsManager.StyleShot.BossBattleNoOrangePegs,
				-finesseFine, Managers.boardManager.gameTextPosition, Color.red);
			scoreManager.ResetBallScore();
			scoreManager.score = preFinesseScore - finesseFine;
			Managers.objectRegistry.scoreUI.UpdateUI(true);
		}
	}

	public string GetObjectiveDescription ()
	{
		// The localized text is fetched once and cached.
		if (_localizedObjectiveDesc == null)
		{
			_localizedObjectiveDesc = SharedManagers.localizationManager.GetLocalizedString(objectiveDescription);
		}
		return _localizedObjectiveDesc;
	}

	public float GetStyleShotMultiplier ()
	{
		// With the default 0.5, style shot bonuses are halved during a battle; otherwise the
		// multiplier is neutral.
		return isBossBattleActive ? styleShotMultiplier : 1f;
	}

	private void HandleOnPegTouched (Peg peg, PhysShape toucher)
	{
		if (peg.type == Peg.Type.Green)
		{
			++_greenPegsTouched;
			// Only the first green touch sets the flag, so later touches just raise the counter
			// and no further green peg is spawned.
			if (_greenPegsTouched == 1)
			{
				_spawnGreenPegNextShot = true;
			}
		}
	}

	private void SetupUI ()
	{
		var objRegistry = Managers.objectRegistry;

		ReplaceBorders();
		ReplaceScoreMeters();
		ReplacePlayerBallFeed();
		MoveFeverMeterToCenter();

		GameObject bossScoreMeter = objRegistry.bossScoreMeter;
		GameObject starMeter = objRegistry.starMeter.gameObject;
		Managers.objectRegistry.bossScoreUI.UpdateUI(true);

		// The star markers and fill are hidden on both the boss and the player meters.
		DisableStars(bossScoreMeter);
		DisableStars(starMeter);

		ObjectivesUIController objectivesUI = objRegistry.objectivesUI;
		if (objectivesUI)
		{
			objectivesUI.gameObject.SetActive(false);
		}

		objRegistry.defaultBallCounterText.gameObject.SetActive(false);
		objRegistry.defaultBallCounterText.transform.parent.gameObject.SetActive(false);
		objRegistry.yourBallCounterText.gameObject.SetActive(true);
		objRegistry.yourBallCounterText.transform.parent.gameObject.SetActive(true);
		objRegistry.bossBallCounterText.gameObject.SetActive(true);
		objRegistry.bossBallCounterText.transform.parent.gameObject.SetActive(true);

		// The player's frame is the starting one; SwitchControl swaps it on each turn change.
		var cannonFrame =
			FindLevelPrefab("Shooter/top_ui/cannon_frame/backing_sprite")
				.GetComponent<tk2dSprite>();

		cannonFrame.SetSprite("masterFrame");
	}

	private void ReplacePlayerBallFeed ()
	{
		FindLevelPrefab("Shooter/top_ui/ball_counter").SetActive(false);
		FindLevelPrefab("Shooter/top_ui/balls").SetActive(false);
		FindLevelPrefab("Shooter/top_ui/boss_ball_feed").SetActive(true);
		FindLevelPrefab("Shooter/top_ui/boss_battle_your_ball_feed").SetActive(true);
	}

	private void ReplaceScoreMeters ()
	{
		var scoreBg = FindLevelPrefab("ScoreUI/ScoreBg")
			.GetComponent<tk2dSprite>();

		scoreBg.SetSprite("bossBattleBjornScore");
	}

	private void MoveFeverMeterToCenter ()
	{
		var feverMeterTransform = Managers.objectRegistry.feverMeter.transform;
		// Subtracting x from itself moves the meter to x = 0 and keeps y and z; for example (3, 2,
		// 0) becomes (0, 2, 0).
		feverMeterTransform.position += Vector3.left * feverMeterTransform.position.x;
	}

	private void ReplaceBorders ()
	{
		var borderRight = FindLevelPrefab("Border/border_right")
			.GetComponent<tk2dSprite>();

		borderRight.SetSprite("bossBattleSideFrame");

		var bottomHud = FindLevelPrefab("BottomHUD")
			.GetComponent<tk2dSprite>();

		bottomHud.SetSprite("bossBattleBottomFrame");

		var orbBg = FindLevelPrefab("Shooter/top_ui/orb_sprite")
			.GetComponent<tk2dSprite>();

		orbBg.SetSprite("bossBattleTopFrame");
	}

	private GameObject FindLevelPrefab (string path)
	{
		// Transform.Find returns null for a missing path, so a wrong path throws when .gameObject
		// is read.
		return Managers.objectRegistry.root.transform.Find("Level Prefabs/" + path).gameObject;
	}

	/// <summary>
	/// Each child is looked up by name and skipped when absent, so meters without stars are fine.
	/// </summary>
	private void DisableStars (GameObject scoreMeter)
	{
		var star1 = scoreMeter.transform.Find("star_1");
		if (star1)
		{
			star1.gameObject.SetActive(false);
		}

		var star2 = scoreMeter.transform.Find("star_2");
		if (star2)
		{
			star2.gameObject.SetActive(false);
		}

		var star3 = scoreMeter.transform.Find("star_3");
		if (star3)
		{
			star3.gameObject.SetActive(false);
		}

		var filled = scoreMeter.transform.Find("Filled");
		if (filled)
		{
			filled.gameObject.SetActive(false);
		}
	}

	private void HandleOnBoardStateChanged (BoardManager.State currentState)
	{
		if (currentState == BoardManager.State.BeforeFirstShot)
		{
			// Invoke calls by method name, so the string must keep matching FlipCoinForFirstShot.
			Invoke("FlipCoinForFirstShot", 0.1f);
		}
		else if (currentState == BoardManager.State.ShotComplete)
		{
			HandleShotComplete();
		}
	}

	private void FlipCoinForFirstShot ()
	{
		// The probability is read when the flip runs, so a tunable override set in Awake applies.
		var probabilityCallback = new System.Func<float>(() => { return probabilityPlayerGoesFirst; });
		var onCompleteCallback = new System.Action<bool>((outcome) =>
		{
			_playerWonCoinToss = outcome;

			// An outcome of true means the player won the toss and shoots first.
			isBossControllingShooter = !outcome;
			var flipText = SharedManagers.localizationManager.GetLocalizedString(isBossControllingShooter ? playerLosesCoinFlipText : playerWinsCoinFlipText);
			Managers.gameTextManager.ActivateGameText(flipText, Managers.boardManager.gameTextPosition, 2f,
				isBossControllingShooter ? ObjectPoolManager.PoolType.GameText_CoinFlipLost : ObjectPoolManager.PoolType.GameText_CoinFlip);

			// After the two-second result text, control is switched before the board is told it
			// may shoot, and then one ball is taken from the shooter.
			this.InvokeAsync(2f, () =>
			{
				SwitchControl(outcome);

				// Let BoardManager know it can now shoot a ball.
				Managers.boardManager.BossCoinFlipComplete();

				Managers.objectRegistry.primaryShooter.DecrementRemainingBalls();
			});
		});

		// Turning off the forced first win lets the outcome follow the probability callback.
		Managers.objectRegistry.coinFlip.alwaysWinFirstFlip = false;
		Managers.objectRegistry.coinFlip.onCompleteCallback = onCompleteCallback;
		Managers.objectRegistry.coinFlip.outcomeProbabilityCallback = probabilityCallback;
		Managers.objectRegistry.coinFlip.Activate(false);
	}

	private void HandleOnShotSetup ()
	{
		if (_spawnGreenPegNextShot)
		{
			// One random peg or brick is colored green, replacing the green peg that was touched.
			Managers.pegManager.ColorRandomPegs(Managers.pegManager.allPegsAndBricks, Peg.Type.Green, 1);
			_spawnGreenPegNextShot = false;
		}
	}

	public void SwitchControl (bool toPlayer)
	{
		isBossControllingShooter = !toPlayer;
		// Only the shooter's score manager stays enabled, so points go to whoever has control.
		Managers.playerScoreManager.enabled = !isBossControllingShooter;
		Managers.bossScoreManager.enabled = isBossControllingShooter;
		MasterPower currentMaster = isBossControllingShooter ? _bossMasterPower : _playerMasterPower;
		Managers.masterPowersManager.SetCurrentMaster(currentMaster.masterPowerID);

		// In a scripted loss the boss's power is activated and set up at the start of each boss
		// turn.
		if (scriptedLossParams.isScriptedLoss && isBossControllingShooter)
		{
			MasterPower currentMasterPower = Managers.masterPowersManager.currentMasterPower;
			currentMasterPower.ActivatePower();
			currentMasterPower.OnShotSetup();
		}

		ShowTurnText();

		var cannonFrame =
			FindLevelPrefab("Shooter/top_ui/cannon_frame/backing_sprite")
				.GetComponent<tk2dSprite>();

		cannonFrame.SetSprite(isBossControllingShooter ? "bossBattleFnordFrame" : "masterFrame");
	}

	private void ShowTurnText ()
	{
		// Both turn strings are cached together on the first call, with the boss power's localized
		// name put in place of {MASTER}.
		if (_localizedYourTurn == null)
		{
			_localizedYourTurn = SharedManagers.localizationManager.GetLocalizedString(yourTurnText);
			var bossTurnReplacements = new Dictionary<string, string> { { "{MASTER}",  _bossMasterPower.GetLocalizedName() } };
			_localizedBossTurn = SharedManagers.localizationManager.GetLocalizedString(bossTurnText, bossTurnReplacements);
		}

		var text = isBossControllingShooter ? _localizedBossTurn : _localizedYourTurn;
		var position = Managers.boardManager.gameTextPosition;
		var displayTime = Managers.objectRegistry.scoreUI.scoreDisplayTime;
		var halfDisplayTime = 0.5f * displayTime;
		// On the player's turn with 4 or fewer balls left, the text waits 1 second.
		var delay = !isBossControllingShooter && Managers.boardManager.ballCount <= 4 ? 1f : 0f;

		GameTextController gameText = Managers.gameTextManager.ActivateGameTextAsync(delay, 
			text, 
			position, 
			displayTime, 
			isBossControllingShooter ? 
				ObjectPoolManager.PoolType.GameText_FnordTurn 
				: ObjectPoolManager.PoolType.GameText_YourTurn);

		gameText.SetPositionTween(position, position + Vector3.up, 1f);
		// The fade starts halfway through the display time; with a display time of 2, fading
		// begins at delay + 1 and lasts 1 second.
		this.InvokeAsync(delay + halfDisplayTime,
			() =>
			{
				gameText.SetFadeOut(halfDisplayTime);
			});
	}

	public void OnOutOfBalls ()
	{
		CompareScores();
	}

	public bool IsPlayersScoreHigher ()
	{
		// A tie returns false here.
		return _playerScoreManager.runningTotalScore > _aiScoreManager.runningTotalScore;
	}

	public void CompareScores ()
	{
		var playerScore = _playerScoreManager.runningTotalScore;
		var aiScore = _aiScoreManager.runningTotalScore;
		PDebug.Log("Player scored " + playerScore + ", computer scored " + aiScore);

		// Only a strictly lower player score loses, so a tie counts as a player win.
		if (playerScore < aiScore)
		{
			Managers.boardManager.OnLevelComplete(false, "lost_to_ai");
		}
		else
		{
			Managers.boardManager.OnLevelComplete(true, "tasty rainbow poop");
		}

		var fillUI = Managers.objectRegistry.scoreUI.scoreTotal;
		fillUI.text = ScoreUIController.FormatScoreString(Managers.scoreManager.runningTotalScore);
		fillUI.Commit();

		// Event: store boss battle event log info
		MetricsManager.SendPELBERIXCustomEvents("2651", aiScore.ToString(), playerScore.ToString(), _playerWonCoinToss ? "FIRST" : "SECOND", shotRefinementIterations.ToString(), shotRefinementQualityFraction.ToString(), string.Empty, false);

		MetricsManager.telemetry_bbl = true;
		MetricsManager.telemetry_bbsc = aiScore;
		MetricsManager.telemetry_scr = playerScore;
		MetricsManager.telemetry_bbcf = _playerWonCoinToss ? "FIRST" : "SECOND";
		MetricsManager.telemetry_bbsri = shotRefinementIterations;
		MetricsManager.telemetry_bbsrq = shotRefinementQualityFraction;
	}

	//Force auto-fire
	private void Update ()
	{
		// While the boss has control, Shoot(false) is called every frame.
		if (!isBossControllingShooter)
		{
			return;
		}

		var shooter = Managers.objectRegistry.activeShooter;
		shooter.Shoot(false);
	}

	public string GetABTestResourceID()
	{
		return null;
	}

	public void ApplyABTestVariables(Dictionary<string, string> variables)
	{
		// Keys are applied in dictionary order, each to the current value, and unmatched keys are
		// ignored.
		foreach (var key in variables.Keys)
		{
			var valueStr = variables[key];

			switch (key)
			{
				case ABTestVariableShotRefinementIterationsAbsolute:
					ABTestManager.TryConvertValueAbsolute(valueStr, ref shotRefinementIterations, MinimumShotRefinementIterations);
					break;
				case ABTestVariableShotRefinementIterationsAdditive:
					ABTestManager.TryConvertValueAdditive(valueStr, ref shotRefinementIterations, MinimumShotRefinementIterations);
					break;
				case ABTestVariableShotRefinementIterationsMultiplier:
					ABTestManager.TryConvertValueMultiplier(valueStr, ref shotRefinementIterations, MinimumShotRefinementIterations, 1);
					break;
				case ABTestVariableShotRefinementQualityFractionAbsolute:
					ABTestManager.TryConvertValueAbsolute(valueStr, ref shotRefinementQualityFraction, MinimumShotRefinementQualityFraction);
					break;
				case ABTestVariableShotRefinementQualityFractionAdditive:
					ABTestManager.TryConvertValueAdditive(valueStr, ref shotRefinementQualityFraction, MinimumShotRefinementQualityFraction);
					break;
				case ABTestVariableShotRefinementQualityFractionMultiplier:
					ABTestManager.TryConvertValueMultiplier(valueStr, ref shotRefinementQualityFraction, MinimumShotRefinementQualityFraction);
					break;
			}
		}
	}
}
