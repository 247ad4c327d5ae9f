/*
 * Shows the outcome of a boss battle. SetBossBattleResult decides which top/bottom frame pair
 * belongs to the player and which to the boss, then sets the title, portraits and button labels.
 * It then starts an iTween value tween that counts both scores up from zero; when the count ends,
 * the winner's name label is scaled and then reset. Whether a rebattle is offered comes from game
 * data tunables in Start, and an A/B test can overwrite it later, which re-runs
 * SetBossBattleResult with the stored values. The confirm button either opens a purchase
 * confirmation prefab, when the give-up button is showing, or closes the dialog and raises OnNext.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GUIBossBattleResultDialog : MonoBehaviour, ABTestable
{
    /// <summary>
    /// Raised by OnGiveUpButtonRelease, which is reached directly, through confirm when no give-up
    /// button is shown, or after a declined purchase.
    /// </summary>
    public event Action OnNext;

    /// <summary>
    /// Only one frame of each pair stays active, chosen by the result: on a win the player uses the
    /// top frame and the boss the bottom; on a loss it is the other way round.
    /// </summary>
    public BossBattleFrameData playerTopFrame;
    public BossBattleFrameData playerBottomFrame;
    public BossBattleFrameData bossTopFrame;
    public BossBattleFrameData bossBottomFrame;

    public UILabel titleText;
    public UILabel confirmButtonText;
    public UILabel giveUpButtonText;
    
    public UIAtlas bossPortraitAtlas;
    public string bossWinPortraitSprite;
    public string bossLossPortraitSprite;

    /// <summary>
    /// Seconds of delay and duration for the score count-up, then the duration and target x/y scale
    /// of the winner's name tween.
    /// </summary>
    public float scoreTallyDelay;
    public float scoreTallyTime;
    public float scoreScaleTime;
    public float scoreScaleFactor;

    public GameObject giveUpButton;
    public GameObject purchasePrefab;

    private int _playerPoints;
    private int _bossPoints;

    /// <summary>
    /// Point at the frames in use once SetBossBattleResult has run; they are null before that, and
    /// portrait assignment and the tween callbacks read them.
    /// </summary>
    private BossBattleFrameData _bossFrame;
    private BossBattleFrameData _playerFrame;

    /// <summary>
    /// Defaults to true, is overwritten by the per-level tunable in Start, and can be overwritten
    /// again by the A/B variable.
    /// </summary>
    private bool _rebattleEnabled = true;
    private bool _playerWon = true;

    private const string ABTestVariableBossBattleRebattle = "boss_battle_rebattle";

    private const string ScoreLocalizationID = "UIBossBattleResultMasterScore";
    private const string WinLocalizationID = "UIBossBattleResultWin";
    private const string LossLocalizationID = "UIBossBattleResultLoss";
    private const string NextLocalizationID = "UIBossBattleResultNext";
    private const string RetryLocalizationID = "UIBossBattleResultRetry";
    private const string GiveUpLocalizationID = "UIBossBattleResultBtnGiveUp";
    private const string VSLocalizationID = "UIBossBattleResultVS";

    // Use this for initialization
    private void Start()
    {
        // The tunable is looked up by the board manager's descriptive level name; a null result
        // keeps the current value.
        if (GameDataTunables.IsGameDataTunablesEnabled())
        {
            bool? rebattleEnabled;
            GameDataTunables.IsBossRebattleEnabled(Managers.boardManager.levelDescriptiveName, out rebattleEnabled);
            if (rebattleEnabled.HasValue)
            {
                _rebattleEnabled = rebattleEnabled.Value;
            }
        }
        ABTestManager abTestManager = SharedManagers.abTestManager;
        // Registration lets the A/B manager call ApplyABTestVariables; OnDestroy unregisters so no
        // callback reaches a destroyed dialog.
        abTestManager.RegisterTestable(this);
    }

    private void OnDestroy()
    {
        SharedManagers.abTestManager.UnregisterTestable(this);
    }

    /// <summary>
    /// Stores its arguments so ApplyABTestVariables can rebuild the view; each call hides frames
    /// again and starts another score tally.
    /// </summary>
    public void SetBossBattleResult(bool playerWon, int playerPoints, int bossPoints)
    {
        _playerWon = playerWon;
        _playerPoints = playerPoints;
        _bossPoints = bossPoints;

        Dictionary<string, string> localizationValues = new Dictionary<string, string>();
        string bossName = Managers.bossBattleManager.bossMasterPower.GetLocalizedName();

        if (playerWon)
        {
            playerBottomFrame.frame.SetActive(false);
            bossTopFrame.frame.SetActive(false);

            titleText.text = SharedManagers.localizationManager.GetLocalizedString(WinLocalizationID,null);

            giveUpButton.SetActive(false);

            _bossFrame = bossBottomFrame;
            _playerFrame = playerTopFrame;
        }
        else
        {
            playerTopFrame.frame.SetActive(false);
            bossBottomFrame.frame.SetActive(false);

            // The loss title gets the boss name in place of its {MASTER} token.
            localizationValues["{MASTER}"] = bossName;
            titleText.text = SharedManagers.localizationManager.GetLocalizedString(LossLocalizationID, localizationValues);

            // The give-up button shows only on a non-scripted loss with rebattle enabled, and its
            // active state later decides what the confirm button does.
            if (_rebattleEnabled && !Managers.bossBattleManager.scriptedLossParams.isScriptedLoss)
            {
                giveUpButton.SetActive(true);
                giveUpButtonText.text = SharedManagers.localizationManager.GetLocalizedString(GiveUpLocalizationID,null);
            }
            else
            {
                giveUpButton.SetActive(false);
            }

            _bossFrame = bossTopFrame;
            _playerFrame = playerBottomFrame;
        }

        AssignPortraitSprites(playerWon);

        // Both scores start at zero and are filled in by DoScoreTallyUpdate.
        _playerFrame.masterScore.text = ScoreUIController.FormatScoreString(0);
        _playerFrame.masterName.text = Managers.bossBattleManager.playerMasterPower.GetLocalizedName();
        _bossFrame.masterScore.text = ScoreUIController.FormatScoreString(0);
        _bossFrame.masterName.text = bossName;

        // Starts as a localization ID; the rebattle branch replaces it with already-localized
        // text, the boss name inserted at {0} of the rebattle string.
        string defaultRetryStr = RetryLocalizationID;
        // A scripted loss always shows the Next label, whatever the other flags are.
        if (Managers.bossBattleManager.scriptedLossParams.isScriptedLoss)
        {
            confirmButtonText.text = SharedManagers.localizationManager.GetLocalizedString(NextLocalizationID,null);
        }
        else if (!playerWon && _rebattleEnabled)
        {
            string rebattleStr = SharedManagers.localizationManager.GetLocalizedString("RebattleBossLevelBtnID", null);
            defaultRetryStr = String.Format(rebattleStr, bossName);
            confirmButtonText.text = defaultRetryStr;
        }
        else
        {
            confirmButtonText.text = SharedManagers.localizationManager.GetLocalizedString(playerWon ? NextLocalizationID : defaultRetryStr, null);
        }

        DoScoreTally();
    }

    private void AssignPortraitSprites(bool playerWon)
    {
        MasterPower playerMasterPower = Managers.bossBattleManager.playerMasterPower;

        _playerFrame.portrait.atlas = playerMasterPower.portraitAtlas;
        _playerFrame.portrait.spriteName = playerWon ? playerMasterPower.winPortraitSprite : playerMasterPower.lossPortraitSprite;
        _bossFrame.portrait.atlas = bossPortraitAtlas;
        _bossFrame.portrait.spriteName = playerWon ? bossLossPortraitSprite : bossWinPortraitSprite;
    }

    private void DoScoreTally()
    {
        // iTween sends these method names as messages to this game object: SoundScoreTallyStart at
        // start, DoScoreTallyUpdate with the 0 to 1 value each frame, and DoScoreTallyComplete at
        // the end.
        Hashtable tallyParams = new Hashtable();
        tallyParams.Add("from", 0f);
        tallyParams.Add("to", 1f);
        tallyParams.Add("time", scoreTallyTime);
        tallyParams.Add("delay", scoreTallyDelay);
        tallyParams.Add("onstart", "SoundScoreTallyStart");
        tallyParams.Add("onupdate", "DoScoreTallyUpdate");
        tallyParams.Add("onupdatetarget", this.gameObject);
        tallyParams.Add("oncomplete", "DoScoreTallyComplete");
        tallyParams.Add("oncompletetarget", this.gameObject);
         
        iTween.ValueTo(this.gameObject, tallyParams);
    }

    private void SoundScoreTallyStart()
    {
        Managers.soundManager.PlayBossScoreTallyStart(_playerWon);
    }

    private void DoScoreTallyUpdate(float newValue)
    {
        // Scales each final total by tween progress and truncates; for example, 12345 points at
        // 0.5 shows 6172, and the full total appears when the value reaches 1.
        int playerScore = (int)(_playerPoints * newValue);
        int bossScore = (int)(_bossPoints * newValue);

        _playerFrame.masterScore.text = ScoreUIController.FormatScoreString(playerScore);
        _bossFrame.masterScore.text = ScoreUIController.FormatScoreString(bossScore);
    }

    private void DoScoreTallyComplete()
    {
        Managers.soundManager.PlayFeverScoreTallyStop();
        if (_playerWon)
        {
            DoWinScaleTween(_playerFrame);
        }
        else
        {
            // On a loss the boss is the winner, so its name label is the one scaled.
            DoWinScaleTween(_bossFrame);
        }
    }

    private void DoWinScaleTween(BossBattleFrameData winnersFrame)
    {
        Hashtable winScaleParams = new Hashtable();
        winScaleParams.Add("time", scoreScaleTime);
        // Z stays 1 so only the label's width and height grow.
        Vector3 scale = new Vector3(scoreScaleFactor, scoreScaleFactor, 1f);
        winScaleParams.Add("scale", scale);
        winScaleParams.Add("oncomplete", "DoWinScaleTweenComplete");
        winScaleParams.Add("oncompletetarget", this.gameObject);
        
        iTween.ScaleTo(winnersFrame.masterName.gameObject, winScaleParams);
    }

    private void DoWinScaleTweenComplete()
    {
        if (_playerWon)
        {
            // Snaps the winner's name label back to unit scale once the scale tween finishes.
            _playerFrame.masterName.transform.localScale = Vector3.one;
        }
        else
        {
            _bossFrame.masterName.transform.localScale = Vector3.one;
        }
    } 

    public void OnConfirmButtonRelease()
    {
        // The give-up button is active only on a rebattle-eligible loss, so there confirm opens
        // the rebattle purchase; otherwise confirm acts as give up. With no prefab assigned,
        // confirm does nothing in that case.
        if (giveUpButton.active)
        {
            if (purchasePrefab != null)
            {
                GameObject instance = Instantiate(purchasePrefab);
                BossBattlePurchaseConfirmationDialog dialog = instance.GetComponent<BossBattlePurchaseConfirmationDialog>();
                // Confirming the purchase reloads the current level; cancelling closes this dialog
                // as give up does.
                dialog.purchaseConfirmedCallback = PurchaseConfirmedCallback;
                dialog.canceledCallback = PurchaseDeniedCallback;
            }
        }
        else
        {
            OnGiveUpButtonRelease();
        }
    }

    private void PurchaseConfirmedCallback()
    {
        SharedManagers.levelManager.ReloadCurrentLevel();
    }

    private void PurchaseDeniedCallback()
    {
        OnGiveUpButtonRelease();
    }
    
    public void OnGiveUpButtonRelease()
    {
        // Unity defers Destroy to the end of the frame, so OnNext handlers still run while this
        // object exists.
        Destroy(gameObject);
        if (OnNext != null)
        {
            OnNext();
        }
    }

    public string GetABTestResourceID()
    {
        return "abtest_boss_battle";
    }

    public void ApplyABTestVariables(Dictionary<string, string> variables)
    {
        // The text value is converted into _rebattleEnabled, then the whole view is rebuilt from
        // the stored result and points.
        if (variables.ContainsKey(ABTestVariableBossBattleRebattle))
        {
            string rebattleEnabled = variables[ABTestVariableBossBattleRebattle];
            ABTestManager.TryConvertValueAbsolute(rebattleEnabled, ref _rebattleEnabled);
            SetBossBattleResult(_playerWon, _playerPoints, _bossPoints);
        }
    }
}

/// <summary>
/// Serializable so the four frame groups can be wired in the Unity inspector.
/// </summary>
[System.Serializable]
public class BossBattleFrameData
{
    public GameObject frame;
    public UISprite background;
    public UISprite portrait;
    public UILabel masterName;
    public UILabel masterScore;
}
