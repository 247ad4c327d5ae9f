using UnityEngine;

/// <summary>
/// The master's screen shown during the fever. It holds no state of its own; ObjectRegistry finds it by its tag.
/// </summary>
public class FeverMasterTV : MonoBehaviour {
}
