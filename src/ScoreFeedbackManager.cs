using System;
using UnityEngine;

/// <summary>
/// Let the user know their shot score is awesomesauce!
/// </summary>
public class ScoreFeedbackManager : MonoBehaviour
{
    public GameObject[] feedbackPrefabs;
    public int[] feedbackThresholds;
    public float feedbackDuration;

    private Func<bool> _delayCondition;

    void Awake()
    {
        Managers.boardManager.OnStateChanged += ShowFeedbackForCurrentShotScore;
    }

    /// <summary>
    /// Delays showing feedback until a condition is true.
    /// </summary>
    public void DelayFeedbackUntil(Func<bool> condition)
    {
        _delayCondition = condition;
    }

    public void ShowFeedbackForCurrentShotScore(BoardManager.State currentState)
    {
        // only bother showing ScoreFeedbackImage if its the shooter phase.
        if (currentState != BoardManager.State.ShotComplete)
        {
            return;
        }

        int score = Managers.scoreManager.ballScore + Managers.scoreManager.ballStylePoints;
        ShowFeedbackForScore(score);
    }

    public void ShowFeedbackForScore(int score)
    {
        if (Managers.feverManager.IsFeverModeActive())
        {
            return;
        }

        if (_delayCondition != null && !_delayCondition())
        {
            // Wait till the condition is true, then come back.
            // _delayCondition can be changed before the actual function call, hence "score" in closure.
            this.InvokeWhenConditionIsTrue(
                () =>
                {
                    ShowFeedbackForScore(score);
                    _delayCondition = null;
                },
                _delayCondition);
            return;
        }

        GameObject feedbackPrefab = null;
        for (int i = 0; i < feedbackThresholds.Length; i++)
        {
            if (score < feedbackThresholds[i])
            {
                break;
            }
            feedbackPrefab = feedbackPrefabs[i];
        }

        if (feedbackPrefab != null)
        {
            Managers.effectManager.DisplayFeedbackImage(feedbackPrefab, feedbackPrefab.transform.position, feedbackDuration, false, 0.65f);
            Managers.objectRegistry.primaryShooter.PlayReactionAnimation(CharacterAnimation.State.ShooterExcited);
        }
    }
}
