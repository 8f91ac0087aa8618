/*
 * Holds the settings for scattering decoration objects inside a box and hands its stored spawn
 * data to the prop streaming system. At Start it checks each spawn data collection and logs an
 * error for any with neither streamable nor light data. It then passes every collection, with
 * registeredID, to PropManager for testing and registration. UpdateFrillContainer finds or creates
 * a child "Outer Container" holding a "Frill Container", and ClearFrillContainer empties the box's
 * children and the stored collections; the two container fields are set only by those methods and
 * are not serialized.
 */
using NaughtyAttributes;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;


public class FrillBox : MonoBehaviour
{
    [HideInInspector]
    public PropStreaming.SpawnDataCollection[] spawnDataCollections;
    [Tooltip("Which layers to place objects on")]
    [FormerlySerializedAs("frillSurfaces")]
    public LayerMask placementSurfaces = 1;
    [Tooltip("What direction to search in for placement surfaces")]
    public Direction surfaceDirection = Direction.Down;
    [Tooltip("Which spawn groups to use, and their density modifiers")]
    public SpawnOption[] spawnOptions;
    [Range(.01f, 10)]
    [Tooltip("Number of placements to attempt as a fraction of available space")]
    public float density = 1f;
    public bool useAllRayHits = false;
    [Tooltip("Random number seed for randomized item placement")]
    public int seed = 1;
    public string registeredID;

    [Range(0, 1)]
    [Tooltip("How rapidly frills stop appearing towards the edge of the box")]
    public float edgeFade = 0f;
    [Range(0, .5f)]
    [Tooltip("How much to round the box when fading")]
    public float edgeFadeCornerRadius = .25f;
    [Range(0, 1)]
    [Tooltip("How much to scale the fade towards the center")]
    public float edgeFadeScale = 1f;

    // IMPORTANT
    [System.NonSerialized]
    public GameObject outerContainer = null;
    [System.NonSerialized]
    public GameObject frillContainer = null;

    const float axis_scale = .2f;

    void Start()
    {
        for(int j=0; j<spawnDataCollections.Length; j++)
        {
            PropStreaming.SpawnDataCollection spawnDataCollection = spawnDataCollections[j];
            if(spawnDataCollection.streamableData == null && spawnDataCollection.lightData == null)
            {
                Debug.LogError("Failed to register streamable data from frill '" + gameObject.name + "'", gameObject);
            }
        }

        PropStreaming.PropManager.TestAllSpawnData(spawnDataCollections, registeredID, this);
        // Uses PropManager.instance, so the manager must exist before this component's Start runs.
        PropStreaming.PropManager.instance.RegisterStreamableCollection(spawnDataCollections, registeredID);
    }

    public void ClearFrillContainer()
    {

        UpdateFrillContainer();
        // Always removes child 0, once per original child, so the loop empties the transform
        // regardless of child order.
        for (int i = this.transform.childCount - 1; i >= 0; i--)
        {
            DestroyImmediate(this.transform.GetChild(0).gameObject);
        }
        // Replaces the stored collections with an empty array, so a later Start finds nothing to
        // check or register.
        spawnDataCollections = new PropStreaming.SpawnDataCollection[0];
        DestroyImmediate(outerContainer);
        outerContainer = null;
        frillContainer = null;
    }

    public void UpdateFrillContainer()
    {
        outerContainer = transform.Find("Outer Container")?.gameObject;
        if (outerContainer == null)
        {
            outerContainer = new GameObject("Outer Container");
        }
        frillContainer = outerContainer?.transform.Find("Frill Container")?.gameObject;
        if (frillContainer == null)
        {
            frillContainer = new GameObject("Frill Container");
        }
        outerContainer.transform.SetParent(this.transform, false);
        // Cancels this box's local scale on the container; for a local scale of (2, 4, 1) the
        // container gets (0.5, 0.25, 1).
        outerContainer.transform.localScale = new Vector3(1 / this.transform.localScale.x, 1 / this.transform.localScale.y, 1 / this.transform.localScale.z);
        frillContainer.transform.SetParent(outerContainer.transform, false);
        // Uses the inverse of the box's world rotation, so while the outer container keeps an
        // identity local rotation, the frill container ends up aligned with world axes.
        frillContainer.transform.localRotation = Quaternion.Inverse(this.transform.rotation);
    }

    [System.Serializable]
    public class SpawnOption
    {
        [Expandable]
        public SpawnGroup spawnGroup;
        [Range(.01f, 1)]
        [Tooltip("Multiplier on how many objects to place")]
        public float density = 1f;
    }

    public enum Direction
    {
        Up, Down, Wall, Omni
    }

    public class FrillPlace
    {
        public Ray ray;
        public RaycastHit hit;
        /// <summary>
        /// Not set by the constructor; it stays 0 until assigned.
        /// </summary>
        public float sqr_distance;
        public FrillPlace(Ray ray, RaycastHit hit)
        {
            this.ray = ray;
            this.hit = hit;
        }
    }

    [System.NonSerialized]
    List<Collider> colliders_to_ignore;
    [System.NonSerialized]
    Dictionary<VoxelMaterial, List<Vector3>> material_voxels;
    [System.NonSerialized]
    List<Vector3> wall_voxels;
    [System.NonSerialized]
    List<Collider> no_spawn_zones;

    HashSet<Collider> tempMeshColliders = new HashSet<Collider>();
}
