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
		/// No pair of faces can be seen through.
		/// </summary>
		public bool isCompletelyObstructed => val == 0;

		/// <summary>
		/// The pairs joined by one passage that reaches the given faces.
		/// </summary>
		public static OcclusionChunkInfo FromFaces(bool front, bool back, bool left, bool right)
		{
			byte v = 0;
			if (front && back) { v |= FRONT_TO_BACK; }
			if (front && left) { v |= FRONT_TO_LEFT; }
			if (front && right) { v |= FRONT_TO_RIGHT; }
			if (back && left) { v |= BACK_TO_LEFT; }
			if (back && right) { v |= BACK_TO_RIGHT; }
			if (left && right) { v |= LEFT_TO_RIGHT; }
			return new OcclusionChunkInfo { val = v };
		}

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
