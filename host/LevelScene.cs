// A level scene: LevelMonitor, then "/Scene Root" with the Managers object first and "Level Objects" after it (the
// board's frame, HUD and every tagged object ObjectRegistry looks up), and the board's contents read from the level's
// layout file in levels/. The whole root wakes at once, so the managers wake before the pegs that register with them.
using System;
using System.Collections.Generic;
using System.IO;
using TouchScript;
using TouchScript.Gestures;
using TouchScript.Gestures.TransformGestures;
using UnityEngine;

public static class LevelScene {
	static readonly Type[] ManagerTypes = {
		typeof(Managers), typeof(ObjectRegistry), typeof(SerializationManager), typeof(ObjectPoolManager), typeof(PhysLibManager),
		typeof(TouchManager), typeof(BoardManager), typeof(PegManager), typeof(CuratedRandomnessManager), typeof(ScoreManager),
		typeof(ScoreManager), typeof(MasterPowersManager), typeof(GameTextManager), typeof(StyleShotsManager), typeof(FeverManager),
		typeof(DebugMenuManager), typeof(BaddieManager), typeof(CameraFXManager), typeof(EffectManager), typeof(MinigameManager),
		typeof(BossBattleManager), typeof(ShotRefinementManager), typeof(ScoreFeedbackManager), typeof(FramerateManager),
		typeof(AdaptiveDifficultyManager), typeof(TimeBombManager), typeof(MasterDialogManager), typeof(InstructionsDialogManager),
		typeof(PointOfLossPurchaseManager), typeof(SoundManager),
	};

	// The masters' powers, by id (children of the Managers object).
	static readonly Dictionary<MasterPowersManager.MasterPowerID, Type> Masters = new Dictionary<MasterPowersManager.MasterPowerID, Type> {
		{ MasterPowersManager.MasterPowerID.NONE, typeof(EmptyMaster) }, { MasterPowersManager.MasterPowerID.BJORN, typeof(SuperGuide) },
		{ MasterPowersManager.MasterPowerID.EVIL_BJORN, typeof(SuperGuide) }, { MasterPowersManager.MasterPowerID.GOOD_FNORD, typeof(SuperGuide) },
		{ MasterPowersManager.MasterPowerID.JIMMY, typeof(Multiball) }, { MasterPowersManager.MasterPowerID.BLUE_YOURSELF, typeof(BlueYourself) },
		{ MasterPowersManager.MasterPowerID.SONIC_SCREAM, typeof(SonicScream) }, { MasterPowersManager.MasterPowerID.SUPER_SLIME, typeof(SuperSlime) },
		{ MasterPowersManager.MasterPowerID.GROWING_BALL, typeof(GrowingBall) }, { MasterPowersManager.MasterPowerID.DRAGGABLE_BUCKET, typeof(DraggableBucket) },
		{ MasterPowersManager.MasterPowerID.SHOTGUN, typeof(Shotgun) }, { MasterPowersManager.MasterPowerID.TAP_TO_EXPLODE, typeof(TapToExplode) },
		{ MasterPowersManager.MasterPowerID.SPAWN_SHOOTERS, typeof(SpawnShooters) },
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
		("Wheel", "wheel", new[] { typeof(PressGesture), typeof(ReleaseGesture), typeof(TransformGesture), typeof(WheelController) }),
		("BackgroundScreenOverlay", null, new[] { typeof(BackgroundScreenOverlay) }),
	};

	public static string LayoutPath(string name) => Path.Combine(Levels.Dir, name + ".txt");

	public static void Build(string name) {
		LevelPrefabs.Declare();
		Common.Camera();
		Common.SoundEngine(null);
		GameObject monitor = new GameObject("LevelMonitor") { tag = ObjectRegistry.LevelMonitorTag };
		Prefabs.AddAll(monitor, new[] { typeof(LevelMonitor) });

		GameObject sceneRoot = new GameObject("Scene Root") { tag = ObjectRegistry.RootTag };
		sceneRoot.SetActive(false);
		GameObject managers = new GameObject("Managers");
		managers.transform.SetParent(sceneRoot.transform, false);
		foreach (Type t in ManagerTypes) managers.AddComponent(t);
		managers.GetComponents<ScoreManager>()[1].isPlayerScoreManager = false;
		Prefabs.Child(managers, "Objectives", typeof(ObjectivesManager), typeof(RedPegObjective), typeof(StyleShotObjective), typeof(EggHatcherObjective), typeof(DropTheThingObjective));
		GameObject masters = Prefabs.Child(managers, "Masters");
		foreach (KeyValuePair<MasterPowersManager.MasterPowerID, Type> m in Masters)
			((MasterPower)Prefabs.Child(masters, m.Key.ToString(), m.Value).GetComponent(m.Value)).masterPowerID = m.Key;
		GameObject inShot = Prefabs.Child(managers, "inShotTouchTarget", typeof(TapGesture), typeof(TransformGesture), typeof(ReleaseGesture), typeof(MasterPowerInShotTouchTargetController));
		inShot.SetActive(false);
		managers.GetComponent<MasterPowersManager>().inShotTouchTarget = inShot.GetComponent<MasterPowerInShotTouchTargetController>();
		managers.GetComponent<ObjectPoolManager>().pools = LevelPrefabs.Pools();
		managers.GetComponent<SerializationManager>().serializablePrefabs = new GameObject[Enum.GetValues(typeof(PeggleSerializable.SerializableType)).Length - 1];

		GameObject level = Prefabs.Child(sceneRoot, "Level Objects");
		GameObject prefabs = Prefabs.Child(sceneRoot, "Level Prefabs");
		Board(prefabs);
		foreach ((string path, string tag, Type[] parts) in Hud) {
			GameObject go = At(prefabs, path);
			Prefabs.AddAll(go, parts);
			if (tag != null) go.tag = tag;
		}

		foreach (Component c in managers.GetComponents<MonoBehaviour>()) Prefabs.Fill(c, 0);
		LevelLayout.Read(LayoutPath(name), sceneRoot, level.transform);
		sceneRoot.SetActive(true);
	}

