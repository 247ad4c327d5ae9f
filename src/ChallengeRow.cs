/*
 * Fills one row of the daily challenge dialog from a ChallengeDefinition and handles the row's
 * buttons. Configure stores the definition and its owning dialog, then shows either a progress bar
 * for random challenge types or a description with an optional play or send button. Static helpers
 * map challenge types and master IDs to localized titles, descriptions, names and sprite names.
 * The click handlers read the stored fields, so Configure must run first.
 */
using UnityEngine;
using System.Collections.Generic;

public class ChallengeRow : MonoBehaviour
{
	public UILabel title;
	public UILabel description;
	public UISprite checkmark;
	public UISprite icon;
	public GameObject actionButton;
	public GameObject facebookButton;
	public UIProgressBar progressBar;
	public UILabel progressText;

	private ChallengeDefinition _challengeDef;
	private DailyChallengeDialog _dialog;

	public void Configure(ChallengeDefinition challengeDef, DailyChallengeDialog dialog)
	{
		_challengeDef = challengeDef;
		_dialog = dialog;

		ChallengeManager.ChallengeType challengeType = challengeDef.challengeType;

		title.text = GetTitleForChallenge(challengeDef);
		icon.spriteName = GetSpriteNameForChallenge(challengeDef);
		int progress = ChallengeManager.GetProgressForChallenge( challengeDef);
		// Progress at or past the target amount counts as complete and shows the checkmark.
		bool isComplete = progress >= challengeDef.amount;
		checkmark.gameObject.SetActive( isComplete );

		if(ChallengeManager.IsRandomChallengeType(challengeType))
		{
			description.gameObject.SetActive(false);
			actionButton.gameObject.SetActive(false);
			facebookButton.gameObject.SetActive(false);

			progressBar.gameObject.SetActive(true);
			progressBar.numberOfSteps = challengeDef.amount;
			// The bar is pinned to full when complete and otherwise shows progress over amount, so
			// 2 of 5 gives 0.4 and reads "2/5". The text clamps overshoot, so 7 of 5 reads "5/5".
			progressBar.value = isComplete ? 1f : (float)progress / (float)challengeDef.amount;
			progressText.text = string.Format("{0}/{1}", Mathf.Min( progress, challengeDef.amount).ToString(),
			                                  challengeDef.amount.ToString());
		}
		else
		{
			description.gameObject.SetActive(true);
			description.text = GetDescriptionForChallenge(challengeDef);
			progressBar.gameObject.SetActive(false);

			// Only an incomplete WinCurrentLevel row gets the play button, and only an incomplete
			// HelpAFriend row gets the send button; every other row shows neither.
			if(!isComplete && challengeType == ChallengeManager.ChallengeType.WinCurrentLevel)
			{
				actionButton.gameObject.SetActive(true);
				facebookButton.gameObject.SetActive(false);
				UILabel label = actionButton.GetComponentInChildren<UILabel>();
				label.text = SharedManagers.localizationManager.GetLocalizedString("ChallengeDialogPlayButton");
			}
			else if(!isComplete && challengeType == ChallengeManager.ChallengeType.HelpAFriend)
			{
				actionButton.gameObject.SetActive(false);
				facebookButton.gameObject.SetActive(true);
				UILabel label = facebookButton.GetComponentInChildren<UILabel>();
				label.text = SharedManagers.localizationManager.GetLocalizedString("ChallengeDialogSendButton");
			}
			else
			{
				actionButton.gameObject.SetActive(false);
				facebookButton.gameObject.SetActive(false);
			}
		}
	}

	public void OnActionButtonClicked()
	{
		string levelName = SharedManagers.challengeManager.currentLevelName;
		// Loads the challenge manager's current level only if the life manager allows it, then
		// sends the metric and closes the dialog. If the level can't be played, the life bank
		// opens instead and the dialog stays open.
		if(LifeManager.instance.CanPlayLevel( levelName ))
		{
			SharedManagers.levelManager.LoadLevel( levelName, false );
			SendFunnelMetrics();
			_dialog.Close();
		}
		else
		{
			MetaMapManager.instance.uiController.ShowLifeBankDialog("CHALLENGES_DIALOG");
		}
	}

