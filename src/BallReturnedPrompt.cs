/*
 * Shows a feedback splash at a position through the effect manager and fills its child text mesh
 * with the localized prompt, committing the text so it is displayed.
 */
using UnityEngine;

public class BallReturnedPrompt : MonoBehaviour {
    public GameObject splashPrefab;
    public float tweenTime;
    const string LocalizationKey = "BallReturnedPrompt";

    public void Activate(Vector3 position) {
        var spl = Managers.effectManager.DisplayFeedbackImage(splashPrefab, position, tweenTime);

        tk2dTextMesh textMesh = spl.GetComponentInChildren<tk2dTextMesh>();
        textMesh.text = SharedManagers.localizationManager.GetLocalizedString(LocalizationKey);
        textMesh.Commit();
    }
}
