// Stands in for Unity's transform math (internal helpers over the Vector3/Quaternion fields, used by Transform).
using System;

namespace UnityEngine
{
	internal static class TransformMath
	{
		public static Vector3 V(float x, float y, float z) { Vector3 v = default(Vector3); v.x = x; v.y = y; v.z = z; return v; }
		public static Quaternion Q(float x, float y, float z, float w) { Quaternion q = default(Quaternion); q.x = x; q.y = y; q.z = z; q.w = w; return q; }
		public static readonly Quaternion Identity = Q(0, 0, 0, 1);
		public static readonly Vector3 One = V(1, 1, 1);

		public static Vector3 Add(Vector3 a, Vector3 b) { return V(a.x + b.x, a.y + b.y, a.z + b.z); }
		public static Vector3 Sub(Vector3 a, Vector3 b) { return V(a.x - b.x, a.y - b.y, a.z - b.z); }
		public static Vector3 Scale(Vector3 a, Vector3 b) { return V(a.x * b.x, a.y * b.y, a.z * b.z); }
		public static Vector3 Mul(Vector3 a, float s) { return V(a.x * s, a.y * s, a.z * s); }
		public static float Dot(Vector3 a, Vector3 b) { return a.x * b.x + a.y * b.y + a.z * b.z; }
		public static Vector3 Cross(Vector3 a, Vector3 b) { return V(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x); }
		public static float Length(Vector3 a) { return (float)Math.Sqrt(Dot(a, a)); }

		public static Vector3 Normalize(Vector3 a)
		{
			float l = Length(a);
			return l > 1e-5f ? Mul(a, 1f / l) : V(0, 0, 0);
		}

		public static Vector3 InvScale(Vector3 a, Vector3 s)
		{
			return V(s.x != 0 ? a.x / s.x : 0, s.y != 0 ? a.y / s.y : 0, s.z != 0 ? a.z / s.z : 0);
		}

		public static Quaternion Mul(Quaternion a, Quaternion b)
		{
			return Q(
				a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
				a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z,
				a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x,
				a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
		}

		public static Quaternion Normalize(Quaternion q)
		{
			float l = (float)Math.Sqrt(q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w);
			if (l < 1e-8f) return Identity;
			return Q(q.x / l, q.y / l, q.z / l, q.w / l);
		}

		public static Quaternion Inverse(Quaternion q)
		{
			float n = q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w;
			if (n < 1e-12f) return Identity;
			return Q(-q.x / n, -q.y / n, -q.z / n, q.w / n);
		}

		public static Vector3 Rotate(Quaternion q, Vector3 v)
		{
			float x = q.x * 2f, y = q.y * 2f, z = q.z * 2f;
			float xx = q.x * x, yy = q.y * y, zz = q.z * z;
			float xy = q.x * y, xz = q.x * z, yz = q.y * z;
			float wx = q.w * x, wy = q.w * y, wz = q.w * z;
			return V(
				(1f - (yy + zz)) * v.x + (xy - wz) * v.y + (xz + wy) * v.z,
				(xy + wz) * v.x + (1f - (xx + zz)) * v.y + (yz - wx) * v.z,
				(xz - wy) * v.x + (yz + wx) * v.y + (1f - (xx + yy)) * v.z);
		}

		static Quaternion AxisAngle(float ax, float ay, float az, float deg)
		{
			double h = deg * Math.PI / 360.0;
			float s = (float)Math.Sin(h);
			return Q(ax * s, ay * s, az * s, (float)Math.Cos(h));
		}

		// Unity's Euler order: Z first, then X, then Y (in world axes).
		public static Quaternion Euler(Vector3 e)
		{
			return Mul(Mul(AxisAngle(0, 1, 0, e.y), AxisAngle(1, 0, 0, e.x)), AxisAngle(0, 0, 1, e.z));
		}

		public static Vector3 ToEuler(Quaternion q)
		{
			q = Normalize(q);
			// rotation matrix terms
			float m12 = 2f * (q.y * q.z - q.w * q.x);
			float sx = -m12;
			double x, y, z;
			if (sx > 0.99999f || sx < -0.99999f)
			{
				x = Math.Asin(Math.Clamp(sx, -1f, 1f));
				float m20 = 2f * (q.x * q.z - q.w * q.y);
				float m00 = 1f - 2f * (q.y * q.y + q.z * q.z);
				y = Math.Atan2(-m20, m00);
				z = 0;
			}
			else
			{
				x = Math.Asin(sx);
				float m02 = 2f * (q.x * q.z + q.w * q.y);
				float m22 = 1f - 2f * (q.x * q.x + q.y * q.y);
				float m10 = 2f * (q.x * q.y + q.w * q.z);
				float m11 = 1f - 2f * (q.x * q.x + q.z * q.z);
				y = Math.Atan2(m02, m22);
				z = Math.Atan2(m10, m11);
			}
			return V(Deg(x), Deg(y), Deg(z));
		}

		static float Deg(double r)
		{
			double d = r * 180.0 / Math.PI;
			if (d < 0) d += 360.0;
			if (d >= 360.0) d -= 360.0;
			return (float)d;
		}

		public static Quaternion LookRotation(Vector3 forward, Vector3 up)
		{
			Vector3 f = Normalize(forward);
			if (Length(f) < 1e-5f) return Identity;
			Vector3 r = Normalize(Cross(up, f));
			if (Length(r) < 1e-5f) r = Normalize(Cross(V(1, 0, 0), f)) ;
			Vector3 u = Cross(f, r);
			float m00 = r.x, m01 = u.x, m02 = f.x;
			float m10 = r.y, m11 = u.y, m12 = f.y;
			float m20 = r.z, m21 = u.z, m22 = f.z;
			float trace = m00 + m11 + m22;
			if (trace > 0f)
			{
				float s = (float)Math.Sqrt(trace + 1f) * 2f;
				return Normalize(Q((m21 - m12) / s, (m02 - m20) / s, (m10 - m01) / s, 0.25f * s));
			}
			if (m00 > m11 && m00 > m22)
			{
				float s = (float)Math.Sqrt(1f + m00 - m11 - m22) * 2f;
				return Normalize(Q(0.25f * s, (m01 + m10) / s, (m02 + m20) / s, (m21 - m12) / s));
			}
			if (m11 > m22)
			{
				float s = (float)Math.Sqrt(1f + m11 - m00 - m22) * 2f;
				return Normalize(Q((m01 + m10) / s, 0.25f * s, (m12 + m21) / s, (m02 - m20) / s));
			}
			float s2 = (float)Math.Sqrt(1f + m22 - m00 - m11) * 2f;
			return Normalize(Q((m02 + m20) / s2, (m12 + m21) / s2, 0.25f * s2, (m10 - m01) / s2));
		}

		public static Quaternion FromToRotation(Vector3 from, Vector3 to)
		{
			Vector3 a = Normalize(from), b = Normalize(to);
			float d = Dot(a, b);
			if (d > 0.999999f) return Identity;
			if (d < -0.999999f)
			{
				Vector3 axis = Cross(V(1, 0, 0), a);
				if (Length(axis) < 1e-5f) axis = Cross(V(0, 1, 0), a);
				axis = Normalize(axis);
				return Q(axis.x, axis.y, axis.z, 0);
			}
			Vector3 c = Cross(a, b);
			return Normalize(Q(c.x, c.y, c.z, 1f + d));
		}
	}
}
