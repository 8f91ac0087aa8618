namespace MachineAnimations
{
	/// <summary>
	/// The axes a curve animates, as flags.
	/// </summary>
	[System.Flags]
	public enum CurveAxes
	{
		NONE = 0,
		X = 1,
		Y = 2,
		Z = 4
	}
}
