using System;
using System.Collections.Generic;
using UnityEngine;


/// <summary>
/// Poly/Polyline to interact with.
/// </summary>
public class PhysShapePoly : PhysShape
{
    protected SexyVector2[] mPoints;
    protected int mPointIndex;
    protected int mPointsLength;
    protected float mx;
    protected float my;
    protected float mRad;
    protected float mRadVel;
    protected float mScale;
    protected float mImageRad;
    protected bool mIsRect;
    protected bool mConvex;
    protected bool mEnclosed;
    protected bool mImageTile;
    protected bool mImageMirror;
    protected int mNormalDir;
    protected bool mNeedInitRotatedFromPoints;
    protected bool mNeedSetPos;
    private bool _lineInitsDeferred;
    protected List<SexyVector2> mLineDeltas = new List<SexyVector2>();
    protected List<PhysShapeLine> mLines = new List<PhysShapeLine>();

    /// <summary>
    /// Create a poly with room for the given number of points.
    /// </summary>
    /// <param name="in_container">Container owning the shape.</param>
    /// <param name="in_resolvable">Whether collisions are resolved.</param>
    /// <param name="numPoints">Initial size of the points array.</param>
    public PhysShapePoly(PhysShapeContainer in_container, bool in_resolvable, int numPoints) : base(in_container, in_resolvable)
    {
        InitDefaults();
        mPoints = new SexyVector2[numPoints];
        mPointsLength = numPoints;
        mObjType = PhysCommon.PhysShapeType.ePhysShapeType_Poly;
        mx = my = 0.0f;
        mIsRect = false;
        mConvex = true;
        mEnclosed = true;
    }

    /// <summary>
    /// Initialize general shape defaults.
    /// </summary>
    public void InitDefaults()
    {
        mNormalDir = 1;

        mRad = 0.0f;
        mRadVel = 0.0f;

        mImageRad = 0.0f;

        mImageTile = false;
        mImageMirror = false;

        mNeedInitRotatedFromPoints = false;
        mNeedSetPos = false;

        mScale = 1.0f;
    }

    /// <summary>
    /// Reset the shape.
    /// </summary>
    public void Reset()
    {
        ClearPoints();
        SetPos(0.0f, 0.0f);
    }

    /// <summary>
    /// Add a point to the end of the list of points.
    /// </summary>
    /// <param name="in_x">X coordinate of the point to add.</param>
    /// <param name="in_y">Y coordinate of the point to add.</param>
    public void AddPoint(float in_x, float in_y)
    {
        if (mPointIndex >= mPointsLength)
        {
            PDebug.LogError("Expanding points array for a single point - this is super inefficient and should be optimized out!");
            ExpandPoints(mPointsLength + 1);
        }
        
        mPoints[mPointIndex] = new SexyVector2(in_x, in_y);
        ++mPointIndex;
    }

    /// <summary>
    /// Adds a list of points
    /// </summary>
    /// <param name="points">The points.</param>
    public void AddPoints(Vector3[] points)
    {
        int pointCount = points.Length;
        int newArraySize = pointCount + mPointIndex;
        if (newArraySize > mPointsLength)
        {
            ExpandPoints(newArraySize);
        }

        for (int i = 0; i < pointCount; ++i)
        {
            AddPoint(points[i].x, points[i].y);
        }
    }

    /// <summary>
    /// Expands the size of the points array
    /// </summary>
    /// <param name="newSize">New (and larger) size for the points array.</param>
    private void ExpandPoints(int newSize)
    {
        PDebug.LogWarning("Expanding array from " + mPointsLength + " to " + newSize);
        SexyVector2[] tmpPoints;
        tmpPoints = new SexyVector2[newSize];
        for (int i = 0; i < mPointIndex; ++i)
        {
            tmpPoints[i] = mPoints[i];
        }
        mPoints = tmpPoints;
        mPointsLength = newSize;
    }

    /// <summary>
    /// Clean out points.
    /// </summary>
    public void ClearPoints()
    {
        mPointIndex = 0;
    }

    /// <summary>
    /// Clean out lines.
    /// </summary>
    public void ClearLines()
    {
        mLines.Clear();
        mLineDeltas.Clear();
    }

