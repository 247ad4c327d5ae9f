// The tutorials a TutorialHandler's prefab lists, by the component it sits beside: the first level's passive tutorial (the
// A/B test's choice when the active swipe and tap are off), the intro dialog's boost and master credit tutorials, and a HUD
// boost's first, post-level and reminder tutorials. Each is one state: the tutorial dialog with its texts (the string ids)
// and a next button that ends it, over a lightbox that lifts the whitelisted objects; a tap on one of them ends it too.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public static class Tutorials {
	public static void FirstLevel(TutorialHandler handler) =>
		Give(handler, false, One("PassiveInputTutorial", new[] { "FUESwipeToAim", "FUETapToFire" }));

	// The dialog starts the tutorial of the boost that its level unlocks: an intro dialog boost's tutorial lifts its button,
	// where the boost stands in that level; a HUD boost's only tells of it. The master credit's tutorial lifts the credit
	// banner, which the dialog adds.
	public static void IntroDialog(GameObject prefab) {
		List<IntroDialogBoost> boosts = prefab.GetComponent<GUIIntroDialog>().introDialogBoosts;
		Give(prefab.GetComponent<TutorialHandler>(), true, One("ExtraGreenPegsTutorial", null, boosts[0].unlockedButton.gameObject),
			One("ExtraPurplePegsTutorial", null, boosts[1].unlockedButton.gameObject), One("RockItTutorial", null), One("ConsumableMasterTutorial", null));
	}

	// Named after the button's boost ("RockItTutorial", "RockItPostLevelTutorial", "RockItReminderTutorial"), as its boost names them.
	public static void HudBoost(BoostButton button) {
		string boost = button.boostType.ToString();
		Give(button.GetComponent<TutorialHandler>(), false, One(boost + "Tutorial", null, button.gameObject),
			One(boost + "PostLevelTutorial", null), One(boost + "ReminderTutorial", null, button.gameObject));
	}

	static void Give(TutorialHandler handler, bool ngui, params Tutorial[] tutorials) {
		LightboxAndWhitelist lightbox = handler.GetComponent<LightboxAndWhitelist>();
		lightbox.useNGUI = ngui;
		lightbox.backgroundPrefab = Prefabs.PrefabFor("LightboxAndWhitelist", "backgroundPrefab");
		handler.tutorials = new List<Tutorial>(tutorials);
	}

	// A tutorial whose texts are the string ids given, or its name.
	static Tutorial One(string name, string[] textIDs, params GameObject[] whitelisted) => new Tutorial { name = name, states = new List<TutorialState> {
		new TutorialState { dialogPrefab = Prefabs.PrefabFor("TutorialState", "tutorialDialogPrefab"), dialogHasNextButton = true, stringIDs = textIDs ?? new[] { name },
			whitelistedObjects = new List<GameObject>(whitelisted), blacklistedObjects = new List<GameObject>() } } };

	// While a lightbox is up, its full-screen background catches every touch but those on what it lifts above it: the
	// tutorial dialog and the whitelisted objects, with their children.
	public static bool Reaches(GameObject touched) {
		const BindingFlags Own = BindingFlags.Instance | BindingFlags.NonPublic;
		foreach (GameObject go in EngineDriver.AllObjects()) {
			LightboxAndWhitelist box = go.GetComponent<LightboxAndWhitelist>();
			GameObject background = box == null ? null : (GameObject)typeof(LightboxAndWhitelist).GetField("_background", Own).GetValue(box);
			if (background == null || background.GetComponentInChildren<Collider>() == null) continue;
			var lifted = (GameObject[])typeof(LightboxAndWhitelist).GetField("_whitelistedObjects", Own).GetValue(box);
			Transform t = touched.transform;
			while (t != null && Array.IndexOf(lifted, t.gameObject) < 0) t = t.parent;
			if (t == null) return false;
		}
		return true;
	}

	// The tutorial dialog (two texts and the next button) and the lightbox's full-screen background (one for each UI toolkit),
	// whose collider catches the touches.
	public static void Declare() {
		Prefabs.Builders["tutorialDialogPrefab"] = () => {
			GameObject dialog = Prefabs.Make("tutorialDialogPrefab", typeof(TutorialText));
			TutorialText text = dialog.GetComponent<TutorialText>();
			text.labels = new UILabel[2];
			for (int i = 0; i < text.labels.Length; i++) text.labels[i] = Prefabs.Child(dialog, "tutorialText" + i, typeof(UILabel)).GetComponent<UILabel>();
			Prefabs.Child(dialog, "nextButton", typeof(UIButton));
			return dialog;
		};
		Prefabs.Builders["LightboxAndWhitelist.backgroundPrefab"] = () => {
			GameObject background = Prefabs.Make("backgroundPrefab");
			Prefabs.Child(background, "nguiBackground", typeof(UI2DSprite), typeof(BoxCollider));
			Prefabs.Child(background, "tk2dBackground", typeof(tk2dSprite), typeof(BoxCollider));
			return background;
		};
	}
}
