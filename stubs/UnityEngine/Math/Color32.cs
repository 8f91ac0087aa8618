// Stands in for Unity's UnityEngine.Color32 (RGBA color in bytes).
using System;

namespace UnityEngine
{
	[Serializable]
	public partial struct Color32
	{
		public byte r, g, b, a;
	}
}
