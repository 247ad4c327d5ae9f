/*
 * Shows the player's stars as "achieved/max" text when it starts, and spawns the final dialog
 * prefab whenever ShowDialog is called.
 */
using UnityEngine;


// Generic Star Bar handler for the AP and Puzzle Events
public class StarBar : MonoBehaviour
{
	public UILabel progressText;
	public GameObject finalDialogPrefab;

	void Start()
	{
		// # of stars achieved player achieved for this event
		int starsAchieved = PersistedDataManager.instance.GetTotalStars();
		// total possible for this event
		int maxStars = SharedManagers.levelManager.GetMaxPossibleStars();
		// For example, 12 of 30 stars reads "12/30".
		progressText.text = string.Format("{0}/{1}", starsAchieved, maxStars);
	}
	
	// final dialogue is for an active player and a congratulations!
	public void ShowDialog()
	{
		Instantiate(finalDialogPrefab);
	}
}
