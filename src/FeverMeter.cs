using UnityEngine;

/// <summary>
/// The fever meter beside the board. It holds no state of its own; ObjectRegistry finds it by its tag.
/// </summary>
public class FeverMeter : MonoBehaviour {
}
