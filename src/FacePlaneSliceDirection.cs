/// <summary>
/// Which part of a face plane a slice keeps.
/// </summary>
public enum FacePlaneSliceDirection
{
	None,
	Left,
	Right,
	Up,
	Down,
	Center
}
