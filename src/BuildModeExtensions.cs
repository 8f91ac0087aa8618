/// <summary>
/// Helpers on build modes and build-mode masks.
/// </summary>
public static class BuildModeExtensions
{
	/// <summary>
	/// The bit index of a mode (Default is 0); -1 for None.
	/// </summary>
	public static int ToIndex(this BuilderInfo.BuildMode mode)
	{
		int bits = (int)mode;
		if (bits == 0) return -1;
		int index = 0;
		while ((bits >>= 1) != 0) index++;
		return index;
	}

	public static bool IsHorizontal(this BuilderInfo.BuildMode mode)
	{
		return mode == BuilderInfo.BuildMode.HorizontalPlane || mode == BuilderInfo.BuildMode.HorizontalLine
			|| mode == BuilderInfo.BuildMode.HorizontalLineForcedX || mode == BuilderInfo.BuildMode.HorizontalLineForcedZ;
	}

	public static bool IsDiagonal(this BuilderInfo.BuildMode mode)
	{
		return mode == BuilderInfo.BuildMode.DiagonalPlane || mode == BuilderInfo.BuildMode.DiagonalLine;
	}

	public static bool IsDiagonal(this BuilderInfo.BuildModeMask mask)
	{
		return (mask & (BuilderInfo.BuildModeMask.DiagonalPlane | BuilderInfo.BuildModeMask.DiagonalLine)) != 0;
	}

	/// <summary>
	/// Whether the mask allows any mode beside the single placement of Default.
	/// </summary>
	public static bool CanBeMultiPlaced(this BuilderInfo.BuildModeMask mask)
	{
		return (mask & ~BuilderInfo.BuildModeMask.Default) != 0;
	}
}
