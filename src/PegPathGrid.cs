/*
 * Peg path holding grid settings: row spacing, overall length and height, and the side to which
 * rows are offset.
 */
using UnityEngine;

[ExecuteInEditMode]
public class PegPathGrid : PegPath
{
    public float distanceBetweenRows;
    public float length;
    public float height;

    public enum RowOffsetType
    {
        NONE,
        LEFT,
        RIGHT,
    }

    public RowOffsetType rowOffsetType;
}
