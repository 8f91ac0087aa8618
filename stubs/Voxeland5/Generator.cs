// Stands in for the Voxeland 5 plug-in (Generator).
using System;

namespace Voxeland5
{
	/// <summary>
	/// Gives the block of a position nothing has been written to. Planar: blockType below level,
	/// empty above. CompressedCache: empty (the game writes its own cached chunks in).
	/// </summary>
	[Serializable]
	public class Generator
	{
		public enum GeneratorType { Planar, CompressedCache }

		[Serializable]
		public class PlanarGenerator
		{
			public int level;
			public byte blockType;
		}

		[Serializable]
		public class CompressedCacheGenerator
		{
			public bool isEditor = true;
		}

		public GeneratorType generatorType = GeneratorType.CompressedCache;
		public PlanarGenerator planarGen = new PlanarGenerator();
		public CompressedCacheGenerator compressedGen = new CompressedCacheGenerator();

		internal Generator Copy()
		{
			var copy = new Generator { generatorType = generatorType };
			copy.planarGen.level = planarGen.level;
			copy.planarGen.blockType = planarGen.blockType;
			copy.compressedGen.isEditor = compressedGen.isEditor;
			return copy;
		}

		internal byte Generate(int x, int y, int z)
		{
			if (generatorType == GeneratorType.Planar && y < planarGen.level)
				return planarGen.blockType;
			return Data.emptyByte;
		}
	}
}
