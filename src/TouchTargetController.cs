/*
 * Turns touch gestures on this object into shooter control. A press records the starting world
 * point, and pan updates rotate the active shooter by the angle the finger sweeps around it. A tap
 * fires the shooter or goes to a replaceable callback, and a release clears the touched flag. Pan
 * distance accumulates between frames, and Update pushes it into a moving average once per frame;
 * GetMotionLevel and the optional slow-pan damping in GetMotionMultiplier both read that average.
 * Start collects the four gestures so SetGesturesEnabled, which also runs on application pause,
 * can switch them together.
 */
using UnityEngine;
using System.Collections.Generic;
using TouchScript.Gestures;
using TouchScript.Gestures.TransformGestures;

public class TouchTargetController : MonoBehaviour
{
    public delegate void TapGestureCallback(Vector2 tapScreenPosition);

    /// <summary>
    /// Number of per-frame samples in the average; it is read only when the average is first
    /// created.
    /// </summary>
    public int movingAveragePeriod = 10;
    public float deceleratedMultiplier = 0.1f;
    public float nonDeceleratedMultiplier = 3f;
    public float oneOverDecelerationThreshold = 10f;
    public float superLongPathMultiplier = 0.1f;
    public float shortPathLength = 20f;
    public float superLongPathLength = 80f;

    private List<Gesture> _gestures = new List<Gesture>();

    private Vector2 lastTarget;
    private Vector2 currentTarget;

    Vector2 lastPanPoint = new Vector2();
    private MovingAverage movingAverage;
    /// <summary>
    /// Pan distance in world units since the last Update; it becomes one sample and is then reset.
    /// </summary>
    float accumulatedMotion;
    /// <summary>
    /// Set by press and pan, and cleared by release, a default-path tap fire, or disabling
    /// gestures.
    /// </summary>
    bool _isTouched;
    TapGestureCallback _tapGestureCallback;

    public bool IsTouched()
    {
        return _isTouched;
    }

    void Update()
    {
        if (movingAverage == null)
        {
            // Created lazily because either Update or GetMotionLevel may run first.
            movingAverage = new MovingAverage(movingAveragePeriod);
        }
        movingAverage.AddSample(accumulatedMotion);
        accumulatedMotion = 0;
    }

    void OnApplicationPause(bool pauseStatus)
    {
        try
        {
            bool enabled = !pauseStatus;
            SetGesturesEnabled(enabled);
        }
        catch
        {
            PDebug.LogError("Caught error in TouchTargetController::OnApplicationPause");
        }
    }

    public void SetGesturesEnabled(bool enabled)
    {
        if (!enabled)
        {
            // Only disabling clears the flag; re-enabling leaves it false until the next press.
            _isTouched = false;
        }

        int gestureCount = _gestures.Count;
        for (int i = 0; i < gestureCount; i++)
        {
            _gestures[i].enabled = enabled;
        }
    }

    public float GetMotionLevel()
    {
        if (movingAverage == null)
        {
            movingAverage = new MovingAverage(movingAveragePeriod);
        }
        return movingAverage.GetAverage();
    }

    private float GetMotionMultiplier()
    {
        float motionMultiplier = 1f;
        if (Preferences.Should("Decelerate on slow pan"))
        {
            // Mathf.Lerp clamps its t. With multipliers of 3 and 0.1 and a threshold of 10, an
            // average of 0 gives 3 × 0.0333 = 0.1, and an average of 0.1 or more gives 3. Slow
            // pans are scaled by deceleratedMultiplier and fast ones by nonDeceleratedMultiplier.
            motionMultiplier = nonDeceleratedMultiplier * Mathf.Lerp(deceleratedMultiplier / nonDeceleratedMultiplier, 1f, oneOverDecelerationThreshold * movingAverage.GetAverage());

            List<SexyVector2> simulationPath = Managers.objectRegistry.activeShooter.GetSimulationPath();
            if(simulationPath != null)
            {
                int pathCount = simulationPath.Count;
                // The damping grows with the number of points in the simulation path. For example,
                // with a multiplier of 0.1 and 50 points, the target is 0.1 and the fraction is
                // (50-20)/60 = 0.5, so the multiplier becomes 0.1 × Lerp(1, 0.1, 0.5) = 0.055.
                // Paths of 20 points or fewer are not damped, and a multiplier of 1.5 or more sets
                // the target to 1.
                float superLongTargetMultiplier = Mathf.Lerp(superLongPathMultiplier, 1f, motionMultiplier - 0.5f);
                float superLongPathLengthMultiplier = Mathf.Lerp(1f, superLongTargetMultiplier, (pathCount - shortPathLength) / (superLongPathLength - shortPathLength));
                motionMultiplier *= superLongPathLengthMultiplier;
            }
        }

        return motionMultiplier;
    }

