/*
 * Circular peg path defined by a radius, reported as curved and active in edit mode.
 */
using UnityEngine;

[ExecuteInEditMode]
public class PegPathCircle : PegPath
{
    public float radius;
    
    public override bool IsCurved { get { return true; } }

}
