using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Plays the level's effects and applies explosions. Effects are only shown, but what the game
/// waits on still happens: completion callbacks run after the effect's duration, and exploded
/// pegs and objects are hit.
/// </summary>
public class EffectManager : MonoBehaviour {
	public float feedbackFadeTime = 0.5f;

	/// <summary>
	/// Spawns an effect. onComplete runs after duration (the effect's own length when 0); the
	/// effect is destroyed after lifetime (its own length when 0, never when negative).
	/// </summary>
	public GameObject PlayParticleEffect(GameObject prefab, Vector3 position, Action onComplete = null, Transform localParent = null,
			Vector3? scale = null, float lifetime = 0f, float duration = 0f) {
		return SpawnEffect(prefab, position, onComplete, localParent, scale, lifetime, duration, this);
	}

	public static GameObject PlayMetaMapParticleEffect(GameObject prefab, Vector3 position, Action onComplete, Transform localParent,
			MonoBehaviour host, Vector3? scale = null, float duration = 0f) {
		return SpawnEffect(prefab, position, onComplete, localParent, scale, -1f, duration, host);
	}

	private static GameObject SpawnEffect(GameObject prefab, Vector3 position, Action onComplete, Transform localParent,
			Vector3? scale, float lifetime, float duration, MonoBehaviour host) {
		GameObject effect = null;
		float effectDuration = 0f;
		if (prefab != null) {
			effect = (GameObject)Instantiate(prefab, position, prefab.transform.rotation);
			if (localParent != null) {
				effect.transform.parent = localParent;
				effect.transform.position = position;
			}
			if (scale.HasValue) {
				effect.transform.localScale = scale.Value;
			}
			effectDuration = GetComplexParticleEffectDuration(effect);
		}

		if (onComplete != null) {
			host.InvokeAsync(duration > 0f ? duration : effectDuration, onComplete);
		}
		if (effect != null && lifetime >= 0f) {
			GameObject effectToDestroy = effect;
			host.InvokeAsync(lifetime > 0f ? lifetime : effectDuration, () => {
				if (effectToDestroy != null) {
					Destroy(effectToDestroy);
				}
			});
		}
		return effect;
	}

	/// <summary>
	/// Takes an effect from its pool; the pooled object returns itself, or it is returned after
	/// lifetime when that is positive.
	/// </summary>
	public GameObject PlayPooledParticleEffect(ObjectPoolManager.PoolType poolType, Vector3 position, Action onComplete = null,
			Transform localParent = null, float lifetime = 0f) {
		GameObject effect = Managers.objectPoolManager.GetObject(poolType, position, Quaternion.identity);
		if (localParent != null) {
			effect.transform.parent = localParent;
			effect.transform.position = position;
		}
		if (onComplete != null) {
			this.InvokeAsync(GetComplexParticleEffectDuration(effect), onComplete);
		}
		if (lifetime > 0f) {
			this.InvokeAsync(lifetime, () => Managers.objectPoolManager.PutObject(poolType, effect));
		}
		return effect;
	}

	/// <summary>
	/// The longest time any particle system of the effect keeps emitting particles.
	/// </summary>
	public static float GetComplexParticleEffectDuration(GameObject effect) {
		float duration = 0f;
		if (effect == null) {
			return duration;
		}
		ParticleSystem[] systems = effect.GetComponentsInChildren<ParticleSystem>(true);
		for (int i = 0; i < systems.Length; i++) {
			duration = Mathf.Max(duration, systems[i].startDelay + systems[i].duration + systems[i].startLifetime);
		}
		return duration;
	}

	/// <summary>
	/// Hits each peg up to numberOfHits times (an armour layer takes a hit) after the delay, and
	/// stops on a peg once it is touched.
	/// </summary>
	public void ExplodePegs(List<Peg> pegs, float activationDelay = 0f, Action onBegin = null, Action onComplete = null, int numberOfHits = 1) {
		List<Peg> targets = new List<Peg>(pegs);
		this.InvokeAsync(activationDelay, () => {
			if (onBegin != null) {
				onBegin();
			}
			for (int i = 0; i < targets.Count; i++) {
				Peg peg = targets[i];
				for (int hit = 0; hit < numberOfHits && peg != null && !peg.IsRemoved && !peg.IsTouched(); hit++) {
					peg.OnAreaEffect();
				}
			}
			if (onComplete != null) {
				onComplete();
			}
		});
	}

