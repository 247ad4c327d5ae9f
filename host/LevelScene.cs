// A level scene: LevelMonitor, then "/Scene Root" (tagged root) with the Managers object first, "Level Objects" (the
// board's contents, read from the level's layout file in levels/) and "Level Prefabs" (the board's frame, the shooter,
// the bucket, the HUD and every tagged object ObjectRegistry looks up). The whole root wakes at once, the managers
// first, so the pegs and other physics objects find them when they register.
using System;
using System.Collections.Generic;
using System.IO;
using TouchScript;
using TouchScript.Gestures;
using TouchScript.Gestures.TransformGestures;
using UnityEngine;

/// <summary>
/// Build is handed to EngineDriver as a scene builder by RegisterOthers and runs again on each
/// load, rebuilding every object from nothing; the tables the Declare calls write are static and
/// keyed by field name, so a second Build overwrites the same entries rather than adding to them.
/// </summary>
public static class LevelScene {
	/// <summary>
	/// The managers are added in this order, and ScoreManager is listed twice on purpose so the
	/// Managers object carries two of them; Build then marks the second one added as not the
	/// player's, which relies on GetComponents returning them in the order they were added.
	/// </summary>
	static readonly Type[] ManagerTypes = {
		typeof(Managers), typeof(ObjectRegistry), typeof(SerializationManager), typeof(ObjectPoolManager), typeof(PhysLibManager),
		typeof(TouchManager), typeof(BoardManager), typeof(PegManager), typeof(CuratedRandomnessManager), typeof(ScoreManager),
		typeof(ScoreManager), typeof(MasterPowersManager), typeof(GameTextManager), typeof(StyleShotsManager), typeof(FeverManager),
		typeof(DebugMenuManager), typeof(BaddieManager), typeof(CameraFXManager), typeof(EffectManager), typeof(MinigameManager),
		typeof(BossBattleManager), typeof(ShotRefinementManager), typeof(ScoreFeedbackManager), typeof(FramerateManager),
		typeof(AdaptiveDifficultyManager), typeof(TimeBombManager), typeof(MasterDialogManager), typeof(InstructionsDialogManager),
		typeof(PointOfLossPurchaseManager), typeof(SoundManager),
	};

	// The masters (children of the Managers object): id, power, name (for "MasterName" + name) and the level whose unlock
	// unlocks the master for the player (none: the bosses' and the boosts' own).
	static readonly (MasterPowersManager.MasterPowerID id, Type power, string name, string unlock)[] Masters = {
		(MasterPowersManager.MasterPowerID.NONE, typeof(EmptyMaster), "Warren", null), (MasterPowersManager.MasterPowerID.BJORN, typeof(SuperGuide), "Bjorn", "level000"),
		(MasterPowersManager.MasterPowerID.EVIL_BJORN, typeof(AssemblyCSharp.EvilSuperGuide), "Bjorn", null),
		(MasterPowersManager.MasterPowerID.GOOD_FNORD, typeof(GoodEvilSuperGuide), "Fnord", null), (MasterPowersManager.MasterPowerID.JIMMY, typeof(Multiball), "Jimmy", "level001"),
		(MasterPowersManager.MasterPowerID.BLUE_YOURSELF, typeof(BlueYourself), "Blue", "level002"), (MasterPowersManager.MasterPowerID.SONIC_SCREAM, typeof(SonicScream), "Bat", "level002"),
		(MasterPowersManager.MasterPowerID.SUPER_SLIME, typeof(SuperSlime), "Shelldon", "level003"), (MasterPowersManager.MasterPowerID.GROWING_BALL, typeof(GrowingBall), "Roxy", "level003"),
		(MasterPowersManager.MasterPowerID.DRAGGABLE_BUCKET, typeof(DraggableBucket), "Buddy", "level004"), (MasterPowersManager.MasterPowerID.SHOTGUN, typeof(Shotgun), "Phoebee", "level004"),
		(MasterPowersManager.MasterPowerID.TAP_TO_EXPLODE, typeof(TapToExplode), "Tula", "level004"), (MasterPowersManager.MasterPowerID.SPAWN_SHOOTERS, typeof(SpawnShooters), "Shirley", "level004"),
	};

