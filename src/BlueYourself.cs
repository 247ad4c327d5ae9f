/*
 * A master power that turns blue-peg hits into area blasts. ActivationSetup picks the regular or
 * super blast radius, and OnShotSetup swaps the next ball's sprite when the power is active for
 * the shot. Each OnBluePegHit explodes physics objects and pegs within that radius, hatches eggs,
 * sets off barrels, and spawns a scaled explosion animation and a delayed effect. Coroutines
 * destroy the explosion and the effect once their time runs out. explodingNearbyPegs is true
 * between the begin and end callbacks of the peg explosion.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BlueYourself : MasterPower {
	public float blastRadius = 1.75f;
	public float superBlastRadius = 2.0f;
	public float activationDelay = 0.1f;
	public string animationClipName = "explosion";
	public GameObject explosionPrefab;
	public string customBallSpriteName = "ball_kablooey";
	public GameObject effectPrefab;
	public float effectDelay;
	public float effectLength;

	public bool explodingNearbyPegs {
		get { return _explodingNearbyPegs; }
	}

	/// <summary>
	/// Divides the blast radius to get the explosion's x/y scale: 1.75 gives about 0.318, and the
	/// super radius 2.0 gives about 0.364.
	/// </summary>
	const float explosionScaleFactor = 5.5f;

	private bool _explodingNearbyPegs = false;
	/// <summary>
	/// Stays 0 until ActivationSetup runs, so a hit before that searches a zero radius and scales
	/// the explosion to nothing.
	/// </summary>
	private float _actualBlastRadius = 0f;

	public override void ActivationSetup(Peg activatingPeg, PhysShape activatingCollider) {
		_actualBlastRadius = _isSuperPower? superBlastRadius : blastRadius;
	}

	public override void OnShotSetup() {
		base.OnShotSetup();
		if (_activeDuringThisShot) {
			Ball ball = Managers.objectRegistry.primaryShooter.nextBall.GetComponent<Ball>();
			ball.SetBallSprite(customBallSpriteName);
		}
	}

	public void OnBluePegHit(Peg peg) {
		List<PegglePhysicsComponent> physicsObjects = Managers.physLibManager.GetPhysicsComponentsInRadius(_actualBlastRadius, PegglePhysicsComponent.UnityToSexyVec(peg.transform.position), null);
		Managers.effectManager.ExplodePhysicsObjects(physicsObjects, activationDelay);

		List<Peg> affectedPegs = Managers.pegManager.FindPegsInRadius(peg.transform.position, _actualBlastRadius);
		Managers.effectManager.ExplodePegs(affectedPegs, activationDelay, OnExplodePegsBegin, OnExplodePegsEnd, 2);

		int len = physicsObjects.Count;
		for (int i = 0; i < len; i++) {
			PegglePhysicsComponent obj = physicsObjects[i];
			if (obj is EggHatcher) {
				EggHatcher eggHatcher = obj as EggHatcher;
				if (!eggHatcher.Hatched) {
					eggHatcher.Hatch();
				}
			} else if (obj is ExplodingBarrel) {
				ExplodingBarrel barrel = obj as ExplodingBarrel;
				barrel.Explode();
			}
		}

		GameObject explosion = (GameObject)GameObject.Instantiate(explosionPrefab);
		Transform explosionTransform = explosion.transform;

		Vector3 scale = explosionTransform.localScale;
		float explosionScale = _actualBlastRadius / explosionScaleFactor;
		scale.x *= explosionScale;
		scale.y *= explosionScale;
		explosionTransform.localScale = scale;

		// Only x and y come from the peg, so z keeps the prefab's depth; the parent is set
		// afterwards and keeps this world position.
		Vector3 pos = explosionTransform.position;
		pos.x = peg.transform.position.x;
		pos.y = peg.transform.position.y;
		explosionTransform.position = pos;
		explosionTransform.parent = Managers.objectRegistry.levelObjects.transform;

		Animation anim = explosion.GetComponent<Animation>();
		AnimationState animState = anim[animationClipName];
		// Real seconds the clip plays at its set speed: a 1 s clip at speed 2 lasts 0.5 s, after
		// which the explosion object is destroyed.
		float animDuration = animState.length / animState.speed;
		
		StartCoroutine(PlayEffectCoroutine(effectDelay, explosion.transform.position));
		StartCoroutine(ClearAnimationCoroutine(animDuration, explosion));
	}

	IEnumerator ClearAnimationCoroutine(float delayInSeconds, GameObject animation) {
		yield return new WaitForSeconds(delayInSeconds);
		Destroy (animation);
	}

	IEnumerator PlayEffectCoroutine(float delayInSeconds, Vector3 position) {
		yield return new WaitForSeconds(delayInSeconds);
		var fx = (GameObject)GameObject.Instantiate(effectPrefab);
		var fxTransform = fx.transform;
		// Keeps the effect prefab's own z, so only its x and y follow the explosion.
		position.z = fxTransform.position.z;
		fxTransform.parent = Managers.objectRegistry.levelObjectsTransform;
		fxTransform.position = position;
		StartCoroutine(ClearAnimationCoroutine(effectLength, fx));
	}

	private void OnExplodePegsBegin() {
		_explodingNearbyPegs = true;
	}

	private void OnExplodePegsEnd() {
		_explodingNearbyPegs = false;
	}
}
