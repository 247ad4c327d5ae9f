/*
 * Runs a one-time first-level tutorial that starts the first time the board reaches ReadyToShoot.
 * It chooses between an active-input flow run here and a passive flow handed to a TutorialHandler,
 * based on useActiveInputTutorial, which the A/B test manager may overwrite through
 * ApplyABTestVariables. The active flow has two steps: first it listens to the touch target's
 * transform and release gestures, with tapping disabled, while the swipe hint shows. Once a
 * release ends after the shooter has swung at least swipeAngleThreshold degrees from zero
 * rotation, it swaps to a tap subscription and shows the tap hint. The first completed tap hides
 * everything, and each step unsubscribes exactly the handlers it added.
 */
using UnityEngine;
using System.Collections.Generic;
using TouchScript.Gestures.TransformGestures;
using TouchScript.Gestures;

public class FirstLevelTutorial : MonoBehaviour, ABTestable
{
    private const string ABTestVariableFUETutorialType = "use_active_input_fue_tutorial";
    private const string SwipeToAimLocalizationID = "FUESwipeToAim";
    private const string TapToFireLocalizationID = "FUETapToFire";

    public GameObject swipeHand;
    public GameObject tapHands;
    public GameObject bgGlow;
    public GameObject inputBlocker;
    public UILabel fueText;

    public bool useActiveInputTutorial;
    public float swipeAngleThreshold;

    Transform _shooterTransform;
    TouchTargetController _touchTarget;

    /// <summary>
    /// The board can enter ReadyToShoot many times, but only the first entry may start the
    /// tutorial.
    /// </summary>
    bool _tutorialTriggered;

    /// <summary>
    /// Largest absolute shooter z rotation seen during the swipe step, in degrees from 0 to 180. It
    /// is never reset, so a swing from an earlier pan still counts toward the threshold after a
    /// release that fell short.
    /// </summary>
    float _widestAngle;

    void Start()
    {
        Managers.boardManager.OnStateChanged += OnStateChanged;

        Managers.objectivesManager.loopHighlight = useActiveInputTutorial;
        SharedManagers.abTestManager.RegisterTestable(this);

        _touchTarget = Managers.objectRegistry.touchTarget;
        _shooterTransform = Managers.objectRegistry.primaryShooter.rotationPoint.transform;
    }

    void OnDestroy()
    {
        SharedManagers.abTestManager.UnregisterTestable(this);
    }

    void OnStateChanged(BoardManager.State newState)
    {
        if(_tutorialTriggered == false)
        {
            if(newState == BoardManager.State.ReadyToShoot)
            {
                _tutorialTriggered = true;
                StartTutorial();
                // The input blocker is lifted only after the tutorial's gesture hooks and hint
                // visuals are in place.
                inputBlocker.SetActive(false);
            }
        }
    }

    void StartTutorial()
    {
        if(useActiveInputTutorial)
        {
            SetupActiveSwipeState();
        }
        else
        {
            var tutorialHandler = GetComponent<TutorialHandler>();
            tutorialHandler.StartTutorial("PassiveInputTutorial");
        }
    }

    void SetupActiveSwipeState()
    {
        TransformGesture transformGesture = _touchTarget.GetComponent<TransformGesture>();
        transformGesture.StateChanged += PanStateChanged;

        ReleaseGesture releaseGesture = _touchTarget.GetComponent<ReleaseGesture>();
        releaseGesture.StateChanged += ReleaseStateChanged;

        TapGesture tapGesture = _touchTarget.GetComponent<TapGesture>();
        // Tapping is off during the swipe step so the player cannot fire before swinging far
        // enough; CleanupActiveSwipeState turns it back on.
        tapGesture.enabled = false;

        swipeHand.SetActive(true);
        bgGlow.SetActive(true);
        fueText.gameObject.SetActive(true);
        fueText.text = SharedManagers.localizationManager.GetLocalizedString(SwipeToAimLocalizationID);
    }

    void PanStateChanged(object sender, GestureStateChangeEventArgs args)
    {
        if (args.State == Gesture.GestureState.Changed)
        {
            // We got a new shooter direction
            float zAngle = _shooterTransform.rotation.eulerAngles.z;
            if (zAngle > 180f)
                zAngle -= 360f;
            if (zAngle < -180f)
                zAngle += 360f;

            _widestAngle = Mathf.Max(Mathf.Abs(zAngle), _widestAngle);
        }
    }

    void ReleaseStateChanged(object sender, GestureStateChangeEventArgs args)
    {
        if (args.State == Gesture.GestureState.Ended)
        {
            // The check runs only when the finger lifts. For example, with a threshold of 20 and a
            // widest angle of 25 the tutorial advances; with 15 it waits for another swipe.
            if(_widestAngle >= swipeAngleThreshold)
            {
                // Cleanup runs first because it re-enables the tap gesture that the tap step then
                // subscribes to.
                CleanupActiveSwipeState();
                SetupActiveTapState();
            }
        }
    }

    void CleanupActiveSwipeState()
    {
        TransformGesture transformGesture = _touchTarget.GetComponent<TransformGesture>();
        transformGesture.StateChanged -= PanStateChanged;

        ReleaseGesture releaseGesture = _touchTarget.GetComponent<ReleaseGesture>();
        releaseGesture.StateChanged -= ReleaseStateChanged;

        TapGesture tapGesture = _touchTarget.GetComponent<TapGesture>();
        tapGesture.enabled = true;

        swipeHand.SetActive(false);
        bgGlow.SetActive(false);
    }

    void SetupActiveTapState()
    {
        TapGesture tapGesture = _touchTarget.GetComponent<TapGesture>();
        // TouchTargetController also handles this same gesture in its own OnTapGesture, so the tap
        // that ends this step also goes through that handler.
        tapGesture.StateChanged += OnTapGesture;

        tapHands.SetActive(true);
        bgGlow.SetActive(true);
        fueText.text = SharedManagers.localizationManager.GetLocalizedString(TapToFireLocalizationID);
    }

    void OnTapGesture(object sender, GestureStateChangeEventArgs args)
    {
        if (args.State == Gesture.GestureState.Ended)
        {
            CleanupActiveTapState();
        }
    }

    void CleanupActiveTapState()
    {
        TapGesture tapGesture = _touchTarget.GetComponent<TapGesture>();
        tapGesture.StateChanged -= OnTapGesture;

        tapHands.SetActive(false);
        bgGlow.SetActive(false);
        // The text object stays visible across both steps, with only its string changed; it is
        // hidden only here, at the very end.
        fueText.gameObject.SetActive(false);
    }

    public string GetABTestResourceID()
    {
        // The same key serves as the resource ID and as the variable name looked up in
        // ApplyABTestVariables.
        return ABTestVariableFUETutorialType;
    }

    public void ApplyABTestVariables(Dictionary<string, string> variables)
    {
        // If the key is absent, the Inspector value of useActiveInputTutorial is kept.
        if (variables.ContainsKey(ABTestVariableFUETutorialType))
        {
            string value = variables[ABTestVariableFUETutorialType];
            // StartTutorial reads the flag when the tutorial starts, so a value applied after that
            // does not change a tutorial already under way.
            ABTestManager.TryConvertValueAbsolute(value, ref useActiveInputTutorial);
        }
    }
}
