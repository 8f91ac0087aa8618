// Stands in for Real Ivy 2's IvyCaster (Dynamite3D.RealIvy): keeps where ivy was cast; grows no meshes.
using System.Collections.Generic;
using UnityEngine;

namespace Dynamite3D.RealIvy
{
	public class IvyCaster : MonoBehaviour
	{
		readonly List<(Vector3 position, Quaternion rotation)> casts = new List<(Vector3 position, Quaternion rotation)>();

		public void CastRandomIvy(Vector3 position, Quaternion rotation)
		{
			casts.Add((position, rotation));
		}
	}
}