    /// <summary>
    /// This is messy, but resizes line arrays to fit the given new size.
    /// </summary>
    /// <param name="list">List to resize.</param>
    /// <param name="newSize">New size for the array.</param>
    private void ResizeLinesArray(List<PhysShapeLine> list, int newSize)
    {
        int oldSize = list.Count;
        if (newSize < oldSize)
        {
            list.RemoveRange(newSize, oldSize - newSize);
        } else if (newSize > oldSize)
        {
            if (newSize > list.Capacity)
            {
                list.Capacity = newSize;
            }

            for (int i = 0; i < newSize - oldSize; ++i)
            {
                list.Add(new PhysShapeLine());
            }
        }
    }


    /// <summary>
    /// Update the shape based on the point data.
    /// </summary>
    public void InitFromPoints(bool initializeLines = true)
    {
        if (mLines.Count != mPointsLength - 1)
        {
            ClearLines();
            ResizeLinesArray(mLines, mPointsLength - 1);

            // Build the individual line segments, all linked together.
            for (int i = 0; i < mPointsLength - 1; ++i)
            {
                mLines[i].SetUserData(mUserdata);
                mLines[i].SetIsDestructible(mIsDestructible);
                mLines[i].Init(0, 0, 0, 0);
                mLines[i].SetOneWayNormal(mNormalDir != 0);
                mLines[i].SetShapeContainer(mShapeContainer);
                mLineDeltas.Add(new SexyVector2(0,0));
            }
        }
        
        // Clean it up!
        if (mRad == 0)
        {
            if (initializeLines)
            {
                InitializeLinesFromPoints();
            }
            else
            {
                _lineInitsDeferred = true;
            }
            
            CalcBoundingBox();
        }
        else
        {
            InitRotatedFromPoints(mRad);
        }


        CheckConvex();
    }

    private void InitializeLinesFromPoints()
    {
        // Wrap deltas!
        for (int i = 0; i < mPointsLength - 1; ++i)
        {
            SexyVector2 p1, p2;
            p1 = mPoints[i];
            p2 = mPoints[i + 1];
            PhysShapeLine lwork = mLines[i];
            lwork.Init(p1.x + mx, p1.y + my, p2.x + mx, p2.y + my);
            mLineDeltas[i] = new SexyVector2(lwork.mx1 - mx, lwork.my1 - my);
        }
    }
    
    /// <summary>
    /// Check if this shape is convex or not, and whether or not it is a closed shape.
    /// </summary>
    public void CheckConvex()
    {
        if (mPointsLength > 2)
        {
            mEnclosed = (mPoints[mPointsLength - 1] == mPoints[0]);
            if (mEnclosed)
            {
                mConvex = true;
                int i;
                float lastNormZ = 0.0f;
                SexyVector2 p = mPoints[0];
                SexyVector2 vec_p = p - mPoints[mPointsLength - 2];
                for (i = 1; i < mPointsLength; ++i)
                {
                    SexyVector2 p2 = mPoints[i];
                    SexyVector2 vec_p2 = p2 - p;
                    float normZ = vec_p.x * vec_p2.y - vec_p.y * vec_p2.x;
                    if ((lastNormZ < 0.0f && normZ > 0.0f) || (lastNormZ > 0.0f && normZ < 0.0f))
                    {
                        mConvex = false;
                        break;
                    }
                    else if (lastNormZ == 0.0f && normZ != 0.0f)
                    {
                        lastNormZ = normZ;
                    }
                    p = p2;
                    vec_p = vec_p2;
                }
            }
            else
            {
                mConvex = false;
            }
        }
    }

    /// <summary>
    /// Calculate the points of the shape based on the lines of the shape.
    /// </summary>
    /// <param name="iRad">Rotation in radians.</param>
    public void InitRotatedFromPoints(float iRad)
    {
        if (mPointsLength < 2)
        {
            return;
        }

        mNeedInitRotatedFromPoints = false;
        mNeedSetPos = false;
        _lineInitsDeferred = false;

        float cosTheta = Mathf.Cos(iRad);
        float sinTheta = Mathf.Sin(iRad);
        float lastX = mPoints[0].x;
        float lastY = mPoints[0].y;
        float xO = lastX * cosTheta + lastY * sinTheta; // dot product
        float yO = lastY * cosTheta - lastX * sinTheta; // other dot product
        for (int i = 0; i < mPointsLength - 1; ++i)
        {
            lastX = mPoints[i + 1].x;
            lastY = mPoints[i + 1].y;
            float nx = lastX * cosTheta + lastY * sinTheta; // dot product
            float ny = lastY * cosTheta - lastX * sinTheta; // other dot product
            PhysShapeLine l = mLines[i];
            l.Init(xO + mx, yO + my, nx + mx, ny + my);
            Debug.DrawLine(new Vector3(xO + mx, yO + my, 0), new Vector3(nx + mx, ny + my, 0), Color.white, 1.0f);
            mLineDeltas[i] = new SexyVector2(l.GetX1() - mx, l.GetY1() - my);
            xO = nx;
            yO = ny;
        }

        CalcBoundingBox();
    }