	// The tagged objects ObjectRegistry looks up and the parts the game finds by path, under "Level Prefabs".
	static readonly (string path, string tag, Type[] parts)[] Hud = {
		("Shooter/top_ui/ball_counter/ballCounterText", "ballCounterText", new[] { typeof(tk2dTextMesh) }),
		("Shooter/top_ui/boss_battle_your_ball_feed/yourBallCounterText", "yourBallCounterText", new[] { typeof(tk2dTextMesh) }),
		("Shooter/top_ui/boss_ball_feed/bossBallCounterText", "bossBallCounterText", new[] { typeof(tk2dTextMesh) }),
		("Shooter/top_ui/cannon_frame/backing_sprite", null, new[] { typeof(tk2dSprite) }), ("Shooter/top_ui/orb_sprite", null, new[] { typeof(tk2dSprite) }),
		("Border/border_right", null, new[] { typeof(tk2dSprite) }), ("BottomHUD", null, new[] { typeof(tk2dSprite) }),
		("ScoreUI", "score_ui", new[] { typeof(ScoreUIController) }), ("ScoreUI/ScoreBg", null, new[] { typeof(tk2dSprite) }),
		("BossScoreUI", "boss_score_ui", new[] { typeof(ScoreUIController) }), ("StarMeter", "star_meter", new[] { typeof(StarMeter) }),
		("BossScoreMeter", "boss_score_meter", new Type[0]),
		("CoinFlip", "coin_flip", new[] { typeof(CoinFlip) }), ("BonusBuckets", "bonus_buckets", new[] { typeof(BonusBuckets) }),
		("UltraExtremeFever", "ultra_extreme_fever", new[] { typeof(UltraExtremeFeverText) }), ("FeverStarUI", "fever_star_ui", new[] { typeof(FeverStarUI) }),
		("MasterTV", "master_tv_screen", new[] { typeof(FeverMasterTV) }), ("FeverRainbow", "fever_rainbow", new[] { typeof(FeverRainbow) }),
		("FeverScoreTally", "fever_score_tally", new[] { typeof(FeverScoreTally) }), ("FeverMeter", "fever_meter", new[] { typeof(FeverMeter) }),
		("Objectives", "objectives_display", new[] { typeof(ObjectivesUIController) }), ("DebugDisplay", "debug_display", new[] { typeof(DebugDisplay) }),
		("MinigamePrompt", "minigame_prompt", new[] { typeof(MinigamePrompt) }), ("BallReturnedPrompt", "ball_returned_prompt", new[] { typeof(BallReturnedPrompt) }),
		("FeverUICamera", "fever_ui_camera", new[] { typeof(Camera) }), ("SpawnedShooters", "spawnedShooterPreviews", new[] { typeof(SpawnedShooterRoot) }),
		("TouchTarget", "touchTarget", new[] { typeof(BoxCollider), typeof(PressGesture), typeof(TransformGesture), typeof(TapGesture), typeof(ReleaseGesture), typeof(TouchTargetController) }),
		("Wheel", "wheel", new[] { typeof(PressGesture), typeof(ReleaseGesture), typeof(TransformGesture), typeof(tk2dSprite), typeof(tk2dSpriteAnimator), typeof(WheelController) }),
		("BackgroundScreenOverlay", null, new[] { typeof(BackgroundScreenOverlay) }),
		("SettingsButton", "settings_button", new[] { typeof(tk2dUIItem), typeof(SettingsButton), typeof(BackButton) }),
		("BottomHUD/FastForward", null, new[] { typeof(tk2dUIItem), typeof(FastForwardButton) }),
		("BottomHUD/boost_RingOfFire", "hud_boost_button", new[] { typeof(BoxCollider), typeof(tk2dUIItem), typeof(BoostButton) }), ("BottomHUD/boost_SuperGuide", "hud_boost_button", new[] { typeof(BoxCollider), typeof(tk2dUIItem), typeof(BoostButton) }),
		("BottomHUD/boost_RockIt", "hud_boost_button", new[] { typeof(BoxCollider), typeof(tk2dUIItem), typeof(BoostButton), typeof(TutorialHandler) }), ("BottomHUD/boost_RainbowBall", "hud_boost_button", new[] { typeof(BoxCollider), typeof(tk2dUIItem), typeof(BoostButton) }),
		("BottomHUD", null, new[] { typeof(BoostButtonLayout) }),
	};

