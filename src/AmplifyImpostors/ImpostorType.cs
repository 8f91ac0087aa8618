/*
 * Three impostor shapes with explicit values 0 to 2; Spherical is the default.
 */
namespace AmplifyImpostors
{
	public enum ImpostorType
	{
		Spherical = 0,
		Octahedron = 1,
		HemiOctahedron = 2
	}
}
