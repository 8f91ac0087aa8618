/*
 * Follows the same registration path for colliders. Start first disables every listed collider. It
 * then copies the collections to an array and logs any collection lacking both streamable and
 * light data. Finally it hands the array to PropManager for testing and then registration, keyed
 * by this transform's unique path.
 */
using System.Collections.Generic;
using UnityEngine;
using PropStreaming;
public class ColliderOwner : MonoBehaviour
{
	[HideInInspector] public List<SpawnDataCollection> chunkCollections = new List<SpawnDataCollection>();
	[HideInInspector] public List<Collider> knownColliders = new List<Collider>();
	void Start()
	{
		foreach(Collider collider in knownColliders)
		{
			collider.enabled = false;
		}

		SpawnDataCollection[] registered_collections = chunkCollections.ToArray();

		string instanceTypeString = WELVEREL_Utils.FullUniquePath(transform);

		for(int spawnDataIndex = 0; spawnDataIndex < registered_collections.Length; ++spawnDataIndex)
		{
			SpawnDataCollection data_collection = registered_collections[spawnDataIndex];
			if(data_collection.streamableData == null && data_collection.lightData == null)
			{
				Debug.LogError("Failed to register streamable data from frill '" + gameObject.name + "'", gameObject);
			}
		}

		PropManager.TestAllSpawnData(in registered_collections, in instanceTypeString, this);
		PropManager.instance.RegisterStreamableCollection(in registered_collections, in instanceTypeString);
	}
}
