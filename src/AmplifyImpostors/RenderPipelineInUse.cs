/*
 * Names the render pipeline in use as one of five explicit codes, with None at 0.
 */
namespace AmplifyImpostors
{
	public enum RenderPipelineInUse
	{
		None = 0,
		LW = 1,
		HD = 2,
		URP = 3,
		Custom = 4,
	}
}
