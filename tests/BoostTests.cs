// The boosts: granted, used before a level (the intro dialog) or during it (the HUD buttons) and acting on the board;
// bought with coins or refused for too few; the point of loss offering more balls, bomb turns or the egg net.
using System;
using System.Linq;
using UnityEngine;
using Xunit;

public class BoostTests {
	static int Owned(Boost.BoostType type) => BoostManager.GetBoostInventoryCount(type);
	static int Pegs(Peg.Type type) => Managers.pegManager.allPegsAndBricks.Count(p => p.type == type && !p.IsRemoved);
	static int Untouched() => Managers.pegManager.allPegsAndBricks.Count(p => !p.IsRemoved && !p.IsTouched());
	static Ball NextBall => Managers.objectRegistry.primaryShooter.nextBall.GetComponent<Ball>();

	// Boots into the level with the grants ("RingOfFire 2", "coins 100") and leaves its intro dialog by the buttons pressed.
	static string Enter(string level, string[] grants, params string[] presses) {
		Play.Start(level);
		return Begin(grants, presses);
	}

	// The same, as a player who reached the map level that unlocks the boosts used.
	static string Enter(string reached, string level, string[] grants, params string[] presses) {
		Play.Start();
		Reached(reached);
		Play.Start(level, Play.DataDir);
		return Begin(grants, presses);
	}

	// The player reached that map level: it and the levels before it are unlocked in the save, and the boosts with them.
	static void Reached(string mapLevel) {
		foreach (LevelInfo level in Levels.All) {
			PersistedDataManager.instance.UnlockLevel(level.sceneName);
			if (level.sceneName == mapLevel) break;
		}
		PersistedDataManager.instance.SaveImmediate(false);
	}

	// The screen at the first ready state; a tutorial there is then read, as a player does.
	static string Begin(string[] grants, string[] presses) {
		foreach (string grant in grants) Grant(grant);
		foreach (string press in presses) Play.Do("press " + press);
		Play.Do("press playButton");
		Assert.True(EngineDriver.RunUntil(() => Managers.boardManager.state == BoardManager.State.ReadyToShoot, 600));
		string screen = Play.Do("frames 30");
		Play.ReadTutorial();
		return screen;
	}

	// What the game's rewards (ads, challenges, the store) grant: boosts through the boost manager, coins to the balance.
	static string Grant(string grant) {
		string[] p = grant.Split(' ');
		if (p[0] == "coins") SharedManagers.transactionDecider.coinManager.Deposit(long.Parse(p[1]));
		else SharedManagers.boostManager.GrantBoosts(Enum.Parse<Boost.BoostType>(p[0]), p.Length > 1 ? int.Parse(p[1]) : 1);
		return Play.Do("frames 5");
	}

	static string Shoot(float angle) {
		Play.Do("aim " + angle);
		Play.Do("tap");
		return Play.Do("wait");
	}

	[Fact]
	public void AGrantAddsToTheCountAndRaisesTheEvent() {
		Play.Start();
		Reached("level002");
		Play.Start("boost001", Play.DataDir);
		Boost.BoostType changed = Boost.BoostType.Unknown;
		SharedManagers.boostManager.OnBoostInventoryChanged += t => changed = t;
		string screen = Grant("ExtraPurplePegs 2");
		Assert.Equal(2, Owned(Boost.BoostType.ExtraPurplePegs));
		Assert.Equal(Boost.BoostType.ExtraPurplePegs, changed);
		Assert.Contains("counterText: 2", screen);
	}

