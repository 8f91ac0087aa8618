// Stands in for the Voxeland 5 plug-in (CoordDir).
using System;
using UnityEngine;

namespace Voxeland5
{
	/// <summary>
	/// A block and one of its faces: dir 0 up (+y), 1 down, 2 right (+x), 3 left, 4 forward (+z),
	/// 5 back. A dir above 5 means no face (nothing was hit).
	/// </summary>
	[Serializable]
	public struct CoordDir
	{
		internal const byte none = 255;

		public int x;
		public int y;
		public int z;
		public byte dir;

		public CoordDir(bool exists)
		{
			x = 0;
			y = 0;
			z = 0;
			dir = exists ? (byte)0 : none;
		}

		internal CoordDir(int x, int y, int z, byte dir)
		{
			this.x = x;
			this.y = y;
			this.z = z;
			this.dir = dir;
		}

		internal bool exists { get { return dir <= 5; } }

		/// <summary>The block position as a vector (block x, y, z).</summary>
		public Vector3 pos { get { return new Vector3(x, y, z); } }

		/// <summary>The neighbouring block across the face, facing back (up pairs with down, and so on).</summary>
		public CoordDir opposite
		{
			get
			{
				if (!exists)
					return this;
				switch (dir)
				{
					case 0: return new CoordDir(x, y + 1, z, 1);
					case 1: return new CoordDir(x, y - 1, z, 0);
					case 2: return new CoordDir(x + 1, y, z, 3);
					case 3: return new CoordDir(x - 1, y, z, 2);
					case 4: return new CoordDir(x, y, z + 1, 5);
					default: return new CoordDir(x, y, z - 1, 4);
				}
			}
		}

		public static implicit operator CoordDir(Coord c)
		{
			return new CoordDir(c.x, c.y, c.z, 0);
		}

		public override string ToString() { return "(" + x + ", " + y + ", " + z + ") dir " + dir; }
	}
}
