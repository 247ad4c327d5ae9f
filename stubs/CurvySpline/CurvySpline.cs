// Stand-in for the Curvy spline plug-in: a Catmull-Rom spline in world space through its control points (the host's ControlPoints list in local space, else the child transforms in order), with TF (0..1, an equal share per segment) and distance lookups.
using System.Collections.Generic;
using UnityEngine;

public class CurvySpline : MonoBehaviour
{
	const int SamplesPerSegment = 32;

	public List<Vector3> ControlPoints = new List<Vector3>();
	public bool Closed;

	List<Vector3> Points()
	{
		var points = new List<Vector3>();
		if (ControlPoints.Count > 0) {
			foreach (Vector3 p in ControlPoints) points.Add(transform.TransformPoint(p));
		} else {
			for (int i = 0; i < transform.childCount; i++) points.Add(transform.GetChild(i).position);
		}
		return points;
	}

	static int SegmentCount(List<Vector3> pts, bool closed)
	{
		return pts.Count < 2 ? 0 : (closed ? pts.Count : pts.Count - 1);
	}

	static Vector3 At(List<Vector3> pts, int i, bool closed)
	{
		int n = pts.Count;
		return closed ? pts[((i % n) + n) % n] : pts[Mathf.Clamp(i, 0, n - 1)];
	}

	static Vector3 Evaluate(List<Vector3> pts, bool closed, float tf)
	{
		int segments = SegmentCount(pts, closed);
		if (segments == 0) return pts.Count == 1 ? pts[0] : Vector3.zero;
		float s = Mathf.Clamp01(tf) * segments;
		int i = Mathf.Min((int)s, segments - 1);
		float t = s - i;
		Vector3 p0 = At(pts, i - 1, closed), p1 = At(pts, i, closed), p2 = At(pts, i + 1, closed), p3 = At(pts, i + 2, closed);
		float t2 = t * t, t3 = t2 * t;
		return 0.5f * ((2f * p1) + (p2 - p0) * t + (2f * p0 - 5f * p1 + 4f * p2 - p3) * t2 + (3f * p1 - p0 - 3f * p2 + p3) * t3);
	}

	// Cumulative length at evenly spaced TF samples.
	float[] LengthTable(List<Vector3> pts)
	{
		int samples = Mathf.Max(1, SegmentCount(pts, Closed) * SamplesPerSegment);
		var table = new float[samples + 1];
		Vector3 prev = Evaluate(pts, Closed, 0f);
		for (int i = 1; i <= samples; i++) {
			Vector3 p = Evaluate(pts, Closed, (float)i / samples);
			table[i] = table[i - 1] + Vector3.Distance(prev, p);
			prev = p;
		}
		return table;
	}

	public float Length {
		get {
			float[] table = LengthTable(Points());
			return table[table.Length - 1];
		}
	}

	public Vector3 Interpolate(float tf)
	{
		return Evaluate(Points(), Closed, tf);
	}

	public float DistanceToTF(float distance)
	{
		float[] table = LengthTable(Points());
		int samples = table.Length - 1;
		if (distance <= 0f || table[samples] <= 0f) return 0f;
		if (distance >= table[samples]) return 1f;
		int i = 1;
		while (table[i] < distance) i++;
		float f = (distance - table[i - 1]) / Mathf.Max(table[i] - table[i - 1], 1e-6f);
		return (i - 1 + f) / samples;
	}

	public Vector3 InterpolateByDistance(float distance)
	{
		return Interpolate(DistanceToTF(distance));
	}

	// The normal in the spline's plane, to the left of the direction of travel.
	public Vector3 GetOrientationUpFast(float tf)
	{
		List<Vector3> pts = Points();
		const float h = 0.001f;
		float a = Mathf.Clamp01(tf - h), b = Mathf.Clamp01(tf + h);
		Vector3 tangent = Evaluate(pts, Closed, b) - Evaluate(pts, Closed, a);
		Vector3 up = Vector3.Cross(transform.forward, tangent);
		return up.sqrMagnitude > 0f ? up.normalized : transform.up;
	}
}
