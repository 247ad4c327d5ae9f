// The Resources prefab "GlobalObjects": SharedManagers and LogManager on the root, each manager on a child.
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Build assembles the tree of managers, then sets the level lists, back button, event icons and
/// achievements by hand.
/// </summary>
public static class GlobalObjects {
	/// <summary>
	/// Each row becomes one child named after its first type, holding every type in the row: the
	/// boost row puts BoostManager and all the boosts on one object, and BackButton shares a child
	/// with DraperManager.
	/// </summary>
	static readonly Type[][] Children = {
		new[] { typeof(LevelManager) }, new[] { typeof(ServerTunablesManager) }, new[] { typeof(ABTestManager) },
		new[] { typeof(AppInfoManager) }, new[] { typeof(TransactionManager) }, new[] { typeof(iMFSManager) },
		new[] { typeof(Copernicus) }, new[] { typeof(MTXBundleManager) }, new[] { typeof(AudioSourceMonitor) },
		new[] { typeof(BoostManager), typeof(ExtraGreenPegs), typeof(ExtraPurplePegs), typeof(SuperGuideBoost), typeof(SuperMaster),
			typeof(RingOfFire), typeof(RainbowBall), typeof(TimeBombExtender), typeof(ExtraBalls), typeof(ExtraBallsPointOfLoss),
			typeof(ExtraLivesDeferred), typeof(CrewGateDeferred), typeof(EggNet), typeof(UnlimitedLives), typeof(PyroBall),
			typeof(CoinsDeferred), typeof(RockIt), typeof(BossBattleRetry) }, new[] { typeof(AdsMediatorManager) }, new[] { typeof(AdsMissionControl) },
		new[] { typeof(IACCatalogManager) }, new[] { typeof(TransactionDecider) }, new[] { typeof(UIHelper) },
		new[] { typeof(EventManager) }, new[] { typeof(GameServiceCenter) }, new[] { typeof(AchievementsManager) },
		new[] { typeof(ChallengeManager) }, new[] { typeof(MessageManager), typeof(MessageLimitManager) },
		new[] { typeof(DraperManager), typeof(BackButton) },
	};

	public static GameObject Build() {
		GameObject root = EngineDriver.Prefab("GlobalObjects");
		foreach (Type[] types in Children) {
			GameObject child = new GameObject(types[0].Name);
			// Passing false keeps the child's local position as set rather than keeping its world
			// position.
			child.transform.SetParent(root.transform, false);
			foreach (Type t in types) child.AddComponent(t);
		}
		// Passing true also finds components on inactive objects.
		LevelManager levels = root.GetComponentInChildren<LevelManager>(true);
		levels.levelNames = Levels.All;
		levels.crewGateLevels = Levels.CrewGates;
		// What the master says after the last level is won, before the post-level dialog.
		levels.endOfGameDialogList = new List<MasterDialogData> { new MasterDialogData { masterSpritePrefab = Prefabs.Make("masterSpritePrefab", typeof(MeshRenderer), typeof(tk2dSprite)),
			speechBubbleText = "EndOfGameDialogText", buttonText = "EndOfGameDialogButton" } };
		// Added to the root after the children; the Fill loop below covers them too, since
		// GetComponentsInChildren includes the root.
		root.AddComponent<SharedManagers>();
		root.AddComponent<LogManager>();
		foreach (Component c in root.GetComponentsInChildren<MonoBehaviour>(true)) Prefabs.Fill(c, 0);
		// BackButton and DraperManager sit on the same child, and a back click calls
		// HandleBackButton on that DraperManager.
		root.GetComponentInChildren<BackButton>(true).onClick.Add(new EventDelegate(root.GetComponentInChildren<DraperManager>(true), "HandleBackButton"));
		// One icon mapping, "daily", whose prefabs come from the eventIconPrefab and
		// eventTutorialPrefab fields declared with the dialogs.
		root.GetComponentInChildren<EventManager>(true).eventIconPrefabMap = new[] { new EventIconPrefabMapping { iconName = "daily",
			eventIconPrefab = Prefabs.PrefabFor("EventManager", "eventIconPrefab"), eventTutorialPrefab = Prefabs.PrefabFor("EventManager", "eventTutorialPrefab") } };
		Achievements(root.GetComponentInChildren<AchievementsManager>(true));
		return root;
	}

