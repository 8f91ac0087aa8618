/// <summary>
/// The diagonal links of a power conduit, as flags: bits 0-11 are the edges (0-3 on the bottom
/// face, 4-7 on the top face, 8-11 the vertical edges) and bits 12-19 the corners, as
/// ExtensionsForDiagonalsConnections reads them.
/// </summary>
[System.Flags]
public enum DiagonalsConnections
{
	None = 0,
	// bottom face, quadrant 2: y low, z low
	Edge_LY_LZ = 1 << 2,
	// top face, quadrant 0: y high, z high
	Edge_HY_HZ = 1 << 4
}