    /// <summary>
    /// Don't recalculate lines immediately.
    /// </summary>
    /// <param name="iRad"></param>
    public void DelayedInitRotatedFromPoints(float iRad)
    {
        mRad = iRad;
        mLeft = mTop = 1e12f;
        mRight = mBottom = -mLeft;

        float cosTheta = Mathf.Cos(iRad);
        float sinTheta = Mathf.Sin(iRad);
        for (int i = 0; i < mPointsLength; ++i)
        {
            float x = mPoints[i].x;
            float y = mPoints[i].y;
            float xO = x * cosTheta + y * sinTheta + mx; // dot product
            float yO = y * cosTheta - x * sinTheta + my; // other dot product
            if (xO < mLeft)
            {
                mLeft = xO;
            }

            if (xO > mRight)
            {
                mRight = xO;
            }

            if (yO < mTop)
            {
                mTop = yO;
            }

            if (yO > mBottom)
            {
                mBottom = yO;
            }
        }
        
        mNeedInitRotatedFromPoints = true;
    }

    /// <summary>
    /// Create the bounding box for the poly.
    /// </summary>
    public void CalcBoundingBox()
    {
        mLeft = mTop = 1e12f;
        mRight = mBottom = -mLeft;

        float cosTheta = Mathf.Cos(mRad);
        float sinTheta = Mathf.Sin(mRad);
        for (int count = mPointsLength, i = 0; i < count; ++i)
        {
            SexyVector2 p = mPoints[i];
            p = new SexyVector2(p.x * cosTheta + p.y * sinTheta + mx, p.y * cosTheta - p.x * sinTheta + my);
            if (p.x < mLeft)
            {
                mLeft = p.x;
            }
            if (p.x > mRight)
            {
                mRight = p.x;
            }
            if (p.y < mTop)
            {
                mTop = p.y;
            }
            if (p.y > mBottom)
            {
                mBottom = p.y;
            }
        }
    }

    /// <summary>
    /// Set the direction of a 1-sided poly.
    /// </summary>
    /// <param name="iDir"></param>
    public void SetNormalDir(int iDir)
    {
        if (iDir == mNormalDir * -1)
        {
            ReverseLines();
        }
        else if (iDir == 0)
        {
            foreach (PhysShapeLine line in mLines)
            {
                line.SetOneWayNormal(false);
            }
        }

        mNormalDir = iDir;
    }

    protected static Boolean sAllowDim = true;

