/*
 * A mutable two-float value type for the physics code: x and y are public fields, every operator
 * builds a new vector, and only Normalize changes the vector it is called on. Equality compares
 * components exactly, with no tolerance, and Equals and GetHashCode are built on that same
 * comparison so the struct can serve as a dictionary key.
 */
using System;
using UnityEngine;

/// <summary>
/// 2D vector of the game's physics, in the same units and axes as Unity's world x and y.
/// </summary>
public struct SexyVector2
{
    public float x;
    public float y;

    public SexyVector2(float in_x, float in_y)
    {
        x = in_x;
        y = in_y;
    }

    public float Dot(SexyVector2 in_v)
    {
        return x * in_v.x + y * in_v.y;
    }

    public float Magnitude()
    {
        // Math.Sqrt works in double, so the sum is widened and the root cast back to float.
        return (float)Math.Sqrt(x * x + y * y);
    }

    public float MagnitudeSquared()
    {
        return x * x + y * y;
    }

    /// <summary>
    /// Normalizes this vector (a zero vector stays zero) and returns the normalized copy.
    /// </summary>
    public SexyVector2 Normalize()
    {
        float mag = Magnitude();
        // A zero-length vector skips the division and stays (0, 0) rather than turning into NaN;
        // PhysShapeLine.Init with both points equal gets such a zero normal.
        if (mag > 0.0f)
        {
            x /= mag;
            y /= mag;
        }
        // As a struct, the caller gets a copy; the in-place change only lasts on a variable, so a
        // call on a temporary such as new SexyVector2(a, b).Normalize() needs its return value.
        return this;
    }

    public Vector3 ToUnityVec()
    {
        return new Vector3(x, y, 0.0f);
    }

    public static SexyVector2 operator +(SexyVector2 in_a, SexyVector2 in_b)
    {
        return new SexyVector2(in_a.x + in_b.x, in_a.y + in_b.y);
    }

    public static SexyVector2 operator -(SexyVector2 in_a, SexyVector2 in_b)
    {
        return new SexyVector2(in_a.x - in_b.x, in_a.y - in_b.y);
    }

    public static SexyVector2 operator -(SexyVector2 in_a)
    {
        return new SexyVector2(-in_a.x, -in_a.y);
    }

    public static SexyVector2 operator *(SexyVector2 in_a, float in_s)
    {
        return new SexyVector2(in_a.x * in_s, in_a.y * in_s);
    }

    public static SexyVector2 operator *(float in_s, SexyVector2 in_a)
    {
        return new SexyVector2(in_a.x * in_s, in_a.y * in_s);
    }

    public static SexyVector2 operator /(SexyVector2 in_a, float in_s)
    {
        return new SexyVector2(in_a.x / in_s, in_a.y / in_s);
    }

    public static bool operator ==(SexyVector2 in_a, SexyVector2 in_b)
    {
        // Exact float comparison: a sum such as 0.1f + 0.2f can differ from 0.3f in the last bit,
        // and a NaN component makes a vector unequal to itself.
        return in_a.x == in_b.x && in_a.y == in_b.y;
    }

    public static bool operator !=(SexyVector2 in_a, SexyVector2 in_b)
    {
        return !(in_a == in_b);
    }

    public override bool Equals(object in_obj)
    {
        return in_obj is SexyVector2 && this == (SexyVector2)in_obj;
    }

    public override int GetHashCode()
    {
        // Shifting y's hash keeps (a, b) and (b, a) from always colliding the way a plain XOR of
        // the two hashes would.
        return x.GetHashCode() ^ (y.GetHashCode() << 2);
    }
}
