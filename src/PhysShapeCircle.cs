using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Circle: a ball when it can move, otherwise a round obstacle (peg, bumper, warp ...).
/// </summary>
public class PhysShapeCircle : PhysShape
{
    // A hit that comes in no faster than this many steps of the forces (gravity) turns into a slide.
    private const float SlideForceSteps = 2.0f;

    private static readonly IPhysCollisionForceStrategy sStandardStrategy = new StandardCollisionForceStrategy();

    public bool mDidCollideUpdate;
    public int mGroupID;
    public int mDoNotCollideWithGroupID = -1;

    protected float mx;
    protected float my;
    protected float mRadius;
    protected float mSlidingDrag;
    protected bool mSliding;
    protected float mForceSpeed;
    protected float mStepTime;
    protected IPhysCollisionForceStrategy mCollisionForceStrategy;

    public PhysShapeCircle(PhysShapeContainer in_container, bool in_resolvable) : base(in_container, in_resolvable)
    {
        mObjType = PhysCommon.PhysShapeType.ePhysShapeType_Circle;
    }

    public float GetRadius()
    {
        return mRadius;
    }

    public void SetRadius(float in_radius)
    {
        mRadius = in_radius;
        CalcBoundingBox(0.0f);
    }

    /// <summary>
    /// How much of its speed along a surface a sliding circle loses per second.
    /// </summary>
    public void SetSlidingDrag(float in_drag)
    {
        mSlidingDrag = in_drag;
    }

    /// <summary>
    /// True if the circle slid along a surface instead of bouncing in its last update.
    /// </summary>
    public bool IsSliding()
    {
        return mSliding;
    }

    /// <summary>
    /// Set how this circle, as an obstacle, pushes the balls that hit it. Without one it reflects them.
    /// </summary>
    public void SetCollisionForceStrategy(IPhysCollisionForceStrategy in_strategy)
    {
        mCollisionForceStrategy = in_strategy;
    }

    /// <summary>
    /// Circles of the group this one must not collide with (either way) are ignored; other shapes never are.
    /// </summary>
    public bool IsCollidableWith(PhysShape in_shape)
    {
        PhysShapeCircle circle = in_shape as PhysShapeCircle;
        if (circle == null)
        {
            return true;
        }
        return circle.mGroupID != mDoNotCollideWithGroupID && mGroupID != circle.mDoNotCollideWithGroupID;
    }

    public override void SetPos(float in_x, float in_y)
    {
        mx = in_x;
        my = in_y;
        CalcBoundingBox(0.0f);
    }

    public override float GetXPos()
    {
        return mx;
    }

    public override float GetYPos()
    {
        return my;
    }

    public override void ModVelocity(float in_dt, float in_ax, float in_ay)
    {
        base.ModVelocity(in_dt, in_ax, in_ay);
        mForceSpeed += (float)Math.Sqrt(in_ax * in_ax + in_ay * in_ay) * in_dt;
    }

    /// <summary>
    /// Start of a step: the bounding box covers everywhere a moving circle can get to in in_dt.
    /// </summary>
    public override void Update(float in_dt)
    {
        mDidCollideUpdate = false;
        mStepTime = in_dt;
        CalcBoundingBox(CanMove() ? GetVelocity().Magnitude() * in_dt : 0.0f);
    }

    /// <summary>
    /// Move freely for in_dt, unless a collide update already moved the circle this step.
    /// </summary>
    public override void DoNonCollideUpdate(float inDt)
    {
        if (mDidCollideUpdate)
        {
            return;
        }
        mx += mvx * inDt;
        my += mvy * inDt;
        mSliding = false;
        mForceSpeed = 0.0f;
    }

