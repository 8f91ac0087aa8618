namespace PropStreaming
{
	/// <summary>
	/// What a pooled machine collider stands for: the machine it belongs to, what interacting with
	/// it does, and the sound it makes when hit. A struct, so a change is written back to the
	/// dictionary that holds it.
	/// </summary>
	public struct ColliderInformation
	{
		public GenericMachineInstanceRef MachineInstanceRef;
		public InteractableType InteractionType;
		public SoundType SoundType;
	}
}