	// The scenes with a layout file that the map does not list (the daily event puzzles), after the map's levels.
	public static void RegisterOthers() {
		// Each .txt in Levels.Dir is a candidate level, except a file named "levels" and any scene
		// the map's list already knows, so a map level is never registered twice.
		foreach (string file in Directory.GetFiles(Levels.Dir, "*.txt")) {
			string name = Path.GetFileNameWithoutExtension(file);
			// The lambda captures this iteration's name, so each registered scene builds from its
			// own layout file and not from the last one in the loop.
			if (name != "levels" && !Levels.All.Exists(l => l.sceneName == name)) EngineDriver.RegisterScene(name, () => Build(name));
		}
	}

	/// <summary>
	/// For example "level000" gives Levels.Dir/level000.txt, the same file Build reads below.
	/// </summary>
	public static string LayoutPath(string name) => Path.Combine(Levels.Dir, name + ".txt");

	public static void Build(string name) {
		// The three Declare calls fill the shared Prefabs tables (values, builders, part lists,
		// counts) before any object is made, because everything created below, including the pools
		// and dialogs, is built from those tables.
		LevelPrefabs.Declare();
		MasterPrefabs.Declare();
		BoostPrefabs.Declare();
		Common.Camera();
		Common.SoundEngine(null);
		// The monitor stands outside the scene root, so it is live at once while the root waits.
		GameObject monitor = new GameObject("LevelMonitor") { tag = ObjectRegistry.LevelMonitorTag };
		Prefabs.AddAll(monitor, new[] { typeof(LevelMonitor) });

		GameObject sceneRoot = new GameObject("Scene Root") { tag = ObjectRegistry.RootTag };
		sceneRoot.SetActive(false);
		GameObject managers = new GameObject("Managers");
		managers.transform.SetParent(sceneRoot.transform, false);
		foreach (Type t in ManagerTypes) managers.AddComponent(t);
		// Index 1 is the second ScoreManager from ManagerTypes.
		managers.GetComponents<ScoreManager>()[1].isPlayerScoreManager = false;
		Prefabs.Child(managers, "Objectives", typeof(ObjectivesManager), typeof(RedPegObjective), typeof(StyleShotObjective), typeof(EggHatcherObjective), typeof(DropTheThingObjective));
		GameObject masters = Prefabs.Child(managers, "Masters");
		// Each master becomes a child named by its id; a null unlock level is stored as an empty
		// string.
		foreach ((MasterPowersManager.MasterPowerID id, Type type, string masterName, string unlock) in Masters) {
			var power = (MasterPower)Prefabs.Child(masters, id.ToString(), type).GetComponent(type);
			power.masterPowerID = id;
			power.masterName = masterName;
			power.unlockedAtLevel = unlock ?? "";
		}
		GameObject inShot = Prefabs.Child(managers, "inShotTouchTarget", typeof(TapGesture), typeof(TransformGesture), typeof(ReleaseGesture), typeof(MasterPowerInShotTouchTargetController));
		// The in-shot target starts inactive; LevelInput.Tap only uses an active, enabled one, so
		// until a master power switches it on, taps go to the level's own touch target.
		inShot.SetActive(false);
		managers.GetComponent<MasterPowersManager>().inShotTouchTarget = inShot.GetComponent<MasterPowerInShotTouchTargetController>();
		// One pool per PoolType, skipping Unknown, each starting with a single pooled object.
		managers.GetComponent<ObjectPoolManager>().pools = LevelPrefabs.Pools();
		// The array is sized to the SerializableType values less one and left with null entries.
		managers.GetComponent<SerializationManager>().serializablePrefabs = new GameObject[Enum.GetValues(typeof(PeggleSerializable.SerializableType)).Length - 1];

		GameObject level = Prefabs.Child(sceneRoot, "Level Objects");
		GameObject prefabs = Prefabs.Child(sceneRoot, "Level Prefabs");
		// The frame is built before the Hud loop, so Hud paths that pass through "Shooter" and
		// "Border" are found by At's lookup under the objects Board already made, instead of new
		// objects being created beside them.
		Board(prefabs);
		foreach ((string path, string tag, Type[] parts) in Hud) {
			GameObject go = At(prefabs, path);
			// "BottomHUD" appears twice in Hud; the second entry finds the same object and adds
			// BoostButtonLayout to it. Entries with a null tag stay untagged, and the four boost
			// buttons all share one tag.
			Prefabs.AddAll(go, parts);
			if (tag != null) go.tag = tag;
		}
		At(prefabs, "FeverUICamera").GetComponent<Camera>().enabled = false; // as in the scene: the board waits for it to be off

		// The lookups here pass true because the root is still inactive; without it they would
		// find nothing.
		BonusBuckets(sceneRoot.GetComponentInChildren<BonusBuckets>(true));
		foreach (BoostButton boost in sceneRoot.GetComponentsInChildren<BoostButton>(true)) {
			// The type comes from the object's name after "boost_", for example "boost_RingOfFire"
			// gives RingOfFire; Enum.Parse throws if the rest of the name is not a BoostType
			// member.
			boost.boostType = (Boost.BoostType)Enum.Parse(typeof(Boost.BoostType), boost.name.Substring("boost_".Length));
			boost.available = true;
			boost.isBossBattleBoost = boost.boostType == Boost.BoostType.RainbowBall;
			// Buttons are spread by the enum's numeric value, half a unit apart: a type whose
			// value is 2 sits at x -3, at the bottom of the board.
			boost.transform.localPosition = new Vector3((int)boost.boostType * 0.5f - 4f, -10.8f, 0f);
			if (boost.GetComponent<TutorialHandler>() != null) Tutorials.HudBoost(boost);
		}
		StageRemixParameters remix = managers.GetComponent<BoardManager>().stageRemixParams = new StageRemixParameters();
		remix.stageRemixSpinDialogPrefab = Prefabs.PrefabFor("StageRemixParameters", "stageRemixSpinDialogPrefab");
		remix.altStageRemixSpinDialogPrefab = Prefabs.PrefabFor("StageRemixParameters", "altStageRemixSpinDialogPrefab");
		WheelController wheel = sceneRoot.GetComponentInChildren<WheelController>(true);
		wheel.animator = wheel.GetComponent<tk2dSpriteAnimator>();
		// The wheel starts playing a blank eight-frame clip.
		wheel.animator.Play(Clip("Wheel", 8));

		// The back button reaches BoardManager through a method name, not a direct reference.
		sceneRoot.GetComponentInChildren<BackButton>(true).onClick.Add(new EventDelegate(managers.GetComponent<BoardManager>(), "OnBackButtonClicked"));

		// Prefabs.Fill runs on the managers before the layout is read, so the layout's "set"
		// lines, which LevelLayout applies only after the whole file is read, land on top of
		// whatever it put there.
		foreach (Component c in managers.GetComponents<MonoBehaviour>()) Prefabs.Fill(c, 0);
		// The layout's objects go under "Level Objects", but its "set" targets and @NAME
		// references are searched across the whole scene root, inactive objects included.
		LevelLayout.Read(LayoutPath(name), sceneRoot, level.transform);
		// Switching the root on comes last, so every layout object and field value is already in
		// place when the first Awake runs.
		sceneRoot.SetActive(true);
	}

