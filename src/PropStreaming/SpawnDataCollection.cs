namespace PropStreaming
{
	/// <summary>
	/// The instances of one streamable prefab placed in a level: their spawn data with a state each
	/// (propStates runs parallel to spawnData), the prefab's streamed data, and the lights,
	/// colliders and audio sources it registers in each chunk of chunkIDs.
	/// </summary>
	[System.Serializable]
	public struct SpawnDataCollection
	{
		public SpawnData[] spawnData;
		public PropState[] propStates;
		public StreamableData streamableData;
		public StreamableLight.LightData[] lightData;
		public StreamableData.ColliderData[] collisionData;
		public StreamableAudio.AudioSourceData[] audioSourceData;
		public int[] chunkIDs;
	}
}
