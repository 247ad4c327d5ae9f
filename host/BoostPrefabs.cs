// What the boosts' prefabs and objects hold (see Prefabs): declared before the "GlobalObjects" prefab, where the boosts sit,
// is built, and again after a level's own declarations.
using System;
using UnityEngine;

public static class BoostPrefabs {
	public static void Declare() {
		Prefabs.Values["SuperGuideBoost.numberOfTurns"] = 3;
		Prefabs.Values["TimeBombExtender.turnsToAdd"] = 3;
		Prefabs.Values["BossBattleRetry.RainbowBallAmount"] = 3;
		Prefabs.ByField["RockIt.tapTextPrefab"] = new[] { typeof(tk2dTextMesh) };
		Prefabs.ByField["RockIt.explosionEffectPrefab"] = new[] { typeof(ParticleSystem) };
		Prefabs.Builders["EggNet.netPrefab"] = Net;
		foreach (string f in new[] { "RockIt.tapTextPrefab", "RockIt.explosionEffectPrefab", "EggNet.netPrefab" })
			Prefabs.Values[f] = Prefabs.PrefabFor(f.Split('.')[0], f.Split('.')[1]);
		Prefabs.Clicks["BossBattlePurchaseConfirmationDialog.coinBuyButton"] = "YesButtonClicked";
		// The boosts a player picks are unlocked with a map level: the extra green pegs first, with the first intro dialog (the
		// replay intro dialog waits for them), the rainbow ball with the first boss battle. A boost's first level shows its
		// tutorial; the lightning strike's first win also gives one free, and later levels recall it until it is first used.
		foreach ((Type boost, string level) in new[] { (typeof(ExtraGreenPegs), "level001"), (typeof(RingOfFire), "level001"), (typeof(ExtraPurplePegs), "level002"),
				(typeof(SuperGuideBoost), "level002"), (typeof(SuperMaster), "level003"), (typeof(RainbowBall), "level003"), (typeof(RockIt), "level004") })
			Prefabs.Values[boost.Name + ".unlockedAtLevel"] = level;
		foreach (Type boost in new[] { typeof(ExtraGreenPegs), typeof(ExtraPurplePegs), typeof(RockIt) }) Prefabs.Values[boost.Name + ".tutorialName"] = boost.Name + "Tutorial";
		Prefabs.Values["RockIt.postLevelTutorialName"] = "RockItPostLevelTutorial";
		Prefabs.Values["RockIt.reminderTutorialName"] = "RockItReminderTutorial";
		Tutorials.Declare();
		// Each boost's name (string id), and for those sold in the boost confirmation dialog its title (the name) and body.
		foreach (Type boost in typeof(Boost).Assembly.GetTypes())
			if (boost.IsSubclassOf(typeof(Boost)) && !boost.IsAbstract) Prefabs.Values[boost.Name + ".BoostNameStringKey"] = "BoostName" + boost.Name;
		foreach (Type boost in new[] { typeof(ExtraGreenPegs), typeof(ExtraPurplePegs), typeof(SuperGuideBoost), typeof(SuperMaster), typeof(ExtraBalls),
				typeof(RingOfFire), typeof(RainbowBall), typeof(RockIt) }) {
			Prefabs.Values[boost.Name + ".purchaseConfirmationTitle"] = "BoostName" + boost.Name;
			Prefabs.Values[boost.Name + ".purchaseConfirmationDescription"] = "BoostPurchase" + boost.Name;
		}
		// The level's intro dialog offers the first three of these that can be used in the level.
		Prefabs.Values["GUIIntroDialog.selectableBoostTypes"] = new[] { Boost.BoostType.ExtraGreenPegs, Boost.BoostType.ExtraPurplePegs,
			Boost.BoostType.SuperGuide, Boost.BoostType.SuperMaster, Boost.BoostType.ExtraBalls };
	}

	// The egg net: three lines across the board below the pegs, and its turns counter.
	static GameObject Net() {
		GameObject net = Prefabs.Make("netPrefab");
		for (int i = 0; i < 3; i++) {
			GameObject line = Prefabs.Child(net, "line" + i, typeof(LinePhysics));
			line.transform.localPosition = new Vector3(-4f + 4f * i, 0f, 0f);
			LevelScene.Wall(line, new Vector3(-2f, 0f), new Vector3(2f, 0f));
		}
		Prefabs.Child(net, "netCounter", typeof(tk2dTextMesh));
		return net;
	}
}
