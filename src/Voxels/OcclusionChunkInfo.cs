namespace Voxels.Occlusion
{
	/// <summary>
	/// Which faces of a chunk column can be seen through from which others, one bit per pair of
	/// faces in val. An empty column passes every pair; an obstructed one passes none.
	/// </summary>
	[System.Serializable]
	public struct OcclusionChunkInfo
	{
		private const byte FRONT_TO_BACK = 1 << 0;
		private const byte FRONT_TO_LEFT = 1 << 1;
		private const byte FRONT_TO_RIGHT = 1 << 2;
		private const byte BACK_TO_LEFT = 1 << 3;
		private const byte BACK_TO_RIGHT = 1 << 4;
		private const byte LEFT_TO_RIGHT = 1 << 5;
		private const byte ALL = FRONT_TO_BACK | FRONT_TO_LEFT | FRONT_TO_RIGHT | BACK_TO_LEFT | BACK_TO_RIGHT | LEFT_TO_RIGHT;

		public byte val;

		public bool frontToBack => (val & FRONT_TO_BACK) != 0;
		public bool frontToLeft => (val & FRONT_TO_LEFT) != 0;
		public bool frontToRight => (val & FRONT_TO_RIGHT) != 0;
		public bool backToLeft => (val & BACK_TO_LEFT) != 0;
		public bool backToRight => (val & BACK_TO_RIGHT) != 0;
		public bool leftToRight => (val & LEFT_TO_RIGHT) != 0;
		/// <summary>
		/// No pair of faces can see through the column.
		/// </summary>
		public bool isCompletelyObstructed => (val & ALL) == 0;

		public static OcclusionChunkInfo GetEmptyInfo()
		{
			return new OcclusionChunkInfo { val = ALL };
		}

		public static OcclusionChunkInfo GetObstructedInfo()
		{
			return new OcclusionChunkInfo { val = 0 };
		}
	}
}
