// Stands in for Unity's UnityEngine.Vector3Int (3D integer vector).
using System;

namespace UnityEngine
{
	[Serializable]
	public partial struct Vector3Int : IEquatable<Vector3Int>
	{
		public int x, y, z;

		public Vector3Int(int x, int y, int z) { this.x = x; this.y = y; this.z = z; }
		public Vector3Int(int x, int y) { this.x = x; this.y = y; this.z = 0; }

		public static Vector3Int zero { get { return new Vector3Int(0, 0, 0); } }
		public static Vector3Int one { get { return new Vector3Int(1, 1, 1); } }
		public static Vector3Int up { get { return new Vector3Int(0, 1, 0); } }
		public static Vector3Int down { get { return new Vector3Int(0, -1, 0); } }
		public static Vector3Int left { get { return new Vector3Int(-1, 0, 0); } }
		public static Vector3Int right { get { return new Vector3Int(1, 0, 0); } }
		public static Vector3Int forward { get { return new Vector3Int(0, 0, 1); } }
		public static Vector3Int back { get { return new Vector3Int(0, 0, -1); } }

		public int this[int index]
		{
			get
			{
				switch (index)
				{
					case 0: return x;
					case 1: return y;
					case 2: return z;
					default: throw new IndexOutOfRangeException("Invalid Vector3Int index " + index);
				}
			}
			set
			{
				switch (index)
				{
					case 0: x = value; break;
					case 1: y = value; break;
					case 2: z = value; break;
					default: throw new IndexOutOfRangeException("Invalid Vector3Int index " + index);
				}
			}
		}

		public int sqrMagnitude { get { return x * x + y * y + z * z; } }
		public float magnitude { get { return (float)Math.Sqrt(x * x + y * y + z * z); } }

		public void Set(int newX, int newY, int newZ) { x = newX; y = newY; z = newZ; }
		public void Clamp(Vector3Int min, Vector3Int max)
		{
			x = Math.Min(max.x, Math.Max(min.x, x));
			y = Math.Min(max.y, Math.Max(min.y, y));
			z = Math.Min(max.z, Math.Max(min.z, z));
		}

		public static float Distance(Vector3Int a, Vector3Int b) { return (a - b).magnitude; }
		public static Vector3Int Min(Vector3Int a, Vector3Int b) { return new Vector3Int(Math.Min(a.x, b.x), Math.Min(a.y, b.y), Math.Min(a.z, b.z)); }
		public static Vector3Int Max(Vector3Int a, Vector3Int b) { return new Vector3Int(Math.Max(a.x, b.x), Math.Max(a.y, b.y), Math.Max(a.z, b.z)); }
		public static Vector3Int Scale(Vector3Int a, Vector3Int b) { return new Vector3Int(a.x * b.x, a.y * b.y, a.z * b.z); }
		public static Vector3Int FloorToInt(Vector3 v) { return new Vector3Int(Mathf.FloorToInt(v.x), Mathf.FloorToInt(v.y), Mathf.FloorToInt(v.z)); }
		public static Vector3Int CeilToInt(Vector3 v) { return new Vector3Int(Mathf.CeilToInt(v.x), Mathf.CeilToInt(v.y), Mathf.CeilToInt(v.z)); }
		public static Vector3Int RoundToInt(Vector3 v) { return new Vector3Int(Mathf.RoundToInt(v.x), Mathf.RoundToInt(v.y), Mathf.RoundToInt(v.z)); }

		public static Vector3Int operator +(Vector3Int a, Vector3Int b) { return new Vector3Int(a.x + b.x, a.y + b.y, a.z + b.z); }
		public static Vector3Int operator -(Vector3Int a, Vector3Int b) { return new Vector3Int(a.x - b.x, a.y - b.y, a.z - b.z); }
		public static Vector3Int operator -(Vector3Int a) { return new Vector3Int(-a.x, -a.y, -a.z); }
		public static Vector3Int operator *(Vector3Int a, Vector3Int b) { return new Vector3Int(a.x * b.x, a.y * b.y, a.z * b.z); }
		public static Vector3Int operator *(Vector3Int a, int b) { return new Vector3Int(a.x * b, a.y * b, a.z * b); }
		public static Vector3Int operator *(int b, Vector3Int a) { return new Vector3Int(a.x * b, a.y * b, a.z * b); }
		public static Vector3Int operator /(Vector3Int a, int b) { return new Vector3Int(a.x / b, a.y / b, a.z / b); }
		public static bool operator ==(Vector3Int a, Vector3Int b) { return a.x == b.x && a.y == b.y && a.z == b.z; }
		public static bool operator !=(Vector3Int a, Vector3Int b) { return !(a == b); }

		public static implicit operator Vector3(Vector3Int v) { return new Vector3(v.x, v.y, v.z); }
		public static explicit operator Vector2Int(Vector3Int v) { return new Vector2Int(v.x, v.y); }

		public bool Equals(Vector3Int other) { return this == other; }
		public override bool Equals(object other) { return other is Vector3Int v && this == v; }
		public override int GetHashCode()
		{
			unchecked
			{
				int h = x * 73856093;
				h ^= y * 19349663;
				h ^= z * 83492791;
				return h;
			}
		}
		public override string ToString() { return "(" + x + ", " + y + ", " + z + ")"; }
	}
}
