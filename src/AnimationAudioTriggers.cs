/*
 * Keeps sound events in step with a legacy Animation component. The three lists are parallel by
 * index: when clip i starts playing its start event fires, and when it stops or another listed
 * clip takes over, its stop event fires. Only one clip is tracked at a time, with -1 meaning none.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class AnimationAudioTriggers : MonoBehaviour {
	public List<string> animationNames;
	public List<string> startAnimationEventNames;
	public List<string> stopAnimationEventNames;

	private int _animationCount;
	private Animation _animation;
	private SoundManager _soundManager;
	private int _currentAnimationIndex = -1;

	// Use this for initialization
	void Start () {
		_animationCount = animationNames.Count;
		_animation = gameObject.GetComponent<Animation>();
		_soundManager = Managers.soundManager;

		// Lists of different lengths would index out of range in Update, so setup fails here
		// instead.
		if (_animationCount != startAnimationEventNames.Count
			 || _animationCount != stopAnimationEventNames.Count) {
			throw new Exception("startAnimationEventNames and stopAnimationEventNames must have the same number of members as animationNames");
		}
	}
	
	// Update is called once per frame
	void Update () {
		for (int i = 0; i < _animationCount; ++i) {
			if (_animation.IsPlaying(animationNames[i])) {
				if (_currentAnimationIndex != i) {
					if (_currentAnimationIndex != -1) {
						_soundManager.PlayAnimationEvent(stopAnimationEventNames[_currentAnimationIndex], gameObject);
					}
					_currentAnimationIndex = i;
					_soundManager.PlayAnimationEvent(startAnimationEventNames[i], gameObject);
					// After switching, the loop stops, so later clips are not checked until the
					// next frame.
					break;
				}
			} else {
				if (_currentAnimationIndex == i) {
					_soundManager.PlayAnimationEvent(stopAnimationEventNames[i], gameObject);
					_currentAnimationIndex = -1;
				}
			}
		}
	}

}
