/// <summary>
/// How an obstacle pushes a ball that hits it. The normal points from the ball into the obstacle and
/// the impact is the ball's approach speed along it, scaled by (1 + restitution).
/// </summary>
public interface IPhysCollisionForceStrategy
{
    void ApplyForce(PhysShape io_Ball, PhysShape io_Peg, float in_impactForce, SexyVector2 in_collisionNormal);
}
