/*
 * Carries baked data for a streamable prop type: its light, renderable and audio assets, flags for
 * which exist, bounds, collider shapes and its instances' spawn data collections. On Start it logs
 * any collection lacking both data kinds. It then tests and registers the collections with
 * PropManager under registeredID, skipping both when that ID is empty. Last, it registers itself
 * with the quest system as a scan target when it is scannable and has a group.
 */
using System;
using FMODUnity;
using GPUInstancer;
using NaughtyAttributes;
using PropStreaming;
using UnityEngine;
using static PropStreaming.PropManager;

public class StreamableData : MonoBehaviour
{
    [Serializable]
    public struct ColliderData
    {
        /// <summary>
        /// The other fields line up with the parameters of StreamedPropCollider's box, sphere and
        /// capsule SetSettings overloads.
        /// </summary>
        public int colliderType;
        
        public Vector3 colliderOffset;
        public Vector3 colliderSize;

        public float colliderRadius;

        public float colliderHeight;
        public int colliderDirection;

        public Matrix4x4 matrix;
        public Quaternion rot;
        public Vector3 scale;
    }

    [EditInPrefabModeOnly]
    public string displayName;

    [ReadOnly]
    public ushort uniqueID;

    [ReadOnly] public StreamableLight lights;
    [ReadOnly] public bool hasLights;

    [ReadOnly] public StreamableRenderable renderable;
    [ReadOnly] public bool hasRenderable;
    public bool forceGPUIAlways;

    [ReadOnly] public bool hasFrobbable;

    [Space(10), ReadOnly] public bool isDestructible;
    [ReadOnly] public DestructibleData destructibleData;

    [Space(10), ReadOnly] public bool isScannable; // True if scan target game object
    [ReadOnly] public ScannableData scannableData;
    [Tooltip("Used to group multiple scan targets together.\nCan be used in quest conditions.")]
	public ScanTargetGroup scanGroup;

    [ReadOnly] public StreamableAudio audioSources; 
    [ReadOnly] public bool hasAudioSource;

    [Space(10), ReadOnly] public bool collideWithPlayer;

    [Space(10), ReadOnly] public Vector3 boundsSize;
    [ReadOnly] public Vector3 boundsCenter;

    [Space(10), ReadOnly] public ColliderData[] collisionData = new ColliderData[0];

    [ReadOnly] public SpawnDataCollection[] spawnDataCollections;
    [ReadOnly] public string registeredID;

    /// <summary>
    /// The center goes through the full matrix, but the size is only multiplied by the uniform
    /// scale and never rotated. For example, boundsSize (1, 2, 1) with scale 2 gives (2, 4, 2)
    /// whatever the rotation.
    /// </summary>
    public Bounds GetBounds(in Matrix4x4 matrix, in float scale)
    {
        Matrix4x4 matrix_copy = matrix;
        return new Bounds(matrix_copy.MultiplyPoint3x4(boundsCenter), scale * boundsSize);
    }

    public void Start()
    {
        for (int spawnDataIndex = 0; spawnDataIndex < spawnDataCollections.Length; spawnDataIndex++)
        {
            // Check if data exists
            SpawnDataCollection data_collection = spawnDataCollections[spawnDataIndex];
            if (data_collection.streamableData == null && data_collection.lightData == null)
            {
                Debug.LogError("Failed to register streamable data from frill '" + gameObject.name + "'", gameObject);
            }
        }
        if (String.IsNullOrEmpty(registeredID)) { Debug.LogError("Registering null id for Frill " + name + "!", this); } else {
        PropManager.TestAllSpawnData(in spawnDataCollections, in registeredID, this);
        PropManager.instance.RegisterStreamableCollection(in spawnDataCollections, in registeredID); }

        if (isScannable && scanGroup != null)
        {
            PlayerQuestSystem.instance.RegisterScanTarget(this);
        }
    }
}
