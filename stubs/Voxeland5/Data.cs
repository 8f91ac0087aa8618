// Stands in for the Voxeland 5 plug-in (Data).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Voxeland5
{
	/// <summary>
	/// The terrain's blocks, one byte each (a block type index; emptyByte is air, maxByte is no type). Blocks written are kept in 32-block areas; the rest come from the generator.
	/// </summary>
	public class Data : ScriptableObject
	{
		/// <summary>Block types from here up to emptyByte are built (constructor) blocks, not natural ground.</summary>
		public const byte constructorByte = 200;
		public const byte emptyByte = 254;
		public const byte maxByte = 255;

		const int blockSize = 32;

		public int areaSize = 512;
		public Generator generator = new Generator();

		Dictionary<Coord, byte[]> areas = new Dictionary<Coord, byte[]>();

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
			generator.generatorType = Generator.GeneratorType.Planar;
			generator.planarGen.level = level;
			generator.planarGen.blockType = type;
		}

		static Coord AreaOf(int x, int y, int z, out int index)
		{
			int ax = FloorDiv(x), ay = FloorDiv(y), az = FloorDiv(z);
			index = (x - ax * blockSize) + ((y - ay * blockSize) + (z - az * blockSize) * blockSize) * blockSize;
			return new Coord(ax, ay, az);
		}

		static int FloorDiv(int v)
		{
			return v >= 0 ? v / blockSize : (v - blockSize + 1) / blockSize;
		}

		byte[] NewArea(Coord key)
		{
			var blocks = new byte[blockSize * blockSize * blockSize];
			int i = 0;
			for (int z = 0; z < blockSize; z++)
				for (int y = 0; y < blockSize; y++)
					for (int x = 0; x < blockSize; x++, i++)
						blocks[i] = generator.Generate(key.x * blockSize + x, key.y * blockSize + y, key.z * blockSize + z);
			areas.Add(key, blocks);
			return blocks;
		}
	}
}
