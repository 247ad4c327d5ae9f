using System;

/// <summary>
/// How many hits a power or boost deals to the board's multi-hit objects (fire pits, eggs, barrels)
/// it reaches.
/// </summary>
[Serializable]
public class ExtraHitParams {
	public int firePitHits = 1;
	public int eggHatcherHits = 1;
	public int explodingBarrelHits = 1;

	public void HitPhysicsObject(PegglePhysicsComponent physicsObject) {
		FirePit firePit = physicsObject as FirePit;
		if (firePit != null) {
			for (int i = 0; i < firePitHits; i++) {
				firePit.RegisterHit();
			}
			return;
		}

		EggHatcher eggHatcher = physicsObject as EggHatcher;
		if (eggHatcher != null) {
			for (int i = 0; i < eggHatcherHits; i++) {
				eggHatcher.RegisterHit();
			}
			return;
		}

		ExplodingBarrel barrel = physicsObject as ExplodingBarrel;
		if (barrel != null) {
			for (int i = 0; i < explodingBarrelHits; i++) {
				barrel.RegisterHit();
			}
		}
	}
}
