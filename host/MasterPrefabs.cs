// What the masters' prefabs and objects in a level hold (see Prefabs): declared after the level's own.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class MasterPrefabs {
	public static void Declare() {
		// The powers' tuning that their prefabs hold, where a zero would stop the power (a slimed or grown ball standing still).
		Prefabs.Values["SonicScream.useCustomGuide"] = true; // the scream is aimed along its own guide
		Prefabs.Values["SuperSlime.slimeRadius"] = 0.5f;
		Prefabs.Values["SuperSlime.simulationRadius"] = 0.4f;
		Prefabs.Values["SuperSlime.velocityMultiplierPerHit"] = 1f;
		Prefabs.Values["SuperSlime.slimeWobbleTime"] = 0.3f;
		Prefabs.Values["GrowingBall.numberOfHitsByBall"] = 2;
		Prefabs.Values["GrowingBall.minimumSameObjectCollisionDelay"] = 0.3f;
		Prefabs.Values["GrowingBall.explosionDelay"] = 2f;
		Prefabs.Values["GrowingBall.growAnimationTime"] = 0.2f;
		Prefabs.Values["GrowingBall.debugExplosionTime"] = Prefabs.Values["GrowingBall.debugExplosionDestructionDelay"] = 0.3f;
		var sizes = new List<BallParameters>();
		for (int i = 0; i < 3; i++)
			sizes.Add(new BallParameters { restitution = 0.8f - 0.1f * i, pegCrumbleDelay = 0.2f, ballVelocityFactor = 1f, explosionRadius = 1f + 0.5f * i, explosionHits = 2 });
		Prefabs.Values["GrowingBall.ballParametersPerSize"] = sizes;
		Prefabs.Values["Summoner.spawnCount"] = 3;
		Prefabs.Values["Bucket.draggableRange"] = 5f; // how far from the middle the draggable bucket goes
		Prefabs.Values["Bucket.minecartCatchingArea"] = new Bounds(new Vector3(0f, 0.5f, 0f), new Vector3(1.4f, 1f, 0f)); // the minecart's inside, above its floor

		// The prefabs the powers spawn.
		Prefabs.ByField["debugExplosionPrefab"] = new[] { typeof(DebugExplosion) };
		Prefabs.ByField["sodaSprayPrefab"] = new[] { typeof(SodaSpray) };
		Prefabs.ByField["bucketPhoenixPrefab"] = new[] { typeof(BucketPhoenix) };
		Prefabs.Builders["Summoner.spawnPrefab"] = () => {
			GameObject baddie = Prefabs.Make("spawnPrefab", typeof(SphereCollider), typeof(MeshRenderer), typeof(MeshFilter), typeof(tk2dSprite), typeof(tk2dSpriteAnimator));
			foreach (string clip in new[] { "idle", "jump", "land", "explode" }) baddie.GetComponent<tk2dSpriteAnimator>().Library.clips.Add(Clip(clip));
			baddie.GetComponent<SphereCollider>().radius = 0.3f;
			Prefabs.AddAll(baddie, new[] { typeof(BaddieTimebomb) });
			BaddieTimebomb bomb = baddie.GetComponent<BaddieTimebomb>();
			bomb.turnsUntilExplosion = 3;
			bomb.suppressExplosion = true; // a summoned baddie goes away when its turns run out: it is the player's, no loss
			return baddie;
		};
		Prefabs.Counts["FreeBallMeter.meters"] = 4;
		Prefabs.Parts["FreeBallMeter.meters"] = new[] { typeof(tk2dClippedSprite) };
		Prefabs.Builders["SpawnShooters.shooterPrefab"] = SpawnedShooter;

		// The fever's minigames: the bubble organ's keys, and the berry pop's scene for Blue.
		Prefabs.Values["MasterPower.promptString"] = "Play the bubble organ!";
		Prefabs.Values["BlueYourself.promptString"] = "Squish the berries!";
		Prefabs.Builders["bubbleOrganPrefab"] = BubbleOrgan;
		Prefabs.Values["Blueberry.manager"] = Prefabs.Values["BlueberryGameManager.effectManager"] = null; // set by the game
		Prefabs.ByField["bubblePrefab"] = new[] { typeof(MeshRenderer), typeof(tk2dSprite), typeof(BubbleOrganBubble) };
		EngineDriver.RegisterScene("blueberry_pop", BlueberryPop);

		Prefabs.Clicks["GUIIntroDialog.previousMasterButton"] = "OnPrevMasterButtonClick";

		// Master credits (when the tunables allow them): each master's store item and the bundle that sells one (in the store
		// catalog and the tunables' bundles), the intro dialog's reminder banner and the description's button that uses a
		// credit or buys one.
		foreach ((Type power, StoreItemID credit) in new[] { (typeof(SuperGuide), StoreItemID.CreditBjorn), (typeof(Multiball), StoreItemID.CreditJimmy),
				(typeof(BlueYourself), StoreItemID.CreditKablooey), (typeof(SonicScream), StoreItemID.CreditBatrina), (typeof(SuperSlime), StoreItemID.CreditShelldon),
				(typeof(GrowingBall), StoreItemID.CreditRoxy), (typeof(DraggableBucket), StoreItemID.CreditBuddy), (typeof(Shotgun), StoreItemID.CreditBee),
				(typeof(TapToExplode), StoreItemID.CreditTula) }) {
			Prefabs.Values[power.Name + ".creditsStoreItemID"] = credit;
			Prefabs.Values[power.Name + ".creditsBundleID"] = credit + "_Single";
		}
		Prefabs.ByField["masterBannerPrefab"] = new[] { typeof(BoxCollider), typeof(ConsumableMasterBanner) };
		Prefabs.Clicks["ConsumableMasterDescription.singleTextButton"] = Prefabs.Clicks["ConsumableMasterDescription.coinButton"] = "BuyOrUseCredit";

		Prefabs.ByField["instructionsDialogPrefab"] = new[] { typeof(InstructionsDialog) };
	}

	// The credit description's buttons hold their labels, which hide with them.
	public static void CreditButtons(ConsumableMasterDescription description) {
		foreach (UILabel label in new[] { description.coinButtonBuyLabel, description.coinButtonPriceLabel }) label.transform.SetParent(description.coinButton.transform, false);
		description.singleTextButtonLabel.transform.SetParent(description.singleTextButton.transform, false);
	}

	// A layout's "dialogs" line, the dialogs before a first level's first shot in its order: "master" (the master's word),
	// "swipeToAim" and "tapToFire" (tutorials shown as master dialogs, each closed by its button), "instructions".
	public static void Dialogs(GameObject sceneRoot, IEnumerable<string> names) {
		var master = new List<MasterDialogData>();
		var instructions = new List<InstructionsDialogData>();
		foreach (string name in names)
			switch (name) {
				case "master": master.Add(new MasterDialogData { masterSpritePrefab = Prefabs.Make("masterSpritePrefab", typeof(MeshRenderer), typeof(tk2dSprite)) }); break;
				case "swipeToAim": master.Add(new MasterDialogData { overrideWithPrefab = Tutorial("swipeToAimPrefab", typeof(SwipeToAimTutorial), "FUESwipeToAim") }); break;
				case "tapToFire": master.Add(new MasterDialogData { overrideWithPrefab = Tutorial("tapToFirePrefab", typeof(TapToFireTutorial), "FUETapToFire") }); break;
				case "instructions": instructions.Add(new InstructionsDialogData { instructionsText = "Clear the orange pegs!" }); break;
				default: throw new ArgumentException("unknown dialog " + name);
			}
		sceneRoot.GetComponentInChildren<MasterDialogManager>(true).dialogList = master;
		sceneRoot.GetComponentInChildren<InstructionsDialogManager>(true).dialogList = instructions;
	}

	// A tutorial shown as a master dialog, with its text: its close button moves the cannon back and closes it.
	static GameObject Tutorial(string name, Type tutorial, string textID) {
		GameObject prefab = Prefabs.Make(name, tutorial, typeof(GUIFUEDialogHandler));
		Prefabs.Child(prefab, "tutorialText", typeof(MeshRenderer), typeof(tk2dTextMesh), typeof(tk2DTextAutoLocalizer)).GetComponent<tk2dTextMesh>().text = textID;
		if (prefab.GetComponent<TapToFireTutorial>() is TapToFireTutorial tap) {
			tap.tapTime = tap.shootTime = 0.5f;
			tap.shootDistance = 2f;
		}
		UIButton close = Prefabs.Child(prefab, "closeButton", typeof(UIButton)).GetComponent<UIButton>();
		close.onClick.Add(new EventDelegate((MonoBehaviour)prefab.GetComponent(tutorial), "OnAdvance"));
		close.onClick.Add(new EventDelegate(prefab.GetComponent<GUIFUEDialogHandler>(), "OnCloseRelease"));
		return prefab;
	}

	// The organ slides up over the bonus buckets: a key per bucket, each blowing a bubble from its spawn point.
	static GameObject BubbleOrgan() {
		GameObject prefab = Prefabs.Make("bubbleOrganPrefab", typeof(BubbleOrgan));
		BubbleOrgan organ = prefab.GetComponent<BubbleOrgan>();
		organ.slideInTime = 0.5f;
		organ.velocityMin = 2f;
		organ.velocityMax = 4f;
		organ.buttons = new tk2dUIItem[5];
		for (int i = 0; i < organ.buttons.Length; i++) {
			GameObject key = Prefabs.Child(prefab, "organKey" + i, typeof(MeshRenderer), typeof(tk2dSprite), typeof(tk2dUIItem));
			key.transform.localPosition = new Vector3(-4.96f + i * 2.48f, -9f, 0f);
			Prefabs.Child(key, "SpawnPoint").transform.localPosition = new Vector3(0f, 0.5f, 0f);
			organ.buttons[i] = key.GetComponent<tk2dUIItem>();
		}
		return prefab;
	}

	// The berry pop, loaded over the level: berries fly up from the bonus buckets towards the cannon and fall back; a tap
	// squishes one, and the game ends once three have fallen off the board.
	static void BlueberryPop() {
		var go = new GameObject("BlueberryPop");
		go.SetActive(false);
		Prefabs.AddAll(go, new[] { typeof(BlueberryGameManager) });
		BlueberryGameManager game = go.GetComponent<BlueberryGameManager>();
		game.minigameDuration = 10f;
		game.averageTimeToBlueberrySpawnMin = 0.5f;
		game.averageTimeToBlueberrySpawnMax = 1f;
		game.fadeTime = 0.3f;
		game.minBlueberryScale = game.maxBlueberryScale = 1f;
		game.minShootSpeed = 10f;
		game.maxShootSpeed = 12f;
		game.targetRadius = 2f;
		GameObject berry = Prefabs.Make("blueberryPrefab", typeof(SphereCollider), typeof(MeshRenderer), typeof(tk2dSprite), typeof(tk2dSpriteAnimator),
			typeof(tk2dUIItem), typeof(Rigidbody), typeof(Blueberry));
		berry.GetComponent<tk2dSpriteAnimator>().Library.clips.Add(Clip("squished"));
		game.blueberryPrefab = berry;
		go.SetActive(true);
	}

	// A shooter the spawn-shooters power places at a spot: it catches a ball that comes near and fires it again.
	static GameObject SpawnedShooter() {
		GameObject prefab = Prefabs.Make("shooterPrefab", typeof(SphereCollider));
		prefab.GetComponent<SphereCollider>().radius = 0.5f;
		GameObject rotation = Prefabs.Child(prefab, "rotationPoint");
		GameObject fire = Prefabs.Child(rotation, "firePoint");
		fire.transform.localPosition = new Vector3(0f, -1.2f, 0f);
		GameObject cannon = Prefabs.Child(rotation, "cannon", typeof(tk2dSprite), typeof(tk2dSpriteAnimator));
		cannon.GetComponent<tk2dSpriteAnimator>().Library.clips.Add(Clip("Shoot"));
		GameObject front = Prefabs.Child(rotation, "cannonFront", typeof(tk2dSprite), typeof(tk2dSpriteAnimator));
		front.GetComponent<tk2dSpriteAnimator>().Library.clips.Add(Clip("ShootFront"));
		Shooter shooter = prefab.AddComponent<Shooter>();
		shooter.canCatchBall = true;
		shooter.spawnBallAtStart = false;
		shooter.rotationPoint = rotation;
		shooter.firePoint = fire;
		shooter.cannonAnimator = cannon.GetComponent<tk2dSpriteAnimator>();
		shooter.cannonAnimatorFront = front.GetComponent<tk2dSpriteAnimator>();
		Prefabs.Fill(shooter, 0);
		return prefab;
	}

	// A blank one-frame clip.
	static tk2dSpriteAnimationClip Clip(string name) => new tk2dSpriteAnimationClip { name = name, fps = 30f, frames = new[] { new tk2dSpriteAnimationFrame() } };
}
