/*
 * Picks Standard or Custom rendering maps; Standard is 0 and the default.
 */
namespace AmplifyImpostors
{
	public enum RenderingMaps
	{
		Standard = 0,
		Custom = 1,
	}
}
