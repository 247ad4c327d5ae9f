/*
 * Straight peg path whose only extra setting is its length, active in edit mode.
 */
using UnityEngine;

[ExecuteInEditMode]
public class PegPathLine : PegPath
{
    public float length;
}
