using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Pool of a specific object type.
/// </summary>
[Serializable]
public class ObjectPool
{
	#region Public Serialized Fields

	public GameObject prefab;
	public int initialSize;

	#endregion Public Serialized Fields

	#region Private Data

	// Transform for all the objects to live under
	private Transform _rootTransform;

	// Level Objects transform for the scene
	private Transform _levelObjectsTransform;

	// Collection of objects in this pool
	private List<GameObject> _objects;

	#endregion Private Data

	#region Public Methods

	public void Initialize()
	{
		// innitialize the object collection to be the initial size
		this._objects = new List<GameObject>(this.initialSize);

		string rootName = string.Format("objectPool_" + this.prefab.name);
		GameObject rootGO = new GameObject(rootName);
		this._rootTransform = rootGO.transform;

		this._levelObjectsTransform = Managers.objectRegistry.levelObjects.transform;

		this._rootTransform.parent = this._levelObjectsTransform;
		rootGO.SetActive(false);

		for (int i = 0; i < this.initialSize; i++)
		{
			AddObject();
		}
	}

	public void SetPoolSize(int newSize)
	{
		// In case Initialize has been called already, if bigger, add new items
		if (this._objects != null && newSize > this.initialSize)
		{
			// NOTE!: We're working off the current size, because someone may already have
			// put an item in the pool. We don't want to bump ourselves above the requested
			// pool size.
			int addCount = newSize - this._objects.Count;
			for (int i = 0; i < addCount; i++)
			{
				AddObject();
			}
		}
		else
		{
			this.initialSize = newSize;
		}
	}

	private void AddObject()
	{
		GameObject go = GameObject.Instantiate(this.prefab) as GameObject;
		Transform goTransform = go.transform;
		Vector3 localPosition = goTransform.localPosition;
		Vector3 localScale = goTransform.localScale;
		goTransform.parent = this._rootTransform;
		goTransform.localPosition = localPosition;
		goTransform.localScale = localScale;
		go.SetActive(false);

		this._objects.Add(go);
	}

	public GameObject GetObject(Vector3 position, Quaternion rotation)
	{
		int lastIndex = this._objects.Count - 1;

		// create a new one if we don't have anymore to give out
		if (lastIndex < 0)
		{
			AddObject();
			lastIndex = 0;
		}

		GameObject go = this._objects[lastIndex];

		this._objects.RemoveAt(lastIndex);

		Transform goTransform = go.transform;
		goTransform.parent = this._levelObjectsTransform;
		goTransform.position = position;
		goTransform.rotation = rotation;

		go.SetActive(true);

		return go;
	}

	public void PutObject(GameObject putObject)
	{
		putObject.SetActive(false);
		putObject.transform.parent = this._rootTransform;
		this._objects.Add(putObject);
	}

	#endregion Public Methods
}
