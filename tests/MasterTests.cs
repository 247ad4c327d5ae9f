// The masters: each power switched on by a green peg for its turns and showing its effect (one small layout per master,
// host/levels/master_*.txt: the cannon fires straight down at the green peg), choosing a master in the intro dialog,
// the boss battle, the fever minigame, and the tutorials and dialogs before the first shot.
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using Xunit;

public class MasterTests {
	static BoardManager Board => Managers.boardManager;

	// Starts the master's level and plays until the first shot can be fired.
	static void Start(string layout) {
		Play.Start(layout);
		Play.Do("press playButton");
		Play.Do("wait");
		Play.Do("frames 5");
		Assert.Equal(BoardManager.State.ReadyToShoot, Board.state);
	}

	// Fires at that angle and runs the shot to its end, calling `during` on each frame of it (a ball a spawned shooter
	// catches is fired on from there).
	static void Shot(float degrees, Action during = null) {
		Play.Do("aim " + degrees.ToString(CultureInfo.InvariantCulture));
		do {
			Play.Do("tap");
			EngineDriver.RunUntil(() => { during?.Invoke(); return Board.state != BoardManager.State.ShotInProgress; }, 6000);
			Play.Do("wait");
		} while (Board.state == BoardManager.State.ReadyToShootFromSecondaryCannon);
	}

	// The first shot hits the green peg: the current master's power is on for its turns, none used by that shot.
	static MasterPower Activate(Action during = null) {
		MasterPower power = Managers.masterPowersManager.currentMasterPower;
		int activations = 0;
		Managers.masterPowersManager.OnMasterPowerActivate += () => activations++;
		Shot(0f, during);
		Assert.Equal(1, activations);
		Assert.True(power.IsActive());
		Assert.Equal(power.numberOfTurnsActive, power.GetNumberOfTurnsLeftActive());
		return power;
	}

	// The power's last shot (its one turn): the power ends with it.
	static void LastShot(MasterPower power, float degrees, Action during = null) {
		int deactivations = 0;
		Managers.masterPowersManager.OnMasterPowerDeactivate += () => deactivations++;
		Shot(degrees, during);
		Assert.False(power.IsActive());
		Assert.Equal(1, deactivations);
		Assert.Empty(Play.Errors);
	}

	// Pegs lit by something other than a ball's touch (an explosion, a scream, a fire) while `action` runs.
	static int AreaHits(Action action) {
		int hits = 0;
		Action<Peg, PhysShape> count = (peg, toucher) => { if (toucher == null || !(toucher.GetUserData() is Ball)) hits++; };
		Managers.pegManager.OnPegTouched += count;
		action();
		Managers.pegManager.OnPegTouched -= count;
		return hits;
	}

	static int Count<T>() where T : Component => Array.FindAll(EngineDriver.AllObjects(), go => go.activeInHierarchy && go.GetComponent<T>() != null).Length;

	// The guide's bounces shown while aiming 20 degrees to the right.
	static int GuideBounces() {
		Play.Do("aim 20");
		Play.Do("frames 2");
		return Managers.objectRegistry.primaryShooter.GetCollisionPoints().Count;
	}

	[Theory]
	[InlineData("master_bjorn", 2)]
	[InlineData("master_evil_bjorn", 3)]
	public void SuperGuideShowsMoreOfThePathForItsTurns(string layout, int bounces) {
		Start(layout);
		Assert.Equal(1, GuideBounces());
		MasterPower power = Activate();
		Assert.Equal(bounces, GuideBounces());
		LastShot(power, 20f);
		Assert.Equal(1, GuideBounces());
	}

	[Fact]
	public void GoodFnordsGuideIsLongAndItsBallBurnsThePegsNearIt() {
		Start("master_good_fnord");
		MasterPower power = Activate();
		Assert.Equal(3, GuideBounces());
		Assert.True(AreaHits(() => LastShot(power, 20f)) > 0);
	}

