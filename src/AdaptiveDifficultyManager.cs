using UnityEngine;

/// <summary>
/// The level's adaptive difficulty; the game does not change difficulty during a level, so it holds no state.
/// </summary>
public class AdaptiveDifficultyManager : MonoBehaviour {
}
