/*
 * Scale steps whose value equals the fraction's denominator: Half 2, Quarter 4, Eighth 8.
 */
namespace AmplifyImpostors
{
	public enum TextureScale
	{
		Full = 1,
		Half = 2,
		Quarter = 4,
		Eighth = 8,
	}
}
