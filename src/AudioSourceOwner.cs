/*
 * Registers this object's spawn data collections with PropManager under a key built from its
 * transform path, after switching off each listed FMOD emitter. Awake disables the emitters before
 * any Start runs. Start copies the list to an array, logs bad collections, then tests and
 * registers the array in that order.
 */
using System.Collections.Generic;
using UnityEngine;
using PropStreaming;
using FMODUnity;
public class AudioSourceOwner : MonoBehaviour
{
	[HideInInspector] public List<SpawnDataCollection> chunkCollections = new List<SpawnDataCollection>();
	[HideInInspector] public List<StudioEventEmitter> knownAudioSources = new List<StudioEventEmitter>();
	void Awake()
	{
		foreach(StudioEventEmitter emitter in knownAudioSources)
		{
			emitter.enabled = false;
		}
	}
	void Start()
	{
		SpawnDataCollection[] registered_collections = chunkCollections.ToArray();

		string instanceTypeString = WELVEREL_Utils.FullUniquePath(transform);

		for(int spawnDataIndex = 0; spawnDataIndex < registered_collections.Length; ++spawnDataIndex)
		{
			SpawnDataCollection data_collection = registered_collections[spawnDataIndex];
			// A collection with neither kind of data is only logged; it stays in the array that is
			// tested and registered below.
			if(data_collection.streamableData == null && data_collection.lightData == null)
			{
				Debug.LogError("Failed to register streamable data from AudioSourceOwner '" + gameObject.name + "'", gameObject);
			}
		}

		PropManager.TestAllSpawnData(in registered_collections, in instanceTypeString, this);
		PropManager.instance.RegisterStreamableCollection(in registered_collections, in instanceTypeString);
	}
}