    /// <summary>
    /// Move for in_dt among the given shapes: find the earliest hit, move to it, bounce or slide, and go on for the
    /// time left. Each hit is reported to the container, and the hit shape's user data is added to io_hitObjects.
    /// </summary>
    /// <returns>True if anything was hit; oFirstCollidePos is then where the circle was at the first hit.</returns>
    public bool DoCollideUpdate(float in_dt, List<PhysShape> in_shapes, out SexyVector2 oFirstCollidePos, HashSet<MonoBehaviour> io_hitObjects)
    {
        oFirstCollidePos = new SexyVector2();
        mDidCollideUpdate = true;

        bool collided = false;
        bool slid = false;
        float slideSpeed = Math.Max(SlideForceSteps * mForceSpeed, PhysCommon.PHYS_Epsilon / Math.Max(in_dt, PhysCommon.PHYS_Epsilon));
        int maxChecks = PhysCommon.PHYS_NUM_CHECKS_PER_TIME_UNIT * Math.Max(1, (int)Math.Ceiling(in_dt / PhysCommon.PHYS_DEFAULT_TIME_UNIT));
        float timeLeft = in_dt;

        for (int check = 0; check < maxChecks && timeLeft > 0.0f; ++check)
        {
            SexyVector2 orig = new SexyVector2(mx, my);
            SexyVector2 dir = GetVelocity() * timeLeft;
            float t = 1.0f;
            PhysShape hitShape = null;
            SexyVector2 hitPos = new SexyVector2(), hitNormal = new SexyVector2(), hitVelocity = new SexyVector2();

            int count = in_shapes.Count;
            for (int i = 0; i < count; ++i)
            {
                PhysShape shape = in_shapes[i];
                if (shape == this || !shape.mCollidable || !IsCollidableWith(shape))
                {
                    continue;
                }

                SexyVector2 pos, normal, velocity;
                bool hit = false;
                switch (shape.mObjType)
                {
                    case PhysCommon.PhysShapeType.ePhysShapeType_Circle:
                        hit = ((PhysShapeCircle)shape).CheckCircleCollision(orig, dir, mRadius, ref t, out pos, out normal, out velocity);
                        break;
                    case PhysCommon.PhysShapeType.ePhysShapeType_Line:
                        hit = ((PhysShapeLine)shape).CheckCollision(orig, dir, mRadius, ref t, out pos, out normal, out velocity, false);
                        break;
                    default:
                        SexyVector2 angularVelocity = new SexyVector2();
                        hit = ((PhysShapePoly)shape).CheckCollision(orig, dir, mRadius, ref t, out pos, out normal, out velocity, ref angularVelocity);
                        velocity += angularVelocity;
                        break;
                }

                if (hit)
                {
                    hitShape = shape;
                    hitPos = pos;
                    hitNormal = normal;
                    hitVelocity = velocity;
                }
            }

            if (hitShape == null)
            {
                mx += dir.x;
                my += dir.y;
                break;
            }

            mx = hitPos.x;
            my = hitPos.y;
            timeLeft -= timeLeft * t;

            float impact = Respond(hitShape, hitNormal, hitVelocity, in_dt, slideSpeed, ref slid);
            if (!collided)
            {
                collided = true;
                oFirstCollidePos = hitPos;
            }

            if (mShapeContainer != null)
            {
                mShapeContainer.HandleCollision(this, hitShape, impact);
            }

            if (io_hitObjects != null)
            {
                MonoBehaviour hitObject = hitShape.GetUserData() as MonoBehaviour;
                if (hitObject != null)
                {
                    io_hitObjects.Add(hitObject);
                }
            }
        }

        mSliding = slid;
        mForceSpeed = 0.0f;
        return collided;
    }

