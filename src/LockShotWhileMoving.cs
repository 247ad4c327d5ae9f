/*
 * Holds the board's shot-complete lock while this object moves. Each unpaused frame it adds the
 * distance moved to a moving average and counts consecutive frames where that average is at or
 * under movementThreshold. The lock is held until that count reaches
 * framesBelowMovementThresholdToUnlock. Board events mark whether a ball is in play, and after
 * framesMovingWithoutBallToUnlock frames without one the lock is released even if motion
 * continues.
 */
using UnityEngine;

public class LockShotWhileMoving : MonoBehaviour {
    public float movementThreshold = 0.01f;
    public int framesBelowMovementThresholdToUnlock = 30;
    public int framesMovingWithoutBallToUnlock = 360;

    private MovingAverage _motionMovingAverage = new MovingAverage(10, 0);
    private Vector3 _lastPos = Vector3.zero;
    private float _calculatedMovingAverage;
    private float _lastPositionChangeMagnitude;
    private int _framesBelowMovementThreshold;
    private bool _ballIsActive;
    private int _framesMovingWithoutBall;

    void Start() {
        Managers.boardManager.OnShotFinished += HandleOnShotFinished;
        Managers.boardManager.OnStateChanged += HandleOnStateChanged;
    }
    
    void Update() {
        // Paused frames are skipped entirely, so no counter advances and the lock keeps its last
        // state.
        if (Time.timeScale == 0f) {
            return;
        }

        // MOVEMENT TRACKER
        var currentPositionChange = (transform.position - _lastPos).magnitude;
        _motionMovingAverage.AddSample(currentPositionChange);
        _lastPos = transform.position;
        _calculatedMovingAverage = _motionMovingAverage.GetAverage();
        
        // THRESHOLD COUNTER
        if (_calculatedMovingAverage <= movementThreshold) {
            // Counts frames, not seconds: at 60 fps the default 30 quiet frames take half a
            // second.
            _framesBelowMovementThreshold++;
        } else {
            _framesBelowMovementThreshold = 0;
        }
        
        // BALL COUNTER
        if (_ballIsActive) {
            _framesMovingWithoutBall = 0;
        } else {
            _framesMovingWithoutBall++;
        }

        // Locks only when both hold: still moving or not yet quiet long enough, and under the
        // no-ball limit. Once 360 frames pass with no ball, it unlocks regardless.
        if (IsMotionMovingAverageOverMovementThreshold() && _framesMovingWithoutBall < framesMovingWithoutBallToUnlock) {
            // Lock
            Managers.boardManager.shotCompleteLock.Acquire(gameObject);
        } else {
            // Unlock
            Managers.boardManager.shotCompleteLock.Release(gameObject);
        }
    }

    public bool IsMotionMovingAverageOverMovementThreshold() {
        if (_calculatedMovingAverage > movementThreshold || _framesBelowMovementThreshold < framesBelowMovementThresholdToUnlock) {
            return true;
        }
        return false;
    }
   
    void HandleOnStateChanged( BoardManager.State newState ) {
        if ( newState == BoardManager.State.ShotInProgress ) {
            // During a lightning strike the ball is not marked active, so the no-ball counter
            // restarts from 0 here but keeps climbing afterwards.
            if (!SharedManagers.boostManager.IsLightningStrikeActive()) {
                _ballIsActive = true;
            }
            _framesMovingWithoutBall = 0;
        }
    }
    
    void HandleOnShotFinished( Ball ball , bool ballInBucket , bool coinFlipShot ) {
        _ballIsActive = false;
    }

    void OnDestroy() {
        // Releases the lock so a destroyed object cannot leave it held, and removes the handlers
        // added in Start.
        Managers.boardManager.shotCompleteLock.Release(gameObject);
        Managers.boardManager.OnShotFinished -= HandleOnShotFinished;
        Managers.boardManager.OnStateChanged -= HandleOnStateChanged;
    }
}
