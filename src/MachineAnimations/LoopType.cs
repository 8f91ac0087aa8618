namespace MachineAnimations
{
	/// <summary>
	/// How an animation cycle repeats: from the start again, back and forth, or once.
	/// </summary>
	public enum LoopType
	{
		Loop,
		PingPong,
		OneShot
	}
}
