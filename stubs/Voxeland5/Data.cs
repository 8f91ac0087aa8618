// Stands in for the Voxeland 5 plug-in (Data).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Voxeland5
{
	/// <summary>
	/// The terrain's blocks, one byte each (a block type index; emptyByte is air, maxByte is no
	/// type). Blocks written are kept in cubic areas of areaSize blocks a side (32 when areaSize is
	/// over 64), fixed at the first write; the rest come from the generator.
	/// </summary>
	public class Data : ScriptableObject
	{
		/// <summary>Block types from here up to emptyByte are built (constructor) blocks, not natural ground.</summary>
		public const byte constructorByte = 200;
		public const byte emptyByte = 254;
		public const byte maxByte = 255;

		public int areaSize = 512;
		public Generator generator = new Generator();

		Dictionary<Coord, byte[]> areas = new Dictionary<Coord, byte[]>();
		int side;

		void Awake()
		{
			// A copy made by Instantiate gets its own blocks, as a copied asset would.
			areas = new Dictionary<Coord, byte[]>(areas);
			foreach (var key in new List<Coord>(areas.Keys))
				areas[key] = (byte[])areas[key].Clone();
			generator = generator == null ? new Generator() : generator.Copy();
		}

		internal byte GetBlock(int x, int y, int z)
		{
			var key = AreaOf(x, y, z, out int index);
			if (areas.TryGetValue(key, out byte[] blocks))
				return blocks[index];
			return generator.Generate(x, y, z);
		}

		/// <summary>With additive set, an empty block does not clear what is there.</summary>
		public void SetBlock(int x, int y, int z, byte type, bool additive = false)
		{
			if (additive && type == emptyByte)
				return;
			var key = AreaOf(x, y, z, out int index);
			if (!areas.TryGetValue(key, out byte[] blocks))
				blocks = NewArea(key);
			blocks[index] = type;
		}

		/// <summary>Writes the matrix's blocks at its cube; with additive set, its empty blocks are skipped.</summary>
		public void SetMatrix(Matrix3<byte> matrix, bool additive = false)
		{
			var min = matrix.cube.offset;
			var max = matrix.cube.offset + matrix.cube.size;
			int i = 0;
			for (int z = min.z; z < max.z; z++)
				for (int y = min.y; y < max.y; y++)
					for (int x = min.x; x < max.x; x++, i++)
						SetBlock(x, y, z, matrix.array[i], additive);
		}

		/// <summary>Reads the blocks at the matrix's cube into it.</summary>
		public void FillMatrix(Matrix3<byte> matrix)
		{
			var min = matrix.cube.offset;
			var max = matrix.cube.offset + matrix.cube.size;
			int i = 0;
			for (int z = min.z; z < max.z; z++)
				for (int y = min.y; y < max.y; y++)
					for (int x = min.x; x < max.x; x++, i++)
						matrix.array[i] = GetBlock(x, y, z);
		}

		/// <summary>Forgets every block written; from now on the ground is type up to level, air above.</summary>
		public void FillPlanar(int level, byte type)
		{
			areas.Clear();
			side = 0;
			generator.generatorType = Generator.GeneratorType.Planar;
			generator.planarGen.level = level;
			generator.planarGen.blockType = type;
		}

		Coord AreaOf(int x, int y, int z, out int index)
		{
			if (side == 0)
				side = areaSize > 0 && areaSize <= 64 ? areaSize : 32;
			int ax = FloorDiv(x), ay = FloorDiv(y), az = FloorDiv(z);
			index = (x - ax * side) + ((y - ay * side) + (z - az * side) * side) * side;
			return new Coord(ax, ay, az);
		}

		int FloorDiv(int v)
		{
			return v >= 0 ? v / side : (v - side + 1) / side;
		}

		byte[] NewArea(Coord key)
		{
			var blocks = new byte[side * side * side];
			int i = 0;
			for (int z = 0; z < side; z++)
				for (int y = 0; y < side; y++)
					for (int x = 0; x < side; x++, i++)
						blocks[i] = generator.Generate(key.x * side + x, key.y * side + y, key.z * side + z);
			areas.Add(key, blocks);
			return blocks;
		}
	}
}
