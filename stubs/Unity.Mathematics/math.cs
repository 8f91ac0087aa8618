// Stands in for Unity.Mathematics (the math function class).
using System;

namespace Unity.Mathematics
{
	public static partial class math
	{
		public static int min(int a, int b) { return a < b ? a : b; }
		public static int max(int a, int b) { return a > b ? a : b; }
		/// <summary>
		/// A NaN second argument comes back as the result in this stub, while Unity's float min and
		/// max return the first argument then.
		/// </summary>
		public static float min(float a, float b) { return a < b ? a : b; }
		public static float max(float a, float b) { return a > b ? a : b; }
		public static int2 min(int2 a, int2 b) { return new int2(min(a.x, b.x), min(a.y, b.y)); }
		public static int2 max(int2 a, int2 b) { return new int2(max(a.x, b.x), max(a.y, b.y)); }
		public static int3 min(int3 a, int3 b) { return new int3(min(a.x, b.x), min(a.y, b.y), min(a.z, b.z)); }
		public static int3 max(int3 a, int3 b) { return new int3(max(a.x, b.x), max(a.y, b.y), max(a.z, b.z)); }
		public static float3 min(float3 a, float3 b) { return new float3(min(a.x, b.x), min(a.y, b.y), min(a.z, b.z)); }
		public static float3 max(float3 a, float3 b) { return new float3(max(a.x, b.x), max(a.y, b.y), max(a.z, b.z)); }

		public static int clamp(int x, int a, int b) { return max(a, min(b, x)); }
		public static float clamp(float x, float a, float b) { return max(a, min(b, x)); }
		public static int2 clamp(int2 x, int2 a, int2 b) { return max(a, min(b, x)); }

		public static float lerp(float x, float y, float s) { return x + s * (y - x); }
		public static float3 lerp(float3 x, float3 y, float s) { return x + s * (y - x); }

		static float dot(float3 a, float3 b) { return a.x * b.x + a.y * b.y + a.z * b.z; }
		static float dot(float4 a, float4 b) { return a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w; }
		static float lengthsq(float3 v) { return dot(v, v); }
		public static float distancesq(float3 a, float3 b) { return lengthsq(b - a); }

		public static float4 mul(float4x4 m, float4 v) { return m.c0 * v.x + m.c1 * v.y + m.c2 * v.z + m.c3 * v.w; }
		public static float4x4 mul(float4x4 a, float4x4 b) { return new float4x4(mul(a, b.c0), mul(a, b.c1), mul(a, b.c2), mul(a, b.c3)); }

		// Point through the full matrix (w = 1, no projective divide).
		public static float3 transform(float4x4 m, float3 p) { return mul(m, new float4(p, 1f)).xyz; }
		// Direction through the matrix's 3x3 part (no translation).
		public static float3 rotate(float4x4 m, float3 v) { return mul(m, new float4(v, 0f)).xyz; }

		public static quaternion mul(quaternion a, quaternion b)
		{
			float4 p = a.value, q = b.value;
			return new quaternion(
				p.w * q.x + p.x * q.w + p.y * q.z - p.z * q.y,
				p.w * q.y + p.y * q.w + p.z * q.x - p.x * q.z,
				p.w * q.z + p.z * q.w + p.x * q.y - p.y * q.x,
				p.w * q.w - p.x * q.x - p.y * q.y - p.z * q.z);
		}

		// Rotates a vector by a unit quaternion.
		public static float3 mul(quaternion q, float3 v)
		{
			float3 u = new float3(q.value.x, q.value.y, q.value.z);
			float3 t = 2f * cross(u, v);
			return v + q.value.w * t + cross(u, t);
		}

		static float3 cross(float3 a, float3 b) { return new float3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x); }

		static quaternion normalize(quaternion q)
		{
			float4 v = q.value;
			float len = (float)Math.Sqrt(dot(v, v));
			if (len < 1e-30f) return quaternion.identity;
			return new quaternion(v * (1f / len));
		}

		// Spherical interpolation along the shorter arc.
		public static quaternion slerp(quaternion q1, quaternion q2, float t)
		{
			float4 a = q1.value, b = q2.value;
			float d = dot(a, b);
			if (d < 0f)
			{
				b = b * -1f;
				d = -d;
			}
			if (d < 0.9995f)
			{
				double angle = Math.Acos(d);
				double invSin = 1.0 / Math.Sin(angle);
				float w1 = (float)(Math.Sin(angle * (1.0 - t)) * invSin);
				float w2 = (float)(Math.Sin(angle * t) * invSin);
				return new quaternion(a * w1 + b * w2);
			}
			return normalize(new quaternion(a + (b - a) * t));
		}
	}
}
