// Stands in for Unity.Mathematics (float3).
using System;

namespace Unity.Mathematics
{
	[Serializable]
	public partial struct float3 : IEquatable<float3>
	{
		public float x, y, z;

		public float3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
		public float3(float v) { x = v; y = v; z = v; }
		public float3(float2 xy, float z) { x = xy.x; y = xy.y; this.z = z; }

		public float2 xy { get { return new float2(x, y); } set { x = value.x; y = value.y; } }

		public static implicit operator float3(float v) { return new float3(v); }
		public static implicit operator float3(UnityEngine.Vector3 v) { return new float3(v.x, v.y, v.z); }
		public static implicit operator UnityEngine.Vector3(float3 v) { return new UnityEngine.Vector3(v.x, v.y, v.z); }

		public static float3 operator +(float3 a, float3 b) { return new float3(a.x + b.x, a.y + b.y, a.z + b.z); }
		public static float3 operator -(float3 a, float3 b) { return new float3(a.x - b.x, a.y - b.y, a.z - b.z); }
		public static float3 operator *(float3 a, float3 b) { return new float3(a.x * b.x, a.y * b.y, a.z * b.z); }
		public static float3 operator /(float3 a, float3 b) { return new float3(a.x / b.x, a.y / b.y, a.z / b.z); }
		public static float3 operator *(float3 a, float b) { return new float3(a.x * b, a.y * b, a.z * b); }
		public static float3 operator *(float b, float3 a) { return new float3(a.x * b, a.y * b, a.z * b); }
		public static float3 operator /(float3 a, float b) { return new float3(a.x / b, a.y / b, a.z / b); }
		public static float3 operator -(float3 a) { return new float3(-a.x, -a.y, -a.z); }

		public bool Equals(float3 other) { return x == other.x && y == other.y && z == other.z; }
		public override bool Equals(object o) { return o is float3 v && Equals(v); }
		public override int GetHashCode() { return HashCode.Combine(x, y, z); }
		public override string ToString() { return "float3(" + x + "f, " + y + "f, " + z + "f)"; }
	}
}
