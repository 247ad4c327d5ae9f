// Stand-in for the standard assets' colour-correction image effect: holds its settings, renders nothing.
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
	public class ColorCorrectionCurves : MonoBehaviour
	{
		public float saturation = 1f;
	}
}
