// Stands in for the Voxeland 5 plug-in (Chunk).
namespace Voxeland5
{
	/// <summary>
	/// One square of the terrain, chunkSize blocks on a side. Its mesh is not built (nothing is
	/// drawn), so a chunk is loaded as soon as it exists; version counts its rebuilds.
	/// </summary>
	public class Chunk
	{
		/// <summary>Whether chunks may use their detailed mesh.</summary>
		public static bool HiPolyAllowed = true;

		internal Coord coord;
		internal int size;
		internal int version;

		internal bool loaded { get { return true; } }

		internal Chunk(Coord coord, int size)
		{
			this.coord = coord;
			this.size = size;
		}
	}
}
