// The level's prefabs (ball, pooled effects and texts, masters' characters) and the parts that the layout's kinds
// (peg, brick, wall, ... or any component type of the game) are built from. Missing art is a blank placeholder.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class LevelPrefabs {
	// What every placed board object carries besides its own component: a sprite, its animator and a renderer.
	public static readonly Type[] Visual = { typeof(MeshRenderer), typeof(MeshFilter), typeof(tk2dSprite), typeof(tk2dSpriteAnimator) };

	// The layout's kinds: the components of the object, then "Type.field" values set on them.
	public static readonly Dictionary<string, Type[]> Kinds = new Dictionary<string, Type[]> {
		{ "peg", new[] { typeof(Peg), typeof(SphereCollider) } },
		{ "brick", new[] { typeof(Peg), typeof(BoxCollider) } },
		{ "wall", new[] { typeof(LinePhysics) } },
		{ "bumper", new[] { typeof(Bumper), typeof(SphereCollider) } },
	};

	// Values the scene's prefabs hold, for fields whose zero would stop the game's own rules.
	static readonly Dictionary<string, object> Defaults = new Dictionary<string, object> {
		{ "Peg.restitution", 0.75f }, { "Peg.rolly", 0.95f }, { "Ball.restitution", 0.85f }, { "LinePhysics.restitution", 0.8f },
		{ "LinePhysics.rolly", 1f }, { "Bumper.restitution", 8f }, { "Shooter.ballVelocity", 12f }, { "Shooter.freeBallTextTime", 1f },
		{ "BoardManager.ballStuckTimeout", 3f }, { "BoardManager.ballCount", 10 }, { "BoardManager.ballCounterPrefix", "" },
		{ "SerializationManager.maxStateSnapshots", 4 }, { "BackgroundScreenOverlay.slideInTime", 0.5f },
		{ "ScoreManager.freeBallThresholds", new[] { 25000, 75000, 125000 } }, { "CoinFlip.spinTime", 1.5f },
		{ "StyleShotObjective.shotTypes", new[] { StyleShotsManager.StyleShot.LongShot } },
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
		foreach (string b in new[] { "growBallPrefab", "shotgunBallPrefab", "slimeBallPrefab" }) Prefabs.Builders[b] = Ball;
		Prefabs.Builders["ballPrefab"] = Ball;
		Prefabs.Parts["guideHitObject"] = new[] { typeof(tk2dSprite) };
		foreach (string f in new[] { "masterCover", "freeBallMeterCover" }) Prefabs.Parts[f] = new[] { typeof(MeshRenderer) };
		Prefabs.Parts["clippedFill"] = new[] { typeof(MeshFilter), typeof(MeshRenderer), typeof(tk2dClippedSprite) };
		Prefabs.Parts["BackgroundScreenOverlay.sprite"] = new[] { typeof(BoxCollider), typeof(tk2dSprite) };
		Prefabs.ByField["characterPrefab"] = new[] { typeof(CharacterAnimation), typeof(Animation) };
		foreach (string fx in new[] { "rainbowSparklesPrefab", "rainbowTrailPrefab", "extraFeverBallFX", "glowEffectPrefab", "bjornCannonShotEffectPrefab", "petalsFXPrefab" })
			Prefabs.ByField[fx] = new[] { typeof(ParticleSystem) };
	}

	// The ball: a sphere collider for its radius, a renderer the shooter hides and shows, and its effects switched off.
	static GameObject Ball() {
		GameObject ball = Prefabs.Make("Ball", typeof(MeshRenderer), typeof(tk2dSprite), typeof(SphereCollider), typeof(TrailRenderer), typeof(Ball));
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