	// The object at the path under root, made with the missing objects on its way.
	static GameObject At(GameObject root, string path) {
		GameObject go = root;
		// transform.Find is given one segment at a time, so it only searches direct children; each
		// missing segment is created, so "Shooter/top_ui/balls" makes top_ui and balls if they are
		// absent.
		foreach (string part in path.Split('/')) go = go.transform.Find(part)?.gameObject ?? Prefabs.Child(go, part);
		return go;
	}

	// The board's frame: walls, ceiling and floor, the shooter at the top and the bucket at the bottom.
	static void Board(GameObject prefabs) {
		GameObject board = At(prefabs, "Border");
		// The side walls stand at their x: the board keeps the ball between the walls' positions.
		foreach ((string name, string tag, float x) in new[] { ("left_wall", ObjectRegistry.LeftWallTag, -6.2f), ("right_wall", ObjectRegistry.RightWallTag, 6.2f) }) {
			// Both walls run from y -13 to 13, past the ceiling at 11 and the floor at -11.5, so
			// the corners leave no gap.
			LinePhysics wall = Wall(Tagged(board, name, tag, typeof(LinePhysics)), new Vector3(0f, -13f), new Vector3(0f, 13f));
			wall.transform.localPosition = new Vector3(x, 0f, 0f);
			wall.isWall = true;
		}
		// The ceiling spans x -7 to 7, wider than the walls at ±6.2, so it overlaps both of them.
		Wall(Tagged(board, "ceiling", ObjectRegistry.CeilingTag, typeof(LinePhysics)), new Vector3(-7f, 11f), new Vector3(7f, 11f));
		Tagged(board, "floor", ObjectRegistry.FloorTag, typeof(Floor)).transform.localPosition = new Vector3(0f, -11.5f, 0f);

		GameObject shooter = Tagged(prefabs, "Shooter", ObjectRegistry.ShooterTag);
		// The shooter sits at y 9.6; firePoint is 1.2 below rotationPoint in rotationPoint's own
		// frame, so the muzzle swings with the cannon as it turns.
		shooter.transform.localPosition = new Vector3(0f, 9.6f, 0f);
		GameObject rotation = Prefabs.Child(shooter, "rotationPoint");
		GameObject fire = Prefabs.Child(rotation, "firePoint");
		fire.transform.localPosition = new Vector3(0f, -1.2f, 0f);
		GameObject cannon = Prefabs.Child(rotation, "cannon", typeof(tk2dSprite), typeof(tk2dSpriteAnimator));
		// The cannon's two animators each get a one-frame clip, named "Shoot" and "ShootFront".
		cannon.GetComponent<tk2dSpriteAnimator>().Library.clips.Add(Clip("Shoot", 1));
		GameObject front = Prefabs.Child(rotation, "cannonFront", typeof(tk2dSprite), typeof(tk2dSpriteAnimator));
		front.GetComponent<tk2dSpriteAnimator>().Library.clips.Add(Clip("ShootFront", 1));
		var balls = new GameObject[20];
		// The first pass creates top_ui/balls and every later pass finds it, so all 20 ball icons
		// share one parent.
		for (int i = 0; i < balls.Length; i++) balls[i] = Prefabs.Child(At(shooter, "top_ui/balls"), "ball" + i, typeof(tk2dSprite));
		Shooter s = shooter.AddComponent<Shooter>();
		s.rotationPoint = rotation; s.firePoint = fire; s.cannonAnimator = cannon.GetComponent<tk2dSpriteAnimator>(); s.cannonAnimatorFront = front.GetComponent<tk2dSpriteAnimator>(); s.balls = balls;
		s.freeBallMeter = Prefabs.Child(shooter, "freeBallMeter", typeof(FreeBallMeter)).GetComponent<FreeBallMeter>();
		// The free ball meter gets four clipped-sprite segments.
		s.freeBallMeter.meters = new GameObject[4];
		for (int i = 0; i < 4; i++) s.freeBallMeter.meters[i] = Prefabs.Child(s.freeBallMeter.gameObject, "meter" + i, typeof(tk2dClippedSprite));
		Prefabs.AddAll(shooter, new[] { typeof(Shooter), typeof(ShooterCharacter), typeof(LineRenderer), typeof(GuideRenderer) });
		s.freeBallText.gameObject.SetActive(false);

		GameObject bucket = Tagged(prefabs, "Bucket", ObjectRegistry.BucketTag);
		bucket.transform.localPosition = new Vector3(0f, -10.4f, 0f);
		// The bucket sits at y -10.4, just above the floor; its back sprite is stretched to 2.2
		// wide.
		Prefabs.Child(bucket, "bucket_sprite_back", typeof(MeshRenderer), typeof(tk2dSprite)).transform.localScale = new Vector3(2.2f, 0.5f, 1f);
		Prefabs.Child(bucket, "bucket_sprite_front", typeof(MeshRenderer), typeof(tk2dSprite));
		Prefabs.AddAll(bucket, new[] { typeof(Bucket) });
		Bucket b = bucket.GetComponent<Bucket>();
		// These look up by name the two children made just above.
		b.bucket_sprite_back = bucket.transform.Find("bucket_sprite_back").gameObject;
		b.bucket_sprite_front = bucket.transform.Find("bucket_sprite_front").gameObject;
	}

