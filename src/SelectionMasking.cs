using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// This component is intended to make selection based operations within the editor for
/// objects that are not directly in the scene and are children of the LevelObjects component
/// more user friendly.  To use it simply put this component somewhere in the scene and this
/// will change the selection filters to make the scene hierarchy editable.
/// 
/// To be clear, this is not needed to make the system work on new machines... this only
/// enhances the editing capabilities for the designer.
/// </summary>
[ExecuteInEditMode]
public class SelectionMasking : MonoBehaviour
{
    private const string SELECTION_MASKING_PREFS_KEY = "PeggleSelectionMasking";

    private bool _applyMasking;

    private GameObject _levelObjects;

    private List<UnityEngine.Object> _validObjects = new List<UnityEngine.Object>();

    private void Start()
    {
    }

    private void OnDestroy()
    {
    }
}
