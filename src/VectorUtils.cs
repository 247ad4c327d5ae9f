/*
 * Static vector helpers: unclamped lerp, 2D rotation about a pivot, a signed angle between
 * directions, lerp along a point list, and squared 2D distance.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

public class VectorUtils
{
	public static Vector3 LerpUnclamped( Vector3 from, Vector3 to, float t )
	{
		// t is not clamped, so values outside 0..1 extrapolate. Example: from 0 to 10 with t = 2
		// gives 20.
		return t * to + ( 1f - t ) * from;
	}
	
	/// <summary>
	/// Rotates from around to by degrees...
	/// </summary>
	/// <returns>The around.</returns>
	/// <param name="rotateMe">Rotate me.</param>
	/// <param name="pivot">Pivot.</param>
	/// <param name="degrees">Degrees.</param>
	public static Vector2 RotateAround(Vector2 rotateMe, Vector2 pivot, float degrees)
	{
		
		Vector3 difference = (Vector3)((Vector2)rotateMe - pivot);
		// Rotates in the x-y plane about the z axis, so positive degrees turn x toward y. Example:
		// (1,0) about the origin by 90 gives (0,1).
		Quaternion  q = Quaternion.AngleAxis(degrees, Vector3.forward);
		
		return pivot + (Vector2)(q*difference);
	}

	/// <summary>
	/// Gets the signed angle (in degrees) that the initial vector needs to change to get to the terminal vector
	/// </summary>
	/// <returns>The angle change degrees.</returns>
	/// <param name="initial">Initial.</param>
	/// <param name="final">Final.</param>
	/// <param name="pivot">Pivot.</param>
	public static float GetAngleChangeDegrees(Vector2 initial, Vector2 final, Vector2 pivot)
	{
		Vector2 vectorInitial = initial - pivot;
		Vector2 vectorFinal = final - pivot;
		// The cross product's z equals |a||b|sin θ, so asin yields a signed angle limited to
		// -90..90. Example: (1,0) to (0,1) about the origin gives 90. A 135° turn also reads as
		// 45°, and a zero-length vector gives NaN.
		float z = Vector3.Cross(vectorInitial, vectorFinal).z;
		
		float magic = (float)Math.Asin(z/(vectorInitial.magnitude*vectorFinal.magnitude)) * 180f / Mathf.PI;
		
		return magic;
	}

	/// <summary>
	/// Works like Mathf.Lerp except it will use a list of points to interpolate between the whole list
	/// </summary>
	/// <returns>The lerp.</returns>
	/// <param name="list">List.</param>
	/// <param name="param">Parameter going from 0 to 1 over the whole list</param>
	public static Vector3 ListLerp(List<Vector3> list, float param)
	{
		
		if (list.Count == 0)
		{
			return Vector3.zero;
		}
		
		// Example: 3 points with param 0.75 give partialIndex 1.5, which is halfway between
		// list[1] and list[2]. At param 1 the index is the last point, and v2 repeats it.
		float partialIndex = (list.Count - 1) * param;
		int flooredIndex = Mathf.FloorToInt(partialIndex);
		if (flooredIndex >= list.Count)
		{
			flooredIndex = list.Count - 1;
		}
		float partialParam = partialIndex - flooredIndex;
		
		Vector3 v1 = list[flooredIndex];
		Vector3 v2 = list[(list.Count - 1 > flooredIndex ? flooredIndex + 1 : flooredIndex)];
		
		Vector3 retValVector = Vector3.Lerp(v1,v2,partialParam);
		return retValVector;
	}

	/// <summary>
	/// Works exactly like Vector3.Distance but it returns the 2D distance squared and ignores the Z component of the vectors
	/// </summary>
	/// <returns>The distance squared</returns>
	/// <param name="v1">V1.</param>
	/// <param name="v2">V2.</param>
	public static float Get2DDistanceSquared(Vector3 v1, Vector3 v2)
	{
		float dx = v1.x - v2.x;
		float dy = v1.y - v2.y;

		// Squared distance avoids a square root; compare it against a squared radius.
		return dx*dx+dy*dy;
	}
}
