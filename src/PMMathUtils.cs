using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Static class that provides additional math utilities not provided
/// by the standard Unity/C# libraries.
/// </summary>
public class PMMathUtils
{
    public static T WeightedSelect<T>(List<T> list, Func<T, float> weightFunction)
    {
        float weightTotal = 0;

        // Get the total of all the weights.

        int listCount = list.Count;
        if (listCount == 0)
        {
            throw new ArgumentException("Cannot select element from empty list");
        }

        for (int i = 0; i < listCount; ++i)
        {
            weightTotal += Mathf.Max(weightFunction(list[i]), 0);
        }

        // Decide a random amount of that total.

        float randomCount = UnityEngine.Random.Range(0, weightTotal);

        // Now loop through the weights until you are under that
        // amount. Another way of thinking about this is to picture
        // each weight on a frequency line graph and randomize amoung
        // the whole length of the graph.

        float tmpTotal = 0;
        T chosenOne = list[0];

        for (int i = 0; i < listCount; ++i)
        {
            T elem = list[i];
            tmpTotal += Mathf.Max(weightFunction(elem), 0);

            // This occurs when we've reached the value over the random mark on the frequency graph.
            if (tmpTotal > randomCount || i == listCount - 1)
            {
                chosenOne = elem;
                break;
            }
        }

        return chosenOne;
    }

    /// <summary>
    /// Returns Vector3 <paramref name="inVector"/> rotated anti-clockwise in the X-Y plane by angle <paramref name="theta"/>
    /// </summary> 
    /// <returns>Rotated Vector3</returns>
    public static Vector3 RotateVector3(Vector3 inVector, float theta)
    {
        float sinTheta = (float)Math.Sin(theta);
        float cosTheta = (float)Math.Cos(theta);

        return new Vector3(inVector.x * cosTheta - inVector.y * sinTheta,
                           inVector.x * sinTheta + inVector.y * cosTheta);
    }
}
