/*
 * Moves a hint hand back and forth along world x with iTween, easing between -horizontalRange and
 * +horizontalRange, with each leg taking swipeTime seconds. iTween calls this object's methods by
 * name, so OnXTweenUpdate and the two completion methods form a loop. Finishing the rightward leg
 * starts the leftward one. Finishing the leftward leg counts one swipe, then the hand either
 * restarts at once, waits pauseBetweenSwipes, or after swipesPerLoop swipes fades out for
 * pauseBetweenLoops and fades back in.
 */
using UnityEngine;
using System.Collections;

public class HandSwipeAnimation : MonoBehaviour
{
    public float speed;
    public float horizontalRange;
    public float pauseBetweenSwipes;
    public int swipesPerLoop;
    public float pauseBetweenLoops;
    public GameObject fxPrefab;
    public GameObject fxParent;

    public float swipeTime = 1.0F;

    /// <summary>
    /// Full swipes finished since the last long pause; it is reset when that pause begins.
    /// </summary>
    int _swipesThisLoop;

    float _theta;
    /// <summary>
    /// Starting position of the hand; only x is overwritten, so y and z stay where the hand was
    /// placed.
    /// </summary>
    Vector3 _handPosition;

    UITexture _handTexture;
    Color _handColor;

    void Start()
    {
        _handPosition = transform.position;
        // Snaps the hand to the left end before the first tween, so it does not jump from its
        // placed x on the first update.
        OnXTweenUpdate(-1 * horizontalRange);

        _handTexture = GetComponent<UITexture>();

        if(fxPrefab != null)
        {
            Transform parentTransform = fxParent.transform;
            GameObject handFxObject = (GameObject)Instantiate(fxPrefab, parentTransform.position, parentTransform.rotation);
            handFxObject.transform.parent = parentTransform;
        }

        StartXTween(true);
    }

    void StartXTween(bool leftToRight)
    {
        Hashtable iTweenAttributes = new Hashtable();
        // The value becomes an absolute world x, so the hand swings around world x 0, not around
        // its placed position. For example, a range of 100 going left to right runs from -100 to
        // 100.
        iTweenAttributes["from"] = (leftToRight ? -1 : 1) * horizontalRange;
        iTweenAttributes["to"] = (leftToRight ? 1 : -1) * horizontalRange;
        iTweenAttributes["time"] = swipeTime;
        iTweenAttributes["onupdate"] = "OnXTweenUpdate";
        iTweenAttributes["onupdatetarget"] = gameObject;
        // These strings must match the method names exactly, because iTween finds the callbacks by
        // name.
        iTweenAttributes["oncomplete"] = leftToRight ? "OnRightTweenComplete" : "OnLeftTweenComplete";
        iTweenAttributes["oncompletetarget"] = gameObject;
        iTweenAttributes["easetype"] = iTween.EaseType.easeInOutSine;
        iTween.ValueTo(gameObject, iTweenAttributes);
    }

    void OnXTweenUpdate(float x)
    {
        _handPosition.x = x;
        transform.position = _handPosition;
    }

    void OnRightTweenComplete()
    {
        StartXTween(false);
    }

    void OnLeftTweenComplete()
    {
        _swipesThisLoop++;

        // A swipesPerLoop of zero or less turns off the long pause. With 3, the third leftward
        // completion resets the count and starts the fade-out pause.
        if (swipesPerLoop > 0 && _swipesThisLoop >= swipesPerLoop)
        {
            _swipesThisLoop = 0;
            StartCoroutine(BetweenLoopsPauseCoroutine());
        }
        else if (pauseBetweenSwipes > 0)
        {
            StartCoroutine(BetweenSwipesPauseCoroutine());
        }
        else
        {
            StartXTween(true);
        }
    }

    IEnumerator BetweenSwipesPauseCoroutine()
    {
        yield return new WaitForSeconds(pauseBetweenSwipes);
        StartXTween(true);
    }

    IEnumerator BetweenLoopsPauseCoroutine()
    {
        // The 0.25 second fade-out runs during the wait; the fade-in and the next swipe start
        // together once the wait ends.
        StartAlphaTween(false);
        yield return new WaitForSeconds(pauseBetweenLoops);
        StartAlphaTween(true);
        StartXTween(true);
    }

    void StartAlphaTween(bool fadeIn)
    {
        // The current color is re-read each time, so only alpha is replaced and any tint set
        // elsewhere is kept.
        _handColor = _handTexture.color;

        Hashtable iTweenAttributes = new Hashtable();
        iTweenAttributes["from"] = fadeIn ? 0f : 1f;
        iTweenAttributes["to"] = fadeIn ? 1f : 0f;
        iTweenAttributes["time"] = 0.25f;
        iTweenAttributes["onupdate"] = "OnAlphaTweenUpdate";
        iTweenAttributes["onupdatetarget"] = gameObject;
        iTweenAttributes["oncompletetarget"] = gameObject;
        iTween.ValueTo(gameObject, iTweenAttributes);
    }

    void OnAlphaTweenUpdate(float alpha)
    {
        _handColor.a = alpha;
        _handTexture.color = _handColor;
    }
}
