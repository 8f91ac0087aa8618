/*
 * Start switches off every listed Unity Light and UL_FastGI component. It then registers this
 * object's spawn data collections with PropManager under the key derived from its transform path,
 * testing the array before registering it.
 */
using System.Collections.Generic;
using UnityEngine;
using PropStreaming;
public class LightOwner : MonoBehaviour
{
	[HideInInspector] public List<SpawnDataCollection> chunkCollections = new List<SpawnDataCollection>();
    [HideInInspector] public List<Light> knownLights = new List<Light>();
    /// <summary>
    /// Unlike the other two lists, this one is shown in the Inspector.
    /// </summary>
    public List<UL_FastGI> knownFastLights = new List<UL_FastGI>();

    void Start()
    {
        foreach (Light light in knownLights)
        {
            light.enabled = false;
        }

        foreach (UL_FastGI fastLight in knownFastLights)
        {
            fastLight.enabled = false;
        }

		//== Register ==//
		SpawnDataCollection[] registered_collections = chunkCollections.ToArray();

		string instanceTypeString = WELVEREL_Utils.FullUniquePath(transform);

		for(int spawnDataIndex = 0; spawnDataIndex < registered_collections.Length; ++spawnDataIndex)
		{
			SpawnDataCollection data_collection = registered_collections[spawnDataIndex];
			// Collections lacking both data kinds are only logged and still go into the test and
			// registration below.
			if(data_collection.streamableData == null && data_collection.lightData == null)
			{
				Debug.LogError("Failed to register streamable data from frill '" + gameObject.name + "'", gameObject);
			}
		}

		PropManager.TestAllSpawnData(in registered_collections, in instanceTypeString, this);
		PropManager.instance.RegisterStreamableCollection(in registered_collections, in instanceTypeString);
    }
}