	[Fact]
	public void IntroDialogBoostsActBeforeTheFirstShot() {
		// Jimmy is the master; the super guide boost gives Bjorn's guide for its own turns.
		Enter("level002", "boost001", new[] { "ExtraGreenPegs", "ExtraPurplePegs", "SuperGuide" },
			"introDialogBoosts0/unlockedButton", "introDialogBoosts1/unlockedButton", "introDialogBoosts2/unlockedButton");
		Assert.Equal(2, Pegs(Peg.Type.Green));
		Assert.Equal(2, Pegs(Peg.Type.Purple));
		foreach (Boost.BoostType used in new[] { Boost.BoostType.ExtraGreenPegs, Boost.BoostType.ExtraPurplePegs, Boost.BoostType.SuperGuide })
			Assert.Equal(0, Owned(used));
		MasterPower guide = Managers.masterPowersManager.GetMasterPower(MasterPowersManager.MasterPowerID.BJORN);
		for (int turn = 3; turn > 0; turn--) {
			Assert.Equal(turn, guide.GetNumberOfTurnsLeftActive());
			Shoot(60);
		}
		Assert.False(guide.IsActive());
		Assert.Empty(Play.Errors);
	}

	[Fact]
	public void SuperGuideLastsItsTurnsWhenBjornIsTheMaster() {
		Enter("level002", "master_bjorn", new[] { "SuperGuide" });
		Play.Do("press boost_SuperGuide");
		MasterPower guide = Managers.masterPowersManager.currentMasterPower;
		int deactivations = 0;
		Managers.masterPowersManager.OnMasterPowerDeactivate += () => deactivations++;
		for (int turn = 3; turn > 0; turn--) {
			Assert.Equal(turn, guide.GetNumberOfTurnsLeftActive());
			Shoot(60);
		}
		Assert.False(guide.IsActive());
		Assert.Equal(1, deactivations);
	}

	[Fact]
	public void ExtraPurplePegNeverLandsOnADisallowedPeg() {
		Enter("level002", "boost004", new[] { "ExtraPurplePegs" }, "introDialogBoosts0/unlockedButton");
		Assert.Equal(Peg.Type.Purple, GameObject.Find("allowed").GetComponent<Peg>().type);
		Assert.Equal(2, Pegs(Peg.Type.Purple));
	}

	[Fact]
	public void ExtraGreenPegWithNoBluePegLeftTurnsNone() {
		Enter("level002", "boost005", new[] { "ExtraGreenPegs" }, "introDialogBoosts0/unlockedButton");
		Assert.Equal(1, Pegs(Peg.Type.Green));
		Assert.Equal(2, Pegs(Peg.Type.Red));
		Assert.Empty(Play.Errors);
	}

	[Fact]
	public void SuperMasterAndExtraBallsFromTheIntroDialog() {
		// A first point of loss out of balls lets the player take extra balls into later levels.
		Play.Start("boost003");
		PersistedDataManager.instance.EnableExtraBallBoost();
		Reached("level003");
		Play.Do("load boost003");
		Begin(new[] { "SuperMaster", "ExtraBalls" }, new[] { "introDialogBoosts1/unlockedButton", "introDialogBoosts2/unlockedButton" });
		Assert.Equal(13, Managers.boardManager.ballCount);
		// Jimmy's multiball on the green peg below the cannon: three balls more instead of two.
		Play.Do("aim 0");
		Play.Do("tap");
		int most = 0;
		for (int i = 0; i < 600; i++) { EngineDriver.Step(); most = Math.Max(most, Managers.boardManager.GetBallList().Count); }
		Assert.Equal(4, most);
	}

	[Fact]
	public void RingOfFireBurnsPegsNearTheBallAndIsGivenBackBeforeTheShot() {
		Enter("level001", "boost001", new string[0]);
		Shoot(8);
		int plain = Untouched();
		Enter("level001", "boost001", new[] { "RingOfFire 2" });
		Play.Do("press boost_RingOfFire");
		Assert.True(NextBall.ringOfFireEnabled);
		Assert.Equal(1, Owned(Boost.BoostType.RingOfFire));
		Play.Do("press boost_RingOfFire");
		Assert.False(NextBall.ringOfFireEnabled);
		Assert.Equal(2, Owned(Boost.BoostType.RingOfFire));
		Play.Do("press boost_RingOfFire");
		Shoot(8);
		Assert.True(Untouched() < plain, Untouched() + " pegs left, " + plain + " without the ring");
		Assert.Equal(1, Owned(Boost.BoostType.RingOfFire));
		Assert.Empty(Play.Errors);
	}