	[Fact]
	public void MultiballSpawnsBallsAtTheGreenPeg() {
		Start("master_jimmy");
		int balls = 0;
		var multiball = (Multiball)Activate(() => balls = Math.Max(balls, Board.GetBallList().Count));
		Assert.Equal(1 + multiball.spawnBallCount, balls);
		LastShot(multiball, 20f);
	}

	[Fact]
	public void ShotgunFiresABallPerBarrel() {
		Start("master_shotgun");
		var shotgun = (Shotgun)Activate();
		int balls = 0;
		LastShot(shotgun, 20f, () => balls = Math.Max(balls, Board.GetBallList().Count));
		Assert.Equal(shotgun.numBallsToShoot, balls);
	}

	[Fact]
	public void BlueYourselfExplodesThePegsAroundABluePegItsBallHits() {
		Start("master_blue");
		MasterPower power = Activate();
		Assert.True(AreaHits(() => LastShot(power, 20f)) > 0);
	}

	[Fact]
	public void SonicScreamHitsThePegsOnItsLineAsItIsFired() {
		Start("master_sonic_scream");
		MasterPower power = Activate();
		int hits = AreaHits(() => { Play.Do("aim 20"); Play.Do("tap"); });
		Assert.True(hits > 0);
		Assert.True(Board.GetBallList()[0].transform.position.y > 5f); // before the ball gets there
		LastShot(power, 20f);
	}

	[Fact]
	public void SuperSlimeDropsSlimeFromThePegsItHits() {
		Start("master_super_slime");
		MasterPower power = Activate();
		int drops = 0;
		LastShot(power, 20f, () => drops = Math.Max(drops, Count<SlimeDrop>()));
		Assert.True(drops > 0);
	}

	[Fact]
	public void GrowingBallGrowsWithEachHit() {
		Start("master_growing_ball");
		MasterPower power = Activate();
		float scale = 0f;
		LastShot(power, 20f, () => { foreach (Ball b in Board.GetBallList()) scale = Math.Max(scale, b.transform.localScale.x); });
		Assert.True(scale > 1.05f);
	}

	[Fact]
	public void DraggableBucketFollowsTheFingerAndCatchesABall() {
		Start("master_draggable_bucket");
		MasterPower power = Activate();
		Transform bucket = Managers.objectRegistry.bucket.transform;
		float x = bucket.position.x;
		Play.Do("drag 2");
		Assert.Equal(x + 2f, bucket.position.x, 2);
		// The minecart, dragged under the falling ball, catches it: a free ball.
		int freeBalls = 0;
		Board.OnBucketFreeBall += () => freeBalls++;
		LastShot(power, 35f, () => {
			Ball ball = Board.GetBallList().Find(b => b.transform.position.y < -6f);
			if (freeBalls == 0 && ball != null && Math.Abs(ball.transform.position.x - bucket.position.x) > 0.1f) LevelInput.Drag(ball.transform.position.x - bucket.position.x);
		});
		Assert.Equal(1, freeBalls);
	}

	[Fact]
	public void TapToExplodeExplodesThePegsAroundTheBallWhereTheFingerTaps() {
		Start("master_tap_to_explode");
		MasterPower power = Activate();
		Play.Do("aim 10");
		Play.Do("tap");
		Play.Do("frames 20");
		Assert.True(AreaHits(() => Play.Do("tap")) > 0);
		LastShot(power, 20f);
	}

	[Fact]
	public void SpawnShootersPutsAShooterOnEachSpotUntilThePowerEnds() {
		Start("master_spawn_shooters");
		MasterPower power = Activate();
		Assert.Equal(3, Count<Shooter>());
		LastShot(power, -20f);
		Assert.Equal(1, Count<Shooter>());
	}

	[Fact]
	public void SummonerCallsUpItsBaddies() {
		Start("master_summoner");
		int baddies = 0;
		var summoner = (Summoner)Activate(() => baddies = Math.Max(baddies, Count<BaddieTimebomb>()));
		Assert.Equal(summoner.spawnCount, baddies);
		LastShot(summoner, 20f);
	}

