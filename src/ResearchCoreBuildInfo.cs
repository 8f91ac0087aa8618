/*
 * Describes a rectangular field of research cores for building and network transfer, and pools the
 * preview visuals of cores. ResearchCoreBuildInfo holds two corners, a rotation and per-cell
 * machine ids, and counts how many cells of that field are currently buildable.
 * ResearchCoreUnitPool hands out instances of one visuals prefab and reuses deactivated ones
 * before instantiating more. Init must supply the parent before the pool first grows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MessagePack;
using Rewired;
using UnityEngine;

[Serializable]
public class ResearchCoreBuildInfo : MultiBuildInfo
{
    public override BuilderInfo.BuilderType builderType
    {
        get => BuilderInfo.BuilderType.ResearchCoreBuilder;
    }

    public Vector3Int startCorner;
    public Vector3Int endCorner;
    public int rotation;

    /// <summary>
    /// The copy gets its own machineIds list, so clearing or filling ids on either object leaves
    /// the other untouched.
    /// </summary>
    public override NetworkBuildInfo Clone()
    {
        return new ResearchCoreBuildInfo()
        {
            machineType = machineType,
            startCorner = new Vector3Int(startCorner.x, startCorner.y, startCorner.z),
            endCorner = new Vector3Int(endCorner.x, endCorner.y, endCorner.z),
            rotation = rotation,
            machineIds = new List<uint>(machineIds)
        };
    }

    public override string ToString()
    {
        return base.ToString() + $"ResearchCoreBuildInfo: tick:{tick}, startCorner: {startCorner}, endCorner: {endCorner}, rotation: {rotation}";
    }

    public override int GetQuantityToBuild()
    {
        ResearchCoreDefinition definition = SaveState.GetResInfoFromId(machineType) as ResearchCoreDefinition;
        if (definition == null)
        {
            Debug.LogError($"Invalid research core definition given: {machineType}=>{SaveState.GetResInfoFromId(machineType)}");
            return 0;
        }
        // The footprint's x dimension is the grid step on both x and z. A span of n*sideLength
        // gives n+1 cells: with sideLength 3 and delta.x 6, widthInBuilds is (6+3)/3 = 3, and
        // delta.z -3 gives 2 rows, so six cells.
        int sideLength = definition.dimensions.x;
        Vector3Int delta = endCorner - startCorner;
        // Counting starts from the smaller corner on x and z, so either drag direction covers the
        // same cells; y comes from startCorner.
        Vector3Int minInt = new Vector3Int(Math.Min(startCorner.x, endCorner.x), startCorner.y, Math.Min(startCorner.z, endCorner.z));
        int widthInBuilds = (WELVEREL_Utils.Abs(delta.x) + sideLength) / sideLength;
        int heightInBuilds = (WELVEREL_Utils.Abs(delta.z) + sideLength) / sideLength;

        int unitCount = widthInBuilds * heightInBuilds;
        int yHeight = minInt.y;
        int validBuildCount = 0;
        for (int unit = 0; unit < unitCount; unit++)
        {
            // Cells are numbered row by row: with width 3, unit 4 sits at column 4%3 = 1 and row
            // 4/3 = 1, one step on each axis from minInt.
            int xCoord = minInt.x + (sideLength * (unit % widthInBuilds));
            int zCoord = minInt.z + (sideLength * (unit / widthInBuilds));

            GridInfo newInstance = new GridInfo()
            {
                dims = definition.dimensions,
                myGridClearance = definition.gridClearance,
                yawRot = rotation,
                minPos = new Vector3Int(xCoord, yHeight, zCoord)
            };
            newInstance.SetTransformData();
            // Cells that fail the grid and voxel check are left out of the count, so the result
            // can be less than the field's cell count, and 0 if none fit.
            if (!GridManager.instance.CheckBuildableIncludingVoxelsAt(newInstance))
            {
                continue;
            }
            validBuildCount++;
        }
        return validBuildCount;
    }
}

[Serializable]
public class ResearchCoreUnitPool
{
    public ResearchCoreVisuals poolPrefab;

    /// <summary>
    /// This also sets how far the pool grows when it runs dry: half of this value and at least one,
    /// so 5 with the default of 10.
    /// </summary>
    [SerializeField] private int initPoolSize = 10;

    /// <summary>
    /// Holds instances handed out and not yet returned or released; inactiveObjs holds deactivated
    /// ones ready for reuse.
    /// </summary>
    private HashSet<ResearchCoreVisuals> activeObjs = new HashSet<ResearchCoreVisuals>();
    private List<ResearchCoreVisuals> inactiveObjs = new List<ResearchCoreVisuals>();

    private Transform parent;
    public ResearchCoreVisuals GetUnitPrefab()
    {
        return poolPrefab;
    }

    public void Init(Transform parent)
    {
        this.parent = parent;
    }

    private void InitPrefabs(int count = 1)
    {
        for (int unit = 0; unit < count; unit++)
        {
            ResearchCoreVisuals newInst = UnityEngine.Object.Instantiate(poolPrefab, parent);
            newInst.gameObject.SetActive(false);
            inactiveObjs.Add(newInst);
        }
    }

    public ResearchCoreVisuals GetNewInstance()
    {
        // Reuses from the end of the list so removal needs no shifting. If the list is empty, the
        // pool grows and the call retries, which then takes this branch.
        if (inactiveObjs.Count > 0)
        {
            ResearchCoreVisuals target = inactiveObjs[inactiveObjs.Count - 1];
            target.gameObject.SetActive(true);
            activeObjs.Add(target);
            inactiveObjs.RemoveAt(inactiveObjs.Count - 1);
            return target;
        }
        InitPrefabs(Mathf.Clamp(initPoolSize / 2, 1, Int32.MaxValue));
        return GetNewInstance();
    }

    public void ClearAll()
    {
        // Do NOT remove from the list, it'll mess with the iteration.
        foreach (ResearchCoreVisuals instance in activeObjs)
        {
            instance.gameObject.SetActive(false);
            inactiveObjs.Add(instance);
        }
        activeObjs.Clear();
    }

    /// <summary>
    /// A released instance stays active and loses its parent. The pool no longer tracks it, so
    /// neither ClearAll nor reuse reaches it. Objects not handed out by this pool are ignored.
    /// </summary>
    public void FreeInstanceFromPool(ResearchCoreVisuals target)
    {
        if (activeObjs.Remove(target))
        {
            target.transform.parent = null;
        }
    }

    /// <summary>
    /// Deactivates the object and puts it back for reuse rather than destroying it. Objects not
    /// currently active in this pool are left alone.
    /// </summary>
    public void DestroyInstance(ResearchCoreVisuals target)
    {
        if (activeObjs.Contains(target))
        {
            target.gameObject.SetActive(false);
            activeObjs.Remove(target);
            inactiveObjs.Add(target);
        }
    }
}
