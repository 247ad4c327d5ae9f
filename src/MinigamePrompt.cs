/*
 * Hides the prompt at start; Activate shows it, fills its text from the current master power, and
 * tweens its local y to zero with an elastic ease.
 */
using UnityEngine;
using System.Collections;

public class MinigamePrompt : MonoBehaviour
{
    public float slideInTime;
    public tk2dTextMesh minigameText;

	void Start ()
    {
        this.gameObject.SetActive(false);
	}

    public void Activate()
    {
        this.gameObject.SetActive(true);
        minigameText.text = Managers.masterPowersManager.currentMasterPower.promptString;
        // The tk2d text mesh does not redraw the new string until Commit runs.
        minigameText.Commit();
        DoSlideIn();
    }

    void DoSlideIn()
    {
        Hashtable hash = new Hashtable();
        // Only local y is animated, so x and z keep their current values.
        hash.Add("y", 0.0f);
        hash.Add("islocal", true);
        hash.Add("time", slideInTime);
        hash.Add("easetype", iTween.EaseType.easeOutElastic);
        iTween.MoveTo(this.gameObject, hash);
    }
}