    /// <summary>
    /// Check collision against the shape.
    /// </summary>
    /// <param name="iOrig">Original position of the shape</param>
    /// <param name="ioDir">Direction the shape is moving in</param>
    /// <param name="in_r">Radius of the shape</param>
    /// <param name="ioT">Summary of distance</param>
    /// <param name="oIntersectPos">Position of intersection</param>
    /// <param name="ioNormal">Normal vector of intersection</param>
    /// <param name="ioVelocity">Shape velocity</param>
    /// <param name="ioAngularVel">Shape's angular velocity, will be added to if there is one (?)</param>
    /// <returns>True if a collision was found.</returns>
    public bool CheckCollision(SexyVector2 iOrig, SexyVector2 ioDir,
                               float in_r, ref float ioT,
                               out SexyVector2 oIntersectPos, out SexyVector2 ioNormal,
                               out SexyVector2 ioVelocity, ref SexyVector2 ioAngularVel)
    {
        oIntersectPos = new SexyVector2();
        ioNormal = new SexyVector2();
        ioVelocity = new SexyVector2();
        ioAngularVel = new SexyVector2();

        // Do a bounding-box-only check first.
        if ((iOrig.x + in_r) < (mLeft - 3.5714284181594849f) ||
            (iOrig.x - in_r) > (mRight + 3.5714284181594849f) ||
            (iOrig.y + in_r) < (mTop - 3.5714284181594849f) ||
            (iOrig.y - in_r) > (mBottom + 3.5714284181594849f)
           )
        {
            return false;
        }

        EnsureLines();

        bool convexCheck = mConvex;
        bool inOutCheck = (mNormalDir == 1) && mEnclosed;
        bool intersectCheck = false;
        float minInOutDelta = Single.MaxValue;
        PhysShapeLine inOutLine = null;
        PhysShapeLine l3 = null;
        int lineCheckCount = 0;


        {
            SexyVector2 intersectPos, normal, velocity;



            int count = mLines.Count;
            for (int i = 0; i < count; ++i)
            {
                PhysShapeLine line = mLines[i];
                intersectCheck = line.CheckCollision(iOrig, ioDir, in_r, ref ioT, out intersectPos, out normal, out velocity, false);
                if (intersectCheck)
                {
                    l3 = line;
                    oIntersectPos = intersectPos;
                    ioNormal = normal;
                    ioVelocity = velocity;
                }

                if (inOutCheck)
                {
                    float inOutDelta = -line.GetNormal().Dot(iOrig - new SexyVector2(line.mx1, line.my1));
                    if (!convexCheck)
                    {
                        if (line.my2 != line.my1 && iOrig.y >= line.my1 && iOrig.y < line.my2 || iOrig.y >= line.my2 && iOrig.y < line.my1)
                        {
                            float ix = (iOrig.y - line.my1) * (line.mx2 - line.mx1) / (line.my2 - line.my1) + line.mx1;
                            if (iOrig.x < ix)
                            {
                                ++lineCheckCount;
                            }
                        }
                        if (inOutDelta > 0.0f && inOutDelta < minInOutDelta)
                        {
                            minInOutDelta = inOutDelta;
                            inOutLine = line;
                        }
                    }
                    else if (inOutDelta < minInOutDelta)
                    {
                        minInOutDelta = inOutDelta;
                        inOutLine = line;
                    }
                }
            }
        }

        if (convexCheck && minInOutDelta > 0.0f)
        {
            lineCheckCount = 1;
        }
        if ((lineCheckCount & 1) == 1 && inOutLine != null && ioT != 0.0f)
        {
            ioT = 0.0f;
            oIntersectPos = iOrig + inOutLine.GetNormal() * (minInOutDelta + in_r);
            inOutLine.CalcEdgeHitVelocity(inOutLine.GetNormal(), out ioVelocity);
            l3 = inOutLine;
            ioNormal = inOutLine.GetNormal();
        }

        if (l3 != null)
        {
            if (mRadVel != 0.0f)
            {
                float rax = oIntersectPos.x - mx;
                float ray = oIntersectPos.y - my;
                ioAngularVel.x += ray * mRadVel;
                ioAngularVel.y += -rax * mRadVel;
            }
            return true;
        }

        return false;
    }

    /// <summary>
    /// Move the shape by a delta.
    /// </summary>
    /// <param name="in_dx">Change in x position</param>
    /// <param name="in_dy">Change in y position</param>
    public override void Translate(float in_dx, float in_dy)
    {
        SetPos(mx + in_dx, my + in_dy);
    }

    /// <summary>
    /// Force a change in position. Should only be used by debug code.
    /// </summary>
    /// <param name="in_x">New x position</param>
    /// <param name="in_y">New y position</param>
    public void ActualSetPos(float in_x, float in_y)
    {
        mNeedSetPos = false;

        float dx = in_x - mx;
        float dy = in_y - my;

        mx = in_x;
        my = in_y;
        mLeft += dx;
        mRight += dx;
        mTop += dy;
        mBottom += dy;
        int count = 0;
        foreach (PhysShapeLine l in mLines)
        {
            SexyVector2 d = mLineDeltas[count];
            l.SetPos(mx + d.x, my + d.y);
            ++count;
        }
    }

    /// <summary>
    /// Set the position of the poly.
    /// </summary>
    /// <param name="in_x"></param>
    /// <param name="in_y"></param>
    public override void SetPos(float in_x, float in_y)
    {
        float dx = in_x - mx, dy = in_y - my;
        this.mx = in_x;
        this.my = in_y;

        this.mLeft += dx;
        this.mRight += dx;
        this.mTop += dy;
        this.mBottom += dy;

        mNeedSetPos = true;
    }

    /// <summary>
    /// Set the velocity of the poly
    /// </summary>
    /// <param name="in_vx"></param>
    /// <param name="in_vy"></param>
    public override void SetVelocity(float in_vx, float in_vy)
    {
        foreach (PhysShapeLine line in mLines)
        {
            line.SetVelocity(in_vx, in_vy);
        }
    }

