/// <summary>
/// The axis a face is perpendicular to.
/// </summary>
public enum FaceAxis
{
	X,
	Y,
	Z
}
