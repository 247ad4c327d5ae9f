using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// Provides the ability to save and restore the state of the game.
/// </summary>
public class SerializationManager : MonoBehaviour
{
    public event Action OnBeforeStateSnapshotRestore;

    public event Action OnStateSnapshotRestored;

    private void Start()
    {
        for (int i = 0; i < maxStateSnapshots; ++i)
        {
            StateSnapshot snapshot = new StateSnapshot();
            _reservedStateSnapshots.Add(snapshot);

        }
    }

    private void VisitTransformsInHierarchy(Transform rootTransform, Action<Transform> callback)
    {
        int numChildren = rootTransform.childCount;
        for (int i = 0; i < numChildren; ++i)
        {
            Transform childTransform = rootTransform.GetChild(i);
            if (childTransform.childCount > 0)
            {
                // Do a depth-first traversal so that lower children get IDs first.  This helps keep the IDs determinist even if a designer happens
                // to move a subtree from one part of the hierarchy to another.
                VisitTransformsInHierarchy(childTransform, callback);

                callback(childTransform);
            }
        }
    }

    /// <summary>
    /// Initializes the map of children transform -> ID for all the objects in the scene graph.  This map isn't static
    /// because system can be changed in Unity and the object's transform IDs need to be recalculated when the standard
    /// state is serialized.
    /// </summary>
    private void InitializeParentTransformToIDMap()
    {
        _parentTransformToIDMap = new Dictionary<Transform, int>();
        _idToParentTransformMap = new Dictionary<int, Transform>();

        Transform root = Managers.objectRegistry.levelObjects.transform;
        _parentTransformToIDMap[root] = 0;
        _idToParentTransformMap[0] = root;
        int nextParentID = 1;

        VisitTransformsInHierarchy(root, (Transform parent) =>
        {
            // Special case:  serializable objects are never used as parents themselves.
            PeggleSerializable serializable = parent.GetComponent<PeggleSerializable>();
            if (serializable == null)
            {
                _parentTransformToIDMap[parent] = nextParentID;
                _idToParentTransformMap[nextParentID] = parent;
                nextParentID++;
            }
        });
    }

    /// <summary>
    /// Captures the current state of the game and saves it out to an array of bytes.  This snapshot can then be used to
    /// later restore the captured state using the RestoreStateSnapshot method.
    /// </summary>
    public void GenerateStateSnapshot()
    {
        if (_parentTransformToIDMap == null)
        {
            InitializeParentTransformToIDMap();
        }

        StateSnapshot stateSnapshot = null;
        if (_reservedStateSnapshots.Count > 0)
        {
            stateSnapshot = _reservedStateSnapshots[0];
            _reservedStateSnapshots.RemoveAt(0);
        }
        else
        {
            stateSnapshot = _activeStateSnapshots[0];
            _activeStateSnapshots.RemoveAt(0);
        }

        MemoryStream memoryStream = new MemoryStream(stateSnapshot.data);
        BinaryWriter writer = new BinaryWriter(memoryStream);

        stateSnapshot.id = _nextSnapshotID++;

        SerializeManagers(writer);
        SerializeObjects(writer);

        writer.Flush();

        _activeStateSnapshots.Add(stateSnapshot);

        PDebug.Log("Serialized bytes = " + memoryStream.Length + ", " + memoryStream.Position + ", snapshotID=" + stateSnapshot.id);
        writer.Close();
    }

    private void SerializeManagers(BinaryWriter writer)
    {
        ICollection<PeggleSerializableManager> managers = _managers.Values;
        writer.Write(managers.Count);
        foreach (PeggleSerializableManager manager in managers)
        {
            writer.Write(ManagerMarker);
            manager.Serialize(writer);
        }
    }

    private void DeserializeManagers(BinaryReader reader)
    {
        int numManagers = reader.ReadInt32();
        for (int i = 0; i < numManagers; ++i)
        {
            string managerMarker = reader.ReadString();
            if (managerMarker != ManagerMarker)
            {
                throw new Exception("Invalid serialized state: incorrect manager marker = " + managerMarker);
            }

            PeggleSerializableManager.SerializableManagerType type =
                (PeggleSerializableManager.SerializableManagerType)reader.ReadByte();
            PeggleSerializableManager mgr = _managers[type];
            mgr.Deserialize(reader);
        }
    }