	// AchievementsManager's mappings: lifetime goals, and the map's levels in chapters named in the chapter enum's order (a boss
	// level ends a chapter), each with its stars, its three-star levels and its boss, identified by the achievement enum's names.
	static readonly AchievementsManager.Achievement[][] ChapterGoals = {
		new[] { AchievementsManager.Achievement.LifeBeginsAt30, AchievementsManager.Achievement.ItsFullOfStars, AchievementsManager.Achievement.BjornBlasted },
		new[] { AchievementsManager.Achievement.Starrific, AchievementsManager.Achievement.SoManyStars, AchievementsManager.Achievement.FallenFnord },
	};

	/// <summary>
	/// The identifier is the enum value's name; count stays 0 for goal types that take none.
	/// </summary>
	static AchievementMapping Goal(AchievementsManager.Achievement id, AchievementsManager.AchievementType type, int count = 0) =>
		new AchievementMapping { googlePlayIdentifier = id.ToString(), type = type, count = count };

	static void Achievements(AchievementsManager manager) {
		// Lifetime goals: 1000, 5000 and 1000000 orange pegs, and one secret peg.
		manager.genericAchievements = new[] {
			Goal(AchievementsManager.Achievement.Millenial, AchievementsManager.AchievementType.LifetimeOrangePegCount, 1000),
			Goal(AchievementsManager.Achievement.Pentamillenial, AchievementsManager.AchievementType.LifetimeOrangePegCount, 5000),
			Goal(AchievementsManager.Achievement.TenHundredThousand, AchievementsManager.AchievementType.LifetimeOrangePegCount, 1000000),
			Goal(AchievementsManager.Achievement.SecretSpotter, AchievementsManager.AchievementType.LifetimeSecretPegCount, 1),
		};
		var chapters = new List<ChapterAchievementsMapping>();
		ChapterAchievementsMapping chapter = null;
		// Walks the levels in order, opening a chapter when none is open and closing it at a boss
		// level, which is stored as bossLevel, not in levels. With levels a, b, boss1, c, boss2, d
		// it yields Bjorn {a, b; boss1}, the next chapter {c; boss2} and a third {d} with no boss.
		foreach (LevelInfo level in Levels.All) {
			// The chapter enum value is Bjorn plus the number of chapters made so far.
			if (chapter == null) chapters.Add(chapter = new ChapterAchievementsMapping { chapter = AchievementsManager.AchievementChapter.Bjorn + chapters.Count, levels = new List<string>() });
			if (level.isBossLevel) { chapter.bossLevel = level.sceneName; chapter = null; }
			else chapter.levels.Add(level.sceneName);
		}
		for (int i = 0; i < chapters.Count; i++) {
			var mappings = new List<AchievementMapping>();
			// Only the first two chapters, one per ChapterGoals row, get goals; later chapters get
			// an empty array.
			if (i < ChapterGoals.Length) {
				// Thirty stars in the chapter, the star completion goal, and the boss battle only
				// when the chapter ended at a boss.
				mappings.Add(Goal(ChapterGoals[i][0], AchievementsManager.AchievementType.ChapterStarCount, 30));
				mappings.Add(Goal(ChapterGoals[i][1], AchievementsManager.AchievementType.ChapterStarCompletion));
				if (chapters[i].bossLevel != null) mappings.Add(Goal(ChapterGoals[i][2], AchievementsManager.AchievementType.ChapterBossBattle));
			}
			chapters[i].achievements = mappings.ToArray();
		}
		manager.chapterAchievements = chapters.ToArray();
	}
}
