using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// The coin that spins after a shot that touched nothing: when it lands on the free ball side the
/// player gets a free ball. A boss battle uses it, with its own odds, to decide who shoots first.
/// </summary>
public class CoinFlip : MonoBehaviour {
	public GameObject textPlacement;
	public float spinTime = 2f;
	public float winProbability = 0.5f;
	public bool alwaysWinFirstFlip = true;

	public Action<bool> onCompleteCallback;
	public Func<float> outcomeProbabilityCallback;

	private bool _hasFlippedForFreeBall;

	/// <summary>
	/// Spins the coin and, after spinTime, hands the outcome to onCompleteCallback. The first free
	/// ball flip of a level wins when alwaysWinFirstFlip is set.
	/// </summary>
	public void Activate(bool isFreeBallFlip = true) {
		bool forceWin = isFreeBallFlip && alwaysWinFirstFlip && !_hasFlippedForFreeBall;
		if (isFreeBallFlip) {
			_hasFlippedForFreeBall = true;
		}
		StartCoroutine(SpinCoroutine(forceWin));
	}

	private IEnumerator SpinCoroutine(bool forceWin) {
		yield return new WaitForSeconds(spinTime);

		float probability = outcomeProbabilityCallback != null ? outcomeProbabilityCallback() : winProbability;
		bool outcome = forceWin || UnityEngine.Random.value < probability;
		PDebug.Log("Coin flip outcome: " + outcome);
		if (onCompleteCallback != null) {
			onCompleteCallback(outcome);
		}
	}
}
