// Stand-in for 2D Toolkit's sprite animator: plays clips on the engine's scaled clock, sets its sprite to each frame and raises AnimationCompleted frames/fps seconds after Play (on the next frame for a clip without frames). Clips come from its Library, which the host fills; a clip name the library lacks plays as a blank clip without frames.
using System;
using System.Collections.Generic;
using UnityEngine;

public class tk2dSpriteAnimationFrame
{
	public tk2dSpriteCollectionData spriteCollection;
	public int spriteId;
}

public class tk2dSpriteAnimationClip
{
	public enum WrapMode { Loop, Once }

	public string name = "";
	public float fps = 30f;
	public tk2dSpriteAnimationFrame[] frames = new tk2dSpriteAnimationFrame[0];
	public WrapMode wrapMode = WrapMode.Once;
}

public class tk2dSpriteAnimation : UnityEngine.Object // an asset: copies of an animator share it
{
	public List<tk2dSpriteAnimationClip> clips = new List<tk2dSpriteAnimationClip>();
}

public class tk2dSpriteAnimator : MonoBehaviour
{
	public tk2dSpriteAnimation Library = new tk2dSpriteAnimation();
	public int DefaultClipId;
	public Action<tk2dSpriteAnimator, tk2dSpriteAnimationClip> AnimationCompleted;

	tk2dSpriteAnimationClip _clip;
	float _clipTime;
	bool _playing, _paused;

	public tk2dSpriteAnimationClip CurrentClip { get { return _clip; } }
	public bool Playing { get { return _playing; } }

	public tk2dSpriteAnimationClip DefaultClip {
		get { return Library != null && DefaultClipId >= 0 && DefaultClipId < Library.clips.Count ? Library.clips[DefaultClipId] : null; }
	}

	public tk2dSpriteAnimationClip GetClipByName(string name)
	{
		return Library != null ? Library.clips.Find(c => c != null && c.name == name) : null;
	}

	public void Play() { Play(_clip ?? DefaultClip); }

	public void Play(string name) { Play(GetClipByName(name) ?? new tk2dSpriteAnimationClip { name = name }); }

	public void Play(tk2dSpriteAnimationClip clip) { PlayFromFrame(clip, 0); }

	public void PlayFromFrame(tk2dSpriteAnimationClip clip, int frame)
	{
		if (clip == null) return;
		_clip = clip;
		_clipTime = clip.fps > 0f ? frame / clip.fps : 0f;
		_playing = true;
		_paused = false;
		ShowFrame(frame);
	}

	public void Stop() { _playing = false; }

	public void Pause() { _paused = true; }

	public void StopAndResetFrame()
	{
		_playing = false;
		_clipTime = 0f;
		ShowFrame(0);
	}

	public void SetFrame(int frame)
	{
		if (_clip == null || _clip.frames.Length == 0) return;
		_clipTime = _clip.fps > 0f ? frame / _clip.fps : 0f;
		ShowFrame(frame);
	}

	public void SetSprite(tk2dSpriteCollectionData collection, int spriteId)
	{
		tk2dBaseSprite sprite = GetComponent<tk2dBaseSprite>();
		if (sprite != null) sprite.SetSprite(collection, spriteId);
	}

	void ShowFrame(int frame)
	{
		if (_clip == null || _clip.frames.Length == 0) return;
		tk2dSpriteAnimationFrame f = _clip.frames[Mathf.Clamp(frame, 0, _clip.frames.Length - 1)];
		if (f != null) SetSprite(f.spriteCollection, f.spriteId);
	}

	void Update()
	{
		if (!_playing || _paused || _clip == null) return;
		_clipTime += Time.deltaTime;
		int count = _clip.frames.Length;
		int frame = _clip.fps > 0f ? Mathf.FloorToInt(_clipTime * _clip.fps) : count;
		if (frame < count) {
			ShowFrame(frame);
			return;
		}
		if (_clip.wrapMode == tk2dSpriteAnimationClip.WrapMode.Loop && count > 0) {
			ShowFrame(frame % count);
			return;
		}
		tk2dSpriteAnimationClip done = _clip;
		_playing = false;
		ShowFrame(count - 1);
		if (AnimationCompleted != null) AnimationCompleted(this, done);
	}
}
