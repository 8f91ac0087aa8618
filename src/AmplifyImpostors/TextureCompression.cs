/*
 * Four compression settings with values None 0, Normal 1, High 2 and Low 3.
 */
namespace AmplifyImpostors
{
	public enum TextureCompression
	{
		None = 0,
		Normal,
		High,
		Low
	}
}
