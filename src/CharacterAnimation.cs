using UnityEngine;

/// <summary>
/// The animated master character beside the cannon. Each state plays the Animation clip named
/// after it; Play returns how long that clip runs, which the callers wait before the next one.
/// </summary>
public class CharacterAnimation : MonoBehaviour {
	public enum State {
		Unknown,
		ShooterIdle,
		ShooterIdleVariation,
		ShooterNervous,
		ShooterExcited,
		ShooterDisappointed,
		ShooterActivePower
	}

	public bool isBossCharacter;
	public float defaultClipLength = 1f;
	public Vector2 borders = Vector2.one;

	private State _state = State.Unknown;
	private int _renderQueue = -1;

	public float Play(State state) {
		_state = state;
		string clipName = state.ToString();
		Animation animation = GetComponent<Animation>();
		if (animation != null && animation.Play(clipName)) {
			float length = animation[clipName].length;
			if (length > 0f) {
				return length;
			}
		}
		return defaultClipLength;
	}

	public State GetState() {
		return _state;
	}

	/// <summary>
	/// Draws the character in the given render queue; -1 gives the materials back their own.
	/// </summary>
	public void SetRenderQueue(int renderQueue) {
		_renderQueue = renderQueue;
		Renderer[] renderers = GetComponentsInChildren<Renderer>(true);
		for (int i = 0; i < renderers.Length; i++) {
			if (renderers[i].material != null) {
				renderers[i].material.renderQueue = renderQueue;
			}
		}
	}

	public int GetRenderQueue() {
		return _renderQueue;
	}

	/// <summary>
	/// How far the dialog borders beside the character are filled, left (x) and right (y).
	/// </summary>
	public Vector2 GetBordersValue() {
		return borders;
	}
}
