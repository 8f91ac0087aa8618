// Stands in for Unity.Mathematics (int2).
using System;

namespace Unity.Mathematics
{
	[Serializable]
	public partial struct int2 : IEquatable<int2>
	{
		public int x, y;

		public int2(int x, int y) { this.x = x; this.y = y; }

		public static int2 operator +(int2 a, int2 b) { return new int2(a.x + b.x, a.y + b.y); }
		public static int2 operator -(int2 a, int2 b) { return new int2(a.x - b.x, a.y - b.y); }
		public static bool operator ==(int2 a, int2 b) { return a.x == b.x && a.y == b.y; }
		public static bool operator !=(int2 a, int2 b) { return !(a == b); }

		public bool Equals(int2 other) { return this == other; }
		public override bool Equals(object o) { return o is int2 v && this == v; }
		/// <summary>
		/// Hash codes here differ from Unity's int2, which hashes with math.hash.
		/// </summary>
		public override int GetHashCode() { return HashCode.Combine(x, y); }
		public override string ToString() { return "int2(" + x + ", " + y + ")"; }
	}
}
