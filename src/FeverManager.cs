using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Runs the fever that ends a won level: once every objective is met the bonus buckets replace the
/// bucket, the balls left are fired into them as bonus shots, and then the level is completed.
/// </summary>
public class FeverManager : MonoBehaviour {
	public enum State {
		Default,
		Inactive = Default,
		Fevering
	}

	public enum Mode {
		None,
		Extreme,
		UltraExtreme
	}

	public enum Style {
		Default,
		EggOrThingObjective
	}

	public event Action<State> OnFeverStateChanged;
	public event Action<Mode> OnFeverModeChanged;
	public event Action preAutoBonusShotEvent;

	public float feverBumperRestitution = 0.6f;
	public float feverBumperRolly = 0.5f;
	public float autoBonusShotMaxAngle = 45f;
	public float levelCompleteDelay = 1f;

	private State _state = State.Default;
	private Mode _feverMode = Mode.None;
	private Style _feverStyle = Style.Default;
	private GameObject _feverBall;

	public State state {
		get { return _state; }
	}
	public Mode feverMode {
		get { return _feverMode; }
	}
	public Style feverStyle {
		get { return _feverStyle; }
	}
	public GameObject feverBall {
		get { return _feverBall; }
	}
	public float currentZoomFactor {
		get { return 1f; }
	}

	public bool IsFeverModeActive() {
		return _state == State.Fevering;
	}

	private void Start() {
		Managers.objectivesManager.OnAllObjectivesSatisfied += StartFever;
		Managers.pegManager.OnCrumbleComplete += OnCrumbleComplete;
	}

	/// <summary>
	/// A series level that is not the last loads the next one instead (BoardManager), and a boss
	/// battle is decided by comparing scores, so neither has a fever.
	/// </summary>
	private void StartFever() {
		if (_state == State.Fevering || SharedManagers.levelManager.isNonFinalLevelInSeries() ||
			Managers.bossBattleManager.isBossBattleActive) {
			return;
		}

		LevelObjective primary = Managers.objectivesManager.GetPrimaryObjective();
		_feverStyle = (primary is EggHatcherObjective || primary is DropTheThingObjective) ? Style.EggOrThingObjective : Style.Default;
		_feverMode = AllPegsTouched() ? Mode.UltraExtreme : Mode.Extreme;

		_state = State.Fevering;
		PDebug.Log("Fever started: " + _feverMode);
		if (OnFeverStateChanged != null) {
			OnFeverStateChanged(_state);
		}
		if (OnFeverModeChanged != null) {
			OnFeverModeChanged(_feverMode);
		}

		ObjectRegistry registry = Managers.objectRegistry;
		registry.ultraExtremeFeverText.Activate(_feverMode);
		registry.bucket.Deactivate();
		registry.bonusBuckets.Activate();

		List<Ball> balls = Managers.boardManager.GetBallList();
		for (int i = 0; i < balls.Count; i++) {
			balls[i].StartFeverTrail();
		}
		if (balls.Count > 0) {
			_feverBall = balls[0].gameObject;
		}
		if (!balls.Exists(b => b.hasAffectedBoard)) {
			// Started with no ball of the shot on the board (a boost's lightning strike, which leaves the level to complete):
			// the shot ends once the strike is done and no ball is left.
			BoardManager boardManager = Managers.boardManager;
			this.InvokeWhenConditionIsTrue(() => {
				if (boardManager.state == BoardManager.State.ShotInProgress) {
					boardManager.DoCrumbleBoard(true);
				}
			}, () => !boardManager.shotCompleteLock.IsLocked() && boardManager.GetActiveBallCount() == 0);
		}
	}

	private bool AllPegsTouched() {
		List<Peg> pegs = Managers.pegManager.allPegsAndBricks;
		for (int i = 0; i < pegs.Count; i++) {
			if (!pegs[i].isIndestructible && !pegs[i].IsTouched()) {
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// After each shot of the fever: fire the next ball left as a bonus shot, or complete the level.
	/// </summary>
	private void OnCrumbleComplete() {
		BoardManager boardManager = Managers.boardManager;
		if (boardManager.GetActiveBallCount() > 0 || boardManager.state != BoardManager.State.ShotComplete) {
			return;
		}
		if (!IsFeverModeActive()) {
			// The board stops once the primary objective is met; with other objectives still open
			// the level ends, and FinishLevel counts it lost for them.
			ObjectivesManager objectives = Managers.objectivesManager;
			if (objectives.GetPrimaryObjective().IsSatisfied() && !objectives.AreAllObjectivesSatisfied() &&
				!SharedManagers.levelManager.isNonFinalLevelInSeries() && !Managers.bossBattleManager.isBossBattleActive) {
				boardManager.OnLevelComplete(true);
			}
			return;
		}

		if (boardManager.ballCount > 0 && !Managers.curatedRandomnessManager.refillPegs) {
			FireAutoBonusShot();
		} else {
			boardManager.isFiringAutoBonusShots = false;
			this.InvokeAsync(levelCompleteDelay, () => boardManager.OnLevelComplete(true));
		}
	}

	private void FireAutoBonusShot() {
		BoardManager boardManager = Managers.boardManager;
		boardManager.isFiringAutoBonusShots = true;
		if (preAutoBonusShotEvent != null) {
			preAutoBonusShotEvent();
		}

		boardManager.SetState(BoardManager.State.ReadyToShoot);

		Shooter shooter = Managers.objectRegistry.primaryShooter;
		shooter.SpawnNextBall(null, null, true);
		_feverBall = shooter.nextBall;
		float angle = UnityEngine.Random.Range(-autoBonusShotMaxAngle, autoBonusShotMaxAngle);
		shooter.RotateTo(Quaternion.Euler(0f, 0f, angle), false);
		shooter.Shoot(true, true);
	}
}
