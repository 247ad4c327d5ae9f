// Level play from the start: the intro, aiming and firing, hits and scores, free balls, the coin flip, the fever and
// the won level, the lost level, pause, restart and fast forward, the stuck ball, the obstacles and the level's meters.
// Small layouts in host/levels (lv_*.txt) put what a test needs below the cannon.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Each fact starts or enters a level and drives it with Play.Do commands (aim, tap, wait, frames,
/// press) and EngineDriver steps. It then checks the board's state, the peg lists, the scores and
/// the screen text that Play.Do returns.
/// </summary>
public class LevelTests {
	[Fact]
	public void ALevelStartsThroughItsIntroAndObjectiveBannerToTheFirstShot() {
		string screen = Play.Start("level001");
		Assert.Contains("GUIIntroDialog", screen);
		Assert.Contains("levelNameText: 2. Obstacle Course", screen);
		Assert.Contains("objectivesText1: Clear 6 orange pegs", screen);
		Assert.Equal(BoardManager.State.IntroDialog, Board.state);
		Assert.Null(Commands.Find("singleTextButton")); // no master credits: their description stays hidden
		Play.ReadTutorial();
		screen = Play.Do("press playButton");
		Assert.Contains("ObjectiveBanner", screen);
		Assert.Contains("text: Clear 6 orange pegs", screen);
		Assert.Equal(BoardManager.State.ObjectiveBanner, Board.state);
		// RunUntil reports whether the condition held within its limit, so wrapping it in
		// Assert.True turns a timeout into a failure instead of a later, less clear one.
		Assert.True(EngineDriver.RunUntil(() => Board.state == BoardManager.State.ReadyToShoot, 600));
		// After sixty more frames the banner is gone from the screen text.
		Assert.DoesNotContain("ObjectiveBanner", Play.Do("frames 60"));
		Assert.Equal(6, Pegs.redPegsAndBricks.Count);
		Assert.Single(Pegs.greenPegsAndBricks);
		Assert.Single(Pegs.allPegsAndBricks.FindAll(p => p.type == Peg.Type.Purple));
		Assert.Empty(Play.Errors);
	}

	[Fact]
	public void PegsAreColouredAsTheLayoutAllows() {
		// The names are sorted before comparing, so the check holds whatever order the manager
		// keeps its orange pegs in.
		Enter("lv_score");
		// Four orange pegs are asked for: the two forced ones get it, the disallowed ones never do.
		Assert.Equal(new[] { "peg0", "peg1" }, Pegs.redPegsAndBricks.ConvertAll(p => p.name).ToArray().OrderBy(n => n));
	}

	[Fact]
	public void AimingTurnsTheCannonAndATapFiresTheBall() {
		Enter("level001");
		Play.Do("aim 25");
		// The angle is compared to one decimal place, matching the "angle: 25.0" the screen shows.
		Assert.Equal(25f, LevelInput.Angle, 1);
		Assert.Contains("angle: 25.0", Play.Do("screen"));
		Play.Do("tap");
		// The count falls to 9 as the shot starts, and exactly one ball is in play.
		Assert.Equal(9, Board.ballCount);
		Assert.Equal(BoardManager.State.ShotInProgress, Board.state);
		Ball ball = Assert.Single(Board.GetBallList());
		Vector3 from = ball.transform.position;
		EngineDriver.RunFrames(10);
		// Within ten frames the ball has moved right and down from where it was fired.
		Assert.True(ball.transform.position.x > from.x && ball.transform.position.y < from.y);
	}

