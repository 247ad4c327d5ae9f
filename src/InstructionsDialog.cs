/*
 * Fills the dialog's two texts from InstructionsDialogData and, on button release, runs the
 * dismiss action set by its manager; a release with no action set does nothing.
 */
using System;
using UnityEngine;

public class InstructionsDialog : MonoBehaviour
{
    public tk2dTextMesh instructionsTextMesh;
    public tk2dTextMesh buttonTextMesh;
    public tk2dUIItem button;

    private Action _dismissAction;

    public void InitializeFrom(InstructionsDialogData data)
    {
        instructionsTextMesh.text = data.instructionsText;
        instructionsTextMesh.Commit();
        buttonTextMesh.text = data.buttonText;
        buttonTextMesh.Commit();
        button.OnRelease += OnButtonRelease;
    }

    public void SetDismissAction(Action action)
    {
        _dismissAction = action;
    }

    void OnButtonRelease()
    {
        if (_dismissAction != null)
        {
            _dismissAction();
        }
    }
}
