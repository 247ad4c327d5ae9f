/*
 * Turns the fever ball camera on or off and, when anyone is subscribed, raises
 * OnFeverBallCameraEnabled with the new value.
 */
using UnityEngine;
using System;

public class FeverBallCam : MonoBehaviour
{
	public Camera feverBallCamera;
    public SlideInAndOut slide;

	public event Action<bool> OnFeverBallCameraEnabled;

    public void EnableCamera (bool enabled)
    {
        feverBallCamera.enabled = enabled;
        if ( OnFeverBallCameraEnabled != null )
        {
            OnFeverBallCameraEnabled(enabled);
        }
    }
}