	[Fact]
	public void WarrenHasAGreenPegButNoPower() {
		Start("master_none");
		MasterPower power = Activate();
		Assert.IsType<EmptyMaster>(power);
		LastShot(power, 20f);
	}

	[Fact]
	public void BossBattleTakesTurnsFromTheCoinFlipToTheResultDialog() {
		Play.Start("boss_duel");
		BossBattleManager boss = Managers.bossBattleManager;
		Assert.Equal(2, boss.aiTurnsRemaining); // half of the four balls
		var shooters = new List<MasterPowersManager.MasterPowerID>();
		Board.OnStateChanged += state => { if (state == BoardManager.State.ShotInProgress) shooters.Add(Managers.masterPowersManager.currentMasterPower.masterPowerID); };
		Play.Do("press playButton");
		for (int i = 0; i < 2; i++) {
			Play.Do("wait");
			Play.Do("aim 10");
			Play.Do("tap");
		}
		Play.Do("wait");
		// The boss won this flip: it shoots first, then the turns alternate until the balls are gone.
		var bjorn = MasterPowersManager.MasterPowerID.BJORN;
		var evil = MasterPowersManager.MasterPowerID.EVIL_BJORN;
		Assert.Equal(new[] { evil, bjorn, evil, bjorn }, shooters);
		Assert.Equal(0, boss.aiTurnsRemaining);
		Assert.Equal(BoardManager.State.LevelFinished, Board.state);
		Assert.NotNull(Play.Get<GUIBossBattleResultDialog>());
		Assert.Empty(Play.Errors);
	}

	[Theory]
	[InlineData("master_fever", "press organKey2")]
	[InlineData("master_fever_blue", "press blueberryPrefab(Clone)")]
	public void FeverMinigameStartsAtTheTopStarAndTheLevelEndsAfterIt(string layout, string play) {
		Start(layout);
		Play.Do("aim 0");
		Play.Do("tap"); // the one orange peg: the fever
		Assert.True(EngineDriver.RunUntil(() => Managers.objectRegistry.minigamePrompt.gameObject.activeSelf, 600));
		bool blue = Managers.masterPowersManager.currentMasterPower.masterPowerID == MasterPowersManager.MasterPowerID.BLUE_YOURSELF;
		Assert.Equal(blue ? MinigameManager.Minigame.BlueberryPop : MinigameManager.Minigame.BubbleOrgan, Managers.minigameManager.activeMinigame);
		Assert.True(EngineDriver.RunUntil(() => Commands.Find(play.Substring(6)) != null, 600));
		Play.Do("frames 1");
		Play.Do(play);
		Assert.Equal(1000, Managers.scoreManager.minigamePoints);
		Play.Do("wait");
		Assert.Equal(BoardManager.State.LevelFinished, Board.state);
		Assert.NotNull(Play.Get<GUIPostLevelDialog>());
		Assert.Empty(Play.Errors);
	}

	[Fact]
	public void IntroDialogChoosesTheMasterTheLevelStartsWith() {
		// A player who finished the first three levels (Bjorn's, Jimmy's, Blue's and Batrina's) and this one picks again.
		Play.Start();
		Play.VerifiedAge();
		foreach (string level in new[] { "level000", "level001", "level002", "master_bjorn" }) PersistedDataManager.instance.RecordLevelData(level, 1000, 3);
		PersistedDataManager.instance.SaveImmediate(false);
		Play.Start("master_bjorn", Play.DataDir);
		MasterPowersManager masters = Managers.masterPowersManager;
		ShooterCharacter character = Managers.objectRegistry.primaryShooter.character;
		Func<MasterPowersManager.MasterPowerID> current = () => {
			Assert.Same(character.GetOrCreateCachedCharacter(masters.currentMasterPower), character.GetCharacterAnimation());
			Assert.True(character.GetCharacterAnimation().gameObject.activeSelf);
			return masters.currentMasterPower.masterPowerID;
		};
		Assert.Equal(MasterPowersManager.MasterPowerID.BJORN, current());
		Play.Do("press nextMasterButton");
		Assert.Equal(MasterPowersManager.MasterPowerID.JIMMY, current());
		Play.Do("press previousMasterButton");
		Play.Do("press previousMasterButton"); // round to the last one
		Assert.Equal(MasterPowersManager.MasterPowerID.SONIC_SCREAM, current());
		Play.Do("press playButton");
		Play.Do("wait");
		Assert.Equal(BoardManager.State.ReadyToShoot, Board.state);
		Assert.Equal(MasterPowersManager.MasterPowerID.SONIC_SCREAM, current());
		Assert.Empty(Play.Errors);
	}