	public void OnFacebookButtonClicked()
	{
		PDebug.LogColor("red", "oy");
		// A logged-in player goes to the help-a-friend flow and the dialog closes. Otherwise a
		// social login starts and the dialog stays open.
		if(SharedManagers.facebookManager.IsFBLoggedIn())
		{
			PDebug.LogColor("red", "help");
			MessageManager.instance.ShowHelpAFriend();
			SendFunnelMetrics();
			_dialog.Close();
		}
		else
		{
			PDebug.LogColor("red", "login");
			MetaMapManager.instance.uiController.FacebookLogin();
		}
	}
	
	/// <summary>
	/// Sends a custom event with the dialog's telemetry location, the challenge type name and the
	/// spins remaining.
	/// </summary>
	void SendFunnelMetrics()
	{
		MetricsManager.SendPELBERIXCustomEvents("2657", 
		                                    _dialog.telemetryLocation,
		                                    _challengeDef.challengeType.ToString(),
		                                    string.Empty,
		                                    SharedManagers.challengeManager.GetSpinsRemaining().ToString(),
		                                    string.Empty,
		                                    string.Empty,
		                                    false);
	}

	/// <summary>
	/// Fills {COUNT} with the challenge amount for the count-based titles; the star and friend
	/// titles are looked up without it. Types not listed return an empty string.
	/// </summary>
	public static string GetTitleForChallenge(ChallengeDefinition challengeDef)
	{
		Dictionary<string, string> format = new Dictionary<string, string>();
		format["{COUNT}"] = challengeDef.amount.ToString();
		LocalizationManager local = SharedManagers.localizationManager;
		ChallengeManager challengeManager = SharedManagers.challengeManager;
		switch( challengeDef.challengeType )
		{
			case ChallengeManager.ChallengeType.DropGems:
				return local.GetLocalizedString("ChallengeTitleGems", format);
			case ChallengeManager.ChallengeType.HatchEggs:
				return local.GetLocalizedString("ChallengeTitleEggs", format);
			case ChallengeManager.ChallengeType.HitOrangePegs:
				return local.GetLocalizedString("ChallengeTitlePegsOrange", format);
			case ChallengeManager.ChallengeType.HitPurplePegs:
				return local.GetLocalizedString("ChallengeTitlePegsPurple", format);

			case ChallengeManager.ChallengeType.HitGnomes:
				return local.GetLocalizedString("ChallengeTitleGnomes", format);

			case ChallengeManager.ChallengeType.DefuseBombs:
				return local.GetLocalizedString("ChallengeTitleBombs", format);
			
			case ChallengeManager.ChallengeType.ExplodePinatas:
				return local.GetLocalizedString("ChallengeTitlePinatas", format);
			
			case ChallengeManager.ChallengeType.HitSpiders:
				return local.GetLocalizedString("ChallengeTitleSpiders", format);

			case ChallengeManager.ChallengeType.HitFrogs:
				return local.GetLocalizedString("ChallengeTitleFrogs", format);

			case ChallengeManager.ChallengeType.EnterWarps:
				return local.GetLocalizedString("ChallengeTitleWarps", format);

			case ChallengeManager.ChallengeType.EarnAStar:
				return local.GetLocalizedString("ChallengeTitleStar");
			case ChallengeManager.ChallengeType.HelpAFriend:
				return local.GetLocalizedString("ChallengeTitleFriend");

			case ChallengeManager.ChallengeType.WinCurrentLevel:
				if(SharedManagers.challengeManager.currentLevelIsEvent)
				{
					return local.GetLocalizedString("ChallengeTitleWinLevelEvent");
				}
				else
				{
					// Adds one to the level manager's number, so a returned 4 shows as level 5.
					// Event levels use their own string without a number.
					int levelNumber = 1 + (int)SharedManagers.levelManager.GetLevelNumber( challengeManager.currentLevelName );
					format["{LEVEL_NUMBER}"] = levelNumber.ToString();
					return local.GetLocalizedString("ChallengeTitleWinLevel", format);
				}
			
			case ChallengeManager.ChallengeType.PlayWithRandomMaster:
				format["{MASTER}"] = GetLocalizedNameForMaster(challengeManager.randomMaster);
				return local.GetLocalizedString("ChallengeTitlePlayWithMaster", format);
			
			case ChallengeManager.ChallengeType.PlayWithCurrentMaster:
				format["{MASTER}"] = GetLocalizedNameForMaster(challengeManager.currentMaster);
				return local.GetLocalizedString("ChallengeTitlePlayWithMaster", format);
			default:
				return string.Empty;
		}
	}
	
