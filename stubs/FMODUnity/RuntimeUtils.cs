// Stands in for FMOD for Unity's RuntimeUtils (FMODUnity): Unity positions to FMOD 3D attributes.
using FMOD;
using UnityEngine;

namespace FMODUnity
{
	public static class RuntimeUtils
	{
		public static ATTRIBUTES_3D To3DAttributes(this Vector3 pos)
		{
			return new ATTRIBUTES_3D
			{
				position = new VECTOR { x = pos.x, y = pos.y, z = pos.z },
				forward = new VECTOR { z = 1f },
				up = new VECTOR { y = 1f },
			};
		}

		public static ATTRIBUTES_3D To3DAttributes(this Transform transform)
		{
			Vector3 p = transform.position, f = transform.forward, u = transform.up;
			return new ATTRIBUTES_3D
			{
				position = new VECTOR { x = p.x, y = p.y, z = p.z },
				forward = new VECTOR { x = f.x, y = f.y, z = f.z },
				up = new VECTOR { x = u.x, y = u.y, z = u.z },
			};
		}
	}
}