	[Fact]
	public void AShotFallsUnderGravityBouncesOffWallsAndPegsAndLeavesBelowTheFloor() {
		Enter("level001");
		Play.Do("aim 70");
		Play.Do("tap");
		Ball ball = Board.GetBallList()[0];
		var touched = new List<Peg>();
		// Only touches by this ball's shape are kept, matched by reference through its user data.
		Pegs.OnPegTouched += (peg, toucher) => { if (toucher.GetUserData() == (object)ball) touched.Add(peg); };
		var path = new List<Vector3>();
		// The loop ends when the ball object is destroyed, which Unity's == reports as null, or
		// after 3000 frames. The next assert fails if the frame cap was what stopped it.
		while (ball != null && path.Count < 3000) { path.Add(ball.transform.position); EngineDriver.Step(); }
		Assert.True(ball == null);
		// Falling: the height drops ever faster before the first bounce; the wall turns the ball back.
		Assert.True(path[1].y - path[2].y < path[5].y - path[6].y);
		// The first frame past x = 5 is taken as the wall hit; wall > 0 also rules out -1, meaning
		// x never got that far. Twenty frames later x is smaller, so the wall turned the ball
		// back.
		int wall = path.FindIndex(p => p.x > 5f);
		Assert.True(wall > 0 && path[wall + 20].x < path[wall].x);
		Assert.NotEmpty(touched);
		// Each peg the ball touched is either already removed or still lit.
		Assert.True(touched.TrueForAll(p => p.IsRemoved || p.IsTouched()));
		// The last recorded position, taken just before the ball went, is below floorY + 1.
		Assert.True(path[path.Count - 1].y < Board.floorY + 1f);
	}

	[Fact]
	public void HitPegsLightUpScoreWithTheMultiplierAndGoAtTheEndOfTheShot() {
		Enter("lv_score");
		Play.Do("aim 0");
		Play.Do("tap");
		Peg orange = Pegs.redPegsAndBricks.Find(p => p.name == "peg0");
		// Runs until the first peg of the shot is touched, so the checks below see the board
		// mid-shot.
		Assert.True(EngineDriver.RunUntil(() => Pegs.pegsTouchedThisShot > 0, 300));
		// One orange peg of two is hit: the multiplier of index 1 (3) counts for it at once.
		Assert.True(orange.IsTouched() && orange.gameObject.activeSelf);
		Assert.Equal(3, Scores.GetMultiplier());
		// 300 is the one orange peg counted at multiplier 3.
		Assert.Equal(300, Scores.runningTotalScore);
		Assert.Contains("GameText_Score(Clone): 300", Play.Do("screen")); // the peg's score pops up where it was hit
		var lit = new List<Peg>();
		// The handler is added after the first hit, so lit holds only the later pegs; n adds that
		// first one back.
		Pegs.OnPegTouched += (peg, toucher) => lit.Add(peg);
		Play.Do("wait");
		// Each peg adds its score times the multiplier to the shot's score per peg, paid again for every peg hit.
		int n = lit.Count + 1;
		Assert.True(n >= 2);
		// For example, with n = 3 the total is 3 * (300 + 30 * 2) = 1080.
		Assert.Equal(n * (300 + 30 * (n - 1)), Scores.runningTotalScore);
		Assert.True(lit.TrueForAll(p => !p.gameObject.activeSelf && !Pegs.allPegsAndBricks.Contains(p)));
		// Every lit peg is gone from the list once the shot ends, leaving 28 - n of the layout's
		// pegs.
		Assert.Equal(28 - n, Pegs.allPegsAndBricks.Count);
		Assert.Equal(BoardManager.State.ReadyToShoot, Board.state);
		// The per-shot touch count is back to 0 for the next shot.
		Assert.Equal(0, Pegs.pegsTouchedThisShot);
		Assert.Empty(Play.Errors);
	}

	[Fact]
	public void AFreeBallComesFromTheBucketAndFromTheScoreThreshold() {
		Enter("lv_miss");
		bool bucket = false;
		Board.OnBucketFreeBall += () => bucket = true;
		// Shoot returns the screen after the shot. The bucket event firing and "balls: 3" show the
		// ball came back as a free ball.
		Assert.Contains("balls: 3", Shoot(0));
		Assert.True(bucket);
		Enter("lv_score");
		Assert.Contains("freeBallText: Free ball at 500", Play.Do("screen"));
		string screen = Shoot(0);
		Assert.Contains("balls: 3", screen);
		// Once the shot's score passes 500, the next threshold shown is 100,000, and the ball
		// count shows the free ball it earned.
		Assert.Contains("freeBallText: Free ball at 100,000", screen);
		Assert.Empty(Play.Errors);
	}

	[Fact]
	public void AShotThatTouchesNothingFlipsTheCoinWhoseFirstFlipWins() {
		Enter("lv_miss");
		Play.Do("aim 30");
		Play.Do("tap");
		Assert.True(EngineDriver.RunUntil(() => Board.state == BoardManager.State.ShotComplete, 600));
		Assert.Contains("Total Miss!", Play.Do("frames 5"));
		// At this point the fired ball is still missing from the count. The coin flip's ball is
		// back only by the end of the wait, which shows 3.
		Assert.Equal(2, Board.ballCount);
		Assert.Contains("balls: 3", Play.Do("wait"));
		// The layout loses every flip after the first.
		Assert.Contains("balls: 2", Shoot(30));
	}

