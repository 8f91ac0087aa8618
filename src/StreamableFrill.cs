/*
 * A single placed prop that registers itself with PropManager at Start under registeredID, using
 * collections built by RefreshSpawnDataCollection. That method rebuilds them from the current
 * transform: one instance with a TRS matrix, voxels from the frobbable bounds, a lookup by chunk
 * and uniqueID, and a fresh prop state.
 */
using GPUInstancer;
using PropStreaming;
using UnityEngine;

public class StreamableFrill : MonoBehaviour
{
    public bool isGPUInstanced = false;
    public GPUInstancerPrefabPrototype prototype;
    public GPUInstancerPrefab gpuiPrefab;

    public StreamableLight.LightData[] lightData;
    public StreamableRenderable.RenderableData[] renderableData;
    public DestructibleData destructibleData;
    public FrobbableData frobData;
    public ushort uniqueID;

    public void Start()
    {
        for (int spawnDataIndex = 0; spawnDataIndex < spawnDataCollections.Length; spawnDataIndex++)
        {
			// Check if data exists
            SpawnDataCollection data_collection = spawnDataCollections[spawnDataIndex];
            if(data_collection.streamableData == null && data_collection.lightData == null)
			{
				Debug.LogError("Failed to register streamable data from frill '" + gameObject.name + "'", gameObject);
			}
        }
        // Unlike StreamableData, registration here runs even when registeredID is empty.
        PropManager.TestAllSpawnData(in spawnDataCollections, in registeredID, this);
        PropManager.instance.RegisterStreamableCollection(in spawnDataCollections, in registeredID);
    }

    public SpawnDataCollection[] spawnDataCollections;
    public string registeredID;

    public void RefreshSpawnDataCollection()
    {
        // The matrix uses the full localScale, but only its x component is stored as the scale and
        // passed to the bounds query.
        Matrix4x4 matrix = WELVEREL_Utils.GetTRSMatrixOptimized(transform.position, transform.rotation, transform.localScale);

        //Calculate New Voxels
        VoxelAssociations voxelAssoc = default(VoxelAssociations);
        System.Collections.Generic.HashSet<Vector3Int> voxels = new System.Collections.Generic.HashSet<Vector3Int>();
        
        if(frobData != null)
        {
            // Only frobbable props get build voxels; without frobData the array stays empty. The
            // HashSet drops duplicate voxels before they are copied out.
            voxels.UnionWith(VoxelManager.GetVoxelsInBounds(frobData.GetBounds(matrix, transform.localScale.x), 0.5f));
        }

        voxelAssoc.surfaceVoxels = new Vector3Int[0];
        voxelAssoc.buildVoxels = new System.Collections.Generic.List<Vector3Int>(voxels).ToArray();

        //New Spawn Data
        SpawnData spawnData = new SpawnData()
        {
            matrix = matrix,
            rot = transform.rotation,
            scale = transform.localScale.x,
            voxelAssoc = voxelAssoc,
            lookup = new InstanceLookup()
            {
                chunkID = VoxelManager.GetChunkId(transform.position),
                typeID = uniqueID,
                instanceIndex = 0
            }
        };

        // Health starts at destructibleData.startHealth cast to byte, or zero when there is no
        // destructible data.
        PropState propState = new PropState()
        {
            scanProgress = 0,
            currentHealth = (byte)((destructibleData != null) ? destructibleData.startHealth : 0),
            isAlive = true,
            isDetected = false
        };

        // Generate Arrays
        spawnDataCollections = new SpawnDataCollection[1];
        // Only spawn data, prop states, chunk IDs and light data are filled; streamableData keeps
        // its default, so the Start check passes only when lightData is set.
        spawnDataCollections[0].spawnData = new SpawnData[1] { spawnData };
        spawnDataCollections[0].propStates = new PropState[1] { propState };
        spawnDataCollections[0].chunkIDs = new int[1] { spawnData.lookup.chunkID };
        spawnDataCollections[0].lightData = lightData;
    }
}
