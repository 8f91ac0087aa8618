/*
 * Lists three image file formats, PNG, TGA and EXR, numbered 0 to 2.
 */
namespace AmplifyImpostors
{
	public enum ImageFormat
	{
		PNG = 0,
		TGA,
		EXR,
	}
}
