/// <summary>
/// What owns physics shapes and is told about their collisions (the physics world).
/// </summary>
public interface PhysShapeContainer
{
    void HandleCollision(PhysShape io_collider, PhysShape io_collidee, float impactParameter);
}
