/*
 * Chooses RGBA or RGB texture channels; RGBA is 0 and the default.
 */
namespace AmplifyImpostors
{
	public enum TextureChannels
	{
		RGBA = 0,
		RGB
	}
}
