/*
 * Tracks one side's score, player or boss, for each shot and for the level. Peg touches add to a
 * per-shot pool whose value grows with the number of pegs hit, and the ReadyToShoot board state
 * commits the running total and clears the per-shot counters. It also sets the multiplier from
 * cleared red pegs and grants free balls at shot-score thresholds. Star thresholds are built in
 * Awake and may then be adjusted by A/B test variables. The level total and the multiplier state
 * persist through Serialize and Deserialize.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class ScoreManager : PeggleSerializableManager, ABTestable
{
    #region Constants

    private const string ABTestVariableStarThreshold1Absolute = "star_threshold_1_absolute";
    private const string ABTestVariableStarThreshold2Absolute = "star_threshold_2_absolute";
    private const string ABTestVariableStarThreshold3Absolute = "star_threshold_3_absolute";
    private const string ABTestVariableStarThreshold1Multiplier = "star_threshold_1_multiplier";
    private const string ABTestVariableStarThreshold2Multiplier = "star_threshold_2_multiplier";
    private const string ABTestVariableStarThreshold3Multiplier = "star_threshold_3_multiplier";

    private const string ABTestVariableFreeBallThreshold1Absolute = "free_ball_threshold_1_absolute";
    private const string ABTestVariableFreeBallThreshold2Absolute = "free_ball_threshold_2_absolute";
    private const string ABTestVariableFreeBallThreshold3Absolute = "free_ball_threshold_3_absolute";
    private const string ABTestVariableFreeBallThreshold1Multiplier = "free_ball_threshold_1_multiplier";
    private const string ABTestVariableFreeBallThreshold2Multiplier = "free_ball_threshold_2_multiplier";
    private const string ABTestVariableFreeBallThreshold3Multiplier = "free_ball_threshold_3_multiplier";

    /// <summary>
    /// InitStarThresholds and the free-ball clamp use the round-up values as the minimum step
    /// between consecutive thresholds, and the star clamp in ApplyABTestVariables uses
    /// MinStarThresholdInitialGap; the round-up values also go to the A/B multiplier conversion.
    /// </summary>
    private const int MinStarThreshold = 0;
    private const int StarThresholdRoundUpValue = 1000;
    private const int MinFreeBallThreshold = 0;
    private const int FreeBallThresholdRoundUpValue = 1000;
    private const int MinStarThresholdInitialGap = 1000;

    /// <summary>
    /// Used by InitStarThresholds to replace any star threshold that is zero or negative.
    /// </summary>
    private const int DefaultStarThreshold1 = 100000;
    private const int DefaultStarThreshold2 = 200000;
    private const int DefaultStarThreshold3 = 300000;

    #endregion

    public int PegScoreDefault = 10;
    public int PegScoreDefaultFever = 1000;
    public int PegScoreRed = 100;
    public int PegScorePurple = 500;
    public int PegScorePurpleFever = 10000;
    public float pegScoreFeverBallMultiplier = 0.1f;
    /// <summary>
    /// Indexed by the number of red pegs cleared. A positive entry becomes the new multiplier,
    /// while a zero entry or an index past the end keeps the current one.
    /// </summary>
    public int[] multiplierThresholds;
    /// <summary>
    /// Shot-score targets tested in order by CheckForFreeBall; A/B variables can change entries 0
    /// to 2, which then need to exist.
    /// </summary>
    public int[] freeBallThresholds;
    /// <summary>
    /// Five entries built by InitStarThresholds: 0, the three star thresholds, and the third
    /// repeated at the end.
    /// </summary>
    [NonSerialized]
    public int[] starThresholds;
    public bool suppressGameText;
    public bool isPlayerScoreManager = true;
    public int starThreshold1 = DefaultStarThreshold1;
    public int starThreshold2 = DefaultStarThreshold2;
    public int starThreshold3 = DefaultStarThreshold3;
    public int maxMinigamePoints = 10000;

    /// <summary>
    /// _multiplierIndex holds the red-peg count when it was last set. _freeBallIndex is the next
    /// free-ball threshold to test, or -1 once the last one has been granted.
    /// </summary>
    private int _multiplier = 1;
    private int _multiplierIndex = 0;
    private int _freeBallIndex = 0;
    /// <summary>
    /// _scorePerPeg is the sum of every peg value touched this shot, not one peg's value.
    /// _accumulatedBallScore is that sum times _accumulatedPegCount.
    /// </summary>
    private int _scorePerPeg;
    private int _scoredPegCount;
    private int _ballScore;
    private int _score;
    private int _accumulatedBallScore;
    private int _accumulatedPegCount;
    private int _ballStylePoints;
    private int _totalStylePoints;
    private int _feverPoints;
    private int _minigamePoints;
    /// <summary>
    /// _runningTotalScore is the live level total, including the shot in progress. _score is the
    /// total as committed at the last ReadyToShoot.
    /// </summary>
    private int _runningTotalScore;
    private bool _detailedScoreInfoEnabled;
    private string _detailedScoreInfoPrefix = string.Empty;

    private Vector3 _scoreTextOffset = new Vector3(0.0f, 0.0f, -0.1f);

    public event Action OnMultiplierChanged;
    public event Action OnMinigamePointsChanged;

    public int runningTotalScore
    {
        get { return _runningTotalScore; }
    }

    public int scorePerPeg
    {
        get { return _scorePerPeg; }
    }

    public int scoredPegCount
    {
        get { return _scoredPegCount; }
    }

    public int ballScore
    {
        get { return _ballScore; }
    }

    /// <summary>
    /// Setting this writes both the committed and the live total, so they agree afterwards.
    /// </summary>
    public int score
    {
        get { return _score; }

        set
        {
            _score = value;
            _runningTotalScore = value;
        }
    }

    public int accumulatedBallScore
    {
        get { return _accumulatedBallScore; }
    }

    public int ballStylePoints
    {
        get { return _ballStylePoints; }
    }

    public int feverPoints
    {
        get { return _feverPoints; }
    }

    public int minigamePoints
    {
        get { return _minigamePoints; }
    }

    public override SerializableManagerType serializableType
    {
        // Lets one class persist as either the player's or the boss's manager, depending on the
        // inspector flag.
        get { return isPlayerScoreManager ? SerializableManagerType.PlayerScoreManager : SerializableManagerType.BossScoreManager; }
    }

    protected override void Awake()
    {
        base.Awake();

        // Get and cap the star thresholds

        InitStarThresholds();

        // Overwrite 2nd star score threshold from game data if enabled.
        if (GameDataTunables.IsGameDataTunablesEnabled())
        {
            // Only the array slot at index 1, which InitStarThresholds filled from starThreshold1,
            // is replaced. The starThreshold fields keep their values.
            int? scoreThreshold2;
            GameDataTunables.GetLevelScoreThreshold(Managers.boardManager.levelDescriptiveName, out scoreThreshold2);
            if (scoreThreshold2.HasValue && scoreThreshold2.HasValue)
            {
                starThresholds[1] = scoreThreshold2.Value;
            }
        }

        // Registration comes after starThresholds is built, because ApplyABTestVariables writes
        // into that array.
        SharedManagers.abTestManager.RegisterTestable(this);
    }

    void OnDestroy()
    {
        SharedManagers.abTestManager.UnregisterTestable(this);
    }

    /// <summary>
    /// For example, with starThreshold1 = 150000 and starThreshold2 = 120000, the second becomes
    /// 151000. Each threshold is checked only against the one before it, after that one has been
    /// defaulted.
    /// </summary>
    private void InitStarThresholds()
    {
        if (starThreshold1 <= 0)
        {
            starThreshold1 = DefaultStarThreshold1;
        }
        if (starThreshold2 <= 0)
        {
            starThreshold2 = DefaultStarThreshold2;
        }
        else if (starThreshold2 < starThreshold1)
        {
            starThreshold2 = starThreshold1 + StarThresholdRoundUpValue;
        }
        if (starThreshold3 <= 0)
        {
            starThreshold3 = DefaultStarThreshold3;
        }
        else if (starThreshold3 < starThreshold2)
        {
            starThreshold3 = starThreshold2 + StarThresholdRoundUpValue;
        }

        starThresholds = new int[] { 0, starThreshold1, starThreshold2, starThreshold3, starThreshold3 };
    }

    /// <summary>
    /// The handlers subscribed here are removed in OnDisable, so a disabled manager does not score.
    /// </summary>
    void OnEnable()
    {
        Managers.pegManager.OnPegTouched += OnPegTouched;
        Managers.pegManager.OnPegRemoved += OnPegRemoved;
        Managers.boardManager.OnStateChanged += OnBoardStateChanged;
        Managers.objectRegistry.scoreUI.UpdateUI(true);

        UpdateDetailedScoreInfoPreference();
    }

    void OnDisable()
    {
        Managers.pegManager.OnPegTouched -= OnPegTouched;
        Managers.pegManager.OnPegRemoved -= OnPegRemoved;
        Managers.boardManager.OnStateChanged -= OnBoardStateChanged;
    }

    /// <summary>
    /// Only the level total and the multiplier and free-ball state are written. The order must
    /// match Deserialize exactly.
    /// </summary>
    public override void Serialize(BinaryWriter writer)
    {
        base.Serialize(writer);

        writer.Write(_runningTotalScore);
        writer.Write(_multiplier);
        writer.Write(_multiplierIndex);
        writer.Write(_freeBallIndex);
    }

    public override void Deserialize(BinaryReader reader)
    {
        base.Deserialize(reader);

        // Reads in the same order that Serialize writes.
        _runningTotalScore = reader.ReadInt32();
        _multiplier = reader.ReadInt32();
        _multiplierIndex = reader.ReadInt32();
        _freeBallIndex = reader.ReadInt32();

        // Refreshes whichever score display belongs to this side.
        if (isPlayerScoreManager)
        {
            Managers.objectRegistry.playerScoreUI.UpdateUI(false);
        }
        else
        {
            Managers.objectRegistry.bossScoreUI.UpdateUI(false);
        }
    }

    /// <summary>
    /// Walks down from _multiplierIndex and stops at the first in-range positive threshold; index 0
    /// is never tested. For example, with thresholds {0,0,0,2,0,0} and index 5, indices 5 and 4 are
    /// counted, index 3 stops the walk, and the result is 2.
    /// </summary>
    public int GetPegCountSinceLastMultiplier()
    {
        int pegCount = 0;

        for (int i = _multiplierIndex; i > 0; i--)
        {
            if (i < multiplierThresholds.Length && multiplierThresholds[i] > 0)
            {
                break;
            }

            pegCount++;
        }

        return pegCount;
    }

    private void OnPegTouched(Peg peg, PhysShape toucher)
    {
        int pegScore = PegScoreDefault;
        bool isPurple = false;
        bool isFeverMode = Managers.feverManager.IsFeverModeActive();

        // When refillPegs is set, the multiplier is left as it was.
        if (!Managers.curatedRandomnessManager.refillPegs)
        {
            // The red pegs cleared so far select the multiplier entry. For example, 10 initial red
            // pegs with 7 left gives index 3.
            _multiplierIndex = Managers.pegManager.actualInitialRedPegsCount - Managers.pegManager.GetNumberOfRedPegsLeft();
            if (_multiplierIndex < multiplierThresholds.Length &&
                multiplierThresholds[_multiplierIndex] > 0)
            {
                _multiplier = multiplierThresholds[_multiplierIndex];

                if (OnMultiplierChanged != null)
                {
                    OnMultiplierChanged();
                }
            }
        }

        // Fever mode uses fixed fever values and ignores the multiplier.
        if (isFeverMode)
        {
            Ball ball = toucher != null ? toucher.GetUserData() as Ball : null;
            bool isFeverBall = ball != null ? ball.isFeverBall : false;

            if (peg.type == Peg.Type.Purple)
            {
                pegScore = PegScorePurpleFever;
                isPurple = true;
            }
            else
            {
                pegScore = PegScoreDefaultFever;
            }

            if (isFeverBall)
            {
                // The cast truncates: with 0.1 and 1000 the score is 100, and for a purple peg,
                // 0.1 of 10000 gives 1000.
                pegScore = (int)(pegScoreFeverBallMultiplier * (float)pegScore);
            }
        }
        else
        {
            // Types other than Red and Purple keep PegScoreDefault.
            switch (peg.type)
            {
                case Peg.Type.Red:
                {
                    pegScore = PegScoreRed;
                    break;
                }
                case Peg.Type.Purple:
                {
                    pegScore = PegScorePurple;
                    isPurple = true;
                    break;
                }
            }

            pegScore *= _multiplier;
        }

        _scorePerPeg += pegScore;
        _accumulatedPegCount += 1;

        int oldRunningTotalScore = _runningTotalScore;
        // The delta is the new product minus the old one. For three pegs worth 10, 10 and 100, the
        // running total rises by 10, then 30 (20 × 2 − 10), then 320 (120 × 3 − 40), for 360 in
        // all.
        _runningTotalScore += ((_scorePerPeg * _accumulatedPegCount) - _accumulatedBallScore);
        _accumulatedBallScore = _scorePerPeg * _accumulatedPegCount;

        if (_detailedScoreInfoEnabled)
        {
            int sscoreDelta = _runningTotalScore - oldRunningTotalScore;
            string pegType = peg.type + (isFeverMode ? " Fever" : string.Empty);
            PDebug.Log(_detailedScoreInfoPrefix + "PEG points " + sscoreDelta +
                       ", accumulatedBallScore " + _accumulatedBallScore +
                       ", runningTotalScore " + _runningTotalScore +
                       "\npegType " + pegType +
                       ", scorePerPeg " + _scorePerPeg +
                       ", pegScore " + pegScore +
                       ", multiplier " + _multiplier +
                       ", accumulatedPegCount " + _accumulatedPegCount);
        }

        // Runs after _accumulatedBallScore is updated, so it tests the score that includes this
        // peg.
        CheckForFreeBall();

        ScoreUIController scoreUI = Managers.objectRegistry.scoreUI;
        if (!suppressGameText)
        {
            // The popup shows the peg's own value, not the running-total delta.
            scoreUI.ActivateScoreText(pegScore, peg.transform.position + _scoreTextOffset, isPurple);
        }
        scoreUI.UpdateUI(false);
    }

    /// <summary>
    /// Grants at most one free ball per call, and none in fever mode. Since _freeBallIndex starts
    /// at 0, freeBallThresholds needs at least one entry.
    /// </summary>
    private void CheckForFreeBall()
    {
        if (Managers.feverManager.IsFeverModeActive())
        {
            return;
        }

        // For example, with thresholds {25000, 50000} and a shot score of 60000, one call grants
        // only the first ball; the next peg touch grants the second.
        if (_freeBallIndex >= 0 && _accumulatedBallScore >= freeBallThresholds[_freeBallIndex])
        {
            int ballThrowScore = freeBallThresholds[_freeBallIndex];
            Managers.boardManager.GrantFreeBall(true, null, "score_bonus", ballThrowScore);
            _freeBallIndex++;
            if (_freeBallIndex >= freeBallThresholds.Length)
            {
                // -1 marks every threshold as used, so the test above fails until ReadyToShoot
                // resets the index.
                _freeBallIndex = -1;
            }
        }
    }

    public int GetMultiplier()
    {
        return _multiplier;
    }

    internal int GetMultiplierIndex()
    {
        return _multiplierIndex;
    }

    internal int[] GetMultiplierThresholds()
    {
        return multiplierThresholds;
    }

    /// <summary>
    /// Each removed peg adds the current per-shot sum, so a peg removed later in a shot counts for
    /// more.
    /// </summary>
    private void OnPegRemoved(Peg peg)
    {
        _ballScore += _scorePerPeg;
        _scoredPegCount++;

        Managers.objectRegistry.scoreUI.UpdateUI(false);
    }

    /// <summary>
    /// Start of a new shot: the live total becomes the committed score and the per-shot counters
    /// clear. The multiplier is kept across shots.
    /// </summary>
    private void OnBoardStateChanged(BoardManager.State currentState)
    {
        if (currentState == BoardManager.State.ReadyToShoot)
        {
            _score = _runningTotalScore;
            _ballScore = 0;
            _scorePerPeg = 0;
            _scoredPegCount = 0;
            _accumulatedPegCount = 0;
            _accumulatedBallScore = 0;
            _ballStylePoints = 0;
            // Free-ball thresholds start again from the first one on every shot.
            _freeBallIndex = 0;
        }

        Managers.objectRegistry.scoreUI.UpdateUI(false);
    }

    /// <summary>
    /// Same reset as ReadyToShoot, but _freeBallIndex is kept, so free balls already granted this
    /// shot are not granted again.
    /// </summary>
    public void ResetBallScore()
    {
        _score = _runningTotalScore;
        _ballScore = 0;
        _scorePerPeg = 0;
        _scoredPegCount = 0;
        _accumulatedPegCount = 0;
        _accumulatedBallScore = 0;
        _ballStylePoints = 0;
    }

    /// <summary>
    /// Style points reach the live total at once; _score picks them up at the next ReadyToShoot.
    /// </summary>
    public void AddStylePoints(int points)
    {
        _ballStylePoints += points;
        _totalStylePoints += points;
        _runningTotalScore += points;

        Managers.objectRegistry.scoreUI.UpdateUI(false);

        if (_detailedScoreInfoEnabled)
        {
            PDebug.Log(_detailedScoreInfoPrefix + "STYLE points " + points +
                       ", totalStylePoints " + _totalStylePoints +
                       ", runningTotalScore " + _runningTotalScore);
        }
    }

    /// <summary>
    /// Unlike style points, fever points also go straight into _score and _ballScore.
    /// </summary>
    public void AddFeverPoints(int points)
    {
        _score += points;
        _feverPoints += points;
        _ballScore += points;
        _runningTotalScore += points;

        Managers.objectRegistry.scoreUI.UpdateUI(false);

        if (_detailedScoreInfoEnabled)
        {
            PDebug.Log(_detailedScoreInfoPrefix + "FEVER points " + points +
                       ", totalFeverPoints " + _feverPoints +
                       ", runningTotalScore " + _runningTotalScore);
        }
    }

    /// <summary>
    /// Points are capped at maxMinigamePoints in total. For example, with a cap of 10000 and 9500
    /// already earned, adding 1000 adds only 500.
    /// </summary>
    public void AddMinigamePoints(int points)
    {
        if (_minigamePoints >= maxMinigamePoints)
        {
            return;
        }

        int pointsToAdd = Math.Min(points, maxMinigamePoints - _minigamePoints);
        _minigamePoints += pointsToAdd;
        _runningTotalScore += pointsToAdd;

        Managers.objectRegistry.scoreUI.UpdateUI(false);

        if (OnMinigamePointsChanged != null)
        {
            OnMinigamePointsChanged();
        }

        if (_detailedScoreInfoEnabled)
        {
            PDebug.Log(_detailedScoreInfoPrefix + "MINIGAME points " + pointsToAdd +
                       ", totalMinigamePoints " + _minigamePoints +
                       ", runningTotalScore " + _runningTotalScore);
        }
    }

    #region ABTestable

    /// <summary>
    /// Null is returned as the resource id.
    /// </summary>
    public string GetABTestResourceID()
    {
        return null;
    }

    /// <summary>
    /// Keys that match none of the cases are ignored. The clamps below then run on every call, even
    /// when no key matched.
    /// </summary>
    public void ApplyABTestVariables(Dictionary<string, string> variables)
    {
        foreach (string key in variables.Keys)
        {
            string value = variables[key];
            switch (key)
            {
                case ABTestVariableStarThreshold1Absolute:
                    ABTestManager.TryConvertValueAbsolute(value, ref starThresholds[1], MinStarThreshold);
                    break;
                case ABTestVariableStarThreshold2Absolute:
                    ABTestManager.TryConvertValueAbsolute(value, ref starThresholds[2], MinStarThreshold);
                    break;
                case ABTestVariableStarThreshold3Absolute:
                    ABTestManager.TryConvertValueAbsolute(value, ref starThresholds[3], MinStarThreshold);
                    break;
                case ABTestVariableStarThreshold1Multiplier:
                    ABTestManager.TryConvertValueMultiplier(value, ref starThresholds[1], MinStarThreshold, StarThresholdRoundUpValue);
                    break;
                case ABTestVariableStarThreshold2Multiplier:
                    ABTestManager.TryConvertValueMultiplier(value, ref starThresholds[2], MinStarThreshold, StarThresholdRoundUpValue);
                    break;
                case ABTestVariableStarThreshold3Multiplier:
                    ABTestManager.TryConvertValueMultiplier(value, ref starThresholds[3], MinStarThreshold, StarThresholdRoundUpValue);
                    break;

                case ABTestVariableFreeBallThreshold1Absolute:
                    ABTestManager.TryConvertValueAbsolute(value, ref freeBallThresholds[0], MinFreeBallThreshold);
                    break;
                case ABTestVariableFreeBallThreshold2Absolute:
                    ABTestManager.TryConvertValueAbsolute(value, ref freeBallThresholds[1], MinFreeBallThreshold);
                    break;
                case ABTestVariableFreeBallThreshold3Absolute:
                    ABTestManager.TryConvertValueAbsolute(value, ref freeBallThresholds[2], MinFreeBallThreshold);
                    break;
                case ABTestVariableFreeBallThreshold1Multiplier:
                    ABTestManager.TryConvertValueMultiplier(value, ref freeBallThresholds[0], MinFreeBallThreshold, FreeBallThresholdRoundUpValue);
                    break;
                case ABTestVariableFreeBallThreshold2Multiplier:
                    ABTestManager.TryConvertValueMultiplier(value, ref freeBallThresholds[1], MinFreeBallThreshold, FreeBallThresholdRoundUpValue);
                    break;
                case ABTestVariableFreeBallThreshold3Multiplier:
                    ABTestManager.TryConvertValueMultiplier(value, ref freeBallThresholds[2], MinFreeBallThreshold, FreeBallThresholdRoundUpValue);
                    break;
            }
        }

        // Restore chronological order.

        // Clamp from below and into valid increasing ordered sequence only
        starThresholds[0] = MinStarThreshold;
        int starThresholdsLength = starThresholds.Length;
        int starThresholdsClampLength = starThresholdsLength - 1;   // keep starThresholds[starsThresholds.Length - 1] the same / i.e. eventually clamped.
        // Raises entries 2 to Length − 2 to at least the previous entry plus the gap; index 1 is
        // not raised here. For example, {0, 150000, 120000, 300000} becomes 151000 at index 2 and
        // keeps 300000 at index 3.
        for (int i = 2; i < starThresholdsClampLength; i++)
        {
            starThresholds[i] = Math.Max(starThresholds[i], starThresholds[i-1] + MinStarThresholdInitialGap);
        }
        // The last slot is copied from the one before it, keeping the five-entry layout that
        // InitStarThresholds set up.
        starThresholds[starThresholdsLength-1] = starThresholds[starThresholdsLength-2];

        // Clamp from below and into valid increasing ordered sequence
        // note the first threshold is at index 0
        int freeBallsThresholdLength = freeBallThresholds.Length;
        // For example, {25000, 20000, 0} becomes {25000, 26000, 27000}.
        for (int i = 1; i < freeBallsThresholdLength; i++)
        {
            freeBallThresholds[i] = Math.Max(freeBallThresholds[i], freeBallThresholds[i-1] + FreeBallThresholdRoundUpValue);
        }
    }

    #endregion

    /// <summary>
    /// The prefix changes only while logging is enabled, and it names the player or boss side only
    /// during a boss battle.
    /// </summary>
    public void UpdateDetailedScoreInfoPreference()
    {
        _detailedScoreInfoEnabled = Preferences.GetPreference("Detailed score info logs");
        if (_detailedScoreInfoEnabled)
        {
            if (Managers.bossBattleManager.isBossBattleActive)
            {
                _detailedScoreInfoPrefix = "SCORE INFO" + (this.isPlayerScoreManager ? "(Player): " : "(Boss): ");
            }
            else
            {
                _detailedScoreInfoPrefix = "SCORE INFO: ";
            }
        }
    }
}
