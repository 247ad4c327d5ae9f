/*
 * Holds the materials, size and scroll speed for one textured guide strip.
 */
using System;
using UnityEngine;

[Serializable]
public class GuideParams
{
    public Material guideMaterial;
    public Material slideGuideMaterial;
    public float guideWidth = 1.0f;
    public float guideHeight = 1.0f;
    public float guideSpeed = 1.0f;
}
