/*
 * Keeps the GPU instancing lookups for planters and draws each instance's machine parts together
 * with the plants in its slots. Setup maps each plant resource id to a dynamic mesh entry, and
 * each planter resource id to the matrix index used by each of its slots. Each world-matrix pass
 * appends one plant matrix per occupied slot, alongside ports, forced transforms, lights and
 * particles.
 */
using UnityEngine;


public class PlanterMachineList : MachineInstanceList<PlanterInstance, PlanterDefinition> {
    /// <summary>
    /// Indexed by resource id: the position of that plant's mesh entry in
    /// dynamicGpuiForMachineType, or -1 when it has no instanced mesh.
    /// </summary>
    public int[] plantIndices;

    //2-d array separated by ResIds, with an array within to represent which mesh points...
    public int[][] slotMatrixIndicesByResId;

    public override bool SetVariantIndexToNone => true;

    protected override void InitResourcesAndMeshes() {
        // Every id starts at -1 so resources that are not plants are skipped at draw time.
        plantIndices = new int[GameDefines.GetMaxResId()];
        for(int i = 0; i < plantIndices.Length; ++i) {
            plantIndices[i] = -1;
        }

        var plantMeshDatas = GameDefines.instance.plantMeshes;
        //copy gpu indices
        int[] gpuiPlantIndices = GPUI_Manager.instance.plantLookup;
        // plantLookup is read in step with plantMeshes, entry i of one matching entry i of the
        // other; a negative lookup means that plant mesh has no instancing data.
        for(int i = 0; i < gpuiPlantIndices.Length; i++) {
            var plantIndex = gpuiPlantIndices[i];
            if(plantIndex >= 0) {
                // The entry's position is the list count before the Add below: with two entries
                // already present, this plant maps to 2.
                plantIndices[plantMeshDatas[i].associatedResource.uniqueId] = dynamicGpuiForMachineType.Count;
            
                var gpuiData = GPUI_Manager.instance.allMeshDatas[plantIndex];
                dynamicGpuiForMachineType.Add(gpuiData);
            }           
        }

        base.InitResourcesAndMeshes();

        // Stays null for any resource id that is not a planter with a PlanterVisuals prefab.
        slotMatrixIndicesByResId = new int[GameDefines.GetMaxResId()][];

        for(int i = 0; i < allMyResTypes.Count; ++i) {
            if(allMyResTypes[i].rawBuilderPrefab is PlanterVisuals planterVis) {
                slotMatrixIndicesByResId[allMyResTypes[i].uniqueId] = 
                    planterVis.plantMeshMatrixIndices.ToArray();
                // Fewer than four indices is logged and replaced by four zeros, so every slot then
                // draws at matrix 0.
                if(planterVis.plantMeshMatrixIndices.Count < 4) {
                    Debug.LogError($"Couldn't initialize plant mesh slots for {allMyResTypes[i]}", allMyResTypes[i]);
                    slotMatrixIndicesByResId[allMyResTypes[i].uniqueId] = new int[4];
                }
            }
        }
    }
    /// <summary>
    /// Per-instance update on local matrices: player distance on throttled frames, machine visuals
    /// when this frame runs them, and audio range when audio updates or the distance was refreshed.
    /// </summary>
    public override void UpdateGpuiFunction(ref PlanterInstance curInst, ref StreamedMachineData<PlanterInstance, PlanterDefinition> visData,
                    GPUI_Manager gpuiMan, float dt, GPUI_Manager.MachineGpuiUpdateType updateMode,
                    System.Span<Matrix4x4> localDynamicMatrices) {
        ref var gridInfo = ref curInst.GetGridInfoRef(ref curInst);
        var showMeshes = visData.commonData.showGPUIMeshes;

        if(shouldUpdatePlayerDistThisFrame) {
            visData.commonData.curPlayerSqrDist = gridInfo.GetSqrDistToPos(in playerPos);
        }

        if(shouldRunVisUpdateFuncsThisFrame) {
            visData.UpdateMachineVisuals(ref curInst, localDynamicMatrices, in dt, in showMeshes);
        }

        if(hasAudioUpdates || shouldUpdatePlayerDistThisFrame) {
            visData.UpdateAudioRange(in visData.commonData.curPlayerSqrDist);
        }                       
    }

    public override void UpdateGpuiFunctionWorldMatrices(ref PlanterInstance curInst, ref StreamedMachineData<PlanterInstance, PlanterDefinition> visData,
                    GPUI_Manager gpuiMan, GPUI_Manager.MachineGpuiUpdateType updateMode,
                    System.Span<Matrix4x4> worldMatrices) {

        ref var commonInfo = ref curInst.GetCommonInfoRef(ref curInst);
        var showMeshes = visData.commonData.showGPUIMeshes;

        var genericRef = commonInfo.CreateGenericRef();

        if(showMeshes && isFullPortsUpdate != PortTypesUpdate.None) {
            ref var gridInfo = ref curInst.GetGridInfoRef(ref curInst);
            PropStreaming.MachinePortManager
                .UpdateMachinePorts(updateMode, typeEnum, in genericRef, curInst.myDef, worldMatrices,
                                    ref visData, ref gridInfo, portTypesToRebuild, isFullPortsUpdate);
        }

        // Plant meshes are appended only on passes that include dynamic meshes, and only for slots
        // that are occupied and have a plant id.
        if(showMeshes && (updateMode & GPUI_Manager.MachineGpuiUpdateType.DynamicMeshes) != 0) {
            //slow-ish, probably want a different data structure where it's not so reliant on linear search
            for(int i = 0; i < curInst.plantSlots.Length; i++) {
                var slot = curInst.plantSlots[i];
                if(slot.state == PlanterInstance.PlantState.Empty) continue;
                if(slot.plantId < 0) continue;

                var plantGpuiIndex = plantIndices[slot.plantId];
                // Plants without an instanced mesh map to -1 and draw nothing.
                if(plantGpuiIndex >= 0) {
                    // The matrix is chosen by the planter's own resource id and the slot index, so
                    // a planter type needs at least as many matrix indices as it has slots.
                    var plantMeshMatrixIndex = slotMatrixIndicesByResId[commonInfo.resId][i];
                    // dynamicGpuiForMachineType is indexed here with the plantIndices value, the same
                    // position that was filled while building plantIndices.
                    dynamicGpuiForMachineType[plantGpuiIndex]
                        .AppendWorldMatrix(worldMatrices[plantMeshMatrixIndex]);
                }
            }
        }

        if(showMeshes && curInst.myDef.bakedData.forceUpdateIndices.Length > 0
            && (updateMode & GPUI_Manager.MachineGpuiUpdateType.AllMeshes) != 0) {
            curInst.myDef.bakedData.WriteToTransforms(worldMatrices, in visData.machineVisuals.forceUpdatedTransforms);
        }
        // Lights update when the machine's FX state is on and it is not under construction, or
        // when all of its baked lights are static.
        if(showMeshes &&
            (visData.commonData.TestIsOnState(MachineIsOnState.FX) && !visData.commonData.isBuilding
             || curInst.myDef.bakedData.allLightsStaticParams)) {
            PropStreaming.MachineLightManager.UpdateMachineLights<PlanterInstance, PlanterDefinition>(updateMode, typeEnum,
                                                                                                in genericRef, curInst.myDef, worldMatrices,
                                                                                                ref visData);
        }

        if(showMeshes) {
            PropStreaming.MachineParticleManager.UpdateMachineParticles(updateMode, typeEnum,
                                                                         in genericRef, curInst.myDef, worldMatrices,
                                                                         ref visData.commonData);
        }
    }
}
