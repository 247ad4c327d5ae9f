// The program starts: the global objects, the services they hold, the first scenes.
using System.IO;
using UnityEngine;
using Xunit;

public class StartTests {
	[Fact]
	public void GlobalObjectsAreMadeOnceAndSurviveSceneLoads() {
		Play.Start();
		// The global object exists right after start and holds the shared managers.
		GameObject global = GameObject.Find("_GlobalObjects");
		Assert.NotNull(global);
		Assert.NotNull(SharedManagers.levelManager);
		Assert.NotNull(SharedManagers.serverTunablesManager);
		Assert.NotNull(SharedManagers.boostManager);
		Assert.NotNull(SharedManagers.catalogManager);
		Assert.NotNull(SharedManagers.challengeManager);
		Play.Do("load metamap");
		// After a scene load it is the same object, and only one object carries SharedManagers, so
		// the load made no second copy.
		Assert.Same(global, GameObject.Find("_GlobalObjects"));
		Assert.Single(System.Array.FindAll(EngineDriver.AllObjects(), g => g.GetComponent<SharedManagers>() != null));
		Assert.Empty(Play.Errors);
	}

	[Fact]
	public void NewPlayerPassesTheAgeGateIntoTheFirstLevel() {
		string screen = Play.Start();
		Assert.Contains("AgeGateTOSDialog", screen);
		// The slider at 0.25 gives age 25, which the registry then holds.
		Play.Do("set slider 0.25");
		Play.Do("press acceptBtn");
		EngineDriver.RunFrames(120);
		Assert.Equal("level000", Application.loadedLevelName);
		Assert.Equal("25", Platform.ReadDataFromRegistry("AgeGateFlag", ""));
		// The first level's dialogs: the master's word, the aim and fire tutorials, the instructions, then the objective.
		Assert.Contains("speechBubbleTextMesh: Welcome!", Play.Do("screen"));
		Play.FirstLevelDialogs();
		Assert.Contains("text: Clear 5 orange pegs", Play.Do("screen"));
		Assert.True(EngineDriver.RunUntil(() => Managers.boardManager.state == BoardManager.State.ReadyToShoot, 1200));
		Assert.Empty(Play.Errors);
	}

	[Fact]
	public void QuittingSavesWhatTheThrottledSaveHasNotWrittenYet() {
		Play.Start();
		// One lost life is not yet written by the throttled save. Quit must write it, so the file
		// holds lifeCount 4 and the next start shows 4 lives.
		LifeManager.instance.DecrementLifeCount();
		EngineDriver.Quit();
		Assert.Contains("\"lifeCount\":4", File.ReadAllText(Path.Combine(Play.DataDir, "persistedData.json")));
		Assert.Contains("lives: 4", Play.Start(dataDir: Play.DataDir));
		Assert.Empty(Play.Errors);
	}

	[Fact]
	public void TheToSOnlyVariantAsksNoAge() {
		string dir = Path.Combine(Path.GetTempPath(), "gametest-" + System.Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(dir);
		// The tos_only variant shows the ToS-only dialog, whose accept goes straight into level000
		// with no age asked.
		File.WriteAllText(Path.Combine(dir, "swrve_resources.json"), "{\"abtest_legalflows\":{\"tos_only\":\"true\"}}");
		Assert.Contains("AgeGateToS(Clone)", Play.Start(dataDir: dir));
		Play.Do("press acceptBtn");
		EngineDriver.RunFrames(120);
		Assert.Equal("level000", Application.loadedLevelName);
	}

	[Fact]
	public void TooYoungPlayerCannotAccept() {
		Play.Start();
		// Accepting with the slider left at its starting value is refused, and the game stays on
		// the map.
		Play.Do("press acceptBtn");
		EngineDriver.RunFrames(60);
		Assert.Equal("metamap", Application.loadedLevelName);
	}
}
