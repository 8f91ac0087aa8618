/*
 * Enumerates two cut modes, Automatic and Manual; Automatic is the default.
 */
namespace AmplifyImpostors
{
	public enum CutMode
	{
		Automatic,
		Manual,
	}
}
