// The meta map between levels: nodes and stars from the save, lives, coins and the store, events, challenges,
// settings and the returning player.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>
/// Each test runs the whole game through Play and EngineDriver and, except the physics-free store
/// swap, begins from Returning, so the save always holds level000 won with three stars, level001
/// unlocked and a default balance of 10 coins.
/// </summary>
public class MetaTests {
	// A player past the age gate whose save holds what setup records, starting the program again.
	static string Returning(Action<PersistedDataManager> setup = null) {
		// The first start is what lets the age gate be passed and the save be filled; the second
		// start, given Play.DataDir, reads that save back, and its screen text is what Returning
		// returns for tests to assert on.
		Play.Start();
		Play.VerifiedAge();
		PersistedDataManager pdm = PersistedDataManager.instance;
		pdm.RecordLevelData("level000", 1000, 3);
		pdm.UnlockLevel("level001");
		// Setup runs after the default records, so it can add levels, lives or coins, or undo a
		// default, as LockLevel("level001") does in the event test.
		if (setup != null) setup(pdm);
		// The save must reach disk before the restart, since the second Play.Start reads it from
		// the data folder rather than from this process's manager.
		pdm.SaveImmediate(false);
		return Play.Start(dataDir: Play.DataDir);
	}

	/// <summary>
	/// A property rather than a cached field, so after Returning it reads whatever instance the
	/// restarted program holds.
	/// </summary>
	static PersistedDataManager Save => PersistedDataManager.instance;

	// From the map into a level's first shot, as the player taps the node, the intro dialog's play button and the others given.
	static void EnterLevel(string level, params string[] presses) {
		Play.Do("press node_" + level + "/unlockedSprite");
		Play.ReadTutorial();
		Play.Do("press playButton");
		foreach (string press in presses) Play.Do("press " + press);
		// Fails the test unless the board reaches ReadyToShoot within the 600 given to RunUntil,
		// so a level that never opens is caught here rather than in a later shot.
		Assert.True(EngineDriver.RunUntil(() => Managers.boardManager.state == BoardManager.State.ReadyToShoot, 600));
	}

	/// <summary>
	/// Aims, taps and waits, returning the screen text reported after the wait.
	/// </summary>
	static string Shoot(int angle) {
		Play.Do("aim " + angle);
		Play.Do("tap");
		return Play.Do("wait");
	}

	// Shoots at the angles in turn until the level ends.
	static string ShootUntilDone(params int[] angles) {
		// An angle is skipped once the board has left ReadyToShoot, so extra angles are harmless
		// when a level ends early; the screen text is returned whether or not the level ended.
		foreach (int angle in angles)
			if (Managers.boardManager.state == BoardManager.State.ReadyToShoot) Shoot(angle);
		return Play.Do("screen");
	}

	[Fact]
	public void MapShowsLockedAndUnlockedNodesWithStarsFromTheSave() {
		// Stars come from each recorded count, three for level000 and two for level001; level002
		// is unlocked but unplayed so it shows none, and the nodes after it stay locked.
		string screen = Returning(pdm => { pdm.RecordLevelData("level001", 500, 2); pdm.UnlockLevel("level002"); });
		Assert.Equal("metamap", Application.loadedLevelName);
		Assert.Contains("map: level000 ***, level001 **, level002, gem001 locked, level003 locked, level004 locked", screen);
		Assert.Empty(Play.Errors);
	}

	[Fact]
	public void AnUnlockedLevelLoadsALockedOneDoesNot() {
		Returning();
		// A locked node has no unlockedSprite to find, and pressing its locked sprite leaves the
		// map loaded.
		Assert.Null(Commands.Find("node_level002/unlockedSprite"));
		Play.Do("press node_level002/lockedSprite");
		Assert.Equal("metamap", Application.loadedLevelName);
		Play.Do("press node_level000/unlockedSprite");
		Assert.Equal("level000", Application.loadedLevelName);
	}

	[Fact]
	public void WithNoLivesTheLifeBankOpensAndBuysLivesWithCoins() {
		// Zero lives with a time 20 minutes ahead leaves none to play, so the life bank opens at
		// once; buying gives 5 lives and takes 100 down to 10, so the price shown is 90.
		string screen = Returning(pdm => { pdm.RecordLifeData(0, DateTime.UtcNow.AddMinutes(20)); pdm.RecordCoinData(100); });
		Assert.Contains("GUILifeBankDialog", screen);
		screen = Play.Do("press coinBuyButton");
		Assert.Equal(5, LifeManager.instance.GetLifeCount());
		Assert.Equal(10, Save.GetCoinBalance());
		Assert.DoesNotContain("GUILifeBankDialog", screen);
	}