	[Fact]
	public void TheLastOrangePegStartsTheFeverThatWinsTheLevelAndSavesItsStars() {
		Enter("lv_fever");
		int bonusShots = 0;
		// Counts the bonus shots the fever fires by itself after the ball that started it.
		Managers.feverManager.preAutoBonusShotEvent += () => bonusShots++;
		Play.Do("aim 0");
		Play.Do("tap");
		Assert.True(EngineDriver.RunUntil(() => Managers.feverManager.IsFeverModeActive(), 300));
		Assert.Equal(FeverManager.Mode.UltraExtreme, Managers.feverManager.feverMode);
		Assert.Contains("line1: ULTRA", Play.Do("screen"));
		Assert.Contains("line3: FEVER", Play.Do("frames 70")); // the banner holds
		// During the fever the normal bucket is hidden and the bonus buckets are shown in its
		// place.
		Assert.False(Managers.objectRegistry.bucket.gameObject.activeSelf);
		Assert.True(Managers.objectRegistry.bonusBuckets.gameObject.activeSelf);
		string screen = Play.Do("wait");
		Assert.Equal(2, bonusShots);
		// Every ball of the fever, the first and the two fired for it, falls into a bonus bucket of the ultra extreme fever.
		Assert.Equal(3 * 50000, Scores.feverPoints);
		Assert.Contains("GUIPostLevelDialog", screen);
		Assert.Contains("outcome: Level Complete!", screen);
		Assert.Equal(BoardManager.State.LevelFinished, Board.state);
		// The won level is saved with one star and the run's total as its best score.
		Assert.Equal(1, PersistedDataManager.instance.GetLevelMaxStars("lv_fever"));
		Assert.Equal(Scores.runningTotalScore, PersistedDataManager.instance.GetLevelMaxScore("lv_fever"));
		Assert.Contains("newScore: Your score: " + ScoreUIController.FormatScoreString(Scores.runningTotalScore), screen);
		Assert.Contains("stars: 1", screen);
		Assert.Empty(Play.Errors);
	}

	[Fact]
	public void WinningWithTheLastLevelDoneShowsTheMastersEndOfGameWordThenThePostLevelDialog() {
		Play.Start("lv_fever");
		// Every level is recorded as played before entering, so winning this one leaves no level
		// undone. Enter(null) then goes on in the level already loaded.
		foreach (LevelInfo level in Levels.All) PersistedDataManager.instance.RecordLevelData(level.sceneName, 500, 1);
		Enter(null);
		string screen = Shoot(0);
		Assert.Contains("speechBubbleTextMesh: You've cleared every level there is! New levels are on their way.", screen);
		// Pressing the speech bubble's button closes it, and the post-level dialog follows.
		Assert.Contains("outcome: Level Complete!", Play.Do("press button"));
		Assert.Empty(Play.Errors);
	}

	[Fact]
	public void OutOfBallsOffersThePointOfLossAndDecliningLosesTheLevel() {
		Enter("lv_lose");
		string screen = Shoot(0);
		Assert.Contains("GUIPointOfLossDialog", screen);
		Assert.Contains("headerText: Out of Balls!", screen);
		screen = Play.Do("press endGameButton");
		Assert.Contains("outcome: Level Failed", screen);
		Assert.Equal(BoardManager.State.LevelFinished, Board.state);
		// Losing the level leaves 4 lives and saves no stars for it.
		Assert.Equal(4, LifeManager.instance.GetLifeCount());
		Assert.Equal(0, PersistedDataManager.instance.GetLevelMaxStars("lv_lose"));
	}