	/// <summary>
	/// Only the non-count types have a description; every other type returns an empty string.
	/// </summary>
	public static string GetDescriptionForChallenge(ChallengeDefinition challengeDef)
	{
		Dictionary<string, string> format = new Dictionary<string, string>();
		LocalizationManager local = SharedManagers.localizationManager;
		ChallengeManager challengeManager = SharedManagers.challengeManager;
		switch( challengeDef.challengeType )
		{
			case ChallengeManager.ChallengeType.EarnAStar:
				return local.GetLocalizedString("ChallengeDescStar");
			case ChallengeManager.ChallengeType.HelpAFriend:
				return local.GetLocalizedString("ChallengeDescFriend");
			case ChallengeManager.ChallengeType.WinCurrentLevel:
				if(SharedManagers.challengeManager.currentLevelIsEvent)
				{
					return local.GetLocalizedString("ChallengeDescWinLevelEvent");
				}
				else
				{
					int levelNumber = 1 + (int)SharedManagers.levelManager.GetLevelNumber( challengeManager.currentLevelName );
					format["{LEVEL_NUMBER}"] = levelNumber.ToString();
					return local.GetLocalizedString("ChallengeDescWinLevel", format);
				}
			
			case ChallengeManager.ChallengeType.PlayWithRandomMaster:
				format["{MASTER}"] = GetLocalizedNameForMaster(challengeManager.randomMaster);
				return local.GetLocalizedString("ChallengeDescPlayWithMaster", format);
			
			case ChallengeManager.ChallengeType.PlayWithCurrentMaster:
				format["{MASTER}"] = GetLocalizedNameForMaster(challengeManager.currentMaster);
				return local.GetLocalizedString("ChallengeDescPlayWithMaster", format);
			default:
				return string.Empty;
		}
	}

	/// <summary>
	/// Maps each challenge type to an icon sprite name. Master challenges use the random or current
	/// master's icon, and any other type gets an empty name.
	/// </summary>
	public static string GetSpriteNameForChallenge(ChallengeDefinition challengeDef)
	{
		switch( challengeDef.challengeType )
		{
			case ChallengeManager.ChallengeType.DropGems:
				return "challengeIconGem";
			case ChallengeManager.ChallengeType.HatchEggs:
				return "challengeIconEgg";
			case ChallengeManager.ChallengeType.HitOrangePegs:
				return "challengeIconOrangePeg";
			case ChallengeManager.ChallengeType.HitPurplePegs:
				return "challengeIconPurplePeg";
			
			case ChallengeManager.ChallengeType.EarnAStar:
				return "challengeIconStar";
			case ChallengeManager.ChallengeType.HelpAFriend:
				return "challengeIconHelpFriend";
			case ChallengeManager.ChallengeType.WinCurrentLevel:
				return "challengeIconWin";
			
			case ChallengeManager.ChallengeType.PlayWithRandomMaster:
				return GetSpriteNameForMaster(SharedManagers.challengeManager.randomMaster);
			case ChallengeManager.ChallengeType.PlayWithCurrentMaster:
				return GetSpriteNameForMaster(SharedManagers.challengeManager.currentMaster);
			
			case ChallengeManager.ChallengeType.HitGnomes:
				return "challengeIconGnome";

			case ChallengeManager.ChallengeType.DefuseBombs:
				return "challengeIconTimeBomb";

			case ChallengeManager.ChallengeType.ExplodePinatas:
				return "challengeIconExplodingBarrel";

			case ChallengeManager.ChallengeType.HitSpiders:
				return "challengeIconSpider";

			case ChallengeManager.ChallengeType.HitFrogs:
				return "challengeIconPopFrog";

			case ChallengeManager.ChallengeType.EnterWarps:
				return "challengeIconWarpHole";
			default:
				return string.Empty;
		}
	}

