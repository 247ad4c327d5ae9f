using System;
using UnityEngine;

/// <summary>
/// The fever's star display: it pops the top star when the score passes the last star threshold
/// during the fever, and tells OnMaxStarPop.
/// </summary>
public class FeverStarUI : MonoBehaviour {
	public event Action OnMaxStarPop;

	private bool _maxStarPopped;

	private void Update() {
		if (_maxStarPopped || !Managers.feverManager.IsFeverModeActive()) {
			return;
		}
		ScoreManager scoreManager = Managers.scoreManager;
		int[] thresholds = scoreManager.starThresholds;
		if (scoreManager.runningTotalScore >= thresholds[thresholds.Length - 1]) {
			_maxStarPopped = true;
			if (OnMaxStarPop != null) {
				OnMaxStarPop();
			}
		}
	}
}
