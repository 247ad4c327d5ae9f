/*
 * Tutorial popup that switches the challenge icon into tutorial mode on Start, and on close raises
 * OnClose(false), switches it back and destroys itself.
 */
using UnityEngine;

public class ChallengeTutorialDialog : MonoBehaviour
{
	void Start ()
	{
		MetaMapManager.instance.uiController.challengeIcon.OnTutorial(true);	
	}

	public event System.Action<bool> OnClose = null;

	public void OnCloseButtonClicked()
	{
		if (OnClose != null)
			OnClose(false);

		MetaMapManager.instance.uiController.challengeIcon.OnTutorial(false);
			
		Destroy(this.gameObject);
	}
}
