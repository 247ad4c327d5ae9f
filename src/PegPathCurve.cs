/*
 * Peg path that needs a CurvySpline component on the same object and is reported as curved.
 */
using UnityEngine;

[RequireComponent(typeof(CurvySpline))]
public class PegPathCurve : PegPath
{

    public override bool IsCurved { get { return true; } }

}
