using UnityEngine;

/// <summary>
/// Settings of the level's curated randomness: refill levels (PegGrid) refill their pegs, and a
/// fake crumble puts the touched pegs back instead of removing them.
/// </summary>
public class CuratedRandomnessManager : MonoBehaviour {
	public bool refillPegs;
	public bool doFakeCrumble;
	public bool reserveRedPegs;
	public bool shufflePegsEveryShot;
}
