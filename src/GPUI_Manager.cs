/*
 * Builds and owns the GPU Instancer draw groups for machines, map markers, plants and conveyor
 * resources, each a DataForGPUI holding matrix and variation lists. Init registers each prototype
 * once through CreateGroupHelper, whose groupId is the group's index in allMeshDatas, and fills
 * groupLookup and plantLookup with those ids. Instances are appended through GetGroup,
 * DrawConveyorResource or UpdateConveyorResourceVisuals, while ResetMultiMachineCounts and
 * WriteOutMultiMachineChanges clear and upload groups chosen by their updateType. The static
 * instance is set in Init, which reads GameLogic.instance and GameDefines.instance.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Unity.Burst;
using Unity.Collections;
using Unity.Jobs;
using Unity.Mathematics;
using UnityEngine;

using GPUInstancer;

[Serializable]
public class GPUI_Manager
{
    /// <summary>
    /// The first four values double as row indices into groupLookup: CreateGroupForSettings casts
    /// the type to int, so DynamicMachineMesh is row 0 through StaticMapMarker row 3, matching the
    /// four rows Init allocates per resource. Reordering them would shift those rows. The remaining
    /// values only decide how the reset and write passes treat a group.
    /// </summary>
    public enum ClearBufferType
    {
        DynamicMachineMesh,
        StaticMachineMesh,
        DynamicMapMarker,
        StaticMapMarker,
        MultiMachine,
        BuilderGrid,
        ConveyorResource,
        InserterPorts,
        HvcPorts,
        AxlePorts,
    }

    [System.Flags]
    public enum MachineGpuiUpdateType
    {
        None = 0,
        DynamicMaps = 1,
        DynamicMeshes = 2,
        StaticMaps = 4,
        StaticMeshes = 8,
        DrawPorts = 1 << 4,
        /// <summary>
        /// Starting marks of a computed mode, above the update kinds: Uninitialized when something
        /// changed and the kinds are still to be added, NoMeshNeedsUpdate when nothing did. No update
        /// kind tests them, and validUpdateModes masks them off.
        /// </summary>
        Uninitialized = 1 << 5,
        NoMeshNeedsUpdate = 1 << 6,

        /// <summary>
        /// Composite masks: AllMaps is 1 | 4 = 5 and AllMeshes is 2 | 8 | 16 = 26. NoMaps and
        /// NoMeshes are bitwise complements, so ANDing a mode with NoMeshes drops every mesh bit,
        /// DrawPorts included, and keeps the map bits and the starting marks.
        /// </summary>
        AllMaps = DynamicMaps | StaticMaps,
        AllMeshes = DynamicMeshes | StaticMeshes | DrawPorts,
        NoMaps = ~AllMaps,
        NoMeshes = ~AllMeshes,
    }
    

    /// <summary>
    /// Set by Init and null until Init has run.
    /// </summary>
    public static GPUI_Manager instance;

	public GPUInstancerPrefabManager mainPrefabManager;
    public GPUInstancerPrefabManager mapPrefabManager;

    /// <summary>
    /// Every registered group; each group's groupId equals its index here, because groups are only
    /// appended with groupId set to the current count just before Add. groupLookup and plantLookup
    /// store these indices.
    /// </summary>
    public List<DataForGPUI> allMeshDatas = new List<DataForGPUI>();

    /// <summary>
    /// Indexed by resource uniqueId; after InitConveyorResData, slots without their own group point
    /// at the placeholder group, or stay null when no placeholder was found.
    /// </summary>
    public DataForGPUI[] convResGpuiList = new DataForGPUI[0];
    /// <summary>
    /// A single map-marker group that receives one matrix for every conveyor resource instance,
    /// whatever its resource type.
    /// </summary>
    public DataForGPUI convResMapMarker;

    /// <summary>
    /// Indexed as [resId][buffer row][mesh slot] and holding allMeshDatas indices, or -1 for a slot
    /// whose settings were invalid.
    /// </summary>
    [NonSerialized]
    public int[][][] groupLookup;

    /// <summary>
    /// One entry per GameDefines plant mesh: the plant's group id, or -1 when it has no prototype
    /// or no associated resource.
    /// </summary>
    [NonSerialized]
    public int[] plantLookup;

    
    /// <summary>
    /// Layer index looked up in Init; CreateGroupHelper compares a prefab's layer with it to route
    /// the group to the map manager.
    /// </summary>
    [NonSerialized]
    private int MAP_LAYER;
    /// <summary>
    /// Group id of the placeholder conveyor resource group, -1 when none was found; compared with
    /// groupId to decide whether a variation entry must be written.
    /// </summary>
    private int placeholderConvResGpuiId;

    
    /// <summary>
    /// Fills one row of a builder's lookup so slot j holds the group of gpuiMeshes[j]; the row must
    /// already have been sized to the array's length.
    /// </summary>
    private void InitMeshListForRes(int resId, GpuiPrefabSettings[] gpuiMeshes, ClearBufferType type)
    {
        var numInGpuiMeshes = gpuiMeshes.Length;
        for (var j = 0; j < numInGpuiMeshes; j++)
        {
            CreateGroupForSettings(gpuiMeshes[j], resId, j, type);
        }
    }

    /// <summary>
    /// MAP_LAYER is read before any group is created so the layer test in CreateGroupHelper works.
    /// Conveyor data is built last, after builder and plant groups exist, so a prototype shared
    /// with them reuses that group instead of making a new one.
    /// </summary>
    public void Init()
    {
        instance = this;

        // Sized by the maximum resource id so any uniqueId below it indexes directly.
        groupLookup = new int[GameDefines.GetMaxResId()][][]; // machine group id lookup for GPUI data on the builders

        // initialize the meshData, so all the buffer map markers get all zeroed out, and don't draw random junk in the memory behind
        for (int i = 0; i < groupLookup.Length; i++)
        {
            // Four empty rows per resource, in ClearBufferType order, so lookups for resources
            // without a builder prefab find an empty row rather than null.
            groupLookup[i] = new[]
            {
                new int[0],
                new int[0],
                new int[0],
                new int[0],
            };
        }

        MAP_LAYER = LayerMask.NameToLayer("Only Map Visible");

        mainPrefabManager = GameLogic.instance.gpuiPrefabManager;
        mapPrefabManager = GameLogic.instance.gpuiMapPrefabManager;
        for (int i = 0; i < GameDefines.instance.resources.Count; i++)
        {
            // Only BuilderInfo resources with a builder prefab get sized rows; all others keep the
            // empty arrays.
            if (!(GameDefines.instance.resources[i] is BuilderInfo res))
                continue;
            
            if (res.builderPrefab == null) continue;
            
            // Row numbers follow ClearBufferType: 0 dynamic, 1 static, 2 dynamic map, 3 static
            // map. An empty settings array leaves its row at length zero, and InitMeshListForRes
            // then loops zero times.
            if (res.builderPrefab.gpuiDynamicMeshes.Length != 0)
                groupLookup[res.uniqueId][0] = new int[res.builderPrefab.gpuiDynamicMeshes.Length];
            if (res.builderPrefab.gpuiStaticMeshes.Length != 0)
                groupLookup[res.uniqueId][1] = new int[res.builderPrefab.gpuiStaticMeshes.Length];
            if (res.builderPrefab.gpuiStaticMapMeshes.Length != 0)
                groupLookup[res.uniqueId][3] = new int[res.builderPrefab.gpuiStaticMapMeshes.Length];
            if (res.builderPrefab.gpuiDynamicMapMeshes.Length != 0)
                groupLookup[res.uniqueId][2] = new int[res.builderPrefab.gpuiDynamicMapMeshes.Length];
                
            // Whether a group uses the main or the map manager depends only on the prefab layer
            // test in CreateGroupHelper; the type passed here picks the lookup row and, for a new
            // group, its updateType.
            InitMeshListForRes(res.uniqueId, res.builderPrefab.gpuiDynamicMeshes, ClearBufferType.DynamicMachineMesh);
            InitMeshListForRes(res.uniqueId, res.builderPrefab.gpuiStaticMeshes, ClearBufferType.StaticMachineMesh);

            InitMeshListForRes(res.uniqueId, res.builderPrefab.gpuiDynamicMapMeshes, ClearBufferType.DynamicMapMarker);
            InitMeshListForRes(res.uniqueId, res.builderPrefab.gpuiStaticMapMeshes, ClearBufferType.StaticMapMarker);
        }

        plantLookup = new int[GameDefines.instance.plantMeshes.Count];
        for (int i = 0; i < GameDefines.instance.plantMeshes.Count; i++)
        {
            PlantMeshes plant = GameDefines.instance.plantMeshes[i];
            if (plant.prototype == null || plant.associatedResource == null)
            {
                plantLookup[i] = -1;
                continue;
            }

            // A prototype that is already registered returns false, and the plant slot then uses
            // the existing group. The plant settings are applied only on first
            // registration.
            if (CreateGroupHelper(plant.prototype, out var retGroup, $"Plant Mesh #{i}", plant.prototype))
            {
                // Plant groups take the dynamic mesh type and carry no variation buffer.
                retGroup.updateType = ClearBufferType.DynamicMachineMesh;
                retGroup.hasVariationBuffer = false;
                plantLookup[i] = retGroup.groupId;
            }
            else
            {
                plantLookup[i] = retGroup != null ? retGroup.groupId : -1;
            }
        }

        InitConveyorResData();
    }

    /// <summary>
    /// Clears the instance lists of dynamic map markers, multi-machine and conveyor resource groups
    /// always, and of port groups only when their includePorts entry is true (index 1 inserter, 3
    /// HVC, 4 axle), so includePorts needs at least five entries once a port group exists. Dynamic
    /// and static machine meshes, static map markers and builder grids are left untouched.
    /// </summary>
    public void ResetMultiMachineCounts(in bool[] includePorts)
    {
        for (var i = 0; i < allMeshDatas.Count; i++)
        {
            switch (allMeshDatas[i].updateType)
            {
                case ClearBufferType.DynamicMapMarker:
                case ClearBufferType.MultiMachine:
                case ClearBufferType.ConveyorResource:
                    allMeshDatas[i].ResetCount();
                    break;
                case ClearBufferType.InserterPorts:
                    if (includePorts[1])
                        allMeshDatas[i].ResetCount();
                    break;
                case ClearBufferType.HvcPorts:
                    if (includePorts[3])
                        allMeshDatas[i].ResetCount();
                    break;
                case ClearBufferType.AxlePorts:
                    if (includePorts[4])
                        allMeshDatas[i].ResetCount();
                    break;
            }
        }
    }
    
    /// <summary>
    /// Uploads the same set of groups as ResetMultiMachineCounts clears, plus static map markers,
    /// which are written here but not cleared by that method.
    /// </summary>
    public void WriteOutMultiMachineChanges(in bool[] includePorts)
    {
        for (var i = 0; i < allMeshDatas.Count; i++)
        {
            switch (allMeshDatas[i].updateType)
            {
                case ClearBufferType.DynamicMapMarker:
                case ClearBufferType.MultiMachine:
                case ClearBufferType.ConveyorResource:
                    allMeshDatas[i].WriteOutChanges();
                    break;
                case ClearBufferType.StaticMapMarker:
                    allMeshDatas[i].WriteOutChanges();
                    break;
                case ClearBufferType.InserterPorts:
                    if (includePorts[1])
                        allMeshDatas[i].WriteOutChanges();
                    break;
                case ClearBufferType.HvcPorts:
                    if (includePorts[3])
                        allMeshDatas[i].WriteOutChanges();
                    break;
                case ClearBufferType.AxlePorts:
                    if (includePorts[4])
                        allMeshDatas[i].WriteOutChanges();
                    break;
            }
        }
    }

    /// <summary>
    /// bufferType is the row number (the int value of ClearBufferType) and index the mesh slot; for
    /// example GetGroup(id, 1, 0) returns the group for the first static mesh of that builder.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public DataForGPUI GetGroup(int resId, int bufferType, int index)
	{
		return allMeshDatas[groupLookup[resId][bufferType][index]];
	}

	/// <summary>
    /// Registers a GPU Instancer prefab for multi-machine drawing.
    /// If a null prototype is provided, returns -1.
    /// The original groupId is returned if the prototype has already been registered.
    /// </summary>
    /// <param name="prototype">The prototype to find a groupId for.</param>
    /// <returns>The associated groupId for the prototype</returns>
    public int GetGroupIdForPrototype(GPUInstancerPrefabPrototype prototype, ClearBufferType updateTypeOverride)
    {
        if (prototype == null)
            return -1;
        
        // Linear search; returning i works because groupId equals the list index.
        for (var i = 0; i < allMeshDatas.Count; i++)
        {
            if (allMeshDatas[i].prototype == prototype)
                return i;
        }
        
        // Unlike CreateGroupHelper, this always uses the main manager whatever the prefab layer,
        // and the override type is applied only to a newly made group; an existing group keeps its
        // type.
        var retGroup = new DataForGPUI
        {
            groupId = allMeshDatas.Count,
            prototype = prototype,
            gpuiPrefabManager = mainPrefabManager,
        };
        TryInitPrototype(retGroup.gpuiPrefabManager, retGroup.prototype, $"Error when initializing machine mesh '{retGroup.prototype}'");
        retGroup.updateType = updateTypeOverride;
        allMeshDatas.Add(retGroup);

        return retGroup.groupId;
    }
    
    /// <summary>
    /// lookupRow is the enum's int value, so only the first four ClearBufferType values fit the
    /// four rows made in Init.
    /// </summary>
    private DataForGPUI CreateGroupForSettings(GpuiPrefabSettings settings, int resId, int index, ClearBufferType bufferType = ClearBufferType.DynamicMachineMesh)
    {
        var lookupRow = (int)bufferType;
        
        // Any null link in the prefab, prototype, object chain stores -1 in the slot, logs which
        // link is null, and returns null.
        if (settings.prefab == null || settings.prefab.prefabPrototype == null || settings.prefab.prefabPrototype.prefabObject == null)
        {
            groupLookup[resId][lookupRow][index] = -1;

            Debug.LogError($"Couldn't create GPUI prefab settings for {SaveState.GetResInfoFromId(resId)} at {index}!", SaveState.GetResInfoFromId(resId));
            if (settings.prefab == null)
                Debug.LogError("GPUI Settings has a null prefab object!", SaveState.GetResInfoFromId(resId));
            else if (settings.prefab.prefabPrototype == null)
                Debug.LogError($"GPUI Prefab {settings.prefab.name} has a null Prefab Prototype.", settings.prefab);
            else if (settings.prefab.prefabPrototype.prefabObject == null)
                Debug.LogError($"GPUI Prefab's referenced Protoype data {settings.prefab.prefabPrototype} has a null Prefab Object Reference.", settings.prefab.prefabPrototype);
                
            Debug.LogError($"Null " +
                           $"{(settings.prefab == null ? "GPUI Prefab" : "")} " +
                           $"{(settings.prefab != null && settings.prefab.prefabPrototype == null ? "GPUI Prefab Prototype" : "")} " +
                           $"{(settings.prefab != null && settings.prefab.prefabPrototype != null && settings.prefab.prefabPrototype.prefabObject == null ? "Prefab Object in Prototype" : "")}");
                   
            return null;
        }
        
        // check if this mesh already exists in our collection
        if (CreateGroupHelper(settings.prefab.prefabPrototype, out var retGroup, $"{SaveState.GetResInfoFromId(resId)} at {index}", SaveState.GetResInfoFromId(resId)))
        {
            // Variation settings and updateType apply only when this call created the group; a
            // prototype shared by several builders keeps what its first registration set.
            if (settings.hasVariationBuffer)
            {
                retGroup.SetVariationBufferType(settings.variationPropsBufferName);
                retGroup.useVariationBufferOverride = settings.useVariationBufferOverride;
            }

            retGroup.updateType = bufferType;
        }
        
        // The slot is written in both cases, so a shared prototype gives several slots the same
        // group id.
        groupLookup[resId][lookupRow][index] = retGroup.groupId;
        return retGroup;
    }

    /// <summary>
    /// The tuple expression assigns updateType and yields the group in one expression; an already
    /// registered group is returned with its type unchanged.
    /// </summary>
    public DataForGPUI CreateGroupBuilderGrid(GPUInstancerPrefabPrototype prototype)
        => CreateGroupHelper(prototype, out var retGroup, "builder grid", prototype.prefabObject)
            ? (retGroup.updateType = ClearBufferType.BuilderGrid, retGroup).Item2
            : retGroup;

    public DataForGPUI CreateGroupConveyorResource(ResourceInfo res)
    {
        // Returns null when conveyorResourcePrefab is null or has no GPUInstancerPrefab component.
        var gpuiPrefab = res.conveyorResourcePrefab != null ? res.conveyorResourcePrefab.GetComponent<GPUInstancerPrefab>() : null;
        if (gpuiPrefab == null)
            return null;
        var prototype = gpuiPrefab.prefabPrototype;
        // A newly made group is marked ConveyorResource so the per-frame reset and write passes
        // include it; an existing group keeps its type.
        return CreateGroupHelper(prototype, out var retGroup, res.displayName, res)
            ? (retGroup.updateType = ClearBufferType.ConveyorResource, retGroup).Item2
            : retGroup;
    }

    /// <summary>
    /// Helpfully does a few things in one method. Null checks your prototype.
    /// Checks if the prototype has already been registered and sets the retGroup accordingly, and returns false.
    /// Create a new group and add to the managed collection, and returns true.
    /// </summary>
    /// <param name="prototype">The GPUI prefab to instantiate.</param>
    /// <param name="retGroup">Out parameter with the group data.</param>
    /// <param name="context">The context string to pass to error/warning messages.</param>
    /// <param name="contextObj">The context object to attach to error/warning messages.</param>
    /// <returns>True if this call successfully created a new group, false otherwise.</returns>
    private bool CreateGroupHelper(GPUInstancerPrefabPrototype prototype, out DataForGPUI retGroup, string context = "", UnityEngine.Object contextObj = null)
    {
        // A null prototype logs an error and returns false with retGroup null, the same result as
        // a found group, so a false result alone does not tell a found group from a rejected
        // prototype.
        if (prototype == null)
        {
            Debug.LogError($"Couldn't create GPUI prefab for {context} '{prototype}'!", contextObj);
            retGroup = null;
            return false;
        }
        
        // Prototypes are compared by reference, so each prototype gets at most one group.
        for (var i = 0; i < allMeshDatas.Count; i++)
        {
            if (allMeshDatas[i].prototype == prototype)
            {
                retGroup = allMeshDatas[i];
                return false;
            }
        }

        // Prefabs on the map-only layer go to the map manager and start as dynamic map markers;
        // all others go to the main manager as dynamic machine meshes. Callers may override
        // updateType afterwards.
        var isMapMarker = prototype.prefabObject.layer == MAP_LAYER;
        retGroup = new DataForGPUI
        {
            groupId = allMeshDatas.Count,
            prototype = prototype,
            gpuiPrefabManager = isMapMarker ? mapPrefabManager : mainPrefabManager,
            updateType = isMapMarker ? ClearBufferType.DynamicMapMarker : ClearBufferType.DynamicMachineMesh,
        };
        // The group is added even if initialization throws, since TryInitPrototype only logs the
        // exception.
        TryInitPrototype(retGroup.gpuiPrefabManager, retGroup.prototype, $"Error when initializing {context} '{prototype}'");
        allMeshDatas.Add(retGroup);
        return true;
    }

    /// <summary>
    /// Adds and initializes the prototype only when the manager does not list it yet, then sets its
    /// instance count to zero in either case. Any exception is logged, as a warning carrying errMsg
    /// when one is given, and is not rethrown.
    /// </summary>
    public void TryInitPrototype(GPUInstancerPrefabManager mgr, GPUInstancerPrefabPrototype prototype, string errMsg)
    {
        try
        {
            if (!mgr.prototypeList.Contains(prototype))
            {
                GPUInstancerAPI.AddPrototoypeToManager(mgr, prototype);
                GPUInstancerAPI.InitializePrototype(mgr, prototype, 0, 0);
            }

            GPUInstancerAPI.SetInstanceCount(mgr, prototype, 0);
        }
        catch (Exception ex)
        {
            if (!string.IsNullOrEmpty(errMsg))
                Debug.LogWarning(errMsg + "\n" + ex, prototype);
            else
                Debug.LogException(ex, prototype);
        }
    }
    
    

    /// <summary>
    /// Builds convResGpuiList with one group per resource that has a conveyor prefab, picks as
    /// placeholder the first such group whose prefab name starts with Placeholder, and creates the
    /// map marker group on the map manager.
    /// </summary>
    private void InitConveyorResData()
    {
        var resources = GameDefines.instance.resources;
        placeholderConvResGpuiId = -1;
        DataForGPUI placeholderConvRes = null;

        // The marker is moved onto the map manager and marked ConveyorResource only when this call
        // created it.
        if (CreateGroupHelper(GameDefines.instance.conveyorResourceMapMarkerPrototype, out convResMapMarker, "Conveyor Res Marker", GameDefines.instance))
        {
            convResMapMarker.updateType = ClearBufferType.ConveyorResource;
            convResMapMarker.gpuiPrefabManager = mapPrefabManager;
        }
        
        convResGpuiList = new DataForGPUI[GameDefines.GetMaxResId()];
        for (var i = 0; i < convResGpuiList.Length; i++)
            convResGpuiList[i] = null;

        for (int i = 0; i < resources.Count; i++)
        {
            var res = resources[i];
            convResGpuiList[res.uniqueId] = CreateGroupConveyorResource(res);
            var group = convResGpuiList[res.uniqueId];
            if (group == null)
            {
                if (res.conveyorResourcePrefab != null)
                    Debug.LogError($"Couldn't find GPUInstancerPrefab for {res.conveyorResourcePrefab} on {res}", res);
                continue;
            }

            // Only the placeholder gets a variation buffer; the x component of its entries is
            // later filled with the drawn resource's definesIndex.
            if (placeholderConvResGpuiId < 0 && res.conveyorResourcePrefab.name.StartsWith("Placeholder"))
            {
                placeholderConvRes = group;
                placeholderConvResGpuiId = group.groupId;
                group.SetVariationBufferType("_VariationPropsBuffer");
            }
        }
        
        // fill out the rest of the array with the placeholder index, so disabled conveyors aren't showing random junk
        for (var i = 0; i < convResGpuiList.Length; i++)
        {
            if (convResGpuiList[i] == null)
                convResGpuiList[i] = placeholderConvRes;
        }
    }

    /// <summary>
    /// Rebuilds conveyor resource instances from resVisuals, indexed by resource id: each item's
    /// position and rotation become one TRS matrix added both to that resource's group and to the
    /// map marker. Only the marker list is cleared here; resource groups created by this manager
    /// have type ConveyorResource, which ResetMultiMachineCounts clears. resVisuals may not be
    /// longer than convResGpuiList.
    /// </summary>
    public void UpdateConveyorResourceVisuals(ref List<ResVisualData>[] resVisuals)
    {
        convResMapMarker.ResetCount();
        Vector4 resData = Vector4.zero;
        for (var resId = 0; resId < resVisuals.Length; resId++)
        {
            var visVariations = resVisuals[resId];
            var group = convResGpuiList[resId];
            var isPlaceholder = group.groupId == placeholderConvResGpuiId;
            
            // resData is set once per resource id and shared by all its items; on the placeholder
            // group its x holds the resource's definesIndex.
            if (isPlaceholder && SaveState.GetResInfoFromId(resId) != null)
                resData.x = SaveState.GetResInfoFromId(resId).definesIndex;
            
            for (var i = 0; i < visVariations.Count; i++)
            {
                // Adding one variation per matrix keeps the placeholder's two lists the same
                // length, one entry per instance.
                if (isPlaceholder)
                    group.objectVariations.Add(resData);
                
                var item = visVariations[i];
                var xfm = WELVEREL_Utils.GetTRSMatrixOptimized(item.pos, item.rot);
                group.objectMatrices.Add(xfm);
                convResMapMarker.AppendWorldMatrix(xfm);
            }
        }

        convResMapMarker.WriteOutChanges();
    }

    /// <summary>
    /// Appends one instance of resource type resType; the placeholder group also gets a variation
    /// whose x is the resource's definesIndex, or 0 when no resource info exists for that id. For
    /// example a resource with definesIndex 7 drawn through the placeholder adds (7, 0, 0, 0).
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void DrawConveyorResource(int resType, in Matrix4x4 baseXfm)
    {
        var grp = convResGpuiList[resType];
        if (grp.groupId == placeholderConvResGpuiId)
        {
            var res = SaveState.GetResInfoFromId(resType);
            
            var padding = Vector4.zero;
            padding.x = res != null ? res.definesIndex : 0;
            grp.Append(baseXfm, padding);
        } else
            grp.AppendWorldMatrix(baseXfm);
    }
    
    /// <summary>
    /// One draw group: a prototype, the manager that renders it, and two native lists filled
    /// between a reset and a write. objectMatrices holds one matrix per instance; objectVariations,
    /// when used, holds one Vector4 per instance in the same order.
    /// </summary>
    public class DataForGPUI
    {
        public GPUInstancerPrefabPrototype prototype;
        public GPUInstancerPrefabManager gpuiPrefabManager;
        public int groupId;
        public ClearBufferType updateType = ClearBufferType.DynamicMachineMesh;
        public bool hasVariationBuffer = false;
        public bool useVariationBufferOverride;

        /// <summary>
        /// Persistent native lists, allocated when the object is constructed.
        /// </summary>
        [NonSerialized]
        public NativeList<float4x4> objectMatrices = new NativeList<float4x4>(Allocator.Persistent);
        [NonSerialized]
        public NativeList<Vector4> objectVariations = new NativeList<Vector4>(Allocator.Persistent);
        
        public string variationPropsBufferName = "_VariationPropsBuffer";
        
        /// <summary>
        /// A null or empty name keeps the current buffer name; either way the variation buffer is
        /// turned on.
        /// </summary>
        public void SetVariationBufferType(string newName = null)
        {
            if (!string.IsNullOrEmpty(newName))
                variationPropsBufferName = newName;
            hasVariationBuffer = true;
        }

        /// <summary>
        /// Sets both lengths to zero without freeing, so the capacity is kept for the next fill.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void ResetCount()
        {
            objectMatrices.Length = 0;
            objectVariations.Length = 0;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void AppendWorldMatrix(Matrix4x4 newMatrix)
        {
            objectMatrices.Add(newMatrix);
        }

        /// <summary>
        /// Stores propBuffer on the settings so the overload without a prop buffer can reuse it.
        /// The matrix list grows by one and its new last element is passed by ref to the settings'
        /// Append, which writes the final matrix in place.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Append(GpuiPrefabSettings data, in Matrix4x4 newMatrix, in Vector4 propBuffer)
        {
            data.variationInfo = propBuffer;

            if (hasVariationBuffer)
                objectVariations.Add(propBuffer);
            
            objectMatrices.Length++;
            data.Append(ref objectMatrices.ElementAt(objectMatrices.Length-1), newMatrix);
        }
        
        /// <summary>
        /// Reuses the variation last stored on the settings by the overload above.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Append(GpuiPrefabSettings data, in Matrix4x4 newMatrix)
        {
            if (hasVariationBuffer)
                objectVariations.Add(data.variationInfo);
            
            objectMatrices.Length++;
            data.Append(ref objectMatrices.ElementAt(objectMatrices.Length-1), newMatrix);
        }

        /// <summary>
        /// Writes a variation whether or not hasVariationBuffer is set; DrawConveyorResource uses
        /// this overload for the placeholder group.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Append(Matrix4x4 newMatrix, in Vector4 propBuffer)
        {
            objectVariations.Add(propBuffer);
            objectMatrices.Add(newMatrix);
        }

        /// <summary>
        /// Copies both lists into the prototype's runtime buffers; returns without doing anything
        /// when the manager has no runtime data for the prototype.
        /// </summary>
        public void WriteOutChanges()
        {
            var rtData = gpuiPrefabManager.GetRuntimeData(prototype, false);
            if (rtData == null)
                return;

            // When the instances outgrow the buffer, or no buffer exists yet, it is rebuilt at the
            // list's Capacity rather than its Length, leaving room before the next rebuild. For
            // example 70 matrices in a list of capacity 128 over a 64-slot buffer rebuild it at
            // 128.
            if (objectMatrices.Length > rtData.bufferSize || rtData.bufferSize == 0)
            {
                GPUInstancerUtility.InitializeWithLength(gpuiPrefabManager, prototype, objectMatrices.Capacity, null);
                if (hasVariationBuffer)
                {
                    GPUInstancerUtility.ResizeVariationBufferLength(
                        GPUInstancerAPI.DefineAndAddVariationFromArray(gpuiPrefabManager, prototype,
                            variationPropsBufferName,
                            Array.Empty<Vector4>()),
                        rtData,
                        objectVariations.Capacity);
                }
            }

            // instanceCount limits drawing to the current instances even when the buffer is
            // larger.
            rtData.instanceCount = objectMatrices.Length;
            rtData.transformationMatrixVisibilityBuffer.SetData(objectMatrices.AsArray());

            if (hasVariationBuffer)
            {
                // The variation is fetched through DefineAndAddVariationFromArray by buffer name,
                // with an empty source array, and its GPU buffer is then filled from
                // objectVariations.
                var runtimeVar = GPUInstancerAPI.DefineAndAddVariationFromArray(gpuiPrefabManager, prototype,
                    variationPropsBufferName,
                    Array.Empty<Vector4>());
                runtimeVar.variationBuffer.SetData(objectVariations.AsArray());
            }
        }
    }
}
