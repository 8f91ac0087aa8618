// Stands in for Unity's UnityEngine.Rect (2D rectangle).
using System;

namespace UnityEngine
{
	[Serializable]
	public partial struct Rect
	{
	}
}
