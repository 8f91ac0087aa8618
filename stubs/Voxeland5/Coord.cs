// Stands in for the Voxeland 5 plug-in (Coord, CoordCube).
using System;

namespace Voxeland5
{
	/// <summary>A block position or size in the terrain's own block grid.</summary>
	[Serializable]
	public struct Coord : IEquatable<Coord>
	{
		public int x;
		public int y;
		public int z;

		public Coord(int x, int y, int z)
		{
			this.x = x;
			this.y = y;
			this.z = z;
		}

		public static Coord operator +(Coord a, Coord b) { return new Coord(a.x + b.x, a.y + b.y, a.z + b.z); }
		public static Coord operator +(Coord a, int b) { return new Coord(a.x + b, a.y + b, a.z + b); }
		public static Coord operator -(Coord a, int b) { return new Coord(a.x - b, a.y - b, a.z - b); }

		public bool Equals(Coord other) { return x == other.x && y == other.y && z == other.z; }
		public override bool Equals(object obj) { return obj is Coord c && Equals(c); }
		public override int GetHashCode() { return HashCode.Combine(x, y, z); }
		public override string ToString() { return "(" + x + ", " + y + ", " + z + ")"; }
	}

	/// <summary>A box of blocks: its lowest corner (offset) and its size.</summary>
	[Serializable]
	public struct CoordCube
	{
		public Coord offset;
		public Coord size;

		public CoordCube(int x, int y, int z, int sizeX, int sizeY, int sizeZ)
		{
			offset = new Coord(x, y, z);
			size = new Coord(sizeX, sizeY, sizeZ);
		}

		internal int Count { get { return size.x * size.y * size.z; } }

		/// <summary>The array index of a block of the cube: x fastest, then y, then z.</summary>
		public int GetPos(int x, int y, int z)
		{
			return (x - offset.x) + ((y - offset.y) + (z - offset.z) * size.y) * size.x;
		}
	}
}