	[Fact]
	public void FirstLevelShowsTheMasterTheTutorialsTheInstructionsAndTheBannerThenTeachesSwipeAndTap() {
		Play.Start("master_intro");
		var seen = new List<string>();
		Action showing = () => seen.Add(Play.Get<MasterDialog>() != null ? "master" : Play.Get<SwipeToAimTutorial>() != null ? "swipe"
			: Play.Get<TapToFireTutorial>() != null ? "tap" : Play.Get<InstructionsDialog>() != null ? "instructions" : Play.Get<ObjectiveBanner>() != null ? "banner" : "none");
		foreach (string button in new[] { "playButton", "button", "closeButton", "closeButton", "button" }) {
			Play.Do("press " + button);
			showing();
		}
		Assert.Equal(new[] { "master", "swipe", "tap", "instructions", "banner" }, seen);
		Shooter shooter = Managers.objectRegistry.primaryShooter;
		Assert.True(shooter.firePoint.activeSelf); // the tap-to-fire tutorial gave the cannon back
		Play.Do("wait");
		FirstLevelTutorial tutorial = Play.Get<FirstLevelTutorial>();
		Assert.True(tutorial.swipeHand.activeSelf);
		Assert.Equal("Swipe to aim", tutorial.fueText.text);
		Play.Do("aim 30");
		Assert.False(tutorial.swipeHand.activeSelf);
		Assert.True(tutorial.tapHands.activeSelf);
		Assert.Equal("Tap to fire", tutorial.fueText.text);
		Play.Do("tap");
		Assert.False(tutorial.tapHands.activeSelf);
		Assert.Equal(BoardManager.State.ShotInProgress, Board.state);
		Assert.Empty(Play.Errors);
	}

