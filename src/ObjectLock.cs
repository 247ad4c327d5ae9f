using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Class implements a resettable lock mechanism.Objects that register themselves locking occurs until they are released or destroked.
/// </summary>
[Serializable]
public class ObjectLock
{
	#region Public Data
	public HashSet<UnityEngine.Object> _lockingObjects = new HashSet<UnityEngine.Object>();
	public event Action OnLockReleased;
	#endregion Public Data

	#region Public Methods
	public void Acquire(UnityEngine.Object obj)
	{
		_lockingObjects.Add(obj);
	}

	public void Release(UnityEngine.Object obj)
	{
		bool removed = _lockingObjects.Remove(obj);
		if (removed && OnLockReleased != null && _lockingObjects.Count == 0)
		{
			OnLockReleased();
		}
	}

	/// <summary>Returns whether or not this lock is locked. Locking objects that are destroyed after locking is called are considered null locks</summary>
	public bool IsLocked()
	{
		bool locked = false;
		if (_lockingObjects.Count > 0)
		{
			// We need to check the lock even if we already have objects in _lockingObjects, because any one of
			// them could be destroyed, in which case the lock is cleared.
			foreach (UnityEngine.Object checkObj in _lockingObjects)
			{
				if (checkObj != null)
				{
					locked = true;
					break;
				}
			}

			// If none of the objects remain, clear the lock.
			if (!locked)
			{
				Clear();
			}
		}
		return locked;
	}

	public void Clear()
	{
		int lockCount = _lockingObjects.Count;
		_lockingObjects.Clear();
		if (lockCount > 0 && OnLockReleased != null)
		{
			OnLockReleased();
		}
	}

	public void DebugDumpLockingObjects(string prefix)
	{
		string locks = (prefix != null ? prefix : string.Empty);
		locks += string.Format("{0} objects in lock: ", _lockingObjects.Count);
		foreach (UnityEngine.Object obj in _lockingObjects)
		{
			locks += string.Format(", {0}", GetObjectString(obj));
		}
		PDebug.Log(locks);
	}
	#endregion

	#region Private Methods
	private string GetObjectString(UnityEngine.Object obj)
	{
		string objStr = null;
		if (obj != null)
		{
			MonoBehaviour monoObj = obj as MonoBehaviour;
			if (monoObj)
			{
				objStr = monoObj.gameObject.name;
			}
			GameObject goObj = obj as GameObject;
			if (goObj)
			{
				objStr = goObj.name;
			}
			if (objStr == null)
			{
				objStr = obj.ToString();
			}
		}
		else
		{
			objStr = "null";
		}
		return objStr;
	}
	#endregion
}
