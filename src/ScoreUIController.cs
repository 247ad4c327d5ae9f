using System.Collections.Generic;
using UnityEngine;

public class ScoreUIController : MonoBehaviour
{
    public static string FormatScoreString(int score)
    {
        return Platform.FormatNumber(score);
    }

    public void SetUpdateScoreTotal(bool updateScoreTotal)
    {
        _updateScoreTotal = updateScoreTotal;
    }

    public void UpdateUI(bool forceUpdate = false)
    {
        ScoreManager scoreManager = Managers.scoreManager;

        // Update the total score portion of the UI.
        if (_updateScoreTotal || forceUpdate)
        {
            // Remove fever points from the score since it gets added directly by ForceFeverProcMaster and is accounted for in the UI.
            int totalScore = scoreManager.runningTotalScore - scoreManager.feverPoints;
            scoreTotal.text = FormatScoreString(totalScore);
            scoreTotal.Commit();
        }

        // Update the score tally portion of the UI
        int scorePerPeg = scoreManager.scorePerPeg;
        int scoredPegCount = scoreManager.scoredPegCount;
        if (
               Managers.boardManager.state == BoardManager.State.ShotComplete    // make sure the shot is this frame
            && scorePerPeg > 0                                                                              // make sure there are some points to tally
            && scoredPegCount > 0                                                                           // make sure there was a peg hit
            && !Managers.feverManager.IsFeverModeActive()                                     // make sure fever mode isn't turned on
            && !Managers.boardManager.IsLevelFinished()                                       // make sure the normal score tally isn't being skipped (ie - level end)
            )
        {
            // Set up the tally text elements.
            scoreTallyUpper.gameObject.SetActive(true);
            scoreTallyLower.gameObject.SetActive(true);
            LocalizationManager localizationManager = LocalizationManager.GetInstance();
            var localizationTokens = new Dictionary<string, string>();
            localizationTokens.Add("{SCORE}", FormatScoreString(scorePerPeg));
            localizationTokens.Add("{COUNT}", scoredPegCount.ToString());
            string upperlocalizationTag = (scoredPegCount > 1) ? ScoreTallyMultiPegKey : ScoreTallySinglePegKey;
            scoreTallyUpper.text = localizationManager.GetLocalizedString(upperlocalizationTag, localizationTokens);
            scoreTallyUpper.Commit();
            int ballScore = scoreManager.ballScore;
            scoreTallyLower.text = (ballScore > 0) ? FormatScoreString(ballScore) : string.Empty;
            scoreTallyLower.Commit();

            // Do we have any style points?
            int stylePoints = scoreManager.ballStylePoints;
            if (stylePoints > 0)
            {
                localizationTokens.Clear();
                localizationTokens.Add("{SCORE}", FormatScoreString(stylePoints));
                scoreTallyStyle.gameObject.SetActive(true);
                scoreTallyStyle.text = localizationManager.GetLocalizedString(ScoreTallyStylePointsKey, localizationTokens);
                scoreTallyStyle.Commit();
            }
        }
        else
        {
            // Hide the score tally when there's nothing to report (eg - no pegs hit, master power advantage active).
            scoreTallyUpper.gameObject.SetActive(false);
            scoreTallyLower.gameObject.SetActive(false);
            scoreTallyStyle.gameObject.SetActive(false);
        }
    }

    public void ActivateScoreText(int score, Vector3 position, bool isBoost)
    {
        // Make a game text above the specific location to show the change in score.
        string scoreText = FormatScoreString(score);
        Vector3 textPosition = position + (Vector3)scoreTextOffset;
        GameTextController boardGameText = Managers.gameTextManager.ActivateGameText(scoreText,
                                                                                                                                                textPosition,
                                                                                                                                                scoreDisplayTime,
                                                                                                                                                ObjectPoolManager.PoolType.GameText_Score);

        if (isBoost)
        {
            Vector3 endPosition = position - (Vector3)scoreTextOffset;
            boardGameText = Managers.gameTextManager.ActivateGameTextAsync(scoreDisplayTime,
                                                                                                                         SharedManagers.localizationManager.GetLocalizedString("PointBoostID", null),
                                                                                                                         textPosition,
                                                                                                                         scoreDisplayTime,
                                                                                                                         ObjectPoolManager.PoolType.GameText_PurplePeg);
            boardGameText.SetPositionTween(textPosition, endPosition, 1f);
        }
    }

    public tk2dTextMesh scoreTotal;

    public tk2dTextMesh scoreTallyUpper;

    public tk2dTextMesh scoreTallyLower;
    
    public tk2dTextMesh scoreTallyStyle;

    public Color scoreColor = Color.white;

    public Color scoreBoostColor = Color.white;

    public Color masterPowerColor = Color.white;

    public Vector2 scoreTextOffset;

    public float scoreDisplayTime;

    private bool _updateScoreTotal = true;

    private const string ScoreTallyMultiPegKey = "ScoreTallyMultiPeg";

    private const string ScoreTallySinglePegKey = "ScoreTallySinglePeg";
    
    private const string ScoreTallyStylePointsKey = "ScoreTallyStylePoints";
}