    void Start()
    {
        PressGesture pressGesture = GetComponent<PressGesture>();
        pressGesture.StateChanged += PressStateChanged;

        TransformGesture transformGesture = GetComponent<TransformGesture>();
        transformGesture.StateChanged += PanStateChanged;

        TapGesture tapGesture = GetComponent<TapGesture>();
        tapGesture.StateChanged += OnTapGesture;

        ReleaseGesture releaseGesture = GetComponent<ReleaseGesture>();
        releaseGesture.StateChanged += ReleaseStateChanged;

        _gestures.Add(pressGesture);
        _gestures.Add(transformGesture);
        _gestures.Add(tapGesture);
        _gestures.Add(releaseGesture);

        currentTarget = (Vector2)Camera.main.WorldToScreenPoint(Vector2.zero);
    }

    void OnTapGesture(object sender, GestureStateChangeEventArgs args)
    {
        if(args.State == Gesture.GestureState.Ended)
        {
            TapGesture tapGesture = (TapGesture)sender;

            // A set callback replaces the default shot entirely and leaves _isTouched unchanged.
            if(_tapGestureCallback != null)
            {
                _tapGestureCallback(tapGesture.ScreenPosition);
            }
            else
            {
                Managers.objectRegistry.activeShooter.Shoot(false, false);
                _isTouched = false;
            }
        }
    }

    void PressStateChanged(object sender, GestureStateChangeEventArgs args)
    {
        if (args.State == Gesture.GestureState.Ended)
        {
            PressGesture pressGesture = (PressGesture)sender;
            // Stores the world point of the first pointer as the starting point for the first pan
            // delta.
            lastPanPoint = Camera.main.ScreenToWorldPoint(pressGesture.ActivePointers[0].Position);
            _isTouched = true;
        }
    }

    void PanStateChanged(object sender, GestureStateChangeEventArgs args)
    {
        // During fever mode panning neither rotates the shooter nor adds to the motion average.
        if (args.State == Gesture.GestureState.Changed && !Managers.feverManager.IsFeverModeActive())
        {
            TransformGesture transformGesture = (TransformGesture)sender;

            // We got a new pointer position
            Vector2 screenPos = transformGesture.ActivePointers[0].Position;
            var currentPanPoint = (Vector2)Camera.main.ScreenToWorldPoint(screenPos);

            // Get the shooter's position; that's our position for determining the angle change starting point
            Shooter activeShooter = Managers.objectRegistry.activeShooter;
            Vector2 shooterPos = new Vector2(activeShooter.transform.position.x, activeShooter.transform.position.y);

            float motionMultiplier = GetMotionMultiplier();
            // The angle is the one swept around the shooter between the previous and current pan
            // points, scaled by the multiplier.
            float angle = motionMultiplier * VectorUtils.GetAngleChangeDegrees(lastPanPoint, currentPanPoint, shooterPos);

            // The distance is accumulated before lastPanPoint moves, so it measures this step's
            // movement.
            accumulatedMotion += (currentPanPoint - lastPanPoint).magnitude;
            lastPanPoint = currentPanPoint;

            activeShooter.Rotate(angle, true, float.MaxValue);
            _isTouched = true;
        }
    }

    void ReleaseStateChanged(object sender, GestureStateChangeEventArgs args)
    {
        if (args.State == Gesture.GestureState.Ended)
        {
            _isTouched = false;
        }
    }

    public void SetTapGestureCallback(TapGestureCallback callback)
    {
        // Passing null restores the default behaviour of shooting the active shooter on tap.
        _tapGestureCallback = callback;
    }
}
