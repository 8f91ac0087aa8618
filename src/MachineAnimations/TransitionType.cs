namespace MachineAnimations
{
	/// <summary>
	/// How an animation goes back to rest when its machine stops.
	/// </summary>
	public enum TransitionType
	{
		ReverseToStart,
		FreezeInstantly,
		CycleToStartPoint,
		SlowDown
	}
}
