namespace PropStreaming
{
	/// <summary>
	/// The runtime state of one streamed prop: its health, whether it still stands, how far it has
	/// been scanned, and whether the player has detected it.
	/// </summary>
	[System.Serializable]
	public struct PropState
	{
		public byte currentHealth;
		public bool isAlive;
		public float scanProgress;
		public bool isDetected;
	}
}
