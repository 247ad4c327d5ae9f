/*
 * Peg path holding a rectangle's width and height; it keeps the base non-curved setting.
 */
using UnityEngine;

[ExecuteInEditMode]
public class PegPathRectangle : PegPath
{
    public float width;
    public float height;

}
