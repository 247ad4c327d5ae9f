/*
 * Runs the end-of-level dialog: level name, objective status, score or boss result, stars, and the
 * retry, next and close buttons. Start fills the static parts. When a master power is active, it
 * waits until the dialog has a draw call, then MoveCharacterToFront reparents the shooter
 * character into the dialog. SetOutcome picks the buttons and plays the win or loss animation,
 * saving the previous state. Each button handler restores the character, destroys the dialog and
 * raises its event; _hasResult lets only the first press count.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class GUIPostLevelDialog : MonoBehaviour
{
	public event Action OnRetry;
	public event Action OnNext;
	public event Action OnClose;

	public GameObject retryButton;
	public GameObject nextButton;
	public GameObject retryButtonCentered;
	public GameObject closeButton;

	public UILabel levelName;
	public UILabel outcome;
	public UILabel[] objectivesText;
	public UI2DSprite objectiveIconPlaceholder;
	public GameObject[] completeIcons;		// 0=> Best score, 1=> Objective
	public GameObject[] incompleteIcons;	//ditto
	public UILabel newScore;
	public GameObject[] stars;
	public GameObject[] emptyStars;

	public Color successColor;
	public Color failureColor;

	public GameObject characterPlaceholder;
	public GameObject closedMasterFrame;

	public GameObject lifeUIPrefab;
	public Vector3 lifeUIPosition;

	public UIWidget targetWidget;
	public UISprite leftBorder;
	public UISprite rightBorder;

	const string SuccessText = "SUCCESS!";
	const string FailureText = "FAILED!";
	const string NextButtonText = "Next";
	const string MapButtonText = "Map";
	const string YourBestTextFormat = "Your best: {0}";
	const string YourScoreTextFormatID = "YourScoreTextFormatID";
	const string BossScoreTextFormatID = "BossScoreTextFormatID";

	UIPanel _panel;

	Vector3 _originalCharacterScale;
	Transform _originalCharacterParent;
	Vector3 _originalCharacterPos = Vector3.zero;

	public CharacterAnimation.State winCharacterState = CharacterAnimation.State.ShooterExcited;
	public CharacterAnimation.State lossCharacterState = CharacterAnimation.State.ShooterDisappointed;

	private CharacterAnimation.State _originalCharacterState;

	private bool _hasResult;
	/// <summary>
	/// Set for successful event levels, where the centered retry button is relabelled Continue and
	/// behaves as Next.
	/// </summary>
	private bool _eventWaitingForRetryAsContinue;

	void Awake()
	{
		_panel = GetComponent<UIPanel>();
	}

	void Start()
	{
		int levelNumber = SharedManagers.levelManager.GetCurrentLevelNumber();
		LocalizationManager localizationManager = SharedManagers.localizationManager;
		string name = localizationManager.GetLocalizedString(Managers.boardManager.GetLevelNameStringID());

		if (levelNumber >= 0)
		{
			var substitutionValues = new Dictionary<string, string>();
			// Level numbers are zero-based, so level 0 is shown as 1.
			int displayedLevelNumber = levelNumber + 1;
			substitutionValues["{LEVEL_NAME}"] = name;
			substitutionValues["{LEVEL_NUMBER}"] = displayedLevelNumber.ToString();

			levelName.text = localizationManager.GetLocalizedString("UIIntroLevelName", substitutionValues);
		}
		else
		{
			levelName.text = name;
		}

		SetupObjectives(objectivesText, completeIcons, incompleteIcons);

		Sprite iconSprite = Managers.objectivesManager.GetObjectiveIconForDisplay();
		if (iconSprite != null)
		{
			objectiveIconPlaceholder.sprite2D = iconSprite;
			Rect textureRect = iconSprite.textureRect;

			// The aspect ratio is width over height of the sprite's texture rect.
			objectiveIconPlaceholder.aspectRatio = textureRect.width/textureRect.height;
			
			if (textureRect.width > textureRect.height)
			{
				// A wider icon keeps the placeholder width and derives the height. A 200 by 100
				// texture gives ratio 2, so a width of 80 becomes 80 by 40.
				objectiveIconPlaceholder.SetDimensions(objectiveIconPlaceholder.width, (int)(objectiveIconPlaceholder.width / objectiveIconPlaceholder.aspectRatio));
			}
			else
			{
				// A taller or square icon keeps the height and derives the width instead.
				objectiveIconPlaceholder.SetDimensions((int)(objectiveIconPlaceholder.height * objectiveIconPlaceholder.aspectRatio), objectiveIconPlaceholder.height);
			}
		}

		if (Managers.masterPowersManager.currentMasterPower.masterPowerID == MasterPowersManager.MasterPowerID.NONE)
		{
			closedMasterFrame.SetActive(true);
		}
		else
		{
			// Delay moving the character to the front until the ui has finished rendering.
			this.InvokeWhenConditionIsTrue(MoveCharacterToFront, delegate { return CanMoveCharacter(); });
		}

		// create lives UI
		var lifeUI = (GameObject)Instantiate(lifeUIPrefab);
		lifeUI.transform.parent = gameObject.transform;
		lifeUI.transform.localPosition = lifeUIPosition;
		// The scale is reset after parenting because assigning transform.parent keeps the world
		// scale.
		lifeUI.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);

		// disable life UI
		lifeUI.SetActive(false);
	}

	private bool CanMoveCharacter()
	{
		// GetRenderQueue returns the panel's starting queue until targetWidget has a draw call, so
		// this turns true once that draw call's queue is above the start.
		return GetRenderQueue(targetWidget) > _panel.startingRenderQueue;
	}

	private void MoveCharacterToFront()
	{
		int renderQueue = GetRenderQueue(targetWidget);

		CharacterAnimation character = Managers.objectRegistry.primaryShooter.character.GetCharacterAnimation();
		if(character != null)
		{
			// Using the widget's draw call queue makes the character render in the dialog's queue.
			character.SetRenderQueue( renderQueue );
			UpdateBorders(character.GetBordersValue());

			//setup transforms so that character is positioned using the placeholder coordinates, but parented so that the animation is centered and undisturbed
			Transform spineTransform = character.transform.parent.transform;
			_originalCharacterPos = spineTransform.localPosition;
			_originalCharacterScale = spineTransform.localScale;
			// These saved values are what RestoreCharacterToCannon puts back.
			_originalCharacterParent = spineTransform.parent;

			spineTransform.parent = characterPlaceholder.transform;
			spineTransform.localPosition = Vector3.zero; // place the character at the same position as the placeholder
			// Assigning transform.parent keeps the world scale, so the original local scale is
			// reapplied under the placeholder.
			spineTransform.localScale = _originalCharacterScale;
		}
	}

	private void RestoreCharacterToCannon()
	{
		CharacterAnimation character = Managers.objectRegistry.primaryShooter.character.GetCharacterAnimation();
		// A nonzero saved position is taken as the sign that MoveCharacterToFront has run. An
		// original local position of exactly zero skips the restore.
		if(character != null && _originalCharacterPos != Vector3.zero )
		{
			character.SetRenderQueue(-1);

			//unparent
			Transform spineTransform = character.transform.parent.transform;
			spineTransform.parent = _originalCharacterParent;
			spineTransform.localScale = _originalCharacterScale;
			spineTransform.localPosition = _originalCharacterPos;

			// Replays the state saved in SetOutcome, which therefore has to run before a button
			// closes the dialog.
			character.Play(_originalCharacterState);
		}
	}

	private static Color FailureRed = new Color(1, 0.25f, 0.0f);

	public void SetOutcome(bool success)
	{
		LocalizationManager localizationManager = SharedManagers.localizationManager;
		outcome.text = success ? localizationManager.GetLocalizedString("UIPostLevelSuccess") : localizationManager.GetLocalizedString("UIPostLevelFailed");

		outcome.gradientBottom = success ? successColor : failureColor;

		Managers.soundManager.PostDialogOpen(success);

		// On a successful event level only the centered button is shown, labelled Continue.
		if (SharedManagers.eventManager.IsCurrentLevelAnEventLevel() && success)
		{
			_eventWaitingForRetryAsContinue = true;
			retryButtonCentered.SetActive(true);
			var label = retryButtonCentered.GetComponentInChildren<UILabel>();
			label.text = localizationManager.GetLocalizedString("UIButtonContinue");

			retryButton.SetActive(false);
			nextButton.SetActive(false);
		}
		else
		{
			UILabel nextButtonLabel = nextButton.GetComponentInChildren<UILabel>();
			nextButtonLabel.text = success ? localizationManager.GetLocalizedString("UIBossBattleResultNext") : localizationManager.GetLocalizedString("UIPostLevelMap");

			// On success retry and next are shown; on failure only the centered retry button is
			// shown.
			retryButton.SetActive(success);
			retryButtonCentered.SetActive(!success);
			nextButton.SetActive(success);
		}

		ShooterCharacter character = Managers.objectRegistry.primaryShooter.character;

		CharacterAnimation characterAnimation = character.GetCharacterAnimation();
		if (characterAnimation != null)
		{
			// The current state is saved before the win or loss animation replaces it.
			_originalCharacterState = characterAnimation.GetState();
			character.PlayAnimationState(success ? winCharacterState : lossCharacterState, true);
		}
	}

	public static void SetupObjectives(UILabel[] objectivesText,  GameObject[] completeIcons, GameObject[] incompleteIcons)
	{
		ObjectivesManager objectiveManager = Managers.objectivesManager;

		string[] objectiveTexts = new string[] { objectiveManager.GetPointsObjectiveDescription(), objectiveManager.GetObjectiveDescriptionForDisplay() };

		SetObjectiveText(objectiveTexts, objectivesText);

		int index;

		// Set star icon to completed/incomplete
		bool starObjectiveComplete = Managers.scoreManager.runningTotalScore >= Managers.scoreManager.starThresholds[1];
		index = 0;
		// Both icon arrays need at least two entries: index 0 for the score objective and index 1
		// for the primary objective.
		completeIcons[index].SetActive( starObjectiveComplete );
		incompleteIcons[index].SetActive( !starObjectiveComplete );

		// Set main objective icon to completed/incomplete
		bool objectiveComplete = objectiveManager.GetPrimaryObjective().IsSatisfied();
		index = 1;
		completeIcons[index].SetActive( objectiveComplete );
		incompleteIcons[index].SetActive( !objectiveComplete );
	}

	#region GUI_Scores
	public static void SetObjectiveText(string[] text, UILabel[] objectivesText)
	{
		// Only the shorter length is used: extra labels keep their text and extra strings are
		// dropped.
		int numToSet = Math.Min(text.Length, objectivesText.Length);
		for (int i = 0; i < numToSet; ++i)
		{
			objectivesText[i].text = text[i];
		}
	}

	public void SetScores(int bestScorePoints, int newScorePoints, int newStars)
	{
		string scoreFormatIDString = SharedManagers.localizationManager.GetLocalizedString(YourScoreTextFormatID);

		newScore.text = string.Format(scoreFormatIDString, ScoreUIController.FormatScoreString(newScorePoints));

		// refreshing the number of stars
		for (int i = 0; i < stars.Length; i++)
		{
			// With three stars and newStars of 2, stars 0 and 1 are shown and star 2 is hidden.
			stars[i].SetActive(i < newStars);
		}
	}

	public void SetBossBattleScores(int playerPoints, int bossPoints)
	{
		string bossFormatIDString = SharedManagers.localizationManager.GetLocalizedString(BossScoreTextFormatID);

		// The boss format string takes the boss master name as {0} and the formatted boss score as
		// {1}.
		newScore.text = string.Format(bossFormatIDString, Managers.bossBattleManager.bossMasterPower.masterName, ScoreUIController.FormatScoreString(bossPoints));

		//being a boss battle we have to clear everything
		for (int i = 0; i < stars.Length; i++)
		{
			stars[i].SetActive(false);
			// emptyStars must have at least as many entries as stars.
			emptyStars[i].SetActive(false);
		}
	}
	#endregion

	public void OnRetryButtonRelease()
	{
		if (_hasResult)
		{
			return;
		}

		// Retry acts as Next here, so OnNext is raised and OnNextButtonRelease sets _hasResult.
		if (_eventWaitingForRetryAsContinue)
		{
			OnNextButtonRelease();
			return;
		}

		_hasResult = true;

		RestoreCharacterToCannon();

		// Destroy is deferred to the end of the frame, so the event below still fires from this
		// object.
		Destroy(gameObject);
		if (OnRetry != null)
			OnRetry();
	}

	public void OnNextButtonRelease()
	{
		if (_hasResult)
		{
			return;
		}

		_hasResult = true;

		RestoreCharacterToCannon();

		Destroy(gameObject);
		if (OnNext != null)
			OnNext();
	}

	public void OnCloseButtonRelease()
	{
		if (_hasResult)
		{
			return;
		}

		_hasResult = true;

		RestoreCharacterToCannon();

		Destroy(gameObject);
		if (OnClose != null)
			OnClose();
	}
	
	int GetRenderQueue(UIWidget widget) 
	{
		// Falls back to the panel's starting queue when the widget or its draw call is missing.
		int renderQueue = _panel.startingRenderQueue;
		if (widget != null && widget.drawCall != null)
		{
			renderQueue = widget.drawCall.renderQueue;
		}
		
		return renderQueue;
	}

	void UpdateBorders(Vector2 borders)
	{
		// The border values come from the character: x fills the left border and y the right.
		leftBorder.fillAmount = borders.x;
		rightBorder.fillAmount = borders.y;
	}
}