    private void SerializeObjects(BinaryWriter writer)
    {
        ICollection<PeggleSerializable> serializables = _idToSerializableMap.Values;
        if (_serializables == null)
        {
            _serializables = new List<PeggleSerializable>(serializables.Count);
            _deferredSerializables = new List<PeggleSerializable>(serializables.Count);
        }

        foreach (PeggleSerializable serializable in serializables)
        {
            if (serializable.serializableType != PeggleSerializable.SerializableType.NotSerializable)
            {
                if (serializable.hasDependencies)
                {
                    _deferredSerializables.Add(serializable);
                }
                else
                {
                    _serializables.Add(serializable);
                }
            }
        }

        int numSerializables = _serializables.Count;
        int numDeferredSerializables = _deferredSerializables.Count;
        int totalSerializables = numSerializables + numDeferredSerializables;
        writer.Write(totalSerializables);

        for (int i = 0; i < numSerializables; ++i)
        {
            writer.Write(ObjectMarker);
            _serializables[i].Serialize(writer);
        }

        for (int i = 0; i < numDeferredSerializables; ++i)
        {
            writer.Write(ObjectMarker);
            _deferredSerializables[i].Serialize(writer);
        }

        _serializables.Clear();
        _deferredSerializables.Clear();
    }

    private void DeserializeObjects(BinaryReader reader)
    {
        int numObjects = reader.ReadInt32();
        for (int i = 0; i < numObjects; ++i)
        {
            string objectMarker = reader.ReadString();
            if (objectMarker != ObjectMarker)
            {
                throw new Exception("Invalid serialized state: incorrect object marker = " + objectMarker + ", " + i);
            }

            PeggleSerializable.DeserializeObject(reader);
        }
    }

    /// <summary>
    /// Checks to see if there's enough snapshots available to restore safely.
    /// </summary>
    /// <returns>Whether there's at least one snapshot available.</returns>
    public bool CanRestoreStateSnapshot()
    {
        int requiredSnapshots = (Managers.boardManager.state == BoardManager.State.ReadyToShoot) ? 2 : 1;
        return _activeStateSnapshots.Count >= requiredSnapshots;
    }

    /// <summary>
    /// Restores the state of the game to one captured by calling GenerateStateSnapshot previously.
    /// </summary>
    /// <param name="snapshotID">The ID of a previously captured snapshot of game state.</param>
    public void RestoreStateSnapshot(int snapshotID)
    {
        if (OnBeforeStateSnapshotRestore != null)
        {
            OnBeforeStateSnapshotRestore();
        }

        int snapshotIndex = -1;
        for (int i = 0, size = _activeStateSnapshots.Count; i < size; ++i)
        {
            if (_activeStateSnapshots[i].id == snapshotID)
            {
                snapshotIndex = i;
                break;
            }
        }

        StateSnapshot stateSnapshot = _activeStateSnapshots[snapshotIndex];

        MemoryStream memoryStream = new MemoryStream(stateSnapshot.data);
        BinaryReader reader = new BinaryReader(memoryStream);

        DeserializeManagers(reader);
        DeserializeObjects(reader);

        PDebug.Log("Deserialized bytes = " + memoryStream.Length + ", " + memoryStream.Position + ", snapshotID=" + stateSnapshot.id);
        reader.Close();

        _reservedStateSnapshots.AddRange(_activeStateSnapshots);
        _activeStateSnapshots.Clear();

        this.InvokeAsync(0.1f, () =>
        {
            if (OnStateSnapshotRestored != null)
            {
                OnStateSnapshotRestored();
            }
            Managers.boardManager.RevealBoard();
        });
    }

