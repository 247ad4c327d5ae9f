/*
 * Subscribes in Start to three game events and turns them into style shots, all scored through
 * AddStyleShot, which counts the shot, adds style points, shows a splash or pooled text and raises
 * OnStyleShot. When the board enters ShotInProgress every ball starts recording its path; each peg
 * touch by a ball measures that path for the long shot, checks the wall record for the
 * off-the-wall shot, then restarts recording so the next distance counts from this peg.
 * Slide-counter changes are matched against the two slide thresholds, and bonus-bucket blast hits
 * are counted until every back is lit.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Spots the style shots in each shot's events, scores them and tells OnStyleShot:
/// a long shot (a ball travels far before it touches a coloured peg), an off the wall shot (a ball
/// comes straight off a wall onto a coloured peg), extreme and mega extreme slides (a ball slides
/// over that many bricks in a row), and the blast (every bonus bucket lit in the fever).
/// </summary>
public class StyleShotsManager : MonoBehaviour {
	public enum StyleShot {
		LongShot,
		ExtremeSlide,
		MegaExtremeSlide,
		OffTheWall,
		BlastBuckets,
		BossBattleNoOrangePegs
	}

	public event Action<StyleShot> OnStyleShot;

	public int extremeSlidePegCount = 5;
	public int megaExtremeSlidePegCount = 10;
	public float longShotDistance = 10f;
	/// <summary>
	/// Indexed by (int)StyleShot, so the order must match the enum and the array needs an entry for
	/// every value read; BossBattleNoOrangePegs scores 0 unless changed in the inspector.
	/// </summary>
	public int[] styleShotPoints = new int[] { 25000, 25000, 50000, 25000, 50000, 0 };
	public Color styleShotColor = Color.white;
	public GameObject styleShotSplashPrefab;
	public float splashTime = 1.5f;

	/// <summary>
	/// Holds only shots that have happened; a missing key reads as zero.
	/// </summary>
	private Dictionary<StyleShot, int> _styleShotCounts = new Dictionary<StyleShot, int>();
	/// <summary>
	/// The blast fires on the call that makes this equal backs.Length, e.g. the third call with
	/// three backs, and not on later calls, since the test is ==.
	/// </summary>
	private int _blastHits;

	private void Start() {
		Managers.pegManager.OnPegTouched += OnPegTouched;
		Managers.boardManager.OnBallSlideCounterChanged += OnBallSlideCounterChanged;
		Managers.boardManager.OnStateChanged += OnBoardStateChanged;
	}

	public string GetStyleShotName(StyleShot shot, bool plural) {
		// The key is a prefix plus the enum name, e.g. "StyleShotName_LongShot" or
		// "StyleShotNamePlural_LongShot".
		return SharedManagers.localizationManager.GetLocalizedString((plural ? "StyleShotNamePlural_" : "StyleShotName_") + shot);
	}

	public int GetStyleShotCount(StyleShot shot) {
		int count;
		// TryGetValue leaves count at 0 when the shot has no entry.
		_styleShotCounts.TryGetValue(shot, out count);
		return count;
	}

	/// <summary>
	/// Scores a style shot (scaled in a boss battle), shows it at the position and tells OnStyleShot.
	/// </summary>
	public void AddStyleShot(StyleShot shot, int points, Vector3 position, Color color) {
		_styleShotCounts[shot] = GetStyleShotCount(shot) + 1;
		// The score uses boss-scaled points cut to int, e.g. 25000 × 1.5 = 37500, while the log,
		// splash and text below show the unscaled points.
		Managers.scoreManager.AddStylePoints((int)(points * Managers.bossBattleManager.GetStyleShotMultiplier()));
		PDebug.Log("Style shot: " + shot + " (" + points + ")");

		string shotName = GetStyleShotName(shot, false);
		// Without a splash prefab the name and points fall back to pooled game text.
		if (styleShotSplashPrefab != null) {
			GameObject splashObject = (GameObject)Instantiate(styleShotSplashPrefab, position, styleShotSplashPrefab.transform.rotation);
			StyleShotSplash splash = splashObject.GetComponent<StyleShotSplash>();
			splash.nameText.color = color;
			splash.SetText(shotName, points);
			splash.DelayedFadeOut(splashTime, 0.5f, true, 4f);
		} else {
			Managers.gameTextManager.ActivateGameText(shotName + " " + ScoreUIController.FormatScoreString(points),
				position, splashTime, ObjectPoolManager.PoolType.GameText_Score);
		}

		// Listeners run after the shot is counted, scored and shown.
		if (OnStyleShot != null) {
			OnStyleShot(shot);
		}
	}

	public void NotifyBonusBucketBlastHit() {
		_blastHits++;
		BonusBuckets bonusBuckets = Managers.objectRegistry.bonusBuckets;
		if (_blastHits == bonusBuckets.backs.Length) {
			AddStyleShot(StyleShot.BlastBuckets, styleShotPoints[(int)StyleShot.BlastBuckets], bonusBuckets.transform.position, styleShotColor);
		}
	}

	private void OnBoardStateChanged(BoardManager.State state) {
		// Each ball's first peg distance is measured from the point where this recording began.
		if (state == BoardManager.State.ShotInProgress) {
			List<Ball> balls = Managers.boardManager.GetBallList();
			for (int i = 0; i < balls.Count; i++) {
				balls[i].StartRecordingPositions();
			}
		}
	}

	private void OnPegTouched(Peg peg, PhysShape toucher) {
		// Touches by anything whose user data is not a Ball are ignored.
		Ball ball = toucher != null ? toucher.GetUserData() as Ball : null;
		if (ball == null) {
			return;
		}

		// Default and Bonus pegs never earn a long or off-the-wall shot.
		bool coloured = peg.type != Peg.Type.Default && peg.type != Peg.Type.Bonus;
		Vector3 pegPosition = peg.transform.position;
		// A long shot scores only while the ball's longShotCounter is zero, and raising it stops a
		// second one while it stays non-zero. E.g. a path of 10 reaching a coloured peg meets the
		// default 10.
		if (coloured && ball.longShotCounter == 0 && GetTravelledDistance(ball, pegPosition) >= longShotDistance) {
			ball.longShotCounter++;
			AddStyleShot(StyleShot.LongShot, styleShotPoints[(int)StyleShot.LongShot], pegPosition, styleShotColor);
		}
		// Any entry in wallBallPositions makes this coloured peg off the wall, and clearing it
		// means a later peg needs new entries; one touch can score both this and a long shot.
		if (coloured && ball.wallBallPositions.Count > 0) {
			ball.wallBallPositions.Clear();
			AddStyleShot(StyleShot.OffTheWall, styleShotPoints[(int)StyleShot.OffTheWall], pegPosition, styleShotColor);
		}
		// Restarted on every ball touch, coloured or not, so distance always counts from the last
		// peg touched.
		ball.StartRecordingPositions();
	}

	private static float GetTravelledDistance(Ball ball, Vector3 position) {
		List<Vector3> positions = ball.GetRecordedPositions();
		float distance = 0f;
		for (int i = 1; i < positions.Count; i++) {
			// Vector3 converts to Vector2 here, so z is dropped.
			distance += Vector2.Distance(positions[i - 1], positions[i]);
		}
		if (positions.Count > 0) {
			// E.g. recorded (0,0) and (3,4) with the peg at (3,10): 5 + 6 = 11. An empty record
			// gives 0.
			distance += Vector2.Distance(positions[positions.Count - 1], position);
		}
		return distance;
	}

	private void OnBallSlideCounterChanged(Ball ball, Peg peg) {
		// Exact matches fire once as the counter reaches 5 and 10; a counter that skips past a
		// threshold scores nothing, and if both counts were equal only the extreme slide would
		// fire.
		if (ball.slideCounter == extremeSlidePegCount) {
			AddStyleShot(StyleShot.ExtremeSlide, styleShotPoints[(int)StyleShot.ExtremeSlide], peg.transform.position, styleShotColor);
		} else if (ball.slideCounter == megaExtremeSlidePegCount) {
			AddStyleShot(StyleShot.MegaExtremeSlide, styleShotPoints[(int)StyleShot.MegaExtremeSlide], peg.transform.position, styleShotColor);
		}
	}
}