    /// <summary>
    /// Set the rotation of the poly.
    /// </summary>
    /// <param name="in_Rad">New rotation in radians.</param>
    public override void SetRotation(float in_Rad)
    {
        if (mRad == in_Rad)
        {
            return;
        }

        mRad = PhysCommon.GetCanonicalAngleRad(in_Rad);
        this.InitRotatedFromPoints(mRad);
    }

    /// <summary>
    /// Set the scale of the poly.
    /// </summary>
    /// <param name="in_Scale">New scale value</param>
    public void SetScale(float in_Scale)
    {
        if (in_Scale <= 0)
        {
            return;
        }
        float fScaleFactor = in_Scale / mScale;
        for (int i = 0; i < mPointsLength; ++i)
        {
            mPoints[i] *= fScaleFactor;
        }
        mScale = in_Scale;
        InitFromPoints(true);
    }

    /// <summary>
    /// Move x and y to the given point, with this shape's points already being offset from this.x and this.y.
    /// </summary>
    /// <param name="in_x">new center position x value</param>
    /// <param name="in_y">new center position y value</param>
    public void MoveCenterTo(float in_x, float in_y)
    {
        float dx = in_x - mx, dy = in_y - my;
        for (int i = 0; i < mPointsLength; ++i)
        {
            mPoints[i] = new SexyVector2(mPoints[i].x - dx, mPoints[i].y - dy);
        }
        mx += dx;
        my += dy;
        InitFromPoints(true);
    }

    /// <summary>
    /// Set the center of the polygon to be be based on the points of the shape itself.
    /// </summary>
    public void CalcCenter()
    {
        if (mPointsLength == 0)
        {
            return;
        }
        SexyVector2 tmp = new SexyVector2();
        int count = mPointsLength - 1;
        for (int i = 0; i < count; ++i)
        {
            tmp += mPoints[i];
        }
        if (mPoints[0] != mPoints[mPointsLength - 1])
        {
            ++count;
            tmp += mPoints[mPointsLength - 1];
        }
        tmp /= count;
        MoveCenterTo(mx + tmp.x, my + tmp.y);
    }

    /// <summary>
    /// Attempt to make the shape closed by making sure the last point and the first
    /// point are the same.
    /// </summary>
    public void Close()
    {
        if (mPointsLength < 2)
        {
            return;
        }
        SexyVector2 p1 = mPoints[0];
        SexyVector2 p2 = mPoints[mPointsLength - 1];
        if (PhysCommon.distsqr(p1.x, p1.y, p2.x, p2.y) < 100)
        {
            mPoints[0] = p2;
        }
        else
        {
            AddPoint(p1.x, p1.y);
        }
        InitFromPoints(true);
    }

