// Stands in for the engine's rendering types: they hold their data and draw nothing.
using System.Collections.Generic;

namespace UnityEngine {
	public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, ARGBHalf = 2, Default = 7 }

	public class Shader : Object {
		static readonly List<string> _ids = new List<string>();
		public static int PropertyToID(string name) { int i = _ids.IndexOf(name); if (i < 0) { _ids.Add(name); i = _ids.Count - 1; } return i; }
	}

	public class Material : Object {
		readonly Dictionary<string, object> _props = new Dictionary<string, object>();
		public Shader shader;
		public Texture mainTexture;
		public Color color = Color.white;
		public int renderQueue;
		public Material(Shader shader) { this.shader = shader; }
		public void SetColor(string name, Color value) { _props[name] = value; if (name == "_Color") color = value; }
		public void SetTexture(string name, Texture value) { _props[name] = value; if (name == "_MainTex") mainTexture = value; }
		public Vector2 GetTextureOffset(string name) => _props.TryGetValue(name + "_ST", out object v) ? (Vector2)v : Vector2.zero;
		public void SetTextureOffset(string name, Vector2 offset) => _props[name + "_ST"] = offset;
	}

	public class MaterialPropertyBlock {
		readonly Dictionary<int, object> _props = new Dictionary<int, object>();
		public void Clear() => _props.Clear();
		public void SetColor(int id, Color value) => _props[id] = value;
		public void SetColor(string name, Color value) => SetColor(Shader.PropertyToID(name), value);
	}

	public class Texture : Object {
		public virtual int width { get; set; }
		public virtual int height { get; set; }
	}
	public class Texture2D : Texture {
		public Texture2D(int width, int height) { this.width = width; this.height = height; }
		public void Apply() { }
	}
	public class RenderTexture : Texture {
		public RenderTexture(int width, int height, int depth, RenderTextureFormat format) { this.width = width; this.height = height; }
	}

	public class Sprite : Object {
		public Rect textureRect;
		public Rect rect;
		public Texture2D texture;
	}

	public class Mesh : Object {
		/// <summary>
		/// Arrays are public fields, so reading one returns the stored array and editing it changes
		/// the mesh, unlike Unity's copying properties; colors and colors32 are separate here, and
		/// Clear empties only colors.
		/// </summary>
		public Vector3[] vertices = new Vector3[0];
		public Vector3[] normals = new Vector3[0];
		public Vector4[] tangents = new Vector4[0];
		public Vector2[] uv = new Vector2[0];
		public Color[] colors = new Color[0];
		public Color32[] colors32 = new Color32[0];
		public int[] triangles = new int[0];
		public Bounds bounds;
		public void Clear() { vertices = new Vector3[0]; normals = new Vector3[0]; tangents = new Vector4[0]; uv = new Vector2[0]; colors = new Color[0]; triangles = new int[0]; }
		public void RecalculateBounds() {
			if (vertices.Length == 0) { bounds = new Bounds(); return; }
			var b = new Bounds(vertices[0], Vector3.zero);
			foreach (Vector3 v in vertices) b.Encapsulate(v);
			bounds = b;
		}
		public void UploadMeshData(bool markNoLongerReadable) { }
	}

	public class MeshFilter : Component {
		public Mesh sharedMesh;
		/// <summary>
		/// Gives the shared mesh itself (or a new one), unlike Unity, which copies the shared mesh
		/// on first access; Renderer.material below likewise skips Unity's copy.
		/// </summary>
		public Mesh mesh { get { return sharedMesh ?? (sharedMesh = new Mesh()); } set { sharedMesh = value; } }
	}

	public class Renderer : Component {
		public bool enabled = true;
		public Material sharedMaterial;
		public Material material { get { return sharedMaterial ?? (sharedMaterial = new Material(null)); } set { sharedMaterial = value; } }
		// The world box of the mesh (or a unit box) under this transform.
		public virtual Bounds bounds {
			get {
				MeshFilter mf = GetComponent<MeshFilter>();
				Bounds local = mf != null && mf.sharedMesh != null ? mf.sharedMesh.bounds : new Bounds(Vector3.zero, Vector3.one);
				var b = new Bounds(transform.TransformPoint(local.min), Vector3.zero);
				Vector3 lo = local.min, hi = local.max;
				for (int i = 1; i < 8; i++) b.Encapsulate(transform.TransformPoint(new Vector3((i & 1) != 0 ? hi.x : lo.x, (i & 2) != 0 ? hi.y : lo.y, (i & 4) != 0 ? hi.z : lo.z)));
				return b;
			}
		}
	}
	public class MeshRenderer : Renderer { }

	public class LineRenderer : Renderer { }
	public class TrailRenderer : Renderer {
		public void Clear() { }
	}

	public static class Graphics {
		public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer) { }
		public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer, Camera camera, int submeshIndex, MaterialPropertyBlock properties) { }
	}
}
