/*
 * Map button for daily challenges. It shows the spins remaining as a badge and refreshes it on
 * challenge progress and spin events. It mirrors the UI input block onto its own blocker and
 * raises its panel depth during the tutorial. Event subscriptions are made in Start and removed in
 * OnDestroy.
 */
using UnityEngine;

public class DailyChallengeButton : MonoBehaviour
{
	public int tutorialPanelDepth = 10;

	public UILabel spinsEarned;

	public GameObject inputBlocker;

	public GameObject arrow;
	public GameObject sparkle;
	public UILabel arrowText;
	
	private UIPanel _panel;
	private int _originalPanelDepth;
	
	const string newTextStringID = "ChallengeNewBanner";

	void Start()
	{
		_panel = GetComponent<UIPanel>();
		// Start caches the panel and its depth, and OnTutorial restores that depth later, so
		// OnTutorial needs Start to have run first.
		_originalPanelDepth = _panel.depth;	
		
		UpdateBadge();
		SharedManagers.challengeManager.OnChallengeProgressUpdated += UpdateBadge;
		SharedManagers.challengeManager.OnChallengeSpin += UpdateBadge;

		MetaMapManager.instance.uiController.OnUIBlockUpdated += OnUIBlockUpdated;

		arrowText.text = SharedManagers.localizationManager.GetLocalizedString(newTextStringID, null);
	}
	
	void OnDestroy()
	{
		SharedManagers.challengeManager.OnChallengeProgressUpdated -= UpdateBadge;
		SharedManagers.challengeManager.OnChallengeSpin -= UpdateBadge;
		// The challenge manager handlers are removed directly, while the UI controller is checked
		// for null before its handler is removed.
		if (MetaMapManager.instance != null && MetaMapManager.instance.uiController != null)
			MetaMapManager.instance.uiController.OnUIBlockUpdated -= OnUIBlockUpdated;
	}

	public void UpdateBadge()
	{
		int spinsRemaining = SharedManagers.challengeManager.GetSpinsRemaining();
		// The badge is shown only when spins remain, and its text is updated only then.
		spinsEarned.gameObject.SetActive( spinsRemaining > 0);

		if(spinsRemaining > 0)
		{
			spinsEarned.text = spinsRemaining.ToString();
		}
	}
	
	public void OnClick()
	{
		// Closes any tutorial dialog, opens the challenge dialog and clears the highlight that
		// Highlight set.
		MetaMapManager.instance.DeleteChallengeTutorialDialog(true);
		SharedManagers.challengeManager.ShowDialog(false);
		sparkle.SetActive(false);
		arrow.SetActive(false);
	}

	public void Highlight()
	{
		sparkle.SetActive(true);
		arrow.SetActive(true);
	}

	void OnUIBlockUpdated(bool blockActive)
	{
		inputBlocker.SetActive(blockActive);
	}

	public void OnTutorial(bool tutorialActive)
	{
		// A higher panel depth draws above lower panels, so during the tutorial the button sits at
		// tutorialPanelDepth (10 by default) and goes back to its cached depth afterwards.
		_panel.depth = tutorialActive ? tutorialPanelDepth : _originalPanelDepth;
		sparkle.SetActive(tutorialActive);
	}
}