	[Fact]
	public void WithTheActiveTutorialSwitchedOffTheFirstLevelTellsOfSwipeAndTap() {
		// The A/B test's variable chooses the first level's tutorial: off, a dialog tells of both, closed by its button.
		string dir = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "gametest-" + Guid.NewGuid().ToString("N"));
		System.IO.Directory.CreateDirectory(dir);
		System.IO.File.WriteAllText(System.IO.Path.Combine(dir, "swrve_resources.json"), "{\"use_active_input_fue_tutorial\":{\"use_active_input_fue_tutorial\":\"false\"}}");
		Play.Start("level000", dir);
		Play.FirstLevelDialogs();
		Assert.True(EngineDriver.RunUntil(() => Board.state == BoardManager.State.ReadyToShoot, 1200));
		string screen = Play.Do("frames 5");
		Assert.Contains("tutorialText0: Swipe to aim", screen);
		Assert.Contains("tutorialText1: Tap to fire", screen);
		Play.Do("press nextButton");
		Assert.Null(Play.Get<TutorialText>());
		Assert.Empty(Play.Errors);
	}

	[Fact]
	public void IntroDialogPlaysAMasterOnACreditAndSellsOneWhenTheTunablesAllowCredits() {
		// The server's tunables switch master credits on; the game keeps them for the next start.
		string dir = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "gametest-" + Guid.NewGuid().ToString("N"));
		System.IO.Directory.CreateDirectory(System.IO.Path.Combine(dir, "server"));
		System.IO.File.WriteAllText(System.IO.Path.Combine(dir, "server", "tunableDataVersion.txt"), "2");
		// The tunables the game ships (with the credits' bundles), credits switched on.
		string shipped = AppContext.BaseDirectory;
		while (!System.IO.File.Exists(System.IO.Path.Combine(shipped, "data", "defaultTunableData.json"))) shipped = System.IO.Path.GetDirectoryName(shipped);
		System.IO.File.WriteAllText(System.IO.Path.Combine(dir, "server", "tunableData.json"), System.IO.File.ReadAllText(System.IO.Path.Combine(shipped, "data", "defaultTunableData.json"))
			.Replace("\"version\": \"1\"", "\"version\": \"2\"").Replace("\"consumableMastersEnabled\": false", "\"consumableMastersEnabled\": true"));
		var probe = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
		probe.Start();
		Environment.SetEnvironmentVariable("GAME_SERVER_PORT", ((System.Net.IPEndPoint)probe.LocalEndpoint).Port.ToString());
		probe.Stop();
		Environment.SetEnvironmentVariable("GAME_SERVER", "1");
		try { Play.Start(dataDir: dir); }
		finally {
			LocalGameServer.Stop();
			foreach (string name in new[] { "GAME_SERVER", "GAME_SERVER_PORT", "GAME_SERVER_URL" }) Environment.SetEnvironmentVariable(name, null);
		}
		Play.VerifiedAge();
		foreach (string level in new[] { "level000", "level001", "level002" }) PersistedDataManager.instance.RecordLevelData(level, 1000, 3);
		PersistedDataManager.instance.SaveImmediate(false);
		Play.Start("master_bjorn", dir);
		Assert.True(GameDataTunables.IsConsumableMastersEnabled());
		// The intro dialog gives each master a first credit and shows a banner for one of them, which the first time a
		// tutorial points at: tapping it picks that master.
		Assert.Contains("tutorialText0: You have a credit to play with", Play.Do("screen"));
		Play.Do("press masterBannerPrefab(Clone)");
		Assert.Null(Play.Get<TutorialText>());
		MasterPower chosen = Managers.masterPowersManager.currentMasterPower;
		Assert.NotEqual(MasterPowersManager.MasterPowerID.BJORN, chosen.masterPowerID);
		string credit = chosen.creditsStoreItemID.ToString();
		Assert.Equal(1, PersistedDataManager.instance.GetInventoryItemCount("Credits", credit));
		Play.Do("press singleTextButton"); // use a credit
		Play.Do("press playButton");
		Assert.Equal(0, PersistedDataManager.instance.GetInventoryItemCount("Credits", credit));
		Assert.True(MasterPowersManager.consumableMasterActive);
		Assert.Same(chosen, Managers.masterPowersManager.currentMasterPower);
		// Out of credits for that master, the next time one is bought with coins.
		Play.Do("load master_bjorn");
		SharedManagers.transactionDecider.coinManager.Deposit(90);
		string screen = Play.Do("press nextMasterButton");
		for (int i = 0; i < 10 && !screen.Contains("masterNameLabel: " + chosen.GetLocalizedName()); i++) screen = Play.Do("press nextMasterButton");
		Assert.Contains("coinButtonPriceLabel: 60", screen);
		Assert.Matches(@"descriptionLabel: Hit a green peg for \[\w{6}\][A-Z][a-z]+( [A-Z][a-z]+)?\[-\]: ", screen); // the power's name and what it does
		screen = Play.Do("press coinButton");
		Assert.Contains("creditCounterLabel: 1", screen);
		Assert.DoesNotContain("coinButtonPriceLabel", screen);
		Assert.Equal(1, PersistedDataManager.instance.GetInventoryItemCount("Credits", credit));
		Assert.Equal(40, PersistedDataManager.instance.GetCoinBalance());
		Assert.Empty(Play.Errors);
	}
}
