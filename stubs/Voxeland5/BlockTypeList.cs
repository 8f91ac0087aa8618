// Stands in for the Voxeland 5 plug-in (the terrain's list of block types).
using System;
using UnityEngine;

namespace Voxeland5
{
	/// <summary>
	/// The terrain's block types and the texture arrays drawn from. The types are the game's
	/// BlockType (src/Voxeland5), which this assembly cannot name, so array is typed object[].
	/// </summary>
	[Serializable]
	public class BlockTypeList
	{
		public object[] array = new object[0];

		public Texture2DArray mainTexArray;
		public Texture2DArray bumpMapArray;
		public Texture2DArray emissionMapArray;

		/// <summary>The arrays the material samples, made from the ones above by RefreshArrays.</summary>
		public Texture2DArray mainTexArrDec;
		public Texture2DArray bumpTexArrDec;
		public Texture2DArray emissionTexArrDec;

		/// <summary>
		/// Makes the sampled arrays that are missing. Textures hold no pixels here, so the source
		/// arrays serve as they are; the material is not changed.
		/// </summary>
		public void RefreshArrays(Material material)
		{
			if (mainTexArrDec == null)
				mainTexArrDec = mainTexArray;
			if (bumpTexArrDec == null)
				bumpTexArrDec = bumpMapArray;
			if (emissionTexArrDec == null)
				emissionTexArrDec = emissionMapArray;
		}

		internal BlockTypeList Copy()
		{
			var copy = (BlockTypeList)MemberwiseClone();
			copy.array = (object[])array.Clone();
			return copy;
		}
	}
}
