// The level's prefabs (ball, pooled effects and texts, masters' characters) and the parts that the layout's kinds
// (peg, brick, wall, ... or any component type of the game) are built from. Missing art is a blank placeholder.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class LevelPrefabs {
	// What every placed board object carries besides its own component: a sprite, its animator and a renderer.
	public static readonly Type[] Visual = { typeof(MeshRenderer), typeof(MeshFilter), typeof(tk2dSprite), typeof(tk2dSpriteAnimator) };

	// The layout's own kinds and their components (any other kind names a component type of the game).
	public static readonly Dictionary<string, Type[]> Kinds = new Dictionary<string, Type[]> {
		{ "peg", new[] { typeof(Peg), typeof(SphereCollider) } },
		{ "brick", new[] { typeof(Peg), typeof(BoxCollider) } },
		{ "wall", new[] { typeof(LinePhysics) } },
		{ "bumper", new[] { typeof(Bumper), typeof(SphereCollider) } },
	};

	// The animation clips that board objects look up by name, by the object's component.
	static readonly Dictionary<Type, string[]> Clips = new Dictionary<Type, string[]> {
		{ typeof(BaddieTimebomb), new[] { "idle", "jump", "land", "explode" } }, { typeof(Baddie), new[] { "idle", "jump", "land" } },
	};

	// What a placed board object takes from its prefab besides its fields: its animator's clips; the first-level tutorial's
	// hands, glow and text start hidden.
	public static void Setup(GameObject go) {
		if (go.GetComponent<FirstLevelTutorial>() is FirstLevelTutorial t)
			foreach (GameObject part in new[] { t.swipeHand, t.tapHands, t.bgGlow, t.fueText.gameObject }) part.SetActive(false);
		if (go.GetComponent<FirstLevelTutorial>() != null && go.GetComponent<TutorialHandler>() is TutorialHandler tutorials) Tutorials.FirstLevel(tutorials);
		foreach (KeyValuePair<Type, string[]> c in Clips)
			if (go.GetComponent(c.Key) != null)
				foreach (string clip in c.Value) go.GetComponent<tk2dSpriteAnimator>().Library.clips.Add(LevelScene.Clip(clip, 6));
	}

	// Values the scene's prefabs hold, for fields whose zero would stop the game's own rules.
	static readonly Dictionary<string, object> Defaults = new Dictionary<string, object> {
		{ "Peg.restitution", 0.75f }, { "Peg.rolly", 0.95f }, { "Ball.restitution", 0.85f }, { "LinePhysics.restitution", 0.8f },
		{ "LinePhysics.rolly", 1f }, { "Bumper.restitution", 8f }, { "Shooter.ballVelocity", 12f }, { "Shooter.freeBallTextTime", 1f },
		{ "BoardManager.ballStuckTimeout", 3f }, { "BoardManager.ballCount", 10 }, { "BoardManager.ballCounterPrefix", "" },
		{ "SerializationManager.maxStateSnapshots", 4 }, { "BackgroundScreenOverlay.slideInTime", 0.5f },
		{ "ScoreManager.freeBallThresholds", new[] { 25000, 75000, 125000 } }, { "CoinFlip.spinTime", 1.5f },
		{ "ScoreUIController.scoreDisplayTime", 1.5f }, { "UltraExtremeFeverText.tweenTime", 1f }, { "UltraExtremeFeverText.holdTime", 1.5f },
		{ "StyleShotObjective.shotTypes", new[] { StyleShotsManager.StyleShot.LongShot } },
		{ "StageRemixSpinDialog.speed", 1.5f }, { "StageRemixSpinDialog.startDropAnimationThreshold", 1f }, { "StageRemixSpinDialog.revealTime", 1f },
		{ "WheelController.pixelsPerFrame", 10f }, { "WheelController.degreesPerPixel", 0.05f },
		{ "Peg.path", null }, { "SlimeDrop.anchorPeg", null },
		{ "GuideRenderer.guideRectWidth", 0.1f }, { "GuideRenderer.guideRectHeight", 0.25f }, { "GuideRenderer.guideRectSeparation", 0.25f },
		{ "FreeBallMeter.textColors", new Color32[] { Color.white, Color.white, Color.white, Color.white } },
		{ "FreeBallMeter.meterFlashColors", new Color32[] { Color.white, Color.white, Color.white, Color.white } },
	};

	// Per armour state (Peg.ArmorType 0..10): the effect of a broken layer, its time, the bounce and the sprite names.
	static T[] Each<T>(Func<int, T> f) { var a = new T[11]; for (int i = 0; i < a.Length; i++) a[i] = f(i); return a; }

	public static void Declare() {
		foreach (KeyValuePair<string, object> v in Defaults) Prefabs.Values[v.Key] = v.Value;
		Prefabs.Values["Peg.armorExplosionEffectPoolTypes"] = Each(i => ((Peg.ArmorType)i).ToString().Contains("Web") ? ObjectPoolManager.PoolType.WebHit
			: ((Peg.ArmorType)i).ToString().Contains("Armor") ? ObjectPoolManager.PoolType.GlassArmorShatter : ObjectPoolManager.PoolType.SludgeHit);
		Prefabs.Values["Peg.armorExplosionTime"] = Each(i => 0.3f);
		Prefabs.Values["Peg.armoredRestitution"] = Each(i => 0.75f);
		Prefabs.Values["Peg.armoredRolly"] = Each(i => 0.95f);
		foreach (string f in new[] { "bluePegArmorSpriteIDs", "blueBrickArmorSpriteIDs", "greenPegArmorSpriteIDs", "greenBrickArmorSpriteIDs",
				"orangePegArmorSpriteIDs", "orangeBrickArmorSpriteIDs", "purplePegArmorSpriteIDs", "purpleBrickArmorSpriteIDs" })
			Prefabs.Values["Peg." + f] = Each(i => f.Replace("ArmorSpriteIDs", "") + "_" + (Peg.ArmorType)i);
		var multipliers = new int[26];
		multipliers[10] = 2; multipliers[15] = 3; multipliers[19] = 5; multipliers[22] = 10;
		Prefabs.Values["ScoreManager.multiplierThresholds"] = multipliers;
		Prefabs.ByField["objectiveBannerPrefab"] = new[] { typeof(ObjectiveBanner), typeof(TouchScript.Gestures.TapGesture) };
		Prefabs.ByField["touchTargetBucketPrefab"] = new[] { typeof(TouchScript.Gestures.TapGesture), typeof(TouchScript.Gestures.TransformGestures.TransformGesture),
			typeof(TouchScript.Gestures.ReleaseGesture), typeof(MasterPowerInShotTouchTargetController) };
		Prefabs.ByField["PegGrid.pegPrefab"] = new[] { typeof(Peg), typeof(SphereCollider), typeof(MeshRenderer), typeof(MeshFilter), typeof(tk2dSprite), typeof(tk2dSpriteAnimator) };
		Prefabs.Parts["TimeBomb.explosionEffect"] = new[] { typeof(ParticleSystem) };
		Prefabs.Counts["Spider.starSprites"] = 3;
		Prefabs.Counts["FirePit.spriteIDs"] = Prefabs.Counts["FirePit.fxPrefabs"] = 3;
		Prefabs.Counts["ExplodingBarrel.stateProgression"] = Prefabs.Counts["EggHatcher.stateProgression"] = 4;
		Prefabs.Counts["GUIIntroDialog.filledStars"] = 3;
		Prefabs.Counts["GUIIntroDialog.objectivesText"] = 2;
		Dialog("introDialogPrefab", IntroDialog, typeof(UIPanel), typeof(TutorialHandler), typeof(GUIIntroDialog));
		Dialog("replayIntroDialogPrefab", IntroDialog, typeof(UIPanel), typeof(TutorialHandler), typeof(GUIIntroDialog));
		Prefabs.Parts["GUIPostLevelDialog.nextButton"] = Prefabs.Parts["GUIPostLevelDialog.retryButtonCentered"] = new[] { typeof(UILabel) };
		foreach (string f in new[] { "objectivesText", "completeIcons", "incompleteIcons" }) Prefabs.Counts["GUIPostLevelDialog." + f] = 2;
		Prefabs.Counts["GUIPostLevelDialog.stars"] = Prefabs.Counts["GUIPostLevelDialog.emptyStars"] = 3;
		Dialog("postLevelDialogPrefab", typeof(UIPanel), typeof(GUIPostLevelDialog));
		Dialog("inLevelPauseMenuDialogPrefab", typeof(GUIInLevelPauseMenuDialog));
		foreach (string f in new[] { "pointOfLossDialogPrefab", "pointOfLossBundleDialogPrefab", "pointOfLossFreeBoostDialogPrefab" }) Dialog(f, typeof(GUIPointOfLossDialog));
		Dialog("bossBattleResultDialogPrefab", typeof(GUIBossBattleResultDialog));
		Prefabs.Parts["StageRemixSpinDialog.spinButton"] = new[] { typeof(UILabel) };
		Prefabs.Parts["StageRemixSpinDialog.masterSlots"] = new[] { typeof(UISprite) };
		Prefabs.Counts["StageRemixSpinDialog.masterSlots"] = 6;
		Prefabs.Values["StageRemixSpinDialog.stageRemixMasters"] = new List<MasterPowersManager.MasterPowerID> { MasterPowersManager.MasterPowerID.BJORN,
			MasterPowersManager.MasterPowerID.JIMMY, MasterPowersManager.MasterPowerID.BLUE_YOURSELF };
		foreach (string f in new[] { "stageRemixSpinDialogPrefab", "altStageRemixSpinDialogPrefab" }) Dialog(f, RemixWheel, typeof(UIPanel), typeof(StageRemixSpinDialog));
		Dialog("masterDialogPrefab", typeof(MasterDialog));
		// The masters' own prefabs: what their powers take from them.
		Prefabs.ByField["BallReturnedPrompt.splashPrefab"] = new[] { typeof(tk2dTextMesh) };
		Prefabs.ByField["SonicScream.screamPrefab"] = new[] { typeof(PoolObject), typeof(ReturnToPoolAfterDelay) };
		Prefabs.ByField["SuperSlime.slimeDropPrefab"] = new[] { typeof(SphereCollider), typeof(MeshRenderer), typeof(tk2dSprite), typeof(SlimeDrop) };
		Prefabs.ByField["TapToExplode.sunburstBGPrefab"] = new[] { typeof(SunburstBG) };
		Prefabs.Builders["BlueYourself.explosionPrefab"] = () => {
			GameObject explosion = Prefabs.Make("explosionPrefab", typeof(Animation));
			explosion.GetComponent<Animation>().clips.Add(new AnimationClip { name = "explosion", length = 0.5f });
			return explosion;
		};
		Prefabs.Counts["GrowingBall.ballParametersPerSize"] = 3;
		Prefabs.ByField["GrowingBall.collisionEffectPrefab"] = Prefabs.ByField["Shotgun.ballTrailPrefab"] = new[] { typeof(ParticleSystem) };
		foreach (string b in new[] { "growBallPrefab", "shotgunBallPrefab", "slimeBallPrefab" }) Prefabs.Builders[b] = Ball;
		Prefabs.Builders["ballPrefab"] = Ball;
		Prefabs.Parts["guideHitObject"] = new[] { typeof(tk2dSprite) };
		foreach (string f in new[] { "masterCover", "freeBallMeterCover" }) Prefabs.Parts[f] = new[] { typeof(MeshRenderer) };
		Prefabs.Parts["BoostButton.buyContainer"] = Prefabs.Parts["BoostButton.infoContainer"] = new[] { typeof(tk2dUIItem) };
		Prefabs.Parts["clippedFill"] = new[] { typeof(MeshFilter), typeof(MeshRenderer), typeof(tk2dClippedSprite) };
		Prefabs.Parts["BackgroundScreenOverlay.sprite"] = new[] { typeof(BoxCollider), typeof(tk2dSprite) };
		Prefabs.ByField["characterPrefab"] = new[] { typeof(CharacterAnimation), typeof(Animation), typeof(CustomBoneAnimation.BoneAnimation) };
		foreach (string fx in new[] { "trailEffectPrefab", "rainbowSparklesPrefab", "rainbowTrailPrefab", "extraFeverBallFX", "glowEffectPrefab", "bjornCannonShotEffectPrefab", "petalsFXPrefab" })
			Prefabs.ByField[fx] = new[] { typeof(ParticleSystem) };
	}

	// The level's dialogs: the prefab field, the dialog's components (the dialog last) and the lengths of its arrays.
	static void Dialog(string field, params Type[] types) => Dialog(field, null, types);

	static void Dialog(string field, Action<GameObject> setup, params Type[] types) {
		Prefabs.Builders[field] = () => {
			GameObject prefab = Buttons(Parts(Prefabs.Make(field, types), types[types.Length - 1]), types[types.Length - 1]);
			setup?.Invoke(prefab);
			return prefab;
		};
	}

	// The intro dialog's tutorials; the master credit's description waits hidden until a master is shown with credits, its
	// buttons holding their labels.
	static void IntroDialog(GameObject prefab) {
		prefab.GetComponent<GUIIntroDialog>().masterDescription.gameObject.SetActive(false);
		MasterPrefabs.CreditButtons(prefab.GetComponent<GUIIntroDialog>().masterDescription);
		Tutorials.IntroDialog(prefab);
	}

	// The stage remix's wheel: its masters' slots run along a line across the dialog.
	static void RemixWheel(GameObject prefab) {
		prefab.GetComponent<StageRemixSpinDialog>().spline.ControlPoints.AddRange(new[] { new Vector3(-3f, 0f, 0f), new Vector3(0f, 0f, 0f), new Vector3(3f, 0f, 0f) });
	}

	// The objects and components that the dialog's plain [Serializable] fields (frames, boost buttons) point at.
	static GameObject Parts(GameObject prefab, Type dialog) {
		Component owner = prefab.GetComponent(dialog);
		foreach (System.Reflection.FieldInfo f in dialog.GetFields()) {
			object v = f.GetValue(owner);
			var items = v is System.Collections.IList list ? list : new[] { v };
			for (int i = 0; i < items.Count; i++) {
				object item = items[i];
				if (item == null || item is UnityEngine.Object || !item.GetType().IsDefined(typeof(SerializableAttribute), false) || !item.GetType().IsClass) continue;
				GameObject host = null;
				foreach (System.Reflection.FieldInfo p in item.GetType().GetFields()) {
					if (p.GetValue(item) != null || !(p.FieldType == typeof(GameObject) || typeof(Component).IsAssignableFrom(p.FieldType) && !p.FieldType.IsAbstract)) continue;
					host = host ?? Prefabs.Child(prefab, f.Name + (items.Count > 1 ? i.ToString() : ""));
					GameObject part = Prefabs.Child(host, p.Name, p.FieldType == typeof(GameObject) ? Type.EmptyTypes : new[] { p.FieldType });
					p.SetValue(item, p.FieldType == typeof(GameObject) ? (object)part : part.GetComponent(p.FieldType));
				}
			}
		}
		return prefab;
	}

	// Each handler "OnXxx[Button]Release/Click/Clicked" ("OnXxxToggle") of the dialog gets the button a finger presses,
	// "xxxButton" ("xxx"), unless the prefab's own field already wired it.
	static GameObject Buttons(GameObject prefab, Type dialog) {
		MonoBehaviour owner = (MonoBehaviour)prefab.GetComponent(dialog);
		foreach (System.Reflection.MethodInfo m in dialog.GetMethods()) {
			if (m.GetParameters().Length != 0 || m.ReturnType != typeof(void) || !m.Name.StartsWith("On")) continue;
			string name = null;
			foreach (string end in new[] { "ButtonRelease", "ButtonClicked", "ButtonClick", "Clicked", "Toggle" })
				if (m.Name.EndsWith(end)) { name = m.Name.Substring(2, m.Name.Length - 2 - end.Length) + (end == "Toggle" ? "" : "Button"); break; }
			if (name == null) continue;
			name = char.ToLower(name[0]) + name.Substring(1);
			bool wired = false;
			foreach (UIButton b in prefab.GetComponentsInChildren<UIButton>(true))
				foreach (EventDelegate d in b.onClick) wired |= d.methodName == m.Name;
			if (wired) continue;
			GameObject go = prefab.transform.Find(name)?.gameObject ?? Prefabs.Child(prefab, name);
			UIButton button = go.GetComponent<UIButton>() ?? go.AddComponent<UIButton>();
			button.onClick.Add(new EventDelegate(owner, m.Name));
		}
		return prefab;
	}

	// The ball: a sphere collider for its radius, a renderer the shooter hides and shows, and its effects switched off.
	static GameObject Ball() {
		GameObject ball = Prefabs.Make("Ball", typeof(MeshRenderer), typeof(tk2dSprite), typeof(SphereCollider), typeof(TrailRenderer), typeof(Ball));
		ball.tag = ObjectRegistry.BallTag;
		Ball b = ball.GetComponent<Ball>();
		foreach (GameObject fx in new[] { b.ringOfFireFX, b.rainbowBallFX, b.slimeBallFX, b.slideSparksFX }) fx.SetActive(false);
		return ball;
	}

	// One pool per PoolType, each with a prefab of the kind the game takes from it.
	public static ObjectPool[] Pools() {
		var pools = new List<ObjectPool>();
		foreach (ObjectPoolManager.PoolType type in Enum.GetValues(typeof(ObjectPoolManager.PoolType))) {
			if (type == ObjectPoolManager.PoolType.Unknown) continue;
			string name = type.ToString();
			Type[] parts;
			if (name.StartsWith("GameText_")) parts = new[] { typeof(GameTextController), typeof(tk2dTextMesh) };
			else if (name.EndsWith("PegPulse") || name.EndsWith("PulseAdd") || name.EndsWith("PulseRemove")) parts = new[] { typeof(PoolObjectPegPulse), typeof(tk2dSprite), typeof(tk2dSpriteAnimator) };
			else if (type == ObjectPoolManager.PoolType.PegBlueExplosion) parts = new[] { typeof(PoolObject), typeof(tk2dSprite), typeof(SphereCollider), typeof(ReturnToPoolAfterDelay) };
			else parts = new[] { typeof(PoolObjectParticleEffect), typeof(ParticleSystem), typeof(MeshRenderer), typeof(tk2dSprite) };
			GameObject prefab = Prefabs.Make(name, parts);
			PoolObject po = prefab.GetComponent<PoolObject>();
			if (po != null) po.poolType = type;
			pools.Add(new ObjectPool { prefab = prefab, initialSize = 1 });
		}
		return pools.ToArray();
	}
}
