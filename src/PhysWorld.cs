/*
 * Steps a 2D physics world of shapes and named constant forces, in a fixed order per UpdateWorld
 * call: snapshot each shape's velocity, apply every force to active movable shapes, update all
 * shapes, then resolve collisions. Broad phase pairs each moving circle with every shape whose
 * rectangle overlaps it; the pairs go into a sorted set so each ball's pairs sit together and can
 * be handed to the ball in one DoCollideUpdate batch. Collision reports come back through
 * HandleCollision, which plays a sound on first contact, records CollisionInfo and notifies the
 * components in the shapes' user data. UpdateOneBall advances a single ball alone and silences
 * HandleCollision while it runs.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

/// <summary>
/// Pair of interacting shapes
/// </summary>
public struct CollisionPair
{
    public PhysShape b1;
    public PhysShape b2;

    /// <summary>
    /// b1 always ends up as a movable circle when either shape is one; if both are, the lower sort
    /// ID goes first (ids 5 and 3 give b1 = 3), so the two pairs found from each ball's side come
    /// out identical.
    /// </summary>
    public CollisionPair(PhysShape in_pb1, PhysShape in_pb2)
    {
        bool Movable1 = (in_pb1.GetObjType() == PhysCommon.PhysShapeType.ePhysShapeType_Circle) && in_pb1.CanMove();
        bool Movable2 = (in_pb2.GetObjType() == PhysCommon.PhysShapeType.ePhysShapeType_Circle) && in_pb2.CanMove();
        if (!Movable1)
        {
            b1 = in_pb2;
            b2 = in_pb1;
        }
        else if (!Movable2)
        {
            b1 = in_pb1;
            b2 = in_pb2;
        }
        else
        {
            if (in_pb1.GetSortID() < in_pb2.GetSortID())
            {
                b1 = in_pb1;
                b2 = in_pb2;
            }
            else
            {
                b1 = in_pb2;
                b2 = in_pb1;
            }
        }
    }

    /// <summary>
    /// Orders by b1's sort ID, then b2's shape type, then b2's sort ID, so all pairs for one ball
    /// are contiguous, which CheckCollisions relies on for batching.
    /// </summary>
    public static bool operator >(CollisionPair me, CollisionPair in_v)
    {
        if (me.b1 == in_v.b1)
        {
            if (me.b2.GetObjType() != in_v.b2.GetObjType())
            {
                return me.b2.GetObjType() > in_v.b2.GetObjType();
            }
            return me.b2.GetSortID() > in_v.b2.GetSortID();
        }
        return me.b1.GetSortID() > in_v.b1.GetSortID();
    }

    public static bool operator <(CollisionPair me, CollisionPair in_v)
    {
        if (me.b1 == in_v.b1)
        {
            if (me.b2.GetObjType() != in_v.b2.GetObjType())
            {
                return me.b2.GetObjType() < in_v.b2.GetObjType();
            }
            return me.b2.GetSortID() < in_v.b2.GetSortID();
        }
        return me.b1.GetSortID() < in_v.b1.GetSortID();
    }

    public override string ToString()
    {
        return string.Format("Collision pair: ({0},{1})", b1.GetSortID(), b2.GetSortID());
    }
}

/// <summary>
/// Container for the collisions.
/// </summary>
public class CollisionInfo
{
    public PhysShapeCircle mBall;
    public PhysShape mObj;

    public CollisionInfo()
    {
    }

    public CollisionInfo(PhysShapeCircle in_Ball, PhysShape in_Obj)
    {
        mBall = in_Ball;
        mObj = in_Obj;
    }


}

public class PhysWorld : PhysShapeContainer
{
    /// <summary>
    /// While true, HandleCollision returns at once, so single-ball steps raise no sounds, info
    /// entries or OnCollision calls.
    /// </summary>
    public bool mInOneBallUpdate;

    /// <summary>
    /// Counts UpdateWorld steps; RespondIfNewCollision compares stored contact frames against it.
    /// </summary>
    public int physicsFrame;

    protected List<PhysShape> mShapes = new List<PhysShape>();
    /// <summary>
    /// Keyed by force name; SetForce with an existing name replaces that force.
    /// </summary>
    protected Dictionary<string, SexyVector2> mForces = new Dictionary<string, SexyVector2>();

    /// <summary>
    /// Pairs comparing as neither less nor greater are treated as equal, so the set keeps one copy
    /// of a pair of two moving balls that was added from both sides.
    /// </summary>
    protected SortedSet<CollisionPair> mCollisions = new SortedSet<CollisionPair>(Comparer<CollisionPair>.Create((a, b) => a < b ? -1 : (a > b ? 1 : 0)));

    /// <summary>
    /// Scratch list of shapes one ball will test in a single DoCollideUpdate; shared by
    /// UpdateOneBall and CheckCollisions.
    /// </summary>
    protected List<PhysShape> mLineCollisions = new List<PhysShape>();

    /// <summary>
    /// Filled by HandleCollision with the circle first; cleared at the start of a standard
    /// CheckCollisions pass.
    /// </summary>
    protected List<CollisionInfo> mCollisionInfoList = new List<CollisionInfo>();

    public PhysWorld()
    {
    }

    public void Reset()
    {
        mShapes.Clear();
        mForces.Clear();
        mCollisions.Clear();
        mLineCollisions.Clear();
        mCollisionInfoList.Clear();
        mInOneBallUpdate = false;
        physicsFrame = 0;
    }

    public void UpdateWorld(float inDt)
    {
        physicsFrame++;

        int count = mShapes.Count;
        for (int x = 0; x < count; ++x)
        {
            PhysShape shape = mShapes[x];
            // Taken before forces are integrated, so it holds the velocity from the end of the
            // previous step.
            shape.mLastVelocity = new SexyVector2(shape.mvx, shape.mvy);
        }
        
        IntegrateForces(inDt);
        UpdateShapes(inDt);
        CheckCollisions(inDt);

        count = mShapes.Count;
        for (int x = 0; x < count; ++x)
        {
            PhysShape shape = mShapes[x];
            
            if (shape is PhysShapePoly)
            {
                PhysShapePoly poly = (PhysShapePoly)shape;

                if (Managers.physLibManager.debugDraw)
                {
                    poly.DebugDraw();
                }
            }
            
            if ((shape.mObjType == PhysCommon.PhysShapeType.ePhysShapeType_Circle) && shape.CanMove())
            {
                PhysShapeCircle ball = (PhysShapeCircle) shape;
                // Moving circles that got no collide update this step still get their non-collide
                // update here.
                if (ball != null && !ball.mDidCollideUpdate)
                {
                    ball.DoNonCollideUpdate(inDt);
                }
            }

            if (Managers.physLibManager.debugDraw)
            {
                if (shape is PhysShapeCircle)
                {
                    PhysShapeCircle ball = (PhysShapeCircle) shape;
                    ball.DebugDraw();
                }
            }
        }
    }

    public bool UpdateOneBall(float inDt, PhysShapeCircle iBall, ref SexyVector2 oFirstCollidePos, HashSet<MonoBehaviour> collisionObjectList)
    {
        mInOneBallUpdate = true;
        // With exactly one force it is read by the name gravity; otherwise every force is applied
        // in turn.
        if (mForces.Count == 1)
        {
            SexyVector2 v = mForces["gravity"];
            if (iBall.GetActive() && iBall.CanMove())
            {
                iBall.ModVelocity(inDt, v.x, v.y);
            }
        }
        else
        {
            foreach (var keyValuePair in mForces)
            {
                SexyVector2 v = keyValuePair.Value;
                if (iBall.GetActive() && iBall.CanMove())
                {
                    iBall.ModVelocity(inDt, v.x, v.y);
                }
            }
        }
        iBall.Update(inDt);
        bool collide = false;
        int count = mShapes.Count;
        // Broad phase by rectangle overlap, where mTop is the smaller y: a ball spanning x 10..20
        // and a shape spanning x 18..40 overlap on x because 18 <= 20 and 40 >= 10.
        mLineCollisions.Clear();
        // Raising capacity to the shape count up front means the adds below never reallocate.
        if (mLineCollisions.Capacity < count)
        {
            mLineCollisions.Capacity = count;
        }
        for (int i = 0; i < count; ++i)
        {
            PhysShape shape = mShapes[i];
            if (shape != iBall && shape.mCollidable && shape.mLeft <= iBall.mRight && shape.mRight >= iBall.mLeft && shape.mTop <= iBall.mBottom && shape.mBottom >= iBall.mTop)
            {
                mLineCollisions.Add(shape);
            }
        }
        if (mLineCollisions.Count > 0)
        {
            SexyVector2 v;
            // oFirstCollidePos is written only when a collision occurred; otherwise the caller's
            // value stays as passed.
            collide = iBall.DoCollideUpdate(inDt, mLineCollisions, out v, collisionObjectList);
            if (collide)
            {
                oFirstCollidePos = v;
            }
        }
        if (!iBall.mDidCollideUpdate)
        {
            iBall.DoNonCollideUpdate(inDt);
        }
        mInOneBallUpdate = false;
        return collide;
    }

    public List<PhysShape> GetActiveShapes()
    {
        return mShapes;
    }

    public void SetForce(string in_name, SexyVector2 in_v)
    {
        mForces[in_name] = in_v;
    }

    /// <summary>
    /// A missing name yields a zero vector rather than an error.
    /// </summary>
    public SexyVector2 GetForce(string iName)
    {
        SexyVector2 result;
        bool ok = mForces.TryGetValue(iName, out result);
        if (!ok)
        {
            result = new SexyVector2();
        }
        return result;
    }

    public void RemoveForce(string iName)
    {
        mForces.Remove(iName);
    }

    public List<CollisionInfo> GetCollisionInfoList()
    {
        return mCollisionInfoList;
    }

    public PhysShapeCircle CreateShape_Circle(Boolean in_resolvable)
    {
        PhysShapeCircle circle = new PhysShapeCircle(this, in_resolvable);
        addObj(circle);
        return circle;
    }

    public PhysShapeLine CreateShape_Line(Boolean in_resolvable)
    {
        PhysShapeLine circle = new PhysShapeLine(this, in_resolvable);
        addObj(circle);
        return circle;
    }

    public PhysShapePoly CreateShape_Poly(Boolean in_resolvable, int numPoints)
    {
        PhysShapePoly poly = new PhysShapePoly(this, in_resolvable, numPoints);
        addObj(poly);
        return poly;
    }

    /// <summary>
    /// Null is ignored; a shape already in the world is appended a second time.
    /// </summary>
    public void AddShape(PhysShape iObj)
    {
        if (iObj == null)
        {
            return;
        }
        addObj(iObj);
    }

    public void RemoveShape(PhysShape iObj)
    {
        if (iObj == null)
        {
            return;
        }
        removeObj(iObj);
    }

    public void EnableMovement(PhysShape iObj)
    {
        iObj.mUseInfluences = true;
    }

    public void DisableMovement(PhysShape iObj)
    {
        iObj.mUseInfluences = false;
    }
    private void RespondIfNewCollision(PhysShape io_collider, PhysShape io_collidee, float impactParameter) {
        int frameOfLastCollision = io_collidee.GetPhysicsFrameLastCollidedWith(io_collider);
        // A sound plays only if the pair never touched or last touched before the previous frame:
        // at frame 10, a last contact at 9 counts as continuing, at 8 as new.
        if (frameOfLastCollision == -1 || frameOfLastCollision < physicsFrame - 1) {
            // First time collided with this object
            Managers.soundManager.HandleCollision(io_collider, io_collidee, impactParameter);
        }
        // Both sides record the current frame so the check works whichever shape reports next.
        io_collider.RegisterCollisionWith(io_collidee, physicsFrame);
        io_collidee.RegisterCollisionWith(io_collider, physicsFrame);
    }
    
    /// <summary>
    /// Treats a shape as a ball only if it is a movable circle and, when its user data is a
    /// PegglePhysicsComponent, that component is a Ball or SlimeDrop.
    /// </summary>
    public void HandleCollision(PhysShape io_collider, PhysShape io_collidee, float impactParameter)
    {
        if (mInOneBallUpdate)
        {
            return;
        }
        RespondIfNewCollision(io_collider, io_collidee, impactParameter);

        bool Ball1 = io_collider.mObjType == PhysCommon.PhysShapeType.ePhysShapeType_Circle && io_collider.CanMove();
        bool Ball2 = io_collidee.mObjType == PhysCommon.PhysShapeType.ePhysShapeType_Circle && io_collidee.CanMove();

        PegglePhysicsComponent tmpPhysComponent1 = io_collider.GetUserData() as PegglePhysicsComponent;
        PegglePhysicsComponent tmpPhysComponent2 = io_collidee.GetUserData() as PegglePhysicsComponent;

        if (tmpPhysComponent1 != null)
        {
            Ball1 &= (tmpPhysComponent1 is Ball || tmpPhysComponent1 is SlimeDrop);
        }
        if (tmpPhysComponent2 != null)
        {
            Ball2 &= (tmpPhysComponent2 is Ball || tmpPhysComponent2 is SlimeDrop);
        }

        bool tmpCanHandle1 = tmpPhysComponent1 != null ? tmpPhysComponent1.canHandleCollisions : false;

        bool tmpCanHandle2 = tmpPhysComponent2 != null ? tmpPhysComponent2.canHandleCollisions : false;

        // Nothing is recorded when neither side is a ball and neither component accepts
        // collisions.
        if (!Ball1 && !Ball2 && !tmpCanHandle1 && !tmpCanHandle2) {
            return;
        }

        if (Ball1)
        {
            mCollisionInfoList.Add(new CollisionInfo((PhysShapeCircle)io_collider, io_collidee));
        }
        else if (io_collidee is PhysShapeCircle)
        {
            mCollisionInfoList.Add(new CollisionInfo((PhysShapeCircle)io_collidee, io_collider));
        }

        // shape1 is the side opposite the ball when the collider is a ball; shape2 is the ball
        // side, otherwise the collidee.
        PhysShape shape1 = (Ball1 ? io_collidee : io_collider);



        PegglePhysicsComponent tmpPhysComponent3 = shape1.GetUserData() as PegglePhysicsComponent;

        PhysShape shape2 = (Ball1 ? io_collider : io_collidee);

        // Cast directly and called unconditionally below, so shape2 must carry a
        // PegglePhysicsComponent.
        PegglePhysicsComponent tmpPhysComponent4 = (PegglePhysicsComponent)shape2.GetUserData();



        if (tmpPhysComponent3 != null) {
            tmpPhysComponent3.OnCollision(shape2);
        }

        tmpPhysComponent4.OnCollision(shape1);
    }

    /// <summary>
    /// Besides listing the shape, sets its container back-reference; removeObj clears it and
    /// removes only the first matching entry.
    /// </summary>
    protected void addObj(PhysShape iObj)
    {
        mShapes.Add(iObj);
        iObj.mShapeContainer = this;
    }

    protected void removeObj(PhysShape iObj)
    {
        mShapes.Remove(iObj);
        iObj.mShapeContainer = null;
    }

    /// <summary>
    /// Each force is applied separately, so two forces give two ModVelocity calls per active
    /// movable shape.
    /// </summary>
    protected void IntegrateForces(float iDT)
    {
        foreach (var keyValuePair in mForces)
        {
            SexyVector2 v = keyValuePair.Value;
            int count = mShapes.Count;
            for (int i = 0; i < count; ++i)
            {
                PhysShape shape = mShapes[i];
                if (shape.GetActive() && shape.CanMove())
                {
                    shape.ModVelocity(iDT, v.x, v.y);
                }
            }
        }
    }

    protected void UpdateShapes(float inDt)
    {
        int count = mShapes.Count;
        for (int i = 0; i < count; ++i)
        {
            PhysShape shape = mShapes[i];
            shape.Update(inDt);
        }
    }

    
    /// <summary>
    /// Only moving circles start pairs, each tested against every other shape; two moving balls
    /// yield the pair twice, which the sorted set collapses.
    /// </summary>
    protected void GeneratePotentialCollisionList()
    {
        int count1 = mShapes.Count;
        for (int x = 0; x < count1; ++x)
        {
            PhysShape shape1 = mShapes[x];
            if (shape1.mObjType == PhysCommon.PhysShapeType.ePhysShapeType_Circle && shape1.CanMove())
            {
                int count2 = mShapes.Count;
                for (int y = 0; y < count2; ++y)
                {
                    PhysShape shape2 = mShapes[y];
                    if (shape1 != shape2 && shape1.CheckRectCollision(shape2))
                    {
                        CollisionPair pair = new CollisionPair(shape1, shape2);
                        mCollisions.Add(pair);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Walks pairs in sorted order, collecting static targets for the current ball and flushing
    /// them through DoCollideUpdate whenever b1 changes and once more at the end; ball-to-ball
    /// pairs are resolved immediately.
    /// </summary>
    protected void CheckCollisions(float inDt, Boolean in_standardCollisionReport = true)
    {
        mLineCollisions.Clear();

        // Passing false keeps entries from earlier reports in the info list.
        if (in_standardCollisionReport)
        {
            mCollisionInfoList.Clear();
        }

        PhysShapeCircle prevBall = null;
        GeneratePotentialCollisionList();
        foreach (CollisionPair collisionPair in mCollisions)
        {
            PhysShape p1 = collisionPair.b1;

            PhysShape p2 = collisionPair.b2;

            // Safe cast because every pair's b1 is a moving circle, as built by
            // GeneratePotentialCollisionList and the pair constructor.
            PhysShapeCircle p1ASb = (PhysShapeCircle)p1;
            if (p1ASb != prevBall)
            {
                if (prevBall != null)
                {
                    SexyVector2 v;
                    prevBall.DoCollideUpdate(inDt, mLineCollisions, out v, null);
                    mLineCollisions.Clear();
                }

                prevBall = p1ASb;
            }

            // The skip comes after the ball-change check so a filtered pair still flushes the
            // previous ball's batch.
            if (!p1ASb.IsCollidableWith(p2))
            {
                continue;
            }

            switch (p2.mObjType)
            {
                case PhysCommon.PhysShapeType.ePhysShapeType_Circle:
                    if (p2.CanMove())
                    {
                        PhysShapeCircle p2ASb = (PhysShapeCircle) p2;
                        p1ASb.CheckBallCollision(p2ASb);
                    }
                    else
                    {
                        // A circle that cannot move is handled like a line or poly, as a static
                        // target in the batch.
                        mLineCollisions.Add(p2);
                    }
                    break;
                case PhysCommon.PhysShapeType.ePhysShapeType_Line:
                case PhysCommon.PhysShapeType.ePhysShapeType_Poly:
                    mLineCollisions.Add(p2);
                    break;
            }
        }

        if (prevBall != null)
        {
            SexyVector2 v;
            prevBall.DoCollideUpdate(inDt, mLineCollisions, out v, null);
            mLineCollisions.Clear();
        }

        // Pairs are rebuilt from scratch each step, so the set is emptied here.
        mCollisions.Clear();
    }
}
