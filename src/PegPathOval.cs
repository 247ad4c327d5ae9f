/*
 * Oval peg path given by its width and height, reported as curved.
 */
using UnityEngine;

[ExecuteInEditMode]
public class PegPathOval : PegPath
{
    public float ovalWidth;
    public float ovalHeight;

    public override bool IsCurved { get { return true; } }

}
