using UnityEngine;

/// <summary>
/// The rainbow shown behind the board during the fever. It holds no state of its own; ObjectRegistry finds it by its tag.
/// </summary>
public class FeverRainbow : MonoBehaviour {
}
