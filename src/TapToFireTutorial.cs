/*
 * Plays a looping tap-to-fire demo. A hand shrinks over tapTime, then the pressed hand appears,
 * smoke plays, and a ball drops from the fire point's y by shootDistance over shootTime; the loop
 * then restarts with the ball back at the start. Start moves the cannon frame under this object,
 * offsets the pegs and guide rect by zOffset, and hides the real fire point and the guide hit
 * object. OnAdvance reverses those shooter changes but does not stop the tween chain.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class TapToFireTutorial : MonoBehaviour
{
    public GameObject hand1;
    public GameObject hand2;
    public GameObject ball;
    public ParticleSystem smoke;

    Transform _cannonOriginalParent;
    Transform _cannonTransform;
    float _cannonOriginalZ;

    Transform _ballTransform;
    Vector3 _currentBallPos;

    Transform _hand1Transform;
    Vector3 _currentHandScale;

    /// <summary>
    /// Both bounds are captured once in Start. For example, a fire point y of 2 with a
    /// shootDistance of 5 gives an _endY of -3.
    /// </summary>
    float _startY;
    float _endY;
    Shooter _shooter;

    public float tapTime;
    public float shootTime;
    public float shootDistance;

    List<Peg> _pegs;

    const float zOffset = -6.0F;

    void Start()
    {
        _shooter = Managers.objectRegistry.primaryShooter;

        _startY = _shooter.firePoint.transform.position.y;
        _endY = _startY - shootDistance;

        _ballTransform = ball.transform;
        // The ball's x and z stay at their placed values; only y is animated.
        _currentBallPos = _ballTransform.position;

        // The real fire point is hidden so it does not show alongside the demo ball.
        _shooter.firePoint.SetActive(false);
        _shooter.SetGuideHitObjectInvisible(true);

        _hand1Transform = hand1.transform;
        _currentHandScale = _hand1Transform.localScale;

        MoveCannonLayer();
        MovePegs(zOffset);

        StartTapTween();
    }

    void MoveCannonLayer()
    {
        // The parent and local z saved here are what RestoreCannonLayer puts back, so OnAdvance
        // depends on Start having run.
        _cannonTransform = _shooter.cannonFrame.transform;

        _cannonOriginalParent = _cannonTransform.parent;
        _cannonOriginalZ = _cannonTransform.localPosition.z;
        _cannonTransform.parent = transform;
        _cannonTransform.localPosition = new Vector3(_cannonTransform.localPosition.x, _cannonTransform.localPosition.y, 0f);

        _shooter.GetComponent<GuideRenderer>().guideRectZCoordinate += zOffset;
    }

    void RestoreCannonLayer()
    {
        _cannonTransform.parent = _cannonOriginalParent;
        _cannonTransform.localPosition = new Vector3(_cannonTransform.localPosition.x, _cannonTransform.localPosition.y, _cannonOriginalZ);

        _shooter.GetComponent<GuideRenderer>().guideRectZCoordinate -= zOffset;
    }

    void MovePegs(float z)
    {
        // The list is re-read on every call, so the restoring call moves whatever the list holds
        // at that time.
        _pegs = Managers.pegManager.redPegsAndBricks;
        int pegCount = _pegs.Count;

        for (int i = 0; i < pegCount; i++)
        {
            Transform pegTransform = _pegs[i].transform;
            Vector3 pegPosition = pegTransform.position;
            pegPosition.z += z;
            pegTransform.position = pegPosition;
        }
    }

    // First tween
    void StartTapTween()
    {
        hand1.SetActive(true);
        hand2.SetActive(false);

        // Returns the ball to the muzzle at the start of every cycle, after the fire leg left it
        // at _endY.
        _currentBallPos.y = _startY;
        _ballTransform.position = _currentBallPos;

        Hashtable iTweenAttributes = new Hashtable();
        // The hand starts at 1.5 times scale and settles to 1.0, which reads as a press; only x
        // and y change.
        iTweenAttributes["from"] = 1.5f;
        iTweenAttributes["to"] = 1.0f;
        iTweenAttributes["time"] = tapTime;
        iTweenAttributes["onupdate"] = "OnTapTweenUpdate";
        iTweenAttributes["onupdatetarget"] = gameObject;
        iTweenAttributes["oncomplete"] = "OnTapTweenComplete";
        iTweenAttributes["oncompletetarget"] = gameObject;
        iTween.ValueTo(gameObject, iTweenAttributes);
    }

    void OnTapTweenUpdate(float scale)
    {
        _currentHandScale.x = scale;
        _currentHandScale.y = scale;
        _hand1Transform.localScale = _currentHandScale;
    }

    void OnTapTweenComplete()
    {
        StartFireTween();
    }

    // Second tween
    void StartFireTween()
    {
        hand1.SetActive(false);
        hand2.SetActive(true);
        // Smoke starts at the same moment the pressed hand appears and the ball begins moving.
        smoke.Play();

        Hashtable iTweenAttributes = new Hashtable();
        // The ball moves in world y from _startY to _endY; x and z come from _currentBallPos
        // unchanged.
        iTweenAttributes["from"] = _startY;
        iTweenAttributes["to"] = _endY;
        iTweenAttributes["time"] = shootTime;
        iTweenAttributes["onupdate"] = "OnFireTweenUpdate";
        iTweenAttributes["onupdatetarget"] = gameObject;
        iTweenAttributes["oncomplete"] = "OnFireTweenComplete";
        iTweenAttributes["oncompletetarget"] = gameObject;
        iTween.ValueTo(gameObject, iTweenAttributes);
    }

    void OnFireTweenUpdate(float y)
    {
        _currentBallPos.y = y;
        _ballTransform.position = _currentBallPos;
    }

    void OnFireTweenComplete()
    {
        // Closes the loop; nothing in this class ends it.
        StartTapTween();
    }

    public void OnAdvance()
    {
        // Shows the real fire point and guide hit object again, undoing the changes made in Start.
        _shooter.firePoint.SetActive(true);
        _shooter.SetGuideHitObjectInvisible(false);

        RestoreCannonLayer();
        MovePegs(-zOffset);
    }
}
