// Stand-in for the bone-animation plug-in's animation component: holds the mesh colour, draws nothing.
using UnityEngine;

namespace CustomBoneAnimation
{
	public class BoneAnimation : MonoBehaviour
	{
		public bool updateColors;
		public Color meshColor = Color.white;

		public void SetMeshColor(Color color)
		{
			meshColor = color;
		}
	}
}