	[Fact]
	public void LightningStrikeLightsThePegsInItsBlast() {
		Enter("level004", "boost001", new[] { "RockIt" });
		Assert.Contains("Tap to strike!", Play.Do("press boost_RockIt"));
		string screen = Play.Do("tap 0 5");
		screen = Play.Do("frames 60");
		// the three orange pegs of the row at y 5 within two units of the tap, and no ball used
		Assert.Contains("1 orange peg left", screen);
		Assert.Equal(13, Untouched());
		Assert.Equal(10, Managers.boardManager.ballCount);
		Assert.Equal(0, Owned(Boost.BoostType.RockIt));
	}

	[Fact]
	public void LightningStrikeOnTheLastOrangePegStartsTheFeverThatFiresTheBallsLeftAndWinsTheLevel() {
		Enter("level004", "lv_fever", new[] { "RockIt" });
		int bonusShots = 0;
		Managers.feverManager.preAutoBonusShotEvent += () => bonusShots++;
		Play.Do("press boost_RockIt");
		Vector3 orange = Managers.pegManager.redPegsAndBricks[0].transform.position;
		Play.Do(FormattableString.Invariant($"tap {orange.x} {orange.y}"));
		Assert.True(EngineDriver.RunUntil(() => Managers.boardManager.state == BoardManager.State.LevelFinished, 3000));
		Assert.Equal(3, bonusShots);
		Assert.Contains("outcome: Level Complete!", Play.Do("frames 60"));
		Assert.Empty(Play.Errors);
	}

	[Fact]
	public void LightningStrikeOnTheGreenPegRunsUntilJimmysBallsFallOut() {
		Enter("level004", "boost_strike", new[] { "RockIt" });
		Play.Do("press boost_RockIt");
		Play.Do("tap 0 -1");
		var spawned = new System.Collections.Generic.HashSet<Ball>();
		Assert.True(EngineDriver.RunUntil(() => {
			spawned.UnionWith(Managers.boardManager.GetBallList().Where(b => b.gameObject != Managers.objectRegistry.primaryShooter.nextBall));
			return spawned.Count > 0 && Managers.boardManager.state == BoardManager.State.ReadyToShoot;
		}, 3000));
		Assert.Equal(2, spawned.Count);
		Assert.All(spawned, ball => Assert.True(ball == null, "a ball stands at " + (ball ? ball.transform.position.ToString() : "")));
		Assert.Equal(10, Managers.boardManager.ballCount);
		Assert.Empty(Play.Errors);
	}

	[Fact]
	public void TheLightningStrikeIsTaughtInItsLevelAndRecalledUntilUsed() {
		// Its level, after every other level won: the intro dialog tells of it, then the HUD before the first shot, once the
		// objectives have been shown. Each tutorial's lightbox catches a press, aim or tap under it.
		Play.Start();
		foreach (LevelInfo level in Levels.All) if (level.sceneName != "level004") PersistedDataManager.instance.RecordLevelData(level.sceneName, 1000, 3);
		Reached("level004");
		Play.Start("level004", Play.DataDir);
		Assert.Contains("tutorialText0: New boost: Lightning Strike!", Play.Do("screen"));
		Assert.Throws<ArgumentException>(() => Play.Do("press playButton"));
		Play.Do("press nextButton");
		Play.Do("press playButton");
		Play.Do("press spinButton");
		Assert.True(EngineDriver.RunUntil(() => Managers.boardManager.state == BoardManager.State.ReadyToShoot, 1200));
		Assert.Contains("tutorialText0: New boost: Lightning Strike!", Shoot(20));
		Assert.Equal(10, Managers.boardManager.ballCount);
		Assert.Equal(0f, LevelInput.Angle);
		Play.Do("press nextButton");
		Assert.Null(Play.Get<TutorialText>());
		// Won, the level gives one in its post-level tutorial, then the masters' end-of-game word and the post-level dialog.
		foreach (int angle in new[] { 0, -52, 60, -25, 15, 40, -40, 5, -5, 30 })
			if (Managers.boardManager.state == BoardManager.State.ReadyToShoot) Shoot(angle);
		Assert.Contains("tutorialText0: You earned a free Lightning Strike!", Play.Do("screen"));
		Assert.Contains("You've cleared every level there is!", Play.Do("press nextButton"));
		Assert.Contains("outcome: Level Complete!", Play.Do("press button"));
		// Another level, never used yet: it is recalled, and a tap on the boost that the tutorial lifts ends it and readies the strike.
		Play.Start("boost001", Play.DataDir);
		Play.Do("press playButton");
		Assert.True(EngineDriver.RunUntil(() => Managers.boardManager.state == BoardManager.State.ReadyToShoot, 600));
		Assert.Contains("tutorialText0: Don't forget your Lightning Strike!", Play.Do("frames 30"));
		Assert.Contains("Tap to strike!", Play.Do("press boost_RockIt"));
		Assert.Null(Play.Get<TutorialText>());
		Play.Do("tap 0 5");
		Play.Do("frames 60");
		Assert.Equal(13, Untouched());
		Assert.Empty(Play.Errors);
	}

