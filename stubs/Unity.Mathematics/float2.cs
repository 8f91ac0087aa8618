// Stands in for Unity.Mathematics (float2).
using System;

namespace Unity.Mathematics
{
	[Serializable]
	public partial struct float2 : IEquatable<float2>
	{
		public float x, y;

		public float2(float x, float y) { this.x = x; this.y = y; }
		public float2(float v) { x = v; y = v; }

		public static implicit operator float2(float v) { return new float2(v); }
		public static implicit operator float2(UnityEngine.Vector2 v) { return new float2(v.x, v.y); }
		public static implicit operator UnityEngine.Vector2(float2 v) { return new UnityEngine.Vector2(v.x, v.y); }

		public static float2 operator +(float2 a, float2 b) { return new float2(a.x + b.x, a.y + b.y); }
		public static float2 operator -(float2 a, float2 b) { return new float2(a.x - b.x, a.y - b.y); }
		public static float2 operator *(float2 a, float2 b) { return new float2(a.x * b.x, a.y * b.y); }
		public static float2 operator /(float2 a, float2 b) { return new float2(a.x / b.x, a.y / b.y); }
		public static float2 operator -(float2 a) { return new float2(-a.x, -a.y); }

		public bool Equals(float2 other) { return x == other.x && y == other.y; }
		public override bool Equals(object o) { return o is float2 v && Equals(v); }
		public override int GetHashCode() { return HashCode.Combine(x, y); }
		public override string ToString() { return "float2(" + x + "f, " + y + "f)"; }
	}
}
