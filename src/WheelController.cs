/*
 * Turns the active shooter and steps the wheel animation as the player pans horizontally, while
 * press and release gestures mark whether the wheel is held. The pan handlers add the absolute
 * pixels moved to a per-frame total. Update pushes that total into a moving average each frame,
 * and the average sets the rotation multiplier when the deceleration preference is on. Pans over
 * the separate touch target only animate the wheel. All pan handling is ignored while fever mode
 * is active.
 */
using System;
using EasyMobile;
using I2.Loc;
using UnityEngine;

using TouchScript.Gestures;
using TouchScript.Gestures.TransformGestures;
using Pixelation;
using DarkTonic.MasterAudio;

public class WheelController : MonoBehaviour
{
    public float degreesPerPixel;
    public tk2dSpriteAnimator animator;
    public float pixelsPerFrame;
    /// <summary>
    /// Signed pan pixels not yet turned into a whole animation frame; after each update its
    /// magnitude stays below pixelsPerFrame.
    /// </summary>
    private float _accumulatedPanPixels = 0;
    private int _currentFrame;
    private bool _isTouched = false;

    public int movingAveragePeriod = 10;
    public float deceleratedMultiplier = 0.1f;
    public float nonDeceleratedMultiplier = 100f;
    public float oneOverDecelerationThreshold = 0.1f;

    private MovingAverage movingAverage;
    /// <summary>
    /// Absolute pixels panned since the last Update, which samples this total and then resets it.
    /// </summary>
    private float accumulatedMotion = 0f;

    public bool IsTouched()
    {
        return _isTouched;
    }
    
    private float GetMotionMultiplier()
    {
        float multiplier = 1f;
 
        if (Preferences.Should("Decelerate on slow wheel pan"))
        {
                // Because Lerp clamps its t, the factor rises from deceleratedMultiplier at zero
                // average motion to nonDeceleratedMultiplier once the average reaches 1 /
                // oneOverDecelerationThreshold. With the defaults, an average of 5 gives t 0.5 and
                // 100 × 0.5005 ≈ 50. With the preference off, the factor stays 1.
                multiplier = nonDeceleratedMultiplier * Mathf.Lerp(deceleratedMultiplier / nonDeceleratedMultiplier, 1f, oneOverDecelerationThreshold * movingAverage.GetAverage());
        }

        return multiplier;
    }
    
    void Update()
    {
        if (movingAverage == null)
            movingAverage = new MovingAverage(movingAveragePeriod, 0f);

        movingAverage.AddSample(accumulatedMotion);
        accumulatedMotion = 0f;
    }

    void Start()
    {
        var pressGesture = GetComponent<PressGesture>();
        pressGesture.StateChanged += PressStateChanged;

        var panGesture = GetComponent<TransformGesture>();
        panGesture.StateChanged += PanStateChanged;

        var releaseGesture = GetComponent<ReleaseGesture>();
        releaseGesture.StateChanged += ReleaseStateChanged;
        
// touch target 
        TouchTargetController touchTarget = Managers.objectRegistry.touchTarget;
        if (touchTarget)
        {
            panGesture = touchTarget.GetComponent<TransformGesture>();
            panGesture.StateChanged += TouchTargetPanStateChanged;
        }
            
        // Paused so the frame changes only through SetFrame as the wheel is dragged.
        animator.Pause();
    }

    private void PressStateChanged(object sender, GestureStateChangeEventArgs args)
    {
        if (args.State == Gesture.GestureState.Ended)
            SetTouched(true);
    }
    
    private void SetTouched(bool touched)
    {
        // Counts only a change from untouched to touched, so the many pan events in one hold add
        // just one.
        if (!_isTouched && touched)
            MetricsManager.telemetry_swtc++;
        _isTouched = touched;
    }

    private void PanStateChanged(object sender, GestureStateChangeEventArgs args)
    {
        if (    args.State == Gesture.GestureState.Changed 
                && !Managers.feverManager.IsFeverModeActive())
        {
            var gesture = (TransformGesture) sender;
            var pointer = gesture.ActivePointers[0];
            
            float pannedPixels = pointer.Position.x - pointer.PreviousPosition.x;
            
            accumulatedMotion += Math.Abs(pannedPixels);
            
            Managers.objectRegistry.activeShooter.Rotate(
                    pannedPixels * degreesPerPixel * GetMotionMultiplier()
                    , true, float.MaxValue);
            UpdateAnimator(pannedPixels);

            SetTouched(true);
        }
    }
    
    private void TouchTargetPanStateChanged(object sender, GestureStateChangeEventArgs args)
    {
        if (    args.State == Gesture.GestureState.Changed 
                && !Managers.feverManager.IsFeverModeActive())
        {
            var gesture = (TransformGesture) sender;
            var pointer = gesture.ActivePointers[0];
            
            float pannedPixels = pointer.Position.x - pointer.PreviousPosition.x;
            UpdateAnimator(pannedPixels);
        }
    }
    
    private void UpdateAnimator(float pannedPixels)
    {
        _accumulatedPanPixels += pannedPixels;
            
        while (Math.Abs(_accumulatedPanPixels) >= pixelsPerFrame)
        {
            if (_accumulatedPanPixels > 0)
            {
                _accumulatedPanPixels -= pixelsPerFrame;
                // Dragging right steps the frame backward; for example, with pixelsPerFrame 10, 25
                // pixels step back two frames and keep 5.
                _currentFrame--;
            }
            else
            {
                _accumulatedPanPixels += pixelsPerFrame;
                _currentFrame++;
            }
        }

        // The C# remainder keeps the sign, so -1 in an 8-frame clip stays -1 here and becomes 7
        // below.
        _currentFrame %= animator.CurrentClip.frames.Length;
            
        if (_currentFrame < 0)
        {
            _currentFrame += animator.CurrentClip.frames.Length;
        }
        animator.SetFrame(_currentFrame);
    }

    private void ReleaseStateChanged(object sender, GestureStateChangeEventArgs args)
    {
        if (args.State == Gesture.GestureState.Ended)
            SetTouched(false);
    }
}