	[Fact]
	public void OwnedPyroBallIsPlayedFromTheLevelStart() {
		Enter("boost001", new string[0]);
		Shoot(8);
		int plain = Untouched();
		Enter("boost001", new[] { "PyroBall 2" });
		Assert.Equal(1, Owned(Boost.BoostType.PyroBall));
		Assert.True(NextBall.ringOfFireEnabled);
		Shoot(8);
		Assert.True(Untouched() < plain, Untouched() + " pegs left, " + plain + " without the pyro ball");
		Assert.Empty(Play.Errors);
	}

	[Fact]
	public void RainbowBallInABossBattleAndTheRebattleBoughtWithCoins() {
		Enter("level003", "level003", new[] { "RainbowBall", "coins 100" });
		Assert.True(EngineDriver.RunUntil(() => Managers.boardManager.state == BoardManager.State.ReadyToShoot && !Managers.bossBattleManager.isBossControllingShooter, 3000));
		Play.Do("press boost_RainbowBall");
		Assert.True(NextBall.ringOfFireEnabled);
		Assert.Equal(0, Owned(Boost.BoostType.RainbowBall));
		string screen = Shoot(0);
		Assert.True(Managers.pegManager.allPegsAndBricks.Count < 10, Managers.pegManager.allPegsAndBricks.Count + " of 21 pegs left");
		while (!screen.Contains("GUIBossBattleResultDialog")) screen = Shoot(0);
		Assert.Contains("confirmButtonText: Rebattle", screen);
		Play.Do("press confirmButton");
		screen = Play.Do("press coinBuyButton");
		Assert.Equal(50, PersistedDataManager.instance.GetCoinBalance());
		Assert.Equal(3, Owned(Boost.BoostType.RainbowBall));
		Assert.Contains("GUIIntroDialog", Play.Do("frames 120"));
	}

	[Fact]
	public void ABoostIsBoughtWithCoinsDuringALevelAndRefusedWithTooFew() {
		Enter("level001", "boost001", new string[0]);
		Assert.Contains("coinAmount: 60", Play.Do("press boost_RingOfFire"));
		string screen = Play.Do("press coinBuyButton");
		Assert.Contains("resultText: Purchase failed.", screen);
		Assert.Contains("CoinStoreFront", screen);
		Assert.Equal(0, Owned(Boost.BoostType.RingOfFire));
		Assert.Equal(10, PersistedDataManager.instance.GetCoinBalance());

		Enter("level001", "boost001", new[] { "coins 100" });
		Play.Do("press boost_RingOfFire");
		screen = Play.Do("press coinBuyButton");
		Assert.DoesNotContain("GUIBoostConfirmationDialog", screen);
		Assert.Equal(50, PersistedDataManager.instance.GetCoinBalance());
		Assert.Equal(2, Owned(Boost.BoostType.RingOfFire));
		Assert.True(NextBall.ringOfFireEnabled);
	}