	// The fever's five buckets along the bottom: six bumpers between them, the buckets' backs (each with its blast sign)
	// and texts, and the line below which a ball has fallen into one.
	static void BonusBuckets(BonusBuckets buckets) {
		GameObject go = buckets.gameObject;
		go.transform.localPosition = new Vector3(0f, -9.8f, 0f);
		buckets.bumpers = new BonusBucketBumper[6];
		buckets.backs = new GameObject[5];
		buckets.bucketTextMeshes = new tk2dTextMesh[5];
		for (int i = 0; i < 6; i++) {
			GameObject bumper = Prefabs.Child(go, "bumper" + i, typeof(SphereCollider), typeof(tk2dSprite), typeof(tk2dSpriteAnimator), typeof(BonusBucketBumper));
			// The bumpers are 12.4 / 5 = 2.48 apart, from x -6.2 to 6.2: -6.2, -3.72, -1.24, 1.24,
			// 3.72, 6.2.
			bumper.transform.localPosition = new Vector3(-6.2f + i * 12.4f / 5f, 0f, 0f);
			bumper.GetComponent<SphereCollider>().radius = 0.25f;
			bumper.GetComponent<tk2dSpriteAnimator>().Play(Clip("Flash", 2));
			buckets.bumpers[i] = bumper.GetComponent<BonusBucketBumper>();
			// The sixth bumper has no bucket to its right, so the loop stops before making a sixth
			// back.
			if (i == 5) break;
			buckets.backs[i] = Prefabs.Child(go, "back" + i, typeof(tk2dSprite));
			// Each back sits halfway between two bumpers: -4.96, -2.48, 0, 2.48, 4.96; for example
			// the first lies between -6.2 and -3.72.
			buckets.backs[i].transform.localPosition = new Vector3(-4.96f + i * 12.4f / 5f, -0.5f, 0f);
			Prefabs.Child(buckets.backs[i], "blast", typeof(tk2dSprite));
			buckets.bucketTextMeshes[i] = Prefabs.Child(buckets.backs[i], "points", typeof(tk2dTextMesh)).GetComponent<tk2dTextMesh>();
		}
		buckets.verticalCutoff = Prefabs.Child(go, "verticalCutoff");
		// With the buckets at y -9.8, the cutoff line sits at -10.6 in Level Prefabs' frame.
		buckets.verticalCutoff.transform.localPosition = new Vector3(0f, -0.8f, 0f);
	}