	[Fact]
	public void TooFewCoinsAreRefusedAndOpenTheCoinStore() {
		// With no coins recorded the balance is the default 10, below the 90 price, so the lives
		// stay at 0 and the coin store opens instead.
		Returning(pdm => pdm.RecordLifeData(0, DateTime.UtcNow.AddMinutes(20)));
		string screen = Play.Do("press coinBuyButton");
		Assert.Equal(0, LifeManager.instance.GetLifeCount());
		Assert.Equal(10, Save.GetCoinBalance());
		Assert.Contains("CoinStoreFront", screen);
	}

	[Fact]
	public void LivesRefillOverTimeAndALevelNeedsOne() {
		// One life with a time 31 minutes past gives 3 lives after the restart; the next record of
		// zero lives then makes the node press open the life bank instead of the level.
		Returning(pdm => pdm.RecordLifeData(1, DateTime.UtcNow.AddMinutes(-31)));
		Assert.Equal(3, LifeManager.instance.GetLifeCount());
		Save.RecordLifeData(0, DateTime.UtcNow.AddMinutes(20));
		Assert.Contains("GUILifeBankDialog", Play.Do("press node_level001/unlockedSprite"));
		Assert.Equal("metamap", Application.loadedLevelName);
	}

	[Fact]
	public void ABoostIsBoughtWithCoinsBeforeALevel() {
		Returning(pdm => pdm.RecordCoinData(100));
		// The level that unlocks the extra green peg teaches it: a tap on the boost ends the tutorial and offers the boost.
		Assert.Contains("tutorialText0: New boost: Extra Green Peg!", Play.Do("press node_level001/unlockedSprite"));
		string screen = Play.Do("press introDialogBoosts0/unlockedButton");
		Assert.Null(Play.Get<TutorialText>());
		Assert.Contains("GUIBoostConfirmationDialog", screen);
		Assert.Contains("titleLabel: Extra Green Peg", screen);
		Assert.Contains("bodyLabel: Three boosts that each add a green peg to the board.", screen);
		Assert.Contains("coinAmount: 60", screen);
		// The boost costs the 60 shown, so 100 drops to 40, and one purchase adds three Extra
		// Green Peg boosts.
		screen = Play.Do("press coinBuyButton");
		Assert.Equal(40, Save.GetCoinBalance());
		Assert.Equal(3, BoostManager.GetBoostInventoryCount(Boost.BoostType.ExtraGreenPegs));
		Assert.DoesNotContain("GUIBoostConfirmationDialog", screen);
	}

	[Fact]
	public void CoinStoreShowsItsRowsAndTheBillingStandInAnswersUnpaid() {
		Returning();
		string screen = Play.Do("press addCoinButton");
		// Each of the five coin amounts must appear as a store row.
		foreach (string coins in new[] { "100", "550", "1200", "2500", "6500" }) Assert.Contains("priceObject: " + coins, screen);
		// The first row's purchase fails with the store the program starts with, so the balance
		// stays 10 and nothing is logged as an error.
		screen = Play.Do("press buyButton");
		Assert.Contains("label: Purchase failed. Please try again.", screen);
		Assert.Equal(10, Save.GetCoinBalance());
		Assert.True(Play.Errors.Count == 0, string.Join("\n", Play.Errors));
	}

	// A store that answers paid, for tests only.
	class PaidMTX : NimbleBridge_MTX { protected override NimbleBridge_Error Pay(string sku) => new NimbleBridge_Error(); }

	[Fact]
	public void APaidCoinPurchaseDepositsItsCoins() {
		// The store component is a private static field, swapped through reflection and always put
		// back in finally so later tests see the unpaid store again.
		FieldInfo store = typeof(NimbleBridge_MTX).GetField("_component", BindingFlags.NonPublic | BindingFlags.Static);
		object unpaid = store.GetValue(null);
		store.SetValue(null, new PaidMTX());
		try {
			Returning();
			Play.Do("press addCoinButton");
			string screen = Play.Do("press buyButton");
			// A default NimbleBridge_Error from Pay is taken as a success: the first row's 100
			// coins join the default 10, giving 110.
			Assert.Equal(110, Save.GetCoinBalance());
			Assert.Contains("coinLabel: You got 100 coins!", screen);
		} finally {
			store.SetValue(null, unpaid);
		}
	}

