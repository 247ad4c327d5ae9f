/*
 * Shows and hides a group of board objects by moving their parent far off the board and back,
 * swapping open and closed sprites and playing optional effects and a sound. Toggling follows
 * board state changes: each ready-to-shoot state after the first, a random timer started when the
 * board is revealed, or ball counts listed to force the group open or closed. Physics components
 * under the group are found in Start and marked dirty, with velocities cleared, after each move.
 * The first FixedUpdate records the open position and closes the group unless startOpen is set.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Hider : MonoBehaviour
{
    public GameObject objectsToHideParent;
    public bool startOpen;
    public bool toggleWithSideCannon;
    public bool toggleWithTime;

    /// <summary>
    /// Inclusive ranges for the timer; each stay is a whole number of seconds, picked anew each
    /// time.
    /// </summary>
    public int minimumSecondsOpen;
    public int maximumSecondsOpen;
    public int minimumSecondsClosed;
    public int maximumSecondsClosed;

    /// <summary>
    /// Ball counts at which the group is forced closed or open when a shot is readied; if a count
    /// is in both lists, open wins.
    /// </summary>
    public List<int> forceClosedOnShots;
    public List<int> forceOpenOnShots;

    public GameObject openSprite;
    public GameObject closedSprite;

    public GameObject openFX;
    public GameObject closeFX;
    public GameObject effectLocation;

    private bool _isOpen;
    private bool _isInForcedState;

    /// <summary>
    /// Hidden objects are parked here, far from the board.
    /// </summary>
    private Vector3 _hiddenLocation = new Vector3(-100, -100, 0);
    private Vector3 _originalLocation;

    public bool toggleWithShots = true;
    /// <summary>
    /// The first ready-to-shoot state does not toggle, so the starting state holds for the first
    /// shot.
    /// </summary>
    private bool _firstShot = true;
    private bool _initialized;
    private PegglePhysicsComponent[] _physicsComponents; // for physics dirty bits

    void Start()
    {
        if (toggleWithTime && toggleWithShots)
        {
            PDebug.LogWarning("Toggling clam shell on both time and shots");
        }

        // Subscribed here and removed in OnDestroy, so the board manager stops calling this Hider
        // once it is destroyed.
        Managers.boardManager.OnStateChanged += OnBoardStateChanged;

        _physicsComponents = objectsToHideParent.GetComponentsInChildren<PegglePhysicsComponent>();
    }

    void OnDestroy()
    {
        Managers.boardManager.OnStateChanged -= OnBoardStateChanged;
    }

    /// <summary>
    /// Runs from the first FixedUpdate rather than Start; the position read here becomes the open
    /// position.
    /// </summary>
    private void FirstFrame()
    {
        _originalLocation = objectsToHideParent.transform.position;
        _isOpen = true;

        if (!startOpen)
        {
            Close();
            _isOpen = false;
        }

        _initialized = true;
    }

    private IEnumerator TimedToggleCoroutine()
    {
        while (true)
        {
            int secondsToStayInState;
            if (_isOpen)
            {
                // Random.Range with ints excludes its maximum, hence the + 1: min 2 and max 4
                // picks 2, 3 or 4 seconds.
                secondsToStayInState = UnityEngine.Random.Range(minimumSecondsOpen, maximumSecondsOpen + 1);
            }
            else
            {
                secondsToStayInState = UnityEngine.Random.Range(minimumSecondsClosed, maximumSecondsClosed + 1);
            }

            yield return new WaitForSeconds(secondsToStayInState);
            ToggleState();
        }
    }

    public void Close()
    {
        objectsToHideParent.transform.position = _hiddenLocation;
        MarkPhysicsDirty(objectsToHideParent);
        _isOpen = false;

        openSprite.SetActive(false);
        closedSprite.SetActive(true);
        if (closeFX != null)
        {
            Managers.effectManager.PlayParticleEffect(
                closeFX, effectLocation.transform.position,
                null, transform,
                closeFX.transform.localScale, -1f);
        }
        Managers.soundManager.HiderToggle(false, gameObject);
    }

    public void Open()
    {
        objectsToHideParent.transform.position = _originalLocation;
        MarkPhysicsDirty(objectsToHideParent);
        _isOpen = true;

        openSprite.SetActive(true);
        closedSprite.SetActive(false);
        if (openFX != null)
        {
            Managers.effectManager.PlayParticleEffect(
                openFX, effectLocation.transform.position,
                null, transform,
                openFX.transform.localScale, -1f);
        }
        Managers.soundManager.HiderToggle(true, gameObject);
    }

    void OnBoardStateChanged(BoardManager.State currentState)
    {
        if (SharedManagers.boostManager.IsLightningStrikeActive())
        {
            // While a lightning strike is active, every state change is ignored.
            return; // squashes other activity
        }

        if (currentState == BoardManager.State.ReadyToShoot ||
            (toggleWithSideCannon && currentState == BoardManager.State.ReadyToShootFromSecondaryCannon))
        {
            int ballCount = Managers.boardManager.ballCount;
            bool shouldClose = forceClosedOnShots.Contains(ballCount);
            bool shouldOpen = forceOpenOnShots.Contains(ballCount);
            // A forced state replaces the normal shot toggle for this shot.
            if (shouldOpen || shouldClose)
            {
                ProcessForcedState(shouldOpen);
                return;
            }

            // Any unforced ready-to-shoot state ends a forced state, restarting the timer if timed
            // toggling is on.
            ResumeToggleTimerIfNecessary();

            if (toggleWithShots)
            {
                if (_firstShot)
                {
                    _firstShot = false;
                }
                else
                {
                    ToggleState();
                }
            }
        }
        else if (currentState == BoardManager.State.RevealBoard && toggleWithTime)
        {
            // Started by name, so ProcessForcedState can stop it by the same name.
            StartCoroutine("TimedToggleCoroutine");
        }
    }

    public void ToggleState()
    {
        if (_isOpen)
            Close();
        else
            Open();
    }

    void ProcessForcedState(bool forceOpen)
    {
        if (toggleWithTime)
            StopCoroutine("TimedToggleCoroutine");

        // Toggles only when the state actually differs, so effects and sounds play only on a real
        // change.
        if ((forceOpen && !_isOpen) || (!forceOpen && _isOpen))
        {
            ToggleState();
        }

        _isInForcedState = true;
    }

    void ResumeToggleTimerIfNecessary()
    {
        if (_isInForcedState &&
            toggleWithTime)
            StartCoroutine("TimedToggleCoroutine");

        _isInForcedState = false;
    }

    void MarkPhysicsDirty(GameObject parent)
    {
        // Uses the components cached in Start and skips any that are gone; each shape's velocity
        // is also cleared.
        int count = _physicsComponents.Length;
        for (int i = 0; i < count; ++i)
        {
            if (_physicsComponents[i] != null)
            {
                _physicsComponents[i].MarkDirty();

                PhysShape shape = _physicsComponents[i].GetPhysShape();
                if (shape != null)
                {
                    shape.ClearVelocity();
                }
            }
        }
    }

    void FixedUpdate()
    {
        if (!_initialized)
            FirstFrame();
    }
}
