/*
 * Makes a key piece that, when the physics world reports a collision with it, destroys a set of
 * other serializable level objects and then itself. Awake turns the inspector list into the
 * serializable objects to remove. Serialize and Deserialize store that list as serializable IDs,
 * so a loaded key rebuilds it without inspector references. CreatePhysicsObject builds or reuses a
 * five-point polygon from the BoxCollider, and OnCollision uses the resolved list.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;

public class Key : PegglePhysicsComponent
{
    /// <summary>
    /// Reused buffer for the polygon outline: the four corners plus a repeat of the first corner to
    /// close the loop.
    /// </summary>
    private Vector3[] _physPolyPoints = new Vector3[5];
    public float restitution = 0f;
    public float rolly = 0f;

    private BoxCollider _boxCollider;
    private tk2dSprite _sprite;

    public GameObject unlockEffectPrefab;

    public GameObject[] unlockObjects;
    /// <summary>
    /// Resolved targets that OnCollision destroys. Awake fills it from unlockObjects, or
    /// Deserialize replaces it from saved IDs.
    /// </summary>
    private List<GameObject> _actualUnlockObjects;

    public override PeggleSerializable.SerializableType serializableType
    {
        get { return PeggleSerializable.SerializableType.Key; }
    }

    public override bool hasDependencies
    {
        get
        {
            return true;
        }
    }

    protected override void Awake()
    {
        base.Awake();

        int unlockObjectCount = unlockObjects.Length;
        _actualUnlockObjects = new List<GameObject>();
        for (int i = 0; i < unlockObjectCount; i++)
        {
            GameObject unlockObject = unlockObjects[i];
            // GetComponentsInChildren includes the object itself, so a serializable root and any
            // serializable children are all collected.
            PeggleSerializable[] serializables = unlockObject.GetComponentsInChildren<PeggleSerializable>();
            int serializableCount = serializables.Length;
            int actualSerializableCount = 0;
            for (int j = 0; j < serializableCount; j++)
            {
                PeggleSerializable serializable = serializables[j];
                if (serializable.serializableType != PeggleSerializable.SerializableType.NotSerializable)
                {
                    _actualUnlockObjects.Add(serializable.gameObject);
                    actualSerializableCount++;
                }
            }

            // An entry with no serializable component anywhere in it adds nothing to the list and
            // is only logged, so it is not removed on collision.
            if (actualSerializableCount == 0)
            {
                PDebug.LogError("Keys may only unlock serializable objects! Could not find PeggleSerializable component in " + unlockObject.name + " or its children.");
            }
        }

        _boxCollider = GetComponent<BoxCollider>();
        _sprite = GetComponent<tk2dSprite>();
    }

    public override void Serialize(BinaryWriter writer)
    {
        base.Serialize(writer);

        // Field order must match Deserialize: base data, sprite id, scale, target count, then one
        // ID per target.
        writer.Write(_sprite.spriteId);
        writer.Write(_sprite.scale);

        int unlockCount = _actualUnlockObjects.Count;
        writer.Write(unlockCount);
        for(int i = 0; i < unlockCount; i++){
            GameObject unlockObject = _actualUnlockObjects[i];
            // Each target is stored by the ID of the first PeggleSerializable on its GameObject.
            PeggleSerializable serializable = unlockObject.GetComponent<PeggleSerializable>();
            writer.Write(serializable.serializableID);
        }
    }

    protected override void Deserialize(BinaryReader reader)
    {
        base.Deserialize(reader);

        _sprite.spriteId = reader.ReadInt32();
        _sprite.scale = reader.ReadVector3();
        
        int unlockCount = reader.ReadInt32();
        _actualUnlockObjects = new List<GameObject>();
        SerializationManager sm = Managers.serializationManager;
        for(int i = 0; i < unlockCount; i++){
            int unlockID = reader.ReadInt32();
            // Each saved ID must resolve to an object already registered with the serialization
            // manager, because its gameObject is read at once.
            PeggleSerializable unlock = sm.GetSerializableByID(unlockID);
            _actualUnlockObjects.Add(unlock.gameObject);
        }

        _physShape = null; //Force new physics shape to be generated from points
    }

    protected override void CreatePhysicsObject(PhysWorld world)
    {
        // Rebuilds the shape when none exists or it is marked dirty; otherwise the cached shape is
        // only added back to the world.
        if(_physShape == null || _physicsDirty)
        {
            //Configure the poly based on initial points
            PhysShapePoly poly = _physShape as PhysShapePoly;
            if(poly == null)
            {
                poly = world.CreateShape_Poly(false, 5);
                poly.SetUserData(this);
                poly.SetRestitution(restitution);
                poly.SetRolly(rolly);
                _physShape = poly;
            }
            else
            {
                // A reused poly is re-added to the world and reset before the new points are
                // pushed in.
                world.AddShape(poly);
                poly.Reset();
            }

            // Half extents come from the collider: up takes the x size and right takes the y size.
            // Example: size (2,1), no rotation and unit scale give corners at (±1, ±0.5) around
            // the position.
            Vector3 boxSize = _boxCollider.size;
            float up = boxSize.x * .5f;
            float right = boxSize.y * .5f;

            Vector3 pos = _transform.position;
            // TransformPoint applies rotation and scale, and subtracting the position leaves
            // offsets, because the absolute position is set separately by SetPos.
            _physPolyPoints[0] = _transform.TransformPoint(-up, -right, 0f) - pos;
            _physPolyPoints[1] = _transform.TransformPoint(-up, right, 0f) - pos;
            _physPolyPoints[2] = _transform.TransformPoint(up, right, 0f) - pos;
            _physPolyPoints[3] = _transform.TransformPoint(up, -right, 0f) - pos;
            _physPolyPoints[4] = _transform.TransformPoint(-up, -right, 0f) - pos;

            poly.AddPoints(_physPolyPoints);

            //Ensure that each side of the poly has an outward facing normal
            if (!poly.EnsureOutward(true))
            {
                poly.InitFromPoints(false);
            }

            poly.SetPos(pos.x, pos.y);
        }
        else
        {
            world.AddShape(_physShape);
        }
    }

    public override void OnCollision(PhysShape shape)
    {
        // Runs for any shape that touches the key. Each target plays the unlock effect at its own
        // position before it is destroyed.
        int unlockCount = _actualUnlockObjects.Count;
        for (int i = 0; i < unlockCount; i++)
        {
            GameObject unlockObject = _actualUnlockObjects[i];
            Managers.effectManager.PlayParticleEffect(unlockEffectPrefab, unlockObject.transform.position);
            // Pegs and bricks are also removed from the peg manager before destruction.
            if (unlockObject.tag == "peg" || unlockObject.tag == "brick")
            {
                Managers.pegManager.RemovePeg(unlockObject.GetComponent<Peg>());
            }
            Destroy(unlockObject);
        }

        Managers.soundManager.OnKeyHit(gameObject);
        Managers.effectManager.PlayParticleEffect(unlockEffectPrefab, _transform.position);
        // The key destroys itself after its targets, then tells the board manager to prevent the
        // coin flip.
        Destroy(gameObject);

        Managers.boardManager.PreventCoinFlip();
    }
}
