/*
 * Holds a labelled reference to a second Transform, set in the inspector.
 */
using Pixelation;
using UnityEngine;

public class SecondaryTransform : MonoBehaviour
{
    public enum Label
    {
        BOSS_BATTLE
    }

    public Label label;
    
    public Transform secondaryTransform;
}
