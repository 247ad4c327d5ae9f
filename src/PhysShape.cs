using System;
using System.Collections.Generic;

/// <summary>
/// Base of every shape in the game's physics world. Positions and velocities are in Unity world units
/// (x right, y up) and time in seconds of simulated time.
/// </summary>
public abstract class PhysShape
{
    private static int sNextSortID;

    public PhysCommon.PhysShapeType mObjType;
    public float mvx;
    public float mvy;
    public SexyVector2 mLastVelocity;

    // Bounding box: mTop is the smallest y, mBottom the largest.
    public float mLeft;
    public float mRight;
    public float mTop;
    public float mBottom;

    public bool mCollidable = true;
    public bool mActive = true;
    public bool mMoving;
    public bool mUseInfluences = true;
    public PhysShapeContainer mShapeContainer;
    public object mUserdata;
    public bool mIsDestructible;

    protected float mRestitution = 1.0f;
    protected float mRolly = 1.0f;
    protected float mMass;

    private int mSortID;
    private Dictionary<PhysShape, int> mCollisionFrames = new Dictionary<PhysShape, int>();

    /// <summary>
    /// Create a shape.
    /// </summary>
    /// <param name="in_container">Container owning the shape.</param>
    /// <param name="in_resolvable">Whether the shape moves and has its collisions resolved (a ball); static shapes are very heavy.</param>
    public PhysShape(PhysShapeContainer in_container, bool in_resolvable)
    {
        mShapeContainer = in_container;
        mMoving = in_resolvable;
        mMass = in_resolvable ? 1.0f : PhysCommon.PHYS_INFINITE_MASS;
        mSortID = ++sNextSortID;
    }

    public virtual void Update(float in_dt)
    {
    }

    /// <summary>
    /// Accelerate the shape by (in_ax, in_ay) for in_dt, capped at PHYS_MAX_VELOCITY.
    /// </summary>
    public virtual void ModVelocity(float in_dt, float in_ax, float in_ay)
    {
        if (!mUseInfluences)
        {
            return;
        }

        mvx += in_ax * in_dt;
        mvy += in_ay * in_dt;

        float speedSq = mvx * mvx + mvy * mvy;
        float maxSpeed = PhysCommon.PHYS_MAX_VELOCITY;
        if (speedSq > maxSpeed * maxSpeed)
        {
            float scale = maxSpeed / (float)Math.Sqrt(speedSq);
            mvx *= scale;
            mvy *= scale;
        }
    }

    public abstract void SetPos(float in_x, float in_y);

    public void SetPos(SexyVector2 in_pos)
    {
        SetPos(in_pos.x, in_pos.y);
    }

    public virtual void SetVelocity(float in_vx, float in_vy)
    {
        mvx = in_vx;
        mvy = in_vy;
    }

    public void SetVelocity(SexyVector2 in_v)
    {
        SetVelocity(in_v.x, in_v.y);
    }

    public virtual void Translate(float in_dx, float in_dy)
    {
        SetPos(GetXPos() + in_dx, GetYPos() + in_dy);
    }

    public virtual void SetRotation(float in_Rad)
    {
    }

    public virtual float GetRotation()
    {
        return 0.0f;
    }

    public abstract float GetXPos();

    public abstract float GetYPos();

    public virtual SexyVector2 GetCenter()
    {
        return GetPos();
    }

    public virtual void DoNonCollideUpdate(float inDt)
    {
    }

    public SexyVector2 GetPos()
    {
        return new SexyVector2(GetXPos(), GetYPos());
    }

    public SexyVector2 GetVelocity()
    {
        return new SexyVector2(mvx, mvy);
    }

    public SexyVector2 GetLastVelocity()
    {
        return mLastVelocity;
    }

    public void ClearVelocity()
    {
        SetVelocity(0.0f, 0.0f);
    }

    public PhysCommon.PhysShapeType GetObjType()
    {
        return mObjType;
    }

    public int GetSortID()
    {
        return mSortID;
    }

    public bool GetActive()
    {
        return mActive;
    }

    public void SetActive(bool in_active)
    {
        mActive = in_active;
    }

    public void SetCollidable(bool in_collidable)
    {
        mCollidable = in_collidable;
    }

    public object GetUserData()
    {
        return mUserdata;
    }

    public void SetUserData(object in_userdata)
    {
        mUserdata = in_userdata;
    }

    public void SetIsDestructible(bool in_destructible)
    {
        mIsDestructible = in_destructible;
    }

    public float GetRestitution()
    {
        return mRestitution;
    }

    public void SetRestitution(float in_restitution)
    {
        mRestitution = in_restitution;
    }

    public float GetRolly()
    {
        return mRolly;
    }

    public void SetRolly(float in_rolly)
    {
        mRolly = in_rolly;
    }

    public float GetMass()
    {
        return mMass;
    }

    public void SetMass(float in_mass)
    {
        mMass = in_mass;
    }

    public void SetShapeContainer(PhysShapeContainer in_container)
    {
        mShapeContainer = in_container;
    }

    public bool CanMove()
    {
        return mMoving;
    }

    /// <summary>
    /// True if the bounding boxes of the two shapes overlap.
    /// </summary>
    public bool CheckRectCollision(PhysShape in_shape)
    {
        return mLeft <= in_shape.mRight && mRight >= in_shape.mLeft && mTop <= in_shape.mBottom && mBottom >= in_shape.mTop;
    }

    /// <summary>
    /// The physics frame of the last collision with the given shape, -1 if they never collided.
    /// </summary>
    public int GetPhysicsFrameLastCollidedWith(PhysShape in_shape)
    {
        int frame;
        return mCollisionFrames.TryGetValue(in_shape, out frame) ? frame : -1;
    }

    public void RegisterCollisionWith(PhysShape in_shape, int in_frame)
    {
        mCollisionFrames[in_shape] = in_frame;
    }

    /// <summary>
    /// Sweep a circle of radius in_r from io_orig along in_dir (fraction 0..1) against a circle at in_center of
    /// radius in_radius. On an earlier hit than ioT, lowers ioT and gives the moving center at contact (pushed
    /// out when it already overlaps) and the unit normal from in_center to it.
    /// </summary>
    protected static bool SweepCircle(SexyVector2 in_orig, SexyVector2 in_dir, SexyVector2 in_center, float in_radius,
                                      ref float ioT, out SexyVector2 oPos, out SexyVector2 oNormal)
    {
        oPos = new SexyVector2();
        oNormal = new SexyVector2();

        SexyVector2 d = in_orig - in_center;
        float b = d.Dot(in_dir);
        if (b >= 0.0f)
        {
            return false;
        }

        float c = d.MagnitudeSquared() - in_radius * in_radius;
        float s = 0.0f;
        if (c > 0.0f)
        {
            float a = in_dir.MagnitudeSquared();
            float disc = b * b - a * c;
            if (disc < 0.0f)
            {
                return false;
            }
            s = (-b - (float)Math.Sqrt(disc)) / a;
        }

        if (s >= ioT)
        {
            return false;
        }

        ioT = s;
        SexyVector2 contact = in_orig + in_dir * s;
        oNormal = (contact - in_center).Normalize();
        oPos = c > 0.0f ? contact : in_center + oNormal * in_radius;
        return true;
    }
}
