using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Runs the game's physics world for a level (a component of the level's Managers object). Each FixedUpdate
/// moves the bucket, steps the world by one simulated frame and puts the moving shapes' positions back on their
/// objects. The world is rebuilt from the registered physics components by SetupWorld.
/// </summary>
public class PhysLibManager : MonoBehaviour
{
    public List<PegglePhysicsComponent> physicsComponents = new List<PegglePhysicsComponent>();

    // Set while the time step modifier is 0: nothing moves.
    [HideInInspector]
    public bool paused;

    public bool debugDraw;

    // Vertical acceleration of moving shapes, in world units per second squared (negative is down).
    public float gravityStrength = -10.0f;

    // Simulated seconds per real second at the default speed.
    public float defaultTimeStepMultiplier = 1.0f;

    // Simulated seconds per real second now: defaultTimeStepMultiplier * timeStepModifier.
    [HideInInspector]
    public float timeStepMultiplier = 1.0f;

    [HideInInspector]
    public float timeStepModifier = 1.0f;

    [HideInInspector]
    public float timeStepModifierReciprocal = 1.0f;

    public float fastForwardTimeStepModifier = 3.0f;
    public float fastForwardTweenTime = 0.5f;

    private PhysWorld _world;

    void Awake()
    {
        UseDefaultTimeStep();
    }

    void FixedUpdate()
    {
        if (paused)
        {
            return;
        }

        float dt = Time.fixedDeltaTime * timeStepMultiplier;

        Bucket bucket = Managers.objectRegistry != null ? Managers.objectRegistry.bucket : null;
        if (bucket != null)
        {
            bucket.PhysicsUpdate(dt);
        }

        if (_world == null)
        {
            return;
        }

        _world.UpdateWorld(dt);
        if (_world == null)
        {
            // A hit that ended the level (a burnt last ball setting off a time bomb) tore the world down.
            return;
        }

        List<PhysShape> shapes = _world.GetActiveShapes();
        for (int i = 0; i < shapes.Count; ++i)
        {
            PhysShape shape = shapes[i];
            PegglePhysicsComponent component = shape.GetUserData() as PegglePhysicsComponent;
            if (shape.CanMove() && component != null)
            {
                component.PushPhysicsStateToGameObject();
            }
        }
    }

    /// <summary>
    /// The physics world, null until the first SetupWorld (and after TeardownWorld()).
    /// </summary>
    public PhysWorld GetWorld()
    {
        return _world;
    }

    /// <summary>
    /// Empty the world, set its gravity and add every registered physics component to it.
    /// </summary>
    /// <param name="forTopDisplay">True for the world the player watches, false for a simulation (same world).</param>
    public void SetupWorld(bool forTopDisplay = false)
    {
        if (_world == null)
        {
            _world = new PhysWorld();
        }

        _world.Reset();
        _world.SetForce("gravity", new SexyVector2(0.0f, gravityStrength));

        for (int i = 0; i < physicsComponents.Count; ++i)
        {
            PegglePhysicsComponent component = physicsComponents[i];
            if (component != null)
            {
                component.AddPhysicsToWorld(_world);
            }
        }
    }

    /// <summary>
    /// Empty the world, so that nothing moves until the next SetupWorld.
    /// </summary>
    /// <param name="keepWorld">Keep the emptied world for reuse; otherwise GetWorld() is null until the next SetupWorld.</param>
    public void TeardownWorld(bool keepWorld = false)
    {
        if (_world == null)
        {
            return;
        }

        _world.Reset();
        if (!keepWorld)
        {
            _world = null;
        }
    }

    /// <summary>
    /// Run the physics at the given fraction of its default speed; 0 pauses it.
    /// </summary>
    public void ApplyTimeStepModifier(float modifier)
    {
        timeStepModifier = modifier;
        paused = modifier <= 0.0f;
        timeStepModifierReciprocal = paused ? 0.0f : 1.0f / modifier;
        timeStepMultiplier = defaultTimeStepMultiplier * modifier;
    }

    public void UseDefaultTimeStep()
    {
        ApplyTimeStepModifier(1.0f);
    }

    /// <summary>
    /// The registered physics components, other than pegs and balls, that reach within radius of the position.
    /// </summary>
    /// <param name="radius">Radius of the area</param>
    /// <param name="position">Center of the area</param>
    /// <param name="ignore">A component to leave out</param>
    /// <param name="includeDisabled">Also take components whose collisions are off</param>
    public List<PegglePhysicsComponent> GetPhysicsComponentsInRadius(float radius, SexyVector2 position, PegglePhysicsComponent ignore = null, bool includeDisabled = false)
    {
        List<PegglePhysicsComponent> result = new List<PegglePhysicsComponent>();
        for (int i = 0; i < physicsComponents.Count; ++i)
        {
            PegglePhysicsComponent component = physicsComponents[i];
            if (component == null || component == ignore || component is Peg || component is Ball || (!includeDisabled && !component.areCollisionsEnabled))
            {
                continue;
            }

            PhysShape shape = component.GetPhysShape();
            float reach = radius;
            float dx, dy;
            if (shape == null)
            {
                Vector3 p = component.transform.position;
                dx = p.x - position.x;
                dy = p.y - position.y;
            }
            else if (shape is PhysShapeCircle)
            {
                dx = shape.GetXPos() - position.x;
                dy = shape.GetYPos() - position.y;
                reach = radius + ((PhysShapeCircle)shape).GetRadius() - component.radiusReductionForAreaEffects;
            }
            else
            {
                // Distance to the shape's bounding box.
                dx = Mathf.Max(0.0f, Mathf.Max(shape.mLeft - position.x, position.x - shape.mRight));
                dy = Mathf.Max(0.0f, Mathf.Max(shape.mTop - position.y, position.y - shape.mBottom));
            }

            if (dx * dx + dy * dy <= reach * reach)
            {
                result.Add(component);
            }
        }
        return result;
    }

    public List<PegglePhysicsComponent> GetPhysicsComponentsInRadiusByUnityPosition(float radius, Vector3 position, PegglePhysicsComponent ignore = null, bool includeDisabled = false)
    {
        return GetPhysicsComponentsInRadius(radius, PegglePhysicsComponent.UnityToSexyVec(position), ignore, includeDisabled);
    }
}
