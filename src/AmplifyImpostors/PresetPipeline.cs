/*
 * Three pipeline presets: Legacy 0, Lightweight 1 and HighDefinition 2.
 */
namespace AmplifyImpostors
{
	public enum PresetPipeline
	{
		Legacy = 0,
		Lightweight,
		HighDefinition,
	}
}