    /// <summary>
    /// Check if the points list has a closed shape, and make sure that the first
    /// point and last point are different.  Also, check the direction of the lines
    /// and make sure that the shape is closed "outward."
    /// </summary>
    /// <returns>True if a change occurred, False if the shape is the same as it was.</returns>    
    public bool EnsureOutward(bool initializeLines = true)
    {
        int pointsCount = mPointsLength;
        if (pointsCount < 2)
        {
            return false;
        }

        if (mPoints[0] != mPoints[pointsCount - 1])
        {
            return false;
        }

        SetNormalDir(1);

        float a = 0;
        for (int i = 0; i < pointsCount - 1; ++i)
        {
            SexyVector2 p1 = mPoints[i];
            SexyVector2 p2 = mPoints[i + 1];
            a += p1.x * p2.y - p2.x * p1.y;
        }

        if (a > 0)
        {
            ReverseLines(initializeLines);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Reverse all lines.
    /// </summary>
    public void ReverseLines(bool initializeLines = true)
    {
        for (int i = 0; i < mPointsLength / 2; ++i)
        {
            SexyVector2 tmp = mPoints[i];
            mPoints[i] = mPoints[mPointsLength - i - 1];
            mPoints[mPointsLength - i - 1] = tmp;
        }
        InitFromPoints(initializeLines);
    }

    /// <summary>
    /// Ensure that the lines are initialized or updated to the latest data.
    /// </summary>
    public void EnsureLines()
    {
        if (mNeedInitRotatedFromPoints)
        {
            InitRotatedFromPoints(mRad);
        }
        else if (_lineInitsDeferred)
        {
            InitializeLinesFromPoints();
            _lineInitsDeferred = false;
        }
        else if (mNeedSetPos)
        {
            ActualSetPos(mx, my);
        }
    }

    /// <summary>
    /// Update the shape.
    /// </summary>
    /// <param name="in_dt">Delta for elapsed time</param>
    public override void Update(float in_dt)
    {
        base.Update(in_dt);
    }

    /// <summary>
    /// Determine if a point is inside the poly.
    /// </summary>
    /// <param name="in_x">x coordinate of the point</param>
    /// <param name="in_y">y coordinate of the point</param>
    /// <returns>True if the point is within the poly</returns>
    public bool PointInside(float in_x, float in_y)
    {
        EnsureLines();

        int count = 0;
        for (int i = 0; i < mLines.Count; ++i)
        {
            PhysShapeLine l = mLines[i];
            float x1 = l.GetX1();
            float y1 = l.GetY1();
            float x2 = l.GetX2();
            float y2 = l.GetY2();
            if (y2 != y1 && in_y >= y1 && in_y < y2 || in_y >= y2 && in_y < y1)
            {
                float xsect = (in_y - y1) * (x2 - x1) / (y2 - y1) + x1;
                if (in_x < xsect)
                {
                    ++count;
                }
            }
        }
        if ((count & 1) != 0)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Adjust the velocity of this shape.
    /// </summary>
    /// <param name="in_dt"></param>
    /// <param name="in_vx"></param>
    /// <param name="in_vy"></param>
    public override void ModVelocity(float in_dt, float in_vx, float in_vy)
    {
        foreach (PhysShapeLine line in mLines)
        {
            line.ModVelocity(in_dt, in_vx, in_vy);
        }
    }

    /// <summary>
    /// Initialize points from a list of points.
    /// </summary>
    /// <param name="points"></param>
    public void InitFromPoints(List<SexyVector2> points)
    {
        foreach (SexyVector2 point in points)
        {
            AddPoint(point.x, point.y);
        }
        AddPoint(points[0].x, points[0].y);
        InitFromPoints(true);
    }

    /// <summary>
    /// Gets the direction that this poly is "facing"
    /// </summary>
    /// <returns></returns>
    public int GetNormalDir()
    {
        return mNormalDir;
    }

    public override void DoNonCollideUpdate(float inDt)
    {
        foreach (PhysShapeLine l in mLines)
        {
            l.Update(inDt);
        }
    }

    /// <summary>
    /// Get the rotation of this shape.
    /// </summary>
    /// <returns></returns>
    public override float GetRotation()
    {
        return mRad;
    }

    /// <summary>
    /// Gets the x position of the shape's origin.
    /// </summary>
    /// <returns>The X position of the shape's origin.</returns>
    public override float GetXPos()
    {
        return mx;
    }

    /// <summary>
    /// Gets the y position of the shape's origin.
    /// </summary>
    /// <returns>The Y position of the shape's origin.</returns>
    public override float GetYPos()
    {
        return my;
    }

    /// <summary>
    /// Gets the center position of the shape (the origin of the shape).
    /// </summary>
    /// <returns></returns>
    public override SexyVector2 GetCenter()
    {
        return new SexyVector2(mx, my);
    }
    
    /// <summary>
    /// Gets the angular velocity of this shape.
    /// </summary>
    /// <returns>The value of this shape's angular velocity.</returns>
    public float GetRadVel()
    {
        return mRadVel;
    }

    /// <summary>
    /// Get the number of PhysShapeLine objects in the mLines list.
    /// </summary>
    /// <returns>The number of lines</returns>
    public int GetLineCount()
    {
        return mLines.Count;
    }

    /// <summary>
    /// Get a specified PhysShapeLine in the mLines list.
    /// </summary>
    /// <param name="in_index">Index of the line to retrieve.</param>
    /// <returns></returns>
    public PhysShapeLine GetLine(int in_index)
    {
        return mLines[in_index];
    }

    /// <summary>
    /// Debug draw function that draws white lines where the physics shapes are
    /// </summary>
    public void DebugDraw()
    {
        for (int i = 0; i < mPointsLength - 1; ++i)
        {
            SexyVector2 p1 = mPoints[i];
            SexyVector2 p2 = mPoints[i + 1];
            PDebug.DrawLine(new Vector3(p1.x + mx, p1.y + my, 0), new Vector3(p2.x + mx, p2.y + my, 0), Color.white);
        }
		for ( int i = 0; i < mLines.Count; ++i)
		{
			PhysShapeLine line = mLines[i];
			line.DebugDraw();
		}
    }
}