	[Fact]
	public void PauseStopsTimeResumeRestartsItAndRestartCostsALifeOnlyAfterAShot() {
		Enter("level001");
		// The app sent to the background stops time and the touch screen; back again, it goes on.
		Play.Do("pause");
		Assert.Equal(0f, Time.timeScale);
		// A tap while paused does not fire: the board stays ready to shoot.
		Play.Do("tap");
		Assert.Equal(BoardManager.State.ReadyToShoot, Board.state);
		Play.Do("resume");
		Assert.Equal(1f, Time.timeScale);
		// The back key opens the pause menu, which also stops time and pauses the physics.
		Assert.Contains("GUIInLevelPauseMenuDialog", Play.Do("back"));
		Assert.Equal(0f, Time.timeScale);
		Assert.True(Managers.physLibManager.paused);
		Assert.Contains("dialogs: none", Play.Do("press resumeButton"));
		Assert.Equal(1f, Time.timeScale);
		Play.Do("back");
		// Replaying before any shot goes back to the intro without asking and costs no life, so 5
		// remain.
		Play.Do("press replayButton");
		EngineDriver.RunFrames(60);
		Assert.Equal(BoardManager.State.IntroDialog, Board.state);
		Assert.Equal(5, LifeManager.instance.GetLifeCount());
		Enter(null);
		Shoot(0);
		Play.Do("back");
		// After a shot, replay asks first. Confirming restarts the level and takes a life, leaving
		// 4.
		Assert.Contains("headerText: Restart Level?", Play.Do("press replayButton"));
		Play.Do("press quitButton");
		EngineDriver.RunFrames(60);
		Assert.Equal(BoardManager.State.IntroDialog, Board.state);
		Assert.Equal(4, LifeManager.instance.GetLifeCount());
		// Quitting before a shot goes straight back to the map.
		Enter(null);
		Play.Do("back");
		Play.Do("press homeButton");
		EngineDriver.RunFrames(120);
		// Going home loads the map level, and the lives stay at 4.
		Assert.Equal("metamap", Application.loadedLevelName);
		Assert.Equal(4, LifeManager.instance.GetLifeCount());
	}

	[Fact]
	public void FastForwardRunsWhileHeldBeforeAShotAndStopsWhenItStarts() {
		Enter("level001");
		GameObject button = Commands.Find("FastForward");
		// Holding the button before a shot switches the physics to the fast-forward step modifier.
		button.SendMessage("OnPress", true);
		EngineDriver.RunFrames(60);
		Assert.Equal(Managers.physLibManager.fastForwardTimeStepModifier, Managers.physLibManager.timeStepModifier);
		Play.Do("tap");
		EngineDriver.RunFrames(60);
		// Firing puts the modifier back to 1, and pressing again during the shot leaves it at 1.
		Assert.Equal(1f, Managers.physLibManager.timeStepModifier);
		button.SendMessage("OnPress", true);
		EngineDriver.RunFrames(60);
		Assert.Equal(1f, Managers.physLibManager.timeStepModifier);
	}

	[Fact]
	public void ABallStuckOutOfReachIsReturnedWithoutACoinFlip() {
		Enter("lv_stuck");
		Play.Do("aim 3");
		Play.Do("tap");
		EngineDriver.RunFrames(600);
		// After 600 frames the ball is still in play, stuck where the layout holds it.
		Assert.Equal(BoardManager.State.ShotInProgress, Board.state);
		string screen = Play.Do("wait");
		Assert.Contains("Ball returned!", screen);
		Assert.DoesNotContain("Total Miss!", screen);
		// The stuck ball is given back with no coin flip, and the board is ready again with 3
		// balls.
		Assert.Equal(3, Board.ballCount);
		Assert.Equal(BoardManager.State.ReadyToShoot, Board.state);
	}

	[Fact]
	public void BumpersKickTheBallOutAtTheirOwnSpeedAndWallsTurnIt() {
		Enter("lv_bounce");
		Play.Do("aim 0");
		Play.Do("tap");
		PhysShape ball = Board.GetBallList()[0].GetPhysShape();
		Bumper bumper = Find<Bumper>("bumper");
		float outward = 0f;
		Board.GetBallList()[0].OnBallCollision += shape => {
			// The velocity is projected onto the unit vector from the bumper's centre to the ball,
			// giving the outward speed just after the kick.
			if (shape == bumper.GetPhysShape()) outward = ball.GetVelocity().Dot((ball.GetPos() - shape.GetPos()).Normalize());
		};
		Play.Do("wait");
		// That outward speed matches the bumper's restitution to two places, as the fact's name
		// says: the bumper's own speed.
		Assert.Equal(bumper.restitution, outward, 2);
		Play.Do("aim 30");
		Play.Do("tap");
		// A new ball is fired, so its shape is fetched again. The collision handler above stays on
		// the old ball.
		ball = Board.GetBallList()[0].GetPhysShape();
		PhysShape slope = Find<LinePhysics>("slope").GetPhysShape(), side = Find<LinePhysics>("right_wall").GetPhysShape();
		// The sideways speed is taken as the shot starts, as a baseline for the slope's push.
		float across = ball.GetVelocity().x;
		// The slope falling to the right speeds the ball on to the right; the side wall sends it back.
		Assert.True(EngineDriver.RunUntil(() => slope.GetPhysicsFrameLastCollidedWith(ball) > 0, 300));
		Assert.True(ball.GetVelocity().x > across + 1f);
		Assert.True(EngineDriver.RunUntil(() => side.GetPhysicsFrameLastCollidedWith(ball) > 0, 300));
		Assert.True(ball.GetVelocity().x < 0);
	}

