using UnityEngine;

public class HeartUIHelper : MonoBehaviour
{
	public GameObject heartUI;
    public GameObject starBar;

	// should the GUI ALWAYS display hearts, regardless of whether the user has unlocked star bar.
	// this flag will be used for events AND boss battles.
	private bool _forceShowLives = false;

	void Start()
	{
		UpdateHeartUI();
	}

	public void ForceShowLives(bool force = false)
	{
		_forceShowLives = force;

		// refresh UI immediately so it moves to lives (if needed)
		UpdateHeartUI();
	}

    private void UpdateHeartUI()
    {
		bool starBarEnabled = ServerTunablesManager.QueryBool("starBarEnabled", true);

		bool isStarBarVisible = starBarEnabled && !_forceShowLives && SharedManagers.levelManager.HasCompletedLastLevel();

		// check event master powers, it might override starbar state
		if (Managers.InstanceInitialized())
		{
			isStarBarVisible &= !SharedManagers.eventManager.IsCurrentLevelAnEventLevel();
		}

		if (isStarBarVisible)
        {
			heartUI.SetActive(false); // hide the lives UI
			starBar.SetActive(true);
        }
        else
        {
			heartUI.SetActive(true); // show the lives UI
            starBar.SetActive(false);
        }
    }
}
