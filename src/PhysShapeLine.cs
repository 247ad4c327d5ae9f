using System;
using UnityEngine;

/// <summary>
/// Line segment to interact with: a wall on its own, or one edge of a PhysShapePoly.
/// </summary>
public class PhysShapeLine : PhysShape
{
    public float mx1;
    public float my1;
    public float mx2;
    public float my2;

    protected SexyVector2 mNormal;
    protected bool mOneWayNormal;

    public PhysShapeLine() : this(null, false)
    {
    }

    public PhysShapeLine(PhysShapeContainer in_container, bool in_resolvable) : base(in_container, in_resolvable)
    {
        mObjType = PhysCommon.PhysShapeType.ePhysShapeType_Line;
    }

    /// <summary>
    /// Place the line between two points.
    /// </summary>
    public void Init(float in_x1, float in_y1, float in_x2, float in_y2)
    {
        mx1 = in_x1;
        my1 = in_y1;
        mx2 = in_x2;
        my2 = in_y2;

        // Outward for the clockwise winding PhysShapePoly.EnsureOutward gives its points.
        mNormal = new SexyVector2(my1 - my2, mx2 - mx1).Normalize();
        CalcBoundingBox();
    }

    public float GetX1()
    {
        return mx1;
    }

    public float GetY1()
    {
        return my1;
    }

    public float GetX2()
    {
        return mx2;
    }

    public float GetY2()
    {
        return my2;
    }

    /// <summary>
    /// Move the line, keeping its direction and length, so that its first point is at the position.
    /// </summary>
    public override void SetPos(float in_x, float in_y)
    {
        float dx = in_x - mx1;
        float dy = in_y - my1;
        mx1 = in_x;
        my1 = in_y;
        mx2 += dx;
        my2 += dy;
        CalcBoundingBox();
    }

    public override float GetXPos()
    {
        return mx1;
    }

    public override float GetYPos()
    {
        return my1;
    }

    public override SexyVector2 GetCenter()
    {
        return new SexyVector2((mx1 + mx2) * 0.5f, (my1 + my2) * 0.5f);
    }

    /// <summary>
    /// The unit normal, on the left of the direction from the first point to the second.
    /// </summary>
    public SexyVector2 GetNormal()
    {
        return mNormal;
    }

    /// <summary>
    /// A one-way line is only hit from the side its normal points to.
    /// </summary>
    public void SetOneWayNormal(bool in_oneWay)
    {
        mOneWayNormal = in_oneWay;
    }

    /// <summary>
    /// Check a circle moving along the line.
    /// </summary>
    /// <param name="iOrig">Center of the circle at the start of the move</param>
    /// <param name="iDir">Move of the circle; a hit is at iOrig + iDir * t</param>
    /// <param name="in_r">Radius of the circle</param>
    /// <param name="ioT">Fraction of the move of the earliest hit so far; lowered on an earlier hit</param>
    /// <param name="oIntersectPos">Center of the circle at the hit</param>
    /// <param name="oNormal">Unit normal of the hit, pointing from the line to the circle</param>
    /// <param name="oVelocity">Velocity of the line at the hit</param>
    /// <param name="in_ignoreOneWay">Hit the line from both sides even if it is one-way</param>
    /// <returns>True if an earlier hit was found.</returns>
    public bool CheckCollision(SexyVector2 iOrig, SexyVector2 iDir, float in_r, ref float ioT,
                               out SexyVector2 oIntersectPos, out SexyVector2 oNormal, out SexyVector2 oVelocity,
                               bool in_ignoreOneWay)
    {
        oIntersectPos = new SexyVector2();
        oNormal = new SexyVector2();
        oVelocity = new SexyVector2();

        bool oneWay = mOneWayNormal && !in_ignoreOneWay;
        SexyVector2 p1 = new SexyVector2(mx1, my1);
        SexyVector2 n = mNormal;
        float dist = n.Dot(iOrig - p1);
        if (!oneWay && dist < 0.0f)
        {
            n = -n;
            dist = -dist;
        }

        bool hit = false;
        float approach = -n.Dot(iDir);
        SexyVector2 line = new SexyVector2(mx2 - mx1, my2 - my1);
        float lenSq = line.MagnitudeSquared();
        // Moving into the line by more than rounding: a circle sliding along it is not.
        if (lenSq > 0.0f && dist >= 0.0f && approach > 1e-5f * iDir.Magnitude())
        {
            float s = Math.Max(0.0f, (dist - in_r) / approach);
            SexyVector2 contact = iOrig + iDir * s;
            float u = line.Dot(contact - p1) / lenSq;
            if (s < ioT && u >= 0.0f && u <= 1.0f)
            {
                ioT = s;
                oIntersectPos = dist < in_r ? iOrig + n * (in_r - dist) : contact;
                oNormal = n;
                hit = true;
            }
        }

        // The ends of the segment.
        for (int i = 0; i < 2; ++i)
        {
            SexyVector2 end = i == 0 ? p1 : new SexyVector2(mx2, my2);
            SexyVector2 pos, normal;
            float t = ioT;
            if (SweepCircle(iOrig, iDir, end, in_r, ref t, out pos, out normal) && (!oneWay || normal.Dot(mNormal) >= 0.0f))
            {
                ioT = t;
                oIntersectPos = pos;
                oNormal = normal;
                hit = true;
            }
        }

        if (hit)
        {
            CalcEdgeHitVelocity(oNormal, out oVelocity);
        }
        return hit;
    }

    /// <summary>
    /// The part of the line's velocity along the normal of a hit.
    /// </summary>
    public void CalcEdgeHitVelocity(SexyVector2 in_normal, out SexyVector2 oVelocity)
    {
        oVelocity = in_normal * in_normal.Dot(GetVelocity());
    }

    public void DebugDraw()
    {
        PDebug.DrawLine(new Vector3(mx1, my1, 0), new Vector3(mx2, my2, 0), Color.white);
    }

    protected void CalcBoundingBox()
    {
        mLeft = Math.Min(mx1, mx2);
        mRight = Math.Max(mx1, mx2);
        mTop = Math.Min(my1, my2);
        mBottom = Math.Max(my1, my2);
    }
}
