/*
 * Loops a tap hint: hand1 is shown shrinking from 1.5 to 1.0 scale over tapTime, then swapped for
 * hand2 for betweenTapsTime seconds before the cycle restarts. iTween drives the scale through the
 * named callbacks, and the coroutine closes the loop.
 */
using UnityEngine;
using System.Collections;

public class HandTapAnimation : MonoBehaviour
{
    public GameObject hand1;
    public GameObject hand2;
    public float tapTime;
    public float betweenTapsTime;

    Transform _hand1Transform;
    /// <summary>
    /// Only x and y are replaced during the tween, so z keeps the value captured here. The tweened
    /// values are absolute scales, not factors of the original scale.
    /// </summary>
    Vector3 _currentHandScale;

    void Start()
    {
        _hand1Transform = hand1.transform;
        _currentHandScale = _hand1Transform.localScale;

        StartTapTween();
    }

    void StartTapTween()
    {
        // hand1 is shown again on every cycle because the completion step hides it.
        hand1.SetActive(true);
        hand2.SetActive(false);

        Hashtable iTweenAttributes = new Hashtable();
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
        hand1.SetActive(false);
        hand2.SetActive(true);

        StartCoroutine(WaitBetweenTapsCoroutine());
    }

    IEnumerator WaitBetweenTapsCoroutine()
    {
        yield return new WaitForSeconds(betweenTapsTime);
        StartTapTween();
    }
}