	[Fact]
	public void TheDailyEventIconOpensItsIntroAndStartsTheEvent() {
		// The event title is absent when level001 is locked and present with the default save.
		Assert.DoesNotContain("titleTextStart: Event", Returning(pdm => pdm.LockLevel("level001")));
		string screen = Returning();
		Assert.Contains("titleTextStart: Event", screen);
		screen = Play.Do("press playButton");
		Assert.Contains("EventIntroDialog", screen);
		Assert.Contains("grandPrizeText: Win 7 puzzles to get the grand prize! Wins so far: 0", screen);
		Assert.Equal("daily_puzzles", Save.GetActiveEvent());
		Save.RecordLifeData(0, DateTime.UtcNow.AddMinutes(20));
		// Playing the event's puzzle needs a life like any level, so with none the life bank opens
		// and the map stays loaded.
		Assert.Contains("GUILifeBankDialog", Play.Do("press playDialogPrefab(Clone)/playButton"));
		Assert.Equal("metamap", Application.loadedLevelName);
	}

	[Fact]
	public void WinningTodaysPuzzleGrantsItsReward() {
		Returning();
		Play.Do("press playButton");
		Play.Do("press playDialogPrefab(Clone)/playButton");
		Assert.Equal("event001", Application.loadedLevelName);
		Play.Do("press playButton");
		Assert.True(EngineDriver.RunUntil(() => Managers.boardManager.state == BoardManager.State.ReadyToShoot, 600));
		// Nine angles are enough for the event puzzle to reach its post-level dialog.
		Assert.Contains("GUIPostLevelDialog", ShootUntilDone(0, -35, 35, -40, 40, -30, 30, -45, 45));
		Assert.Contains("retryButtonCentered: Continue", Play.Do("screen"));
		// The win raises the balance from the default 10 to 35 before the reward dialog is
		// dismissed.
		Assert.Equal(35, Save.GetCoinBalance());
		Play.Do("press retryButtonCentered");
		// 120 frames let the map load and the event reward dialog appear.
		string screen = Play.Do("frames 120");
		Assert.Equal("metamap", Application.loadedLevelName);
		Assert.Contains("EventRewardDialog", screen);
		Assert.Contains("description: Coins", screen);
		screen = Play.Do("press okButton");
		Assert.DoesNotContain("EventRewardDialog", screen);
		Assert.Contains("Wins so far: 1", screen); // the event's intro, waiting for tomorrow's puzzle
		Play.Do("press closeButton");
		screen = Play.Do("press eventIconPrefab(Clone)");
		Assert.Contains("Wins so far: 1", screen);
		// With today's puzzle won, the icon opens the intro showing one win but offers no play
		// dialog.
		Assert.DoesNotContain("playDialogPrefab", screen);
	}

	[Fact]
	public void FourDoneChallengesEarnASpinThatGrantsAReward() {
		Returning(pdm => pdm.UnlockLevel("level002"));
		// Each of the four challenge keys set to 1 counts as done, which earns one spin.
		foreach (string done in new[] { "starsEarned", "playedWithRandomMaster", "playedWithCurrentMaster", "wonCurrentLevel" }) Save.UpdateChallengeTrackingData(done, 1);
		string screen = Play.Do("press challengeIconPrefab(Clone)");
		Assert.Contains("Your prize is ready! Spin the wheel!", screen);
		Play.Do("press dialogPrefab(Clone)/spinButton");
		Play.Do("press lootSpinnerPrefab(Clone)/spinButton");
		// The wheel needs up to 600 frames to stop before its result is shown.
		Assert.Contains("resultLabel: You got: a purple peg", Play.Do("frames 600"));
		// The second spinButton press collects the prize, using the only spin, so the dialog asks
		// for 2 more challenges.
		screen = Play.Do("press lootSpinnerPrefab(Clone)/spinButton");
		Assert.Equal(1, BoostManager.GetBoostInventoryCount(Boost.BoostType.ExtraPurplePegs));
		Assert.Equal(0, SharedManagers.challengeManager.GetSpinsRemaining());
		Assert.Contains("Complete 2 more challenges to spin!", screen);
		Assert.DoesNotContain("AdsSpinnerDialog", screen);
	}

