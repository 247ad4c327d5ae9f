using System.IO;
using UnityEngine;

/// <summary>
/// Provides serialization and deserialization capabilities to a game Manager.
/// </summary>
public abstract class PeggleSerializableManager : MonoBehaviour
{
    /// <summary>
    /// Describes all the serializable managers.
    /// </summary>
    public enum SerializableManagerType
    {
        NotSerializable = -1,
        BoardManager = 0,
        PlayerScoreManager,
        BossScoreManager,
        MasterPowersManager,
        PegManager,
        ObjectivesManager
    };

    public abstract SerializableManagerType serializableType { get; }

    protected virtual void Awake()
    {
        Managers.serializationManager.RegisterManager(this);
    }

    /// <summary>
    /// Write this Manager's state to a binary data stream.
    /// </summary>
    /// <param name="writer">The binary stream to write the data to.</param>
    public virtual void Serialize(BinaryWriter writer)
    {
        writer.Write((byte)serializableType);
    }

    /// <summary>
    /// Initializes this Manager to the state described in the provided data.
    /// </summary>
    /// <param name="reader">The binary stream that the descriptor data is read from.</param>
    public virtual void Deserialize(BinaryReader reader)
    {
    }
}
