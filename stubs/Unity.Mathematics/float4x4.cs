// Stands in for Unity.Mathematics (float4x4: four float4 columns, the same memory layout as UnityEngine.Matrix4x4).
using System;

namespace Unity.Mathematics
{
	[Serializable]
	public partial struct float4x4 : IEquatable<float4x4>
	{
		public float4 c0, c1, c2, c3;

		public float4x4(float4 c0, float4 c1, float4 c2, float4 c3) { this.c0 = c0; this.c1 = c1; this.c2 = c2; this.c3 = c3; }

		public static readonly float4x4 identity = new float4x4(new float4(1f, 0f, 0f, 0f), new float4(0f, 1f, 0f, 0f), new float4(0f, 0f, 1f, 0f), new float4(0f, 0f, 0f, 1f));

		// Translation, rotation and scale: T * R * S.
		public static float4x4 TRS(float3 translation, quaternion rotation, float3 scale)
		{
			float3x3 r = new float3x3(rotation);
			return new float4x4(
				new float4(r.c0 * scale.x, 0f),
				new float4(r.c1 * scale.y, 0f),
				new float4(r.c2 * scale.z, 0f),
				new float4(translation, 1f));
		}

		public static implicit operator float4x4(UnityEngine.Matrix4x4 m) { return new float4x4(m.GetColumn(0), m.GetColumn(1), m.GetColumn(2), m.GetColumn(3)); }
		public static implicit operator UnityEngine.Matrix4x4(float4x4 m) { return new UnityEngine.Matrix4x4(m.c0, m.c1, m.c2, m.c3); }

		public bool Equals(float4x4 other) { return c0.Equals(other.c0) && c1.Equals(other.c1) && c2.Equals(other.c2) && c3.Equals(other.c3); }
		public override bool Equals(object o) { return o is float4x4 v && Equals(v); }
		public override int GetHashCode() { return HashCode.Combine(c0, c1, c2, c3); }
		public override string ToString() { return "float4x4(" + c0 + ", " + c1 + ", " + c2 + ", " + c3 + ")"; }
	}
}
