/*
 * At Start, localizes the sibling text mesh, using its current text as the key.
 */
using UnityEngine;

public class tk2DTextAutoLocalizer : MonoBehaviour
{
    private void Start()
    {
        tk2dTextMesh textMesh = GetComponent<tk2dTextMesh>();
        textMesh.text = SharedManagers.localizationManager.GetLocalizedString(textMesh.text);
        textMesh.Commit();
    }
}
