using UnityEngine;

/// <summary>
/// The level's debug menu; the released game shows none, so it holds no state.
/// </summary>
public class DebugMenuManager : MonoBehaviour {
}