	// A blank clip of that many frames at 30 frames a second.
	public static tk2dSpriteAnimationClip Clip(string name, int frames) {
		// At 30 frames a second, a clip of 6 frames lasts 0.2 s; each frame is a blank default
		// frame.
		var clip = new tk2dSpriteAnimationClip { name = name, fps = 30f, frames = new tk2dSpriteAnimationFrame[frames] };
		for (int i = 0; i < frames; i++) clip.frames[i] = new tk2dSpriteAnimationFrame();
		return clip;
	}

	// A wall's ends (p0, p1, at these local positions) and its sprite, which LinePhysics finds by name.
	public static LinePhysics Wall(GameObject go, Vector3 p0, Vector3 p1) {
		// The end markers are plain children placed in the wall's local space; a layout wall
		// without p0 and p1 gets 0,-1 and 0,1 from LevelLayout.
		Prefabs.Child(go, "p0").transform.localPosition = p0;
		Prefabs.Child(go, "p1").transform.localPosition = p1;
		Prefabs.Child(go, "border_left", typeof(tk2dSprite));
		return go.GetComponent<LinePhysics>();
	}

	static GameObject Tagged(GameObject parent, string name, string tag, params Type[] parts) {
		// The object is made with the given parts, then tagged, so ObjectRegistry finds it by that
		// tag.
		GameObject go = Prefabs.Child(parent, name, parts);
		go.tag = tag;
		return go;
	}
}
