// Stands in for Unity.Mathematics (float4).
using System;

namespace Unity.Mathematics
{
	[Serializable]
	public partial struct float4 : IEquatable<float4>
	{
		public float x, y, z, w;

		public float4(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
		public float4(float3 xyz, float w) { x = xyz.x; y = xyz.y; z = xyz.z; this.w = w; }
		public float4(float v) { x = v; y = v; z = v; w = v; }

		public float3 xyz { get { return new float3(x, y, z); } set { x = value.x; y = value.y; z = value.z; } }

		public static implicit operator float4(float v) { return new float4(v); }
		public static implicit operator float4(UnityEngine.Vector4 v) { return new float4(v.x, v.y, v.z, v.w); }
		public static implicit operator UnityEngine.Vector4(float4 v) { return new UnityEngine.Vector4(v.x, v.y, v.z, v.w); }

		public static float4 operator +(float4 a, float4 b) { return new float4(a.x + b.x, a.y + b.y, a.z + b.z, a.w + b.w); }
		public static float4 operator -(float4 a, float4 b) { return new float4(a.x - b.x, a.y - b.y, a.z - b.z, a.w - b.w); }
		public static float4 operator *(float4 a, float4 b) { return new float4(a.x * b.x, a.y * b.y, a.z * b.z, a.w * b.w); }
		public static float4 operator *(float4 a, float b) { return new float4(a.x * b, a.y * b, a.z * b, a.w * b); }
		public static float4 operator *(float b, float4 a) { return new float4(a.x * b, a.y * b, a.z * b, a.w * b); }

		public bool Equals(float4 other) { return x == other.x && y == other.y && z == other.z && w == other.w; }
		public override bool Equals(object o) { return o is float4 v && Equals(v); }
		public override int GetHashCode() { return HashCode.Combine(x, y, z, w); }
		public override string ToString() { return "float4(" + x + "f, " + y + "f, " + z + "f, " + w + "f)"; }
	}
}
