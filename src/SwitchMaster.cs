/*
 * Switches to the next master power each time a tap on this object ends; Start needs a TapGesture
 * component on the same object.
 */
using UnityEngine;
using TouchScript.Gestures;

public class SwitchMaster : MonoBehaviour {
    
    private void Start () 
    {
        TapGesture tap = GetComponent<TapGesture>();
        tap.StateChanged += new System.EventHandler<TouchScript.Gestures.GestureStateChangeEventArgs>(OnTapGesture);
    }
    
    private void OnTapGesture(object sender, TouchScript.Gestures.GestureStateChangeEventArgs args)
    {
        if(args.State == Gesture.GestureState.Ended)
        {
            Managers.masterPowersManager.SwitchToNextMaster();
        }
    }
}