	[Fact]
	public void WarpsMoveTheBallToTheirExitAndCannonsFireItOn() {
		Enter("lv_warp");
		Play.Do("aim 0");
		Play.Do("tap");
		Ball ball = Board.GetBallList()[0];
		Vector3 exit = Find<Warp>("exit").transform.position, last = ball.transform.position;
		Assert.True(EngineDriver.RunUntil(() => {
			// A move of more than 3 in one frame while the ball is active counts as the warp. last
			// is updated only while the ball is active, so it ends at the ball's first position
			// after the jump.
			bool jumped = ball.gameObject.activeSelf && (ball.transform.position - last).magnitude > 3f;
			if (ball.gameObject.activeSelf) last = ball.transform.position;
			return jumped;
		}, 300));
		Assert.True((last - exit).magnitude < 0.5f);
		Play.Do("wait");
		Play.Do("aim 30");
		Play.Do("tap");
		ball = Board.GetBallList()[0];
		AutoCannon cannon = Find<AutoCannon>("AutoCannon2");
		// The cannon first takes the ball out of play, then brings it back. The second wait is for
		// the refire.
		Assert.True(EngineDriver.RunUntil(() => !ball.gameObject.activeSelf, 300));
		Assert.True(EngineDriver.RunUntil(() => ball.gameObject.activeSelf, 60));
		Vector3 fired = cannon.transform.up * cannon.ballVelocity;
		// The refired velocity matches the cannon's up direction times its ballVelocity to one
		// decimal place.
		Assert.Equal(fired.x, ball.GetPhysShape().GetVelocity().x, 1);
		Assert.Equal(fired.y, ball.GetPhysShape().GetVelocity().y, 1);
	}

	[Fact]
	public void KeysUnlockTheirObjectsAndToggleButtonsSwitchThemUntilTheFever() {
		Enter("lv_switch");
		Peg kpeg = Find<Peg>("kpeg");
		Shoot(-30);
		// Find returns null for a missing object through ?., so this shows the key and its lock
		// are both gone.
		Assert.True(Find<Key>("Key0") == null && Commands.Find("lock") == null);
		Assert.True(kpeg.IsRemoved && !Pegs.allPegsAndBricks.Contains(kpeg));
		var switched = new PegglePhysicsComponent[] { Find<LinePhysics>("gate"), Find<Peg>("tpeg") };
		Shoot(0);
		// One shot turns collisions off on the toggled gate and peg, and the next turns them back
		// on. The fever turns them off again.
		Assert.All(switched, c => Assert.False(c.areCollisionsEnabled));
		Assert.Equal(3, Board.ballCount);
		Shoot(0);
		Assert.All(switched, c => Assert.True(c.areCollisionsEnabled));
		Play.Do("aim 30");
		Play.Do("tap");
		Assert.True(EngineDriver.RunUntil(() => Managers.feverManager.IsFeverModeActive(), 300));
		Assert.All(switched, c => Assert.False(c.areCollisionsEnabled));
	}

