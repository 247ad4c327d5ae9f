using System.IO;
using UnityEngine;

/// <summary>
/// Provides serialization and deserialization capabilities to a GameObject.
/// 
/// Each GameObject that has an attached (Peggle)Serializable script is assigned a serializable ID.  This ID is used
/// during serialization and deserialization to facilitate tracking of the same serializable across time.
/// </summary>
public abstract class PeggleSerializable : MonoBehaviour
{
    /// <summary>
    /// Describes all the serializable objects in the game.
    /// </summary>
    public enum SerializableType
    {
        NotSerializable = -1,
        Peg = 0,
        Brick,
        Blocker,
        Key,
        Egg,
        Baddie,
        TimeBomb,
        DroppableThing,
        ExplodingBarrel,
        ToggleButton,
        FirePit,
        BaddieTimeBomb,
        Warp,
        AutoCannon,
    };

    public int serializableID
    {
        get { return _serializableID; }
    }

    public abstract SerializableType serializableType { get; }

    public virtual bool hasDependencies { get { return false; } }

    protected virtual void Awake()
    {
        if (_serializableID < 0 && _initializeSerializableID && Managers.InstanceInitialized())
        {
            _serializableID = _nextSerializableID++;
            Managers.serializationManager.NotifySerializableCreated(this);
        }
    }

    protected virtual void OnDestroy()
    {
        Managers.serializationManager.NotifySerializableDestroyed(this);
    }

    public virtual void Serialize(BinaryWriter writer)
    {
        if ((int)serializableType < 0 || (int)serializableType >= Managers.serializationManager.serializablePrefabs.Length)
        {
            PDebug.LogError("Invalid serializable type: " + ((int)serializableType) + ", " + serializableType);
        }

        writer.Write((byte)serializableType);

        if (_serializableID < 0)
        {
            PDebug.LogError("Unintialized serializableID: " + _serializableID + ", " + name + ", " + serializableType);
        }

        writer.Write(_serializableID);

        writer.Write(name);

        writer.Write(gameObject.activeSelf);

        Transform transform = this.transform;
        int parentID = Managers.serializationManager.GetParentTransformID(transform.parent);
        writer.Write(parentID);
        writer.Write(transform.localPosition);
        writer.Write(transform.localRotation);
        writer.Write(transform.localScale);
    }

    /// <summary>
    /// Creates a GameObject and deserializes it to the correct state using the provided data.
    /// This method also captures the Normal state of serializable objects.  It is up to the tool to never save
    /// two loops that contain objects with the same serializable IDs or else they'll end up referring to the same
    /// object.
    /// </summary>
    /// <param name="reader">The binary stream that the descriptor data is read from.</param>
    /// <returns>The newly created GameObject with its deserialized state.</returns>
    public static GameObject DeserializeObject(BinaryReader reader)
    {
        SerializableType type = (SerializableType)reader.ReadByte();
        int serializableID = reader.ReadInt32();
        string name = reader.ReadString();

        // See if the serializable was already loaded.  This case is used to ensure the normal state
        // of the serializable objects gets captured when loading a level.
        PeggleSerializable serializable = Managers.serializationManager.GetSerializableByID(serializableID);
        if (serializable == null)
        {
            // Create the object first so the ID can be set in Awake.  If the object already exists it's ID will be set 
            // once the object comes into existence since its already in the scene.
            _initializeSerializableID = false;

            if ((int)type < 0 || (int)type >= Managers.serializationManager.serializablePrefabs.Length)
            {
                PDebug.LogError("Invalid serializable type: " + ((int)type) + ", " + type);
            }

            GameObject prefab = Managers.serializationManager.serializablePrefabs[(int)type];
            GameObject obj = Instantiate(prefab);

            serializable = obj.GetComponent<PeggleSerializable>();
            serializable._serializableID = serializableID;
            Managers.serializationManager.NotifySerializableCreated(serializable);

            serializable.name = name;

            _initializeSerializableID = true;
        }

        serializable.Deserialize(reader);

        return serializable.gameObject;
    }

    /// <summary>
    /// Initializes a created GameObject to the state described in the provided data.
    /// </summary>
    /// <param name="reader">The binary stream that the descriptor data is read from.</param>
    protected virtual void Deserialize(BinaryReader reader)
    {
        bool active = reader.ReadBoolean();
        gameObject.SetActive(active);
        int parentID = reader.ReadInt32();
        Transform parent = Managers.serializationManager.GetParentTransformByID(parentID);
        Transform transform = this.transform;
        transform.parent = parent;
        transform.localPosition = reader.ReadVector3();
        transform.localRotation = reader.ReadQuaternion();
        transform.localScale = reader.ReadVector3();
    }

    private int _serializableID = -1;

    private static int _nextSerializableID;

    private static bool _initializeSerializableID = true;
}