    /// <summary>
    /// Registers a serializable Manager with the serialization system.
    /// </summary>
    /// <param name="manager">The Manager to register.</param>
    public void RegisterManager(PeggleSerializableManager manager)
    {
        _managers[manager.serializableType] = manager;
    }

    /// <summary>
    /// Lets the serialization manager know that a new serializable object has come into existence.
    /// </summary>
    /// <param name="serializable">The serializable that was just created.</param>
    public void NotifySerializableCreated(PeggleSerializable serializable)
    {
        _idToSerializableMap[serializable.serializableID] = serializable;
    }

    /// <summary>
    /// Lets the serialization manager know that a serializable has been destroyed.
    /// </summary>
    /// <param name="serializable">The serializable that's being removed.</param>
    public void NotifySerializableDestroyed(PeggleSerializable serializable)
    {
        _idToSerializableMap.Remove(serializable.serializableID);
    }

    /// <summary>
    /// Retrieves a serializable from the database given its ID.
    /// </summary>
    /// <param name="serializableID">The ID of the serializable to retrieve.</param>
    /// <returns>The serializable with the requested ID, or null if it's not found.</returns>
    public PeggleSerializable GetSerializableByID(int serializableID)
    {
        PeggleSerializable serializable = null;
        _idToSerializableMap.TryGetValue(serializableID, out serializable);
        return serializable;
    }

    /// <summary>
    /// Retrieves the serialization ID for a given hierarchy.
    /// </summary>
    /// <param name="parent">The hierarchy to query.s</param>
    /// <returns>The serialize ID for the specified hierarchical parent.</returns>
    public int GetParentTransformID(Transform parent)
    {
        int parentID = -1;
        if (_parentTransformToIDMap.TryGetValue(parent, out parentID) == false)
        {
            // The transform exists but isn't in the map so it is loaded dynamically.
            parentID = -1;
        }

        return parentID;
    }

    /// <summary>
    /// Looks up a serializable transform's parent based on the serialized ID.
    /// The parent could end up being NULL if the serialized object is a sub-child of
    /// another serialized ID that is being dynamically loaded.
    /// </summary>
    /// <param name="parentID">The ID of the parent to look up.</param>
    /// <returns>The looked up parent transform or NULL if none can be found.</returns>
    public Transform GetParentTransformByID(int parentID)
    {
        Transform parent = null;
        _idToParentTransformMap.TryGetValue(parentID, out parent);
        return parent;
    }

    public int GetLastSnapshotID()
    {
        return _activeStateSnapshots[ _activeStateSnapshots.Count - 1 ].id;
    }

    public GameObject[] serializablePrefabs;

    /// <summary>
    /// The maximum number of state snapshots that can be recorded.
    /// </summary>
    public int maxStateSnapshots;

    public const int MaxSnapshotSize = 1024 * 64; // 64 kb

    private const string ManagerMarker = "MANAGER";

    private const string ObjectMarker = "OBJECT";

    /// <summary>
    /// A look up table of the managers registered with this serialization manager.
    /// The key into this table is the Serializable Manager Type.
    /// </summary>
    private Dictionary<PeggleSerializableManager.SerializableManagerType, PeggleSerializableManager> _managers = new Dictionary<PeggleSerializableManager.SerializableManagerType, PeggleSerializableManager>();

    /// <summary>
    /// A look up table of the serializable objects in the game.
    /// The key into this table is the Serializable ID.
    /// </summary>
    private Dictionary<int, PeggleSerializable> _idToSerializableMap = new Dictionary<int, PeggleSerializable>();

    private Dictionary<Transform, int> _parentTransformToIDMap;

    private Dictionary<int, Transform> _idToParentTransformMap;

    private List<PeggleSerializable> _serializables;

    private List<PeggleSerializable> _deferredSerializables;

    private List<StateSnapshot> _reservedStateSnapshots = new List<StateSnapshot>();

    private List<StateSnapshot> _activeStateSnapshots = new List<StateSnapshot>();

    private int _nextSnapshotID = 0;
}

public class StateSnapshot
{
    public int id = -1;

    public byte[] data = new byte[SerializationManager.MaxSnapshotSize];
}