	[Fact]
	public void FirePitsBurnBallsAndATimeBombGoesOffUnlessItIsHit() {
		Enter("lv_bomb");
		// Hitting the bomb defuses it and removes it from the manager's list.
		Shoot(30);
		Assert.Equal(1, Managers.timeBombManager.GetBombsDefused());
		Assert.Empty(Managers.timeBombManager.timeBombs);
		Assert.Equal(4, Board.ballCount);
		Enter("lv_bomb");
		// Left alone, the bomb's timer shows 1 after a shot, and the shot after that sets it off
		// with balls still left.
		Assert.Contains("timerText: 1", Shoot(0));
		Assert.Equal(4, Board.ballCount);
		string screen = Shoot(0);
		Assert.Contains("headerText: A time bomb exploded!", screen);
		Play.Do("press endGameButton");
		Assert.Contains("outcome: Level Failed", Play.Do("wait"));
		Assert.Empty(Play.Errors);
	}

	[Fact]
	public void ABarrelDroppedInAFirePitBlowsUpThePegsRoundItAndPutsTheFireOut() {
		Enter("lv_blast");
		Peg near = Find<Peg>("near"), armoured = Find<Peg>("armoured"), far = Find<Peg>("far");
		FirePit pit = Find<FirePit>("pit");
		Play.Do("aim -60");
		Play.Do("tap");
		// The barrel is destroyed within 120 frames. Ten more frames let its blast reach the pegs.
		Assert.True(EngineDriver.RunUntil(() => Find<ExplodingBarrel>("barrel") == null, 120));
		EngineDriver.RunFrames(10);
		Assert.True(near.IsTouched());
		// The armoured peg is not lit, but it loses its armour.
		Assert.False(armoured.IsTouched());
		Assert.Equal(Peg.ArmorType.None, armoured.GetArmorType());
		Assert.False(far.IsTouched());
		// The blast puts the fire out, and the pit's renderer is switched off.
		Assert.False(pit.GetComponent<MeshRenderer>().enabled);
	}

	[Fact]
	public void BaddiesGoopPegsSpidersWebThemAndAHitFrogBlowsUpThePegsRoundIt() {
		Enter("lv_baddies");
		Peg orange = Find<Peg>("orange");
		// Ninety frames give the baddies time to act before any shot.
		EngineDriver.RunFrames(90);
		Assert.Equal(Peg.ArmorType.Goop, orange.GetArmorType());
		Assert.Single(Pegs.allPegsAndBricks.FindAll(p => p.GetArmorType() == Peg.ArmorType.Webbed));
		Shoot(30);
		Assert.Equal(1, Managers.baddieManager.GetBaddiesDestroyed());
		Enter("lv_frog");
		EngineDriver.RunFrames(90);
		Peg perch = Find<Peg>("perch");
		// The frog lands on the perch peg, matching its x to two places.
		Assert.Equal(perch.transform.position.x, Find<BaddieTimebomb>("frog").transform.position.x, 2);
		Play.Do("aim 0");
		Play.Do("tap");
		Assert.True(EngineDriver.RunUntil(() => Find<BaddieTimebomb>("frog") == null, 300));
		// The frog's blast lights 3 pegs, and the far one stays unlit.
		Assert.Equal(3, Pegs.allPegsAndBricks.FindAll(p => p.IsTouched()).Count);
		Assert.False(Find<Peg>("far").IsTouched());
	}

	[Fact]
	public void ARefillGridRefillsAndColoursItsEmptySlotsBeforeEveryShot() {
		Enter("lv_grid");
		Assert.Equal(15, Pegs.allPegsAndBricks.Count);
		Assert.Equal(2, Pegs.redPegsAndBricks.Count);
		Assert.Single(Pegs.greenPegsAndBricks);
		Shoot(0);
		Assert.True(Pegs.redPegsTouched > 0);
		// Before the next shot the grid is back to 15 pegs, with 2 orange and 1 green again.
		Assert.Equal(15, Pegs.allPegsAndBricks.Count);
		Assert.Equal(2, Pegs.redPegsAndBricks.Count);
		Assert.Single(Pegs.greenPegsAndBricks);
	}

