using UnityEngine;

/// <summary>
/// The tally of the fever's points. It holds no state of its own; ObjectRegistry finds it by its tag.
/// </summary>
public class FeverScoreTally : MonoBehaviour {
}
