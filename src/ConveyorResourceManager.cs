/*
 * Shows resources on conveyor belts by pooling one set of GameObjects per resource id and moving
 * them to positions read from the conveyor machine list. RefreshVisualsForConveyorResources walks
 * the per-resource visual data. The first time a resource has something to show, it creates a pool
 * for that resource, plus a shared parent object that is kept across scene loads. Each pool grows
 * as needed and turns its objects on or off so exactly the listed count is visible. Reset destroys
 * the parent and every pool with it. The static instance and four yaw rotations are set up on
 * enable.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ConveyorResourceManager : MonoBehaviour
{
    public static ConveyorResourceManager instance;

    public const float MIN_RESOURCE_SEPARATION = 0.42f; // Belts start to render overlapping resources below this separation level

    readonly Dictionary<int, List<ResVisualData>> resVisuals = new Dictionary<int, List<ResVisualData>>();
    readonly Dictionary<int, ConveyorResourcePool> visualPools = new Dictionary<int, ConveyorResourcePool>();

    [NonSerialized]
    public bool needRefreshBeltOrder = true;
    Transform poolParentXfm;

    [NonSerialized]
    public MaterialPropertyBlock beltPropBlock;

    public static Quaternion degree0Rotation;
    public static Quaternion degree90Rotation;
    public static Quaternion degree180Rotation;
    public static Quaternion degree270Rotation;

    /// <summary>
    /// Keeps the first instance. OnEnable below then assigns it without a check, so the manager
    /// enabled last wins.
    /// </summary>
    void Awake() {
        if(instance == null) {
            instance = this;
        }
    }

    void OnEnable()
    {
        instance = this;
        beltPropBlock = new MaterialPropertyBlock();

        // Rotations facing +Z, +X, -Z and -X with up kept vertical, that is yaw 0, 90, 180 and 270
        // degrees.
        degree0Rotation = Quaternion.LookRotation(Vector3.forward, Vector3.up);
        degree90Rotation = Quaternion.LookRotation(Vector3.right, Vector3.up);
        degree180Rotation = Quaternion.LookRotation(Vector3.back, Vector3.up);
        degree270Rotation = Quaternion.LookRotation(Vector3.left, Vector3.up);
    }

    public void Reset()
    {
        resVisuals.Clear();
        visualPools.Clear();
        if(poolParentXfm != null) {
            // Every pool's objects are parented under this object, so destroying it removes them
            // all.
            Destroy(poolParentXfm.gameObject);
        }
        poolParentXfm = null;
        needRefreshBeltOrder = true;
    }

    // move / add / despawn game objects as necessary in order to display all resources that exist on all conveyor machines
    public void RefreshVisualsForConveyorResources()
    {
        // Clear existing date
        foreach (var visualList in resVisuals.Values) {
            visualList.Clear();
        }

        // REFRESH DATA
        var goodListRaw = MachineManager.instance.GetMachineList<ConveyorInstance, ConveyorDefinition>(MachineTypeEnum.Conveyor);
        // The index into resVisuals is the resource id used below for both pools and resource
        // lookups.
        var goodList = goodListRaw as ConveyorMachineList;
        if (goodList == null) {
            Debug.LogError($"{goodListRaw} is not a ConveyorMachineList");
            return;
        }
        for (var i = 0; i < goodList.resVisuals.Length; i++) {
            var visualData = goodList.resVisuals[i];
            // Resources that have no data and no pool yet are skipped, so no objects are made for
            // a resource until it first appears.
            if (!visualPools.TryGetValue(i, out var visuals)) {
                if(visualData.Count == 0) {
                    continue;
                }

                if(poolParentXfm == null) {
                    poolParentXfm = new GameObject("Conveyor Resources Pools").transform;
                    // Kept across scene loads; only Reset removes it.
                    DontDestroyOnLoad(poolParentXfm.gameObject);
                }
                var resInfo = SaveState.GetResInfoFromId(i);
                if(resInfo == null) {
                    Debug.LogError($"Trying to display invalid resource #{i}");
                    // No pool is stored, so this error repeats on every refresh while that
                    // resource still has data.
                    continue;
                }

                visuals = new ConveyorResourcePool(resInfo.conveyorResourcePrefab, poolParentXfm);
                visualPools[i] = visuals;
            }
            visuals.UpdateForList(visualData);
        }
    }

    class ConveyorResourcePool
    {
        readonly GameObject prefab;
        readonly Transform parentXfm;
        readonly List<Transform> allObjs = new List<Transform>();
        int numDisplayed;

        public ConveyorResourcePool(GameObject objPrefab, Transform newParentXfm)
        {
            this.prefab = objPrefab;
            parentXfm = new GameObject(objPrefab.name + " Pool").transform;
            parentXfm.parent = newParentXfm;
        }

        public void UpdateForList(List<ResVisualData> xfmData)
        {
            var dataCount = xfmData.Count;

            // Instantiate enough game objects as necessary to display everything to be shown
            while (allObjs.Count < dataCount)
            {
                var newObj = Instantiate(prefab, parentXfm);
                allObjs.Add(newObj.transform);
            }

            // Looping to the larger of the new and old counts also reaches objects shown last time
            // that are no longer needed. For example, 5 shown before and 3 now moves objects 0 to
            // 2 and turns off 3 and 4.
            var loopCount = Math.Max(dataCount, numDisplayed);
            for (var i = 0; i < loopCount; i++)
            {
                var curXfm = allObjs[i];
                if(i < dataCount)
                {
                    var posRot = xfmData[i];
                    curXfm.position = posRot.pos;
                    curXfm.rotation = posRot.rot;
                    // Only objects beyond the previous count need turning on; the rest are already
                    // active.
                    if(i >= numDisplayed) {
                        curXfm.gameObject.SetActive(true);
                    }
                    continue;
                }

                curXfm.gameObject.SetActive(false);
            }

            numDisplayed = dataCount;
        }
    }
}