	[Fact]
	public void MoversCarryTheirPegsAndASwarmKeepsToItsEmitter() {
		Enter("lv_move");
		Transform spoke = Find<Peg>("spoke").transform, ring = Commands.Find("ring").transform, arc = Find<Peg>("arc").transform;
		Vector3 spokeFrom = spoke.position - ring.position, arcFrom = arc.position;
		EngineDriver.RunFrames(60);
		// A quarter turn a second, clockwise; the circle path slides along x.
		Vector3 spokeTo = spoke.position - ring.position;
		// The angle change is compared in whole degrees, and negative means clockwise.
		Assert.Equal(-90f, (float)(Math.Atan2(spokeTo.y, spokeTo.x) - Math.Atan2(spokeFrom.y, spokeFrom.x)) * Mathf.Rad2Deg, 0);
		// The arc peg moves only in x, since its y stays exactly the same.
		Assert.True(Math.Abs(arc.position.x - arcFrom.x) > 0.5f && arc.position.y == arcFrom.y);
		Play.Do("tap");
		EngineDriver.RunFrames(10);
		PhysShape shape = spoke.GetComponent<Peg>().GetPhysShape();
		// The peg's physics shape follows its transform to one decimal place.
		Assert.Equal(spoke.position.x, shape.GetXPos(), 1);
		Assert.Equal(spoke.position.y, shape.GetYPos(), 1);
		SwarmingEmitter swarm = Find<SwarmingEmitter>("swarm");
		Assert.Equal(6, swarm.flock.boids.Count);
		// The emitter keeps six boids, each within 3 units of it.
		Assert.All(swarm.flock.boids, b => Assert.True((b.location - swarm.transform.position).magnitude < 3f));
	}

	[Fact]
	public void GemsDroppedIntoTheBucketWinTheGemLevelAndALostGemThatIsNeededLosesIt() {
		// gem001 asks for its two gems, each resting on a peg over a funnel whose chute ends over the bucket's way.
		Enter("gem001");
		string screen = Shoot(-30);
		// One gem dropped into the bucket, the other lost below the floor: the level is lost with balls left.
		Assert.Contains("progressText: 1 gem left", screen);
		Assert.Contains("outcome: Level Failed", screen);
		// The level is lost with 9 balls left.
		Assert.Equal(9, Board.ballCount);
		// A player past the first three levels, whose daily challenges count the gems.
		Play.Start();
		foreach (string level in new[] { "level000", "level001", "level002" }) PersistedDataManager.instance.RecordLevelData(level, 1000, 3);
		PersistedDataManager.instance.SaveImmediate(false);
		Play.Start("gem001", Play.DataDir);
		Assert.Contains("text: Drop 2 gems into the bucket", Play.Do("press playButton"));
		Assert.True(EngineDriver.RunUntil(() => Board.state == BoardManager.State.ReadyToShoot, 600));
		Assert.Contains("progressText: 1 gem left", Shoot(20));
		Play.Do("aim -10");
		Play.Do("tap");
		// The last gem starts the fever in its objective style.
		Assert.True(EngineDriver.RunUntil(() => Managers.feverManager.IsFeverModeActive(), 600));
		Assert.Equal(FeverManager.Style.EggOrThingObjective, Managers.feverManager.feverStyle);
		Assert.Contains("outcome: Level Complete!", Play.Do("wait"));
		Assert.True(PersistedDataManager.instance.GetLevelMaxStars("gem001") > 0);
		// The daily challenge tracking counted both dropped gems.
		Assert.Equal(2, PersistedDataManager.instance.GetChallengeTrackingData("gemsDropped"));
		Assert.Empty(Play.Errors);
	}

	// Shared helpers.
	static BoardManager Board => Managers.boardManager;
	static PegManager Pegs => Managers.pegManager;
	static ScoreManager Scores => Managers.scoreManager;

	// Starts the level (null: the one loaded) and plays through its intro to the first shot.
	static void Enter(string level) {
		// With null the loaded level is kept, so a test can change saved data first. The RunUntil
		// assert fails the test if the first shot never becomes ready within its limit.
		if (level != null) Play.Start(level);
		Play.ReadTutorial();
		Play.Do("press playButton");
		Assert.True(EngineDriver.RunUntil(() => Board.state == BoardManager.State.ReadyToShoot, 600));
	}

	/// <summary>
	/// Gives null when no object has that name, through ?., which lets tests check an object has
	/// gone.
	/// </summary>
	static T Find<T>(string name) where T : Component => Commands.Find(name)?.GetComponent<T>();

	static string Shoot(float angle) {
		// The invariant culture writes the angle with a dot in any locale. The method returns what
		// the wait command shows once the shot is over.
		Play.Do("aim " + angle.ToString(System.Globalization.CultureInfo.InvariantCulture));
		Play.Do("tap");
		return Play.Do("wait");
	}
}
