// Stands in for the Voxeland 5 plug-in (ChunkMesh).
namespace Voxeland5
{
	/// <summary>A chunk's mesh faces, as handed to mesh post-processing (no mesh is built here).</summary>
	public class ChunkMesh
	{
		/// <summary>Four vertex numbers of a face, a to d.</summary>
		public struct FaceNums
		{
			public int a;
			public int b;
			public int c;
			public int d;
		}

		/// <summary>A block face: its block and direction, and the numbers of its centre, corner and side vertices.</summary>
		public struct Face
		{
			public CoordDir coord;
			public int centerNum;
			public FaceNums cornerNums;
			public FaceNums sideNums;
		}
	}
}
