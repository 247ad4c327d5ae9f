using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Holds the level's objectives (the LevelObjective children of the Managers object), picks the
/// primary one and raises OnAllObjectivesSatisfied once every objective is met.
/// </summary>
public class ObjectivesManager : PeggleSerializableManager {
	public event Action OnAllObjectivesSatisfied;
	public event Action OnObjectivesInitialized;

	public bool loopHighlight;
	public float loopHighlightPause = 1f;

	private LevelObjective[] _objectives;
	private bool _allSatisfiedRaised;
	private bool _highlighted;

	public override SerializableManagerType serializableType {
		get { return SerializableManagerType.ObjectivesManager; }
	}

	protected override void Awake() {
		base.Awake();
		_objectives = GetComponentsInChildren<LevelObjective>();
	}

	private void Start() {
		Managers.boardManager.OnStateChanged += OnBoardStateChanged;
	}

	private void OnDestroy() {
		if (Managers.InstanceInitialized() && Managers.boardManager != null) {
			Managers.boardManager.OnStateChanged -= OnBoardStateChanged;
		}
	}

	/// <summary>
	/// The first active objective other than the red pegs, or else the red pegs.
	/// </summary>
	public LevelObjective GetPrimaryObjective() {
		LevelObjective fallback = null;
		for (int i = 0; i < _objectives.Length; i++) {
			LevelObjective objective = _objectives[i];
			if (objective is RedPegObjective) {
				fallback = objective;
			} else if (objective.IsActive()) {
				return objective;
			}
		}
		return fallback ?? (_objectives.Length > 0 ? _objectives[0] : null);
	}

	public bool AreAllObjectivesSatisfied() {
		LevelObjective primary = GetPrimaryObjective();
		if (primary == null || !primary.IsSatisfied()) {
			return false;
		}
		for (int i = 0; i < _objectives.Length; i++) {
			if (_objectives[i].IsActive() && !_objectives[i].IsSatisfied()) {
				return false;
			}
		}
		return true;
	}

	public void NotifyObjectiveChanged() {
		if (!_allSatisfiedRaised && AreAllObjectivesSatisfied()) {
			_allSatisfiedRaised = true;
			if (OnAllObjectivesSatisfied != null) {
				OnAllObjectivesSatisfied();
			}
		}
	}

	public string GetObjectiveDescriptionForDisplay() {
		if (Managers.bossBattleManager.isBossBattleActive) {
			return Managers.bossBattleManager.GetObjectiveDescription();
		}
		LevelObjective primary = GetPrimaryObjective();
		return primary != null ? primary.GetDescription() : string.Empty;
	}

	public string GetPointsObjectiveDescription() {
		return "Get " + ScoreUIController.FormatScoreString(Managers.scoreManager.starThresholds[1]) + " points!";
	}

	public string GetObjectiveProgressRemainingText() {
		LevelObjective primary = GetPrimaryObjective();
		return primary != null ? primary.GetProgressRemainingText() : string.Empty;
	}

	public Sprite GetObjectiveIconForDisplay() {
		if (Managers.bossBattleManager.isBossBattleActive) {
			return Managers.bossBattleManager.objectiveIconSprite;
		}
		LevelObjective primary = GetPrimaryObjective();
		return primary != null ? primary.icon : null;
	}

	/// <summary>
	/// The objectives are set up once their banner is done and the board is revealed, before the first
	/// ready state; the primary objective is highlighted when the board is first ready; with loopHighlight it
	/// repeats until the first shot.
	/// </summary>
	private void OnBoardStateChanged(BoardManager.State state) {
		if (state == BoardManager.State.RevealBoard && OnObjectivesInitialized != null) {
			OnObjectivesInitialized();
			OnObjectivesInitialized = null;
		}
		if (state == BoardManager.State.ReadyToShoot && !_highlighted) {
			_highlighted = true;
			HighlightPrimaryObjective();
		}
	}

	private void HighlightPrimaryObjective() {
		LevelObjective primary = GetPrimaryObjective();
		if (primary == null) {
			return;
		}
		primary.HighlightObjective();
		this.InvokeAsync(primary.highlightLength, () => {
			if (loopHighlight) {
				this.InvokeAsync(loopHighlightPause, () => {
					if (Managers.boardManager.state == BoardManager.State.ReadyToShoot) {
						HighlightPrimaryObjective();
					}
				});
			}
		});
	}
}
