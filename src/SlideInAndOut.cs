using UnityEngine;

// Marks an object that slides in and out of view (the fever ball camera's frame).
public class SlideInAndOut : MonoBehaviour {
}
