using UnityEngine;

/// <summary>
/// The level's debug display (see Preferences.showDebugDisplay); ObjectRegistry finds it by its tag.
/// </summary>
public class DebugDisplay : MonoBehaviour {
}
