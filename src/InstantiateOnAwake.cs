/*
 * Spawns the prefab in Awake at the placeholder's position and rotation, or at its own when none
 * is set, and parents it under itself.
 */
using UnityEngine;

public class InstantiateOnAwake : MonoBehaviour
{
    public GameObject prefabToInstantiate;
    public Transform transformPlaceholder;

    public GameObject instance;

    void Awake()
    {
        var transformToPlace = (transformPlaceholder == null) ? gameObject.transform : transformPlaceholder;
        instance = Instantiate(prefabToInstantiate, transformToPlace.position, transformToPlace.rotation) as GameObject;
        instance.transform.parent = transform;
        instance.SetActive(true);
    }
}
