namespace MachineAnimations
{
	/// <summary>
	/// Home of the repeat helpers that clip code imports with <c>using static</c>. The clips in
	/// this build work out their looped frames themselves (AnimClipData), so nothing is called
	/// through it and it carries no members.
	/// </summary>
	public static class AnimRepeater
	{
	}
}
