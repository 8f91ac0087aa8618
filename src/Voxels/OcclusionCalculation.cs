using System.Collections.Generic;

namespace Voxels.Occlusion
{
	/// <summary>
	/// Occlusion state of the level's chunk columns: occlusionFlags holds one OcclusionChunkInfo per
	/// chunk column, and colFlagData one bit per sub-column (numColumnsPerChunk squared bits per
	/// chunk column, rounded up to whole bytes) that is set while the sub-column is filled. Digging
	/// a voxel opens its sub-column, and a chunk column with an open sub-column can be seen through.
	/// </summary>
	public struct OcclusionCalculation
	{
		private const int CHUNK_SIZE = 30;

		public OcclusionChunkInfo[] occlusionFlags;
		public byte[] colFlagData;
		public int startingChunk;
		public int numColumnsPerChunk;
		// Chunk columns dug into since the last RebuildAllModifiedChunks.
		private HashSet<int> modifiedColumns;

		public void Init(int newStartingChunk, int newNumColumnsPerChunk)
		{
			startingChunk = newStartingChunk;
			numColumnsPerChunk = newNumColumnsPerChunk;
			occlusionFlags = new OcclusionChunkInfo[0];
			colFlagData = new byte[0];
			modifiedColumns = new HashSet<int>();
		}

		private int BytesPerChunk
		{
			get
			{
				int bits = numColumnsPerChunk * numColumnsPerChunk;
				return bits / 8 + ((bits % 8) > 0 ? 1 : 0);
			}
		}

		/// <summary>
		/// indexWithinChunk is x + y*30 + z*900 inside the chunk; only x and z pick the sub-column.
		/// </summary>
		public void UpdateOcclusionForDig(in int colIndex, in int indexWithinChunk)
		{
			if (colIndex < 0 || numColumnsPerChunk <= 0)
			{
				return;
			}
			int columnSize = CHUNK_SIZE / numColumnsPerChunk;
			int x = indexWithinChunk % CHUNK_SIZE;
			int z = indexWithinChunk / (CHUNK_SIZE * CHUNK_SIZE);
			int bit = (z / columnSize) * numColumnsPerChunk + (x / columnSize);
			int byteIndex = colIndex * BytesPerChunk + bit / 8;
			if (colFlagData != null && byteIndex < colFlagData.Length)
			{
				colFlagData[byteIndex] &= (byte)~(1 << (bit % 8));
			}
			if (modifiedColumns == null)
			{
				modifiedColumns = new HashSet<int>();
			}
			modifiedColumns.Add(colIndex);
		}

		/// <summary>
		/// Recomputes the flags of every chunk column dug into since the last rebuild: a column with
		/// an open sub-column becomes see-through, one still filled keeps its flags.
		/// </summary>
		public void RebuildAllModifiedChunks()
		{
			if (modifiedColumns == null || modifiedColumns.Count == 0)
			{
				return;
			}
			int bits = numColumnsPerChunk * numColumnsPerChunk;
			foreach (int colIndex in modifiedColumns)
			{
				if (occlusionFlags == null || colIndex >= occlusionFlags.Length)
				{
					continue;
				}
				int firstByte = colIndex * BytesPerChunk;
				bool hasOpenColumn = colFlagData == null || firstByte + BytesPerChunk > colFlagData.Length;
				for (int bit = 0; bit < bits && !hasOpenColumn; bit++)
				{
					hasOpenColumn = (colFlagData[firstByte + bit / 8] & (1 << (bit % 8))) == 0;
				}
				if (hasOpenColumn)
				{
					occlusionFlags[colIndex] = OcclusionChunkInfo.GetEmptyInfo();
				}
			}
			modifiedColumns.Clear();
		}

		/// <summary>
		/// A range packs the start index above bit 15 and the count in the low 15 bits, inclusive.
		/// </summary>
		public void UpdateOcclusionForDigRange(int colIndex, List<uint> ranges)
		{
			for (int r = 0; r < ranges.Count; r++)
			{
				int start = (int)(ranges[r] >> 15);
				int count = (int)(ranges[r] & 32767);
				for (int i = start; i <= start + count; i++)
				{
					UpdateOcclusionForDig(in colIndex, in i);
				}
			}
		}
	}
}
