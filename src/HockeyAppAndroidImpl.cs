/*
 * Inert component: GetInstance always returns null and the Unity lifecycle methods do nothing.
 */
using UnityEngine;

public class HockeyAppAndroidImpl : MonoBehaviour
{
    public static HockeyAppAndroidImpl GetInstance(object activityInstance = null, string appId = null)
    {
        return null;
    }

    void Awake()
    {
    }

    void Update()
    {
    }
}
