// Stands in for the engine's Camera (orthographic, as the game's): maths between screen, viewport and world; nothing is drawn.

namespace UnityEngine {
	public class Camera : Behaviour {
		public float orthographicSize = 5f;
		public RenderTexture targetTexture;
		[SerializeField] float _aspect = -1f;

		// The first enabled camera tagged MainCamera.
		public static Camera main {
			get {
				foreach (GameObject go in EngineDriver.Objects())
					if (go.tag == "MainCamera" && go.activeInHierarchy) { Camera c = go.GetComponent<Camera>(); if (c != null && c.enabled) return c; }
				return null;
			}
		}
		public float aspect { get { return _aspect > 0f ? _aspect : (float)Screen.width / Screen.height; } set { _aspect = value; } }
		/// <summary>
		/// Draws nothing; Unity renders the camera's view, into targetTexture when one is set.
		/// </summary>
		public void Render() { }

		/// <summary>
		/// Orthographic maths only, with z as a plain offset along forward; a perspective
		/// projection is never applied.
		/// </summary>
		public Vector3 ViewportToWorldPoint(Vector3 v) {
			float h = orthographicSize, w = h * aspect;
			Transform t = transform;
			return t.position + t.right * ((v.x - 0.5f) * 2f * w) + t.up * ((v.y - 0.5f) * 2f * h) + t.forward * v.z;
		}
		public Vector3 WorldToViewportPoint(Vector3 p) {
			Transform t = transform;
			Vector3 d = p - t.position;
			float z = Vector3.Dot(d, t.forward), h = orthographicSize, w = h * aspect;
			return new Vector3(Vector3.Dot(d, t.right) / (2f * w) + 0.5f, Vector3.Dot(d, t.up) / (2f * h) + 0.5f, z);
		}
		public Vector3 ScreenToWorldPoint(Vector3 s) => ViewportToWorldPoint(new Vector3(s.x / Screen.width, s.y / Screen.height, s.z));
		public Vector3 WorldToScreenPoint(Vector3 p) { Vector3 v = WorldToViewportPoint(p); return new Vector3(v.x * Screen.width, v.y * Screen.height, v.z); }
	}
}
