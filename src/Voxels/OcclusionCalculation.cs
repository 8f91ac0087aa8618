using System.Collections.Generic;

namespace Voxels.Occlusion
{
	/// <summary>
	/// Occlusion state of the level's chunk columns: occlusionFlags holds one OcclusionChunkInfo per
	/// chunk column, and colFlagData one bit per sub-column (numColumnsPerChunk squared bits per
	/// chunk column, rounded up to whole bytes) that is set while the sub-column is filled. Digging
	/// a voxel opens its sub-column and marks its chunk column modified; RebuildAllModifiedChunks
	/// then works out, for each modified column, which of its faces the open sub-columns join.
	/// </summary>
	public struct OcclusionCalculation
	{
		private const int CHUNK_SIZE = 30;

		public OcclusionChunkInfo[] occlusionFlags;
		public byte[] colFlagData;
		public int startingChunk;
		public int numColumnsPerChunk;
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
		/// Recomputes the flags of every chunk column dug since the last rebuild. Open sub-columns
		/// that touch each other form a passage; a passage reaching two faces lets the column be
		/// seen through between them. Faces follow the column array: +z is front, -z back, +x right
		/// and -x left; sub-columns are indexed x + z * numColumnsPerChunk as in UpdateOcclusionForDig.
		/// </summary>
		public void RebuildAllModifiedChunks()
		{
			if (modifiedColumns == null || modifiedColumns.Count == 0)
			{
				return;
			}
			int n = numColumnsPerChunk;
			int cells = n * n;
			bool[] visited = new bool[cells];
			Stack<int> stack = new Stack<int>();
			foreach (int colIndex in modifiedColumns)
			{
				if (occlusionFlags == null || colIndex >= occlusionFlags.Length)
				{
					continue;
				}
				int baseByte = colIndex * BytesPerChunk;
				System.Array.Clear(visited, 0, cells);
				byte result = 0;
				for (int startCell = 0; startCell < cells; startCell++)
				{
					if (visited[startCell] || IsFilled(baseByte, startCell))
					{
						continue;
					}
					bool front = false, back = false, left = false, right = false;
					visited[startCell] = true;
					stack.Push(startCell);
					while (stack.Count > 0)
					{
						int cell = stack.Pop();
						int x = cell % n;
						int z = cell / n;
						front |= z == n - 1;
						back |= z == 0;
						right |= x == n - 1;
						left |= x == 0;
						if (x > 0) { Visit(baseByte, cell - 1, visited, stack); }
						if (x < n - 1) { Visit(baseByte, cell + 1, visited, stack); }
						if (z > 0) { Visit(baseByte, cell - n, visited, stack); }
						if (z < n - 1) { Visit(baseByte, cell + n, visited, stack); }
					}
					result |= OcclusionChunkInfo.FromFaces(front, back, left, right).val;
				}
				occlusionFlags[colIndex] = new OcclusionChunkInfo { val = result };
			}
			modifiedColumns.Clear();
		}

		private void Visit(int baseByte, int cell, bool[] visited, Stack<int> stack)
		{
			if (!visited[cell] && !IsFilled(baseByte, cell))
			{
				visited[cell] = true;
				stack.Push(cell);
			}
		}

		/// <summary>
		/// A sub-column whose bit lies beyond the stored data counts as open, as columns beyond the
		/// loaded flags count as empty.
		/// </summary>
		private bool IsFilled(int baseByte, int cell)
		{
			int byteIndex = baseByte + cell / 8;
			if (colFlagData == null || byteIndex >= colFlagData.Length)
			{
				return false;
			}
			return (colFlagData[byteIndex] & (1 << (cell % 8))) != 0;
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