    /// <summary>
    /// Collide two moving circles: if they touch within this step (the time given to Update), exchange momentum along the line between them.
    /// </summary>
    public void CheckBallCollision(PhysShapeCircle in_ball)
    {
        if (!mCollidable || !in_ball.mCollidable)
        {
            return;
        }

        SexyVector2 relative = GetVelocity() - in_ball.GetVelocity();
        float t = 1.0f;
        SexyVector2 pos, normal;
        if (!SweepCircle(GetPos(), relative * mStepTime, in_ball.GetPos(), mRadius + in_ball.mRadius, ref t, out pos, out normal))
        {
            return;
        }

        // normal points from the other ball to this one.
        float approach = -relative.Dot(normal);
        float e = mRestitution * in_ball.mRestitution;
        float impact = (1.0f + e) * approach;
        float inverseMass = 1.0f / mMass + 1.0f / in_ball.mMass;
        float j = impact / inverseMass;
        SexyVector2 change = normal * (j / mMass);
        SexyVector2 otherChange = normal * (-j / in_ball.mMass);
        SetVelocity(GetVelocity() + change);
        in_ball.SetVelocity(in_ball.GetVelocity() + otherChange);

        // Both move the whole step with the new velocities next, so take back the part before the touch.
        float before = t * mStepTime;
        SetPos(GetPos() - change * before);
        in_ball.SetPos(in_ball.GetPos() - otherChange * before);

        if (mShapeContainer != null)
        {
            mShapeContainer.HandleCollision(this, in_ball, impact);
        }
    }

    public void DebugDraw()
    {
        const int segments = 16;
        for (int i = 0; i < segments; ++i)
        {
            float a1 = 2.0f * PhysCommon.PHYS_PI * i / segments;
            float a2 = 2.0f * PhysCommon.PHYS_PI * (i + 1) / segments;
            PDebug.DrawLine(new Vector3(mx + mRadius * Mathf.Cos(a1), my + mRadius * Mathf.Sin(a1), 0),
                            new Vector3(mx + mRadius * Mathf.Cos(a2), my + mRadius * Mathf.Sin(a2), 0), Color.white);
        }
    }

    /// <summary>
    /// Sweep a circle of radius in_r against this one, as an obstacle.
    /// </summary>
    private bool CheckCircleCollision(SexyVector2 iOrig, SexyVector2 iDir, float in_r, ref float ioT,
                                      out SexyVector2 oIntersectPos, out SexyVector2 oNormal, out SexyVector2 oVelocity)
    {
        oVelocity = new SexyVector2();
        if (!SweepCircle(iOrig, iDir, GetPos(), mRadius + in_r, ref ioT, out oIntersectPos, out oNormal))
        {
            return false;
        }
        oVelocity = oNormal * oNormal.Dot(GetVelocity());
        return true;
    }

    /// <summary>
    /// Change the velocity for a hit on in_shape whose surface has the given normal (towards this circle) and
    /// velocity: a slow hit on a plain surface becomes a slide, anything else a bounce through the shape's force
    /// strategy, with rolliness on the speed along the surface. Returns the impact.
    /// </summary>
    private float Respond(PhysShape in_shape, SexyVector2 in_normal, SexyVector2 in_surfaceVelocity, float in_dt, float in_slideSpeed, ref bool io_slid)
    {
        SexyVector2 intoShape = -in_normal;
        SexyVector2 relative = GetVelocity() - in_surfaceVelocity;
        float approach = relative.Dot(intoShape);
        if (approach <= 0.0f)
        {
            return 0.0f;
        }

        SexyVector2 along = relative - intoShape * approach;
        PhysShapeCircle circle = in_shape as PhysShapeCircle;
        IPhysCollisionForceStrategy strategy = circle != null ? circle.mCollisionForceStrategy : null;

        if (strategy == null && approach <= in_slideSpeed)
        {
            io_slid = true;
            SetVelocity(in_surfaceVelocity + along * Math.Max(0.0f, 1.0f - mSlidingDrag * in_dt));
            return approach;
        }

        float impact = (1.0f + mRestitution * in_shape.GetRestitution()) * approach;
        SetVelocity(along * (mRolly * in_shape.GetRolly()) + intoShape * approach);
        (strategy ?? sStandardStrategy).ApplyForce(this, in_shape, impact, intoShape);
        SetVelocity(GetVelocity() + in_surfaceVelocity);
        return impact;
    }

    private void CalcBoundingBox(float in_reach)
    {
        float r = mRadius + in_reach;
        mLeft = mx - r;
        mRight = mx + r;
        mTop = my - r;
        mBottom = my + r;
    }
}