	[Fact]
	public void OutOfBallsTheOfferAddsBallsAndPlayGoesOn() {
		Enter("pol001", new[] { "ExtraBallsPointOfLoss" });
		string screen = Shoot(30);
		Assert.Contains("headerText: Out of Balls!", screen);
		screen = Play.Do("press addBallsButton");
		Assert.DoesNotContain("GUIPointOfLossDialog", screen);
		Assert.Equal(3, Managers.boardManager.ballCount);
		Assert.Equal(BoardManager.State.ReadyToShoot, Managers.boardManager.state);
		Assert.Equal(0, Owned(Boost.BoostType.ExtraBallsPointOfLoss));
		Assert.Empty(Play.Errors);
	}

	[Fact]
	public void ATimeBombAboutToGoOffTheOfferAddsTurns() {
		Enter("pol002", new[] { "TimeBombExtender" });
		Assert.Contains("headerText: A time bomb exploded!", Shoot(0));
		string screen = Play.Do("press addBallsButton");
		Assert.Contains("timerText: 1", screen);
		Assert.Equal(1, Managers.timeBombManager.timeBombs[0].GetTurnsRemaining());
		Assert.Equal(BoardManager.State.ReadyToShoot, Managers.boardManager.state);
	}

	[Fact]
	public void ADroppedEggTheOfferDeploysTheNetAndPutsTheEggBack() {
		Enter("pol003", new[] { "EggNet" });
		GameObject egg = GameObject.Find("egg");
		Assert.Contains("headerText: An egg dropped!", Shoot(0));
		Assert.False(egg.activeSelf);
		string screen = Play.Do("press addBallsButton");
		Assert.Contains("netCounter: 3", screen);
		Assert.True(egg.activeSelf);
		Assert.True(egg.transform.position.y > Managers.boardManager.floorY + 2f);
		Assert.Equal(BoardManager.State.ReadyToShoot, Managers.boardManager.state);
	}

	// A player past the age gate who finished the first level, starting the program again with what setup recorded.
	static void Returning(Action<PersistedDataManager> setup) {
		Play.Start();
		Play.VerifiedAge();
		PersistedDataManager.instance.RecordLevelData("level000", 1000, 3);
		PersistedDataManager.instance.UnlockLevel("level001");
		setup(PersistedDataManager.instance);
		PersistedDataManager.instance.SaveImmediate(false);
		Play.Start(dataDir: Play.DataDir);
	}

	[Fact]
	public void DeferredPurchasesPayOutCoinsAndLives() {
		Returning(pdm => pdm.RecordLifeData(0, DateTime.UtcNow.AddMinutes(20)));
		// store purchases approved later are granted by their SKU when the game takes them up again
		SharedManagers.transactionManager.GrantItemBySKU("870101");
		Assert.Equal(110, PersistedDataManager.instance.GetCoinBalance());
		Assert.Equal(0, Owned(Boost.BoostType.CoinsDeferred));
		SharedManagers.transactionManager.GrantItemBySKU("869112");
		Assert.Equal(1, Owned(Boost.BoostType.ExtraLivesDeferred));
		Assert.Contains("GUILifeBankDialog", Play.Do("screen"));
		Play.Do("press coinBuyButton");
		Assert.Equal(LifeManager.CalculateMaxLives(), LifeManager.instance.GetLifeCount());
		Assert.Equal(0, Owned(Boost.BoostType.ExtraLivesDeferred));
		Assert.Equal(110, PersistedDataManager.instance.GetCoinBalance());
	}

	[Fact]
	public void UnlimitedLivesAreUsedOnGrantAndALossCostsNoLife() {
		Enter("pol001", new[] { "UnlimitedLives" });
		Assert.True(PersistedDataManager.instance.GetUnlimitedLivesActive());
		Assert.Equal(0, Owned(Boost.BoostType.UnlimitedLives));
		int lives = LifeManager.instance.GetLifeCount();
		Assert.Contains("GUIPointOfLossDialog", Shoot(30));
		Assert.Contains("GUIPostLevelDialog", Play.Do("press endGameButton"));
		Assert.Equal(lives, LifeManager.instance.GetLifeCount());
	}
}