	[Fact]
	public void SettingsChangeMusicSoundNotificationsAndUsageSharing() {
		Returning();
		Play.Do("press settingsButton");
		Play.Do("press musicBtn");
		Play.Do("press sfxBtn");
		// Both start on, so one press each turns them off.
		Assert.False(Preferences.GetPreference(Preferences.enableMusic));
		Assert.False(Preferences.GetPreference(Preferences.enableSound));
		Assert.True(Play.Get<GUIMetaMapPauseMenuDialog>().musicOffIcon.activeSelf);
		Play.Do("press notificationsButton");
		Play.Do("press livesCheckbox");
		Assert.True(Preferences.GetPreference(Preferences.getLivesNotifications));
		Play.Do("press closeButton");
		// Turning usage sharing off first asks; yes disables tracking and stores "False" under
		// NimbleTracking.
		Assert.Contains("Turn Off Usage Sharing?", Play.Do("press usageSharingButton"));
		Play.Do("press yesButton");
		Assert.False(NimbleBridge_Tracking.GetComponent().IsEnabled());
		Assert.Equal("False", Platform.ReadDataFromRegistry("NimbleTracking", ""));
		Assert.Contains("dialogs: none", Play.Do("press resumeButton"));
	}

	[Fact]
	public void AfterTheLastLevelTheReturningPlayerDialogShowsAndCloses() {
		// One star on every level in Levels.All completes all content, which is what brings up the
		// returning player dialog.
		string screen = Returning(pdm => { foreach (LevelInfo level in Levels.All) pdm.RecordLevelData(level.sceneName, 500, 1); });
		Assert.Contains("ReturningPlayerDialog", screen);
		Assert.Contains("Welcome back! Roxy is waiting for you.", screen);
		// The progress text is built from the saved total and the level manager's maximum, so it
		// stays correct if level counts change.
		Assert.Contains("progressText: " + Save.GetTotalStars() + "/" + SharedManagers.levelManager.GetMaxPossibleStars(), screen);
		Assert.True(Play.Get<FinalStageFX>()._celebrationMode);
		Assert.Contains("dialogs: none", Play.Do("press okButton"));
		Assert.True(Save.HasCompletedAllAvailableContent());
	}

	[Fact]
	public void QuittingAfterAShotAsksFirstAndSpendsALife() {
		Returning();
		EnterLevel("level001");
		Shoot(0);
		Play.Do("press SettingsButton");
		Play.Do("press homeButton");
		// Play in the quit prompt cancels the return home, keeping the level and all five lives.
		Play.Do("press playButton");
		Assert.Equal(5, LifeManager.instance.GetLifeCount());
		Assert.Equal("level001", Application.loadedLevelName);
		Play.Do("back");
		string screen = Play.Do("press homeButton");
		Assert.Contains("GUIQuitConfirmationDialog", screen);
		// Only a confirmed quit after a shot costs a life: 5 becomes 4 and level001 records one
		// life lost.
		Play.Do("press quitButton");
		EngineDriver.RunFrames(120);
		Assert.Equal("metamap", Application.loadedLevelName);
		Assert.Equal(4, LifeManager.instance.GetLifeCount());
		Assert.Equal(1, Save.GetLivesLostOnLevel("level001"));
	}

	[Fact]
	public void WinningALevelAwardsItsAchievements() {
		Returning();
		EnterLevel("level000", "button"); // the first level's instructions show on every play
		// Aiming before ShootUntilDone sets up the first shot at 30 degrees.
		Play.Do("aim 30");
		Assert.Contains("GUIPostLevelDialog", ShootUntilDone(0, -15, 15, -30, 30, -45, 45, -8, 8, -22));
		// Winning level000 adds its five orange pegs to the lifetime count.
		Assert.Equal(5, Save.GetAchievementsTrackingData(AchievementsManager.LifetimeOrangePegCountKey));
	}

	[Fact]
	public void DailyChallengesProgressFromPlay() {
		Returning(pdm => pdm.UnlockLevel("level002"));
		EnterLevel("level001");
		Shoot(0);
		// The count the peg manager records after one shot must equal the progress of a
		// HitOrangePegs challenge defined with 5.
		int hit = Managers.pegManager.redPegsTouched;
		Assert.True(hit > 0);
		Assert.Equal(hit, ChallengeManager.GetProgressForChallenge(new ChallengeDefinition(ChallengeManager.ChallengeType.HitOrangePegs, 5)));
	}
}
