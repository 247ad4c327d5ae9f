using UnityEngine;

/// <summary>
/// The meta map's sound cues. Sound is not played here.
/// </summary>
public class Audio_MetaMapManager : MonoBehaviour {
	public void UnlockMetaMapNode(GameObject node) {
	}
}