	/// <summary>
	/// Gives the area effect to each object other than pegs (ExplodePegs hits those) and balls.
	/// </summary>
	public void ExplodePhysicsObjects(List<PegglePhysicsComponent> objects, float activationDelay = 0f) {
		List<PegglePhysicsComponent> targets = new List<PegglePhysicsComponent>(objects);
		this.InvokeAsync(activationDelay, () => {
			for (int i = 0; i < targets.Count; i++) {
				PegglePhysicsComponent target = targets[i];
				if (target != null && !(target is Peg) && !(target is Ball)) {
					target.OnAreaEffect();
				}
			}
		});
	}

	public GameObject DisplayFeedbackImage(GameObject prefab, Vector3 position, float duration, bool useTween = true, float scale = 1f) {
		GameObject image = (GameObject)Instantiate(prefab, position, prefab.transform.rotation);
		image.transform.localScale = prefab.transform.localScale * scale;
		StyleShotSplash splash = image.GetComponent<StyleShotSplash>();
		if (splash != null) {
			splash.DelayedFadeOut(duration, feedbackFadeTime, useTween, 4f);
		}
		this.InvokeAsync(duration + feedbackFadeTime, () => {
			if (image != null) {
				Destroy(image);
			}
		});
		return image;
	}

	/// <summary>
	/// Moves an effect through the nodes over the duration, then removes it.
	/// </summary>
	public GameObject DoParticleWipe(GameObject prefab, List<Vector3> nodes, float duration) {
		GameObject wipe = (GameObject)Instantiate(prefab, nodes[0], prefab.transform.rotation);
		Hashtable args = new Hashtable();
		args.Add("path", nodes.ToArray());
		args.Add("position", nodes[nodes.Count - 1]);
		args.Add("time", duration);
		iTween.MoveTo(wipe, args);
		this.InvokeAsync(duration + GetComplexParticleEffectDuration(wipe), () => {
			if (wipe != null) {
				Destroy(wipe);
			}
		});
		return wipe;
	}

	public void FadeTextMesh(tk2dTextMesh textMesh, float duration) {
		Color from = textMesh.color;
		Color to = new Color(from.r, from.g, from.b, 0f);
		Tween(textMesh.gameObject, duration, value => {
			textMesh.color = Color.Lerp(from, to, value);
			textMesh.Commit();
		});
	}

	public static void FadeSprite(tk2dSprite sprite, float duration) {
		Color from = sprite.color;
		FadeSpriteColor(sprite, duration, from, new Color(from.r, from.g, from.b, 0f));
	}

	public void FadeSprite(tk2dSprite sprite, float duration, Color from, Color to) {
		FadeSpriteColor(sprite, duration, from, to);
	}

	private static void FadeSpriteColor(tk2dSprite sprite, float duration, Color from, Color to) {
		sprite.color = from;
		Tween(sprite.gameObject, duration, value => sprite.color = Color.Lerp(from, to, value));
	}

	private static void Tween(GameObject target, float duration, Action<float> onUpdate) {
		if (duration <= 0f) {
			onUpdate(1f);
			return;
		}
		Hashtable args = new Hashtable();
		args.Add("from", 0f);
		args.Add("to", 1f);
		args.Add("time", duration);
		args.Add("easetype", iTween.EaseType.linear);
		args.Add("onupdate", (Action<object>)(value => onUpdate((float)value)));
		iTween.ValueTo(target, args);
	}

	/// <summary>
	/// Punches the object's scale up by the factor and back; onComplete runs on host when done.
	/// </summary>
	public static TweenHelper PunchScale(GameObject target, float scale, float durationIn, float durationOut,
			iTween.EaseType easeIn = iTween.EaseType.easeInOutSine, iTween.EaseType easeOut = iTween.EaseType.easeOutExpo,
			MonoBehaviour host = null, Action onComplete = null) {
		Vector3 originalScale = target.transform.localScale;
		TweenHelper tween = new TweenHelper();
		tween.SetGameObject(target);
		tween.SetUpdateCallback(value => {
			if (target != null) {
				target.transform.localScale = originalScale * value;
			}
		});
		tween.Punch(1f, scale, durationIn, durationOut, easeIn, easeOut);
		if (host != null && onComplete != null) {
			host.InvokeAsync(durationIn + durationOut, onComplete);
		}
		return tween;
	}
}
