// Stands in for Unity.Mathematics (int3).
using System;

namespace Unity.Mathematics
{
	[Serializable]
	public partial struct int3 : IEquatable<int3>
	{
		public int x, y, z;

		public int3(int x, int y, int z) { this.x = x; this.y = y; this.z = z; }

		public static int3 operator +(int3 a, int3 b) { return new int3(a.x + b.x, a.y + b.y, a.z + b.z); }
		public static int3 operator -(int3 a, int3 b) { return new int3(a.x - b.x, a.y - b.y, a.z - b.z); }
		public static bool operator ==(int3 a, int3 b) { return a.x == b.x && a.y == b.y && a.z == b.z; }
		public static bool operator !=(int3 a, int3 b) { return !(a == b); }

		public bool Equals(int3 other) { return this == other; }
		public override bool Equals(object o) { return o is int3 v && this == v; }
		/// <summary>
		/// Hash codes here differ from Unity's int3, which hashes with math.hash.
		/// </summary>
		public override int GetHashCode() { return HashCode.Combine(x, y, z); }
		public override string ToString() { return "int3(" + x + ", " + y + ", " + z + ")"; }
	}
}