	// The object at the path under root, made with the missing objects on its way.
	static GameObject At(GameObject root, string path) {
		GameObject go = root;
		foreach (string part in path.Split('/')) go = go.transform.Find(part)?.gameObject ?? Prefabs.Child(go, part);
		return go;
	}

	// The board's frame: walls, ceiling and floor, the shooter at the top and the bucket at the bottom.
	static void Board(GameObject prefabs) {
		GameObject board = At(prefabs, "Border");
		Wall(Tagged(board, "left_wall", ObjectRegistry.LeftWallTag, typeof(LinePhysics)), -6.2f, 0f, 0f, 13f).isWall = true;
		Wall(Tagged(board, "right_wall", ObjectRegistry.RightWallTag, typeof(LinePhysics)), 6.2f, 0f, 0f, 13f).isWall = true;
		Wall(Tagged(board, "ceiling", ObjectRegistry.CeilingTag, typeof(LinePhysics)), 0f, 11f, 7f, 0f);
		Tagged(board, "floor", ObjectRegistry.FloorTag, typeof(Floor)).transform.localPosition = new Vector3(0f, -11.5f, 0f);

		GameObject shooter = Tagged(prefabs, "Shooter", ObjectRegistry.ShooterTag);
		shooter.transform.localPosition = new Vector3(0f, 9.6f, 0f);
		GameObject rotation = Prefabs.Child(shooter, "rotationPoint");
		GameObject fire = Prefabs.Child(rotation, "firePoint");
		fire.transform.localPosition = new Vector3(0f, -1.2f, 0f);
		GameObject cannon = Prefabs.Child(rotation, "cannon", typeof(tk2dSprite), typeof(tk2dSpriteAnimator));
		cannon.GetComponent<tk2dSpriteAnimator>().Library.clips.Add(new tk2dSpriteAnimationClip { name = "Shoot", fps = 30f, frames = new[] { new tk2dSpriteAnimationFrame() } });
		var balls = new GameObject[20];
		for (int i = 0; i < balls.Length; i++) balls[i] = Prefabs.Child(At(shooter, "top_ui/balls"), "ball" + i);
		Shooter s = shooter.AddComponent<Shooter>();
		s.rotationPoint = rotation; s.firePoint = fire; s.cannonAnimator = cannon.GetComponent<tk2dSpriteAnimator>(); s.balls = balls;
		s.freeBallMeter = Prefabs.Child(shooter, "freeBallMeter", typeof(FreeBallMeter)).GetComponent<FreeBallMeter>();
		s.freeBallMeter.meters = new GameObject[4];
		for (int i = 0; i < 4; i++) s.freeBallMeter.meters[i] = Prefabs.Child(s.freeBallMeter.gameObject, "meter" + i, typeof(tk2dClippedSprite));
		Prefabs.AddAll(shooter, new[] { typeof(Shooter), typeof(ShooterCharacter), typeof(LineRenderer), typeof(GuideRenderer) });

		GameObject bucket = Tagged(prefabs, "Bucket", ObjectRegistry.BucketTag);
		bucket.transform.localPosition = new Vector3(0f, -10.4f, 0f);
		Prefabs.Child(bucket, "bucket_sprite_back", typeof(MeshRenderer), typeof(tk2dSprite)).transform.localScale = new Vector3(2.2f, 0.5f, 1f);
		Prefabs.Child(bucket, "bucket_sprite_front", typeof(MeshRenderer), typeof(tk2dSprite));
		Prefabs.AddAll(bucket, new[] { typeof(Bucket) });
		Bucket b = bucket.GetComponent<Bucket>();
		b.bucket_sprite_back = bucket.transform.Find("bucket_sprite_back").gameObject;
		b.bucket_sprite_front = bucket.transform.Find("bucket_sprite_front").gameObject;
	}

	static LinePhysics Wall(GameObject go, float x, float y, float dx, float dy) {
		go.transform.localPosition = new Vector3(x, y, 0f);
		Prefabs.Child(go, "p0").transform.localPosition = new Vector3(-dx, -dy, 0f);
		Prefabs.Child(go, "p1").transform.localPosition = new Vector3(dx, dy, 0f);
		Prefabs.Child(go, "border_left", typeof(tk2dSprite));
		return go.GetComponent<LinePhysics>();
	}

	static GameObject Tagged(GameObject parent, string name, string tag, params Type[] parts) {
		GameObject go = Prefabs.Child(parent, name, parts);
		go.tag = tag;
		return go;
	}
}