	/// <summary>
	/// Returns the icon sprite name for a master ID, or an empty string for an ID not listed.
	/// </summary>
	public static string GetSpriteNameForMaster(MasterPowersManager.MasterPowerID masterID)
	{
		switch( masterID )
		{
			case MasterPowersManager.MasterPowerID.BJORN:
				return "challengeIconMasterBjorn";
			case MasterPowersManager.MasterPowerID.JIMMY:
				return "challengeIconMasterJimmy";
			case MasterPowersManager.MasterPowerID.SPAWN_SHOOTERS:
				return "challengeIconMasterPearl";
			case MasterPowersManager.MasterPowerID.BLUE_YOURSELF:
				return "challengeIconMasterKablooey";
			case MasterPowersManager.MasterPowerID.SONIC_SCREAM:
				return "challengeIconMasterBatrina";
			case MasterPowersManager.MasterPowerID.SUPER_SLIME:
				return "challengeIconMasterSheldon";
			case MasterPowersManager.MasterPowerID.GROWING_BALL:
				return "challengeIconMasterRoxy";
			case MasterPowersManager.MasterPowerID.DRAGGABLE_BUCKET:
				return "challengeIconMasterBuddy";
			case MasterPowersManager.MasterPowerID.SHOTGUN:
				return "challengeIconMasterPhoebe";
			case MasterPowersManager.MasterPowerID.TAP_TO_EXPLODE:
				return "challengeIconMasterTula";
			case MasterPowersManager.MasterPowerID.GOOD_FNORD:
				return "challengeIconFnord";
			default:
				return string.Empty;
		}
	}

	public static string GetLocalizedNameForMaster(MasterPowersManager.MasterPowerID masterID)
	{
		// An ID not listed leaves this empty, and the empty ID is still passed to the lookup.
		string id = string.Empty;
		switch( masterID )
		{
			case MasterPowersManager.MasterPowerID.BJORN:
				id = "MasterNameBjorn";
				break;
			case MasterPowersManager.MasterPowerID.JIMMY:
				id = "MasterNameJimmy";
				break;
			case MasterPowersManager.MasterPowerID.SPAWN_SHOOTERS:
				id = "MasterNameShirley";
				break;
			case MasterPowersManager.MasterPowerID.BLUE_YOURSELF:
				id = "MasterNameBlue";
				break;
			case MasterPowersManager.MasterPowerID.SONIC_SCREAM:
				id = "MasterNameBat";
				break;
			case MasterPowersManager.MasterPowerID.SUPER_SLIME:
				id = "MasterNameShelldon";
				break;
			case MasterPowersManager.MasterPowerID.GROWING_BALL:
				id = "MasterNameRoxy";
				break;
			case MasterPowersManager.MasterPowerID.DRAGGABLE_BUCKET:
				id = "MasterNameBuddy";
				break;
			case MasterPowersManager.MasterPowerID.SHOTGUN:
				id = "MasterNamePhoebee";
				break;
			case MasterPowersManager.MasterPowerID.TAP_TO_EXPLODE:
				id = "MasterNameTula";
				break;
			case MasterPowersManager.MasterPowerID.GOOD_FNORD:
				id = "MasterNameFnord";
				break;
		}
		return SharedManagers.localizationManager.GetLocalizedString( id );
	}
}
