// Stands in for Unity's UnityEngine.Bounds (axis-aligned box).
using System;

namespace UnityEngine
{
	[Serializable]
	public partial struct Bounds
	{
	}
}
