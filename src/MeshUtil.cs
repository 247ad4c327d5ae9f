/*
 * Produces flat meshes in the XY plane, with z always 0. The path, two-path and ring builders each
 * reduce their input to two matching rows of points and hand them to BuildStrip, which interleaves
 * the rows into vertices, sets colour and texture v from the distance travelled, and writes two
 * triangles per step. The rectangle builder instead copies a template mesh once per rectangle.
 * Builders that take a mesh clear and refill it, so callers can reuse one mesh.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Builds the flat meshes of the aiming guides and the meters: strips along paths, batches of
/// rectangles and ring segments.
/// </summary>
public static class MeshUtil {
	public struct PathMeshCreationParams {
		public float width;
		public float height;
		public float initialYTextureOffset;
		public List<SexyVector2> collisionPoints;
		public List<SexyVector2> path;
		public int startIndex;
		public int stopIndex;
		public int fadeEndVertices;
	}

	public struct RectangleParams {
		public Color color;
		public Matrix4x4 matrix;
	}

	/// <summary>
	/// A strip of the given width along the path between startIndex and stopIndex; its texture
	/// repeats every height units, and the last fadeEndVertices pairs fade out.
	/// </summary>
	public static void CreateMeshFromPath(PathMeshCreationParams meshParams, ref Mesh mesh) {
		List<SexyVector2> path = meshParams.path;
		int start = Math.Max(0, meshParams.startIndex);
		// A negative stopIndex means the last point, and any stop is clamped to it; with 10
		// points, stopIndex -1 or 20 both give 9. If start passes stop, no points are taken and
		// the mesh comes out empty.
		int stop = Math.Min(path.Count - 1, meshParams.stopIndex < 0 ? path.Count - 1 : meshParams.stopIndex);
		List<Vector3> left = new List<Vector3>();
		List<Vector3> right = new List<Vector3>();
		for (int i = start; i <= stop; i++) {
			left.Add(ToVector3(path[i]));
		}
		right.AddRange(left);

		float halfWidth = meshParams.width * 0.5f;
		for (int i = 0; i < left.Count; i++) {
			// Takes the direction from the previous to the next point, falling back to one-sided
			// at either end; a single point gives a zero direction, which Unity's Normalize keeps
			// at zero, so that strip has no width.
			Vector3 direction = left[Math.Min(i + 1, left.Count - 1)] - left[Math.Max(i - 1, 0)];
			// Rotating the direction a quarter turn counter-clockwise gives the side the left row
			// moves to; the right row moves the opposite way.
			Vector3 side = Vector3.Normalize(new Vector3(-direction.y, direction.x, 0f)) * halfWidth;
			left[i] = left[i] + side;
			right[i] = right[i] - side;
		}
		BuildStrip(mesh, left, right, Color.white, Color.white, meshParams.height, meshParams.initialYTextureOffset, meshParams.fadeEndVertices);
	}

	/// <summary>
	/// A strip between two paths (the width is added outside each), coloured from start to end
	/// along length.
	/// </summary>
	public static void CreateMeshFromTwoPaths(List<SexyVector2> path0, List<SexyVector2> path1, Color startColor, Color endColor,
			Vector2 uvTopLeft, Vector2 uvTopRight, Vector2 uvBottomLeft, Vector2 uvBottomRight, float width, float length, ref Mesh mesh) {
		int count = Math.Min(path0.Count, path1.Count);
		List<Vector3> left = new List<Vector3>(count);
		List<Vector3> right = new List<Vector3>(count);
		for (int i = 0; i < count; i++) {
			Vector3 a = ToVector3(path0[i]);
			Vector3 b = ToVector3(path1[i]);
			// Points from path1 towards path0, so each row is pushed away from the other;
			// coinciding points get no push.
			Vector3 outward = Vector3.Normalize(a - b) * width;
			left.Add(a + outward);
			right.Add(b - outward);
		}
		BuildStrip(mesh, left, right, startColor, endColor, length, 0f, 0);
		Vector2[] uv = mesh.uv;
		for (int i = 0; i < uv.Length; i++) {
			// Replaces BuildStrip's uv by point index rather than distance: even vertices run
			// bottom-left to top-left, odd ones bottom-right to top-right. With 5 points, vertex 6
			// is point 3, giving t = 0.75; Max(1, …) avoids dividing by zero for a single point.
			Vector2 along = Vector2.Lerp(i % 2 == 0 ? uvBottomLeft : uvBottomRight, i % 2 == 0 ? uvTopLeft : uvTopRight, (float)(i / 2) / Math.Max(1, count - 1));
			uv[i] = along;
		}
		mesh.uv = uv;
	}

	private static void BuildStrip(Mesh mesh, List<Vector3> left, List<Vector3> right, Color startColor, Color endColor,
			float textureLength, float textureOffset, int fadeEndVertices) {
		int count = left.Count;
		Vector3[] vertices = new Vector3[count * 2];
		Vector2[] uv = new Vector2[count * 2];
		Color[] colors = new Color[count * 2];
		// Two triangles per neighbouring pair of points; 0 or 1 point gives none.
		int[] triangles = new int[Math.Max(0, count - 1) * 6];
		float distance = 0f;
		float totalLength = 0f;
		for (int i = 1; i < count; i++) {
			totalLength += Vector3.Distance(left[i], left[i - 1]);
		}
		for (int i = 0; i < count; i++) {
			if (i > 0) {
				distance += Vector3.Distance(left[i], left[i - 1]);
			}
			Color color = Color.Lerp(startColor, endColor, totalLength > 0f ? distance / totalLength : 0f);
			int fromEnd = count - 1 - i;
			// The last fadeEndVertices pairs scale alpha down to 0 at the end; with 4, the pairs
			// 3, 2, 1 and 0 from the end get 0.75, 0.5, 0.25 and 0. A value of 0 never fades, so
			// no division by zero.
			if (fromEnd < fadeEndVertices) {
				color.a *= (float)fromEnd / fadeEndVertices;
			}
			// The texture repeats every textureLength units of left-row distance; a length of 0
			// puts v at 0 everywhere.
			float v = textureLength > 0f ? textureOffset + distance / textureLength : 0f;
			vertices[i * 2] = left[i];
			vertices[i * 2 + 1] = right[i];
			uv[i * 2] = new Vector2(0f, v);
			uv[i * 2 + 1] = new Vector2(1f, v);
			colors[i * 2] = color;
			colors[i * 2 + 1] = color;
			if (i > 0) {
				int t = (i - 1) * 6;
				int v0 = (i - 1) * 2;
				// Vertex v0 is a left point, v0+1 its right point, and v0+2 and v0+3 the next
				// pair; the two triangles cover that quad.
				triangles[t] = v0; triangles[t + 1] = v0 + 2; triangles[t + 2] = v0 + 1;
				triangles[t + 3] = v0 + 1; triangles[t + 4] = v0 + 2; triangles[t + 5] = v0 + 3;
			}
		}
		// Clearing first keeps a shrinking vertex array from being checked against the old
		// triangle indices.
		mesh.Clear();
		mesh.vertices = vertices;
		mesh.uv = uv;
		mesh.colors = colors;
		mesh.triangles = triangles;
		mesh.RecalculateBounds();
	}

	/// <summary>
	/// Copies the square mesh once per rectangle, placed by its matrix and tinted by its colour.
	/// </summary>
	public static void CreateMeshFromRectangles(ref Mesh squareMesh, ref List<RectangleParams> rectangles, ref Mesh mesh) {
		Vector3[] squareVertices = squareMesh.vertices;
		int[] squareTriangles = squareMesh.triangles;
		Vector2[] squareUV = squareMesh.uv;
		int vertexCount = squareVertices.Length;
		Vector3[] vertices = new Vector3[vertexCount * rectangles.Count];
		Vector2[] uv = new Vector2[vertices.Length];
		Color[] colors = new Color[vertices.Length];
		int[] triangles = new int[squareTriangles.Length * rectangles.Count];
		for (int r = 0; r < rectangles.Count; r++) {
			for (int i = 0; i < vertexCount; i++) {
				vertices[r * vertexCount + i] = rectangles[r].matrix.MultiplyPoint3x4(squareVertices[i]);
				uv[r * vertexCount + i] = i < squareUV.Length ? squareUV[i] : Vector2.zero;
				colors[r * vertexCount + i] = rectangles[r].color;
			}
			for (int i = 0; i < squareTriangles.Length; i++) {
				// Indices are shifted by r * vertexCount so they point into this rectangle's copy
				// of the vertices.
				triangles[r * squareTriangles.Length + i] = r * vertexCount + squareTriangles[i];
			}
		}
		mesh.Clear();
		mesh.vertices = vertices;
		mesh.uv = uv;
		mesh.colors = colors;
		mesh.triangles = triangles;
		mesh.RecalculateBounds();
	}

	/// <summary>
	/// A ring segment of the given thickness around center, from startRadians over radians, in the
	/// local space of obj.
	/// </summary>
	public static Mesh CreateCircularCurveMesh(float radians, float startRadians, Vector3 center, float radius, float thickness, GameObject obj) {
		// One segment per π/32 of arc, at least one; a quarter turn (π/2) gives 16 segments and 17
		// points per row.
		int segments = Math.Max(1, (int)Math.Ceiling(Math.Abs(radians) / (Math.PI / 32)));
		List<Vector3> outer = new List<Vector3>(segments + 1);
		List<Vector3> inner = new List<Vector3>(segments + 1);
		Transform objTransform = obj.transform;
		for (int i = 0; i <= segments; i++) {
			float angle = startRadians + radians * i / segments;
			Vector3 direction = new Vector3((float)Math.Cos(angle), (float)Math.Sin(angle), 0f);
			// Points are turned into obj's local space so the mesh lines up once it is assigned to
			// obj.
			outer.Add(objTransform.InverseTransformPoint(center + direction * (radius + thickness * 0.5f)));
			inner.Add(objTransform.InverseTransformPoint(center + direction * (radius - thickness * 0.5f)));
		}
		Mesh mesh = new Mesh();
		BuildStrip(mesh, outer, inner, Color.white, Color.white, 0f, 0f, 0);
		return mesh;
	}

	public static void SetMeshColor(Mesh mesh, Color32 color) {
		Color[] colors = new Color[mesh.vertices.Length];
		for (int i = 0; i < colors.Length; i++) {
			colors[i] = color;
		}
		mesh.colors = colors;
	}

	public static void ReplaceMesh(GameObject obj, Mesh mesh) {
		MeshFilter meshFilter = obj.GetComponent<MeshFilter>();
		if (meshFilter == null) {
			meshFilter = obj.AddComponent<MeshFilter>();
		}
		meshFilter.mesh = mesh;
	}

	/// <summary>
	/// The signed angle in radians that turns from onto to, counter-clockwise positive.
	/// </summary>
	public static float GetAngle(Vector3 from, Vector3 to) {
		// The atan2 of the 2D cross and dot products, ignoring z; from (1,0) to (0,1) the cross is
		// 1 and the dot is 0, which gives π/2.
		return (float)Math.Atan2(from.x * to.y - from.y * to.x, from.x * to.x + from.y * to.y);
	}

	private static Vector3 ToVector3(SexyVector2 point) {
		return new Vector3(point.x, point.y, 0f);
	}
}
