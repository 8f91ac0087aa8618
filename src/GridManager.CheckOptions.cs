public partial class GridManager
{
	/// <summary>
	/// The checks a build position is put through, as flags. The same flags report which checks
	/// failed; CheckCoordOutOfBounds is only reported, never skipped.
	/// </summary>
	[System.Flags]
	public enum CheckOptions
	{
		None = 0,
		CheckVoxels = 1 << 0,
		CheckWater = 1 << 1,
		CheckProtected = 1 << 2,
		CheckPlayer = 1 << 3,
		CheckObstruction = 1 << 4,
		CheckOthersClearance = 1 << 5,
		CheckPersonalClearance = 1 << 6,
		CheckOtherMachines = 1 << 7,
		CheckCoordOutOfBounds = 1 << 8,
		ALL = CheckVoxels | CheckWater | CheckProtected | CheckPlayer | CheckObstruction | CheckOthersClearance | CheckPersonalClearance | CheckOtherMachines | CheckCoordOutOfBounds,
		// Machines that may stand in water: every check but the water one.
		WATER_PLACEABLE = ALL & ~CheckWater,
		// Structures count their voxel overlap themselves: every check but the voxel one.
		STRUCTURE_DEFAULT = ALL & ~CheckVoxels
	}
}
