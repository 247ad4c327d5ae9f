// The Resources prefab "GlobalObjects": SharedManagers and LogManager on the root, each manager on a child.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class GlobalObjects {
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
			child.transform.SetParent(root.transform, false);
			foreach (Type t in types) child.AddComponent(t);
		}
		LevelManager levels = root.GetComponentInChildren<LevelManager>(true);
		levels.levelNames = Levels.All;
		levels.crewGateLevels = Levels.CrewGates;
		// What the master says after the last level is won, before the post-level dialog.
		levels.endOfGameDialogList = new List<MasterDialogData> { new MasterDialogData { masterSpritePrefab = Prefabs.Make("masterSpritePrefab", typeof(MeshRenderer), typeof(tk2dSprite)),
			speechBubbleText = "EndOfGameDialogText", buttonText = "EndOfGameDialogButton" } };
		root.AddComponent<SharedManagers>();
		root.AddComponent<LogManager>();
		foreach (Component c in root.GetComponentsInChildren<MonoBehaviour>(true)) Prefabs.Fill(c, 0);
		root.GetComponentInChildren<BackButton>(true).onClick.Add(new EventDelegate(root.GetComponentInChildren<DraperManager>(true), "HandleBackButton"));
		root.GetComponentInChildren<EventManager>(true).eventIconPrefabMap = new[] { new EventIconPrefabMapping { iconName = "daily",
			eventIconPrefab = Prefabs.PrefabFor("EventManager", "eventIconPrefab"), eventTutorialPrefab = Prefabs.PrefabFor("EventManager", "eventTutorialPrefab") } };
		return root;
	}
}
