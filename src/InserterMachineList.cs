/*
 * Drives the per-frame visuals of the inserters in this list. UpdateGpuiFunction advances each
 * arm's animation, player distance, visuals and audio range, and UpdateGpuiFunctionWorldMatrices
 * draws the held item and updates the lights. RunLocalUpdates collects each updated inserter's
 * directionality status into per-definition lists. ScheduleJobsToPushGPUData passes those lists to
 * the static mesh jobs, so inputs and outputs can be painted. Four mesh groups, keyed by the
 * definition's unique id, are pushed through chained jobs.
 */
using UnityEngine;
using Unity.Burst;
using Unity.Collections;
using System.Runtime.CompilerServices;
using Unity.Jobs;
using PropStreaming;
using Unity.Mathematics;

public class InserterMachineList : MachineInstanceList<InserterInstance, InserterDefinition>
{
	/// <summary>
	/// Port state is rechecked only on frames where something was built, erased or rotated.
	/// </summary>
	public override bool NeedsToUpdatePorts()
    {
		return hasBuiltOrErased || hasRotated;
    }

	/// <summary>
	/// Animation time is computed only when the meshes are shown. Distance, visual and audio
	/// updates follow the list's per-frame flags, and the audio range is also refreshed whenever
	/// the distance was recomputed.
	/// </summary>
	public override void UpdateGpuiFunction(ref InserterInstance curInst, ref StreamedMachineData<InserterInstance, InserterDefinition> visData, GPUI_Manager gpuiMan, float dt, GPUI_Manager.MachineGpuiUpdateType updateMode, System.Span<Matrix4x4> localDynamicMatrices) {
        if (visData.commonData.showGPUIMeshes) {
            curInst.UpdateAnimStateForVisData(ref visData, curInst._myDef.visualsPrefab, localDynamicMatrices);
        }

        if (shouldUpdatePlayerDistThisFrame) {
            visData.commonData.curPlayerSqrDist = curInst.gridInfo.GetSqrDistToPos(playerPos);
        }

        if (shouldRunVisUpdateFuncsThisFrame) {
            visData.UpdateMachineVisuals(ref curInst, localDynamicMatrices, dt, visData.commonData.showGPUIMeshes);
        }

        if (hasAudioUpdates || shouldUpdatePlayerDistThisFrame) {
            visData.UpdateAudioRange(visData.commonData.curPlayerSqrDist);
        }
	}

    /// <summary>
    /// Each frame, every definition gets a fresh list from the per-frame allocator in place of the
    /// previous frame's list. Each updated inserter then appends its status to the list at its
    /// definition's indexAmongMyType.
    /// </summary>
    protected override void RunLocalUpdates(float dt, ref VisibilityData changedIndices, ref LocalMatrixUpdateData localMatrixUpdateData)
    {
        // Do base updates first.
        base.RunLocalUpdates(dt, ref changedIndices, ref localMatrixUpdateData);

        // Grab the local data stored for this update.
        NativeArray<int> indicesToUpdate = localMatrixUpdateData.IndicesToUpdate;
        // The mapping is stored offset by one, so an entry of 1 points at visualsList[0].
        NativeArray<int> indexToVisDataIndex = localMatrixUpdateData.IndexToVisualDataIndex;
        NativeArray<StreamedMatrixData> resourceMatrixData = localMatrixUpdateData.ResourceMatrixData;
        
        // Init directionality of all inserters to empty!
        for (int i = 0; i < allMyResTypes.Count; i++)
        {
            // The loop covers allMyResTypes.Count entries, so every definition's list is replaced
            // before any status is appended.
            ref var mtxData = ref resourceMatrixData.GetElementByRef(i);
            mtxData.InserterDirectionalityStatuses = new NativeList<InserterDefinition.DirectionalityStatus>(GameLogic.PerFrameAllocator.Handle);
        }

        // Loop now through all inserter visual indices and append their directionality statuses
        foreach (int i in indicesToUpdate)
        {
            // grab the actual index into the indexed array
            int visDataIndex = indexToVisDataIndex[i] - 1;

            // Get the resource type index that this inserter impacts
            int typeIndex = myArray[i].myDef.indexAmongMyType;

            // Grab current visualization infomation
            ref var visData = ref visualsList[visDataIndex];

            // Read out the state information
            WELVEREL_Utils.UnsafeReadFromBytes(out InserterDefinition.InserterVisStateData stateData, in visData.stateInfo);

            // Register the inserters statuses at that resource type
            resourceMatrixData.GetElementByRef(typeIndex).InserterDirectionalityStatuses.Add(ref stateData.directionalityStatus);
        }
    }

    /// <summary>
    /// Each entry in a group names a buffer in allMeshDatas. Its job is chained on that buffer's
    /// previous handle, and the new handle is stored back, so writes to the same buffer run in
    /// order. Groups 0 and 2 are always pushed; groups 1 and 3 only when updateMode carries the
    /// StaticMeshes or StaticMaps flag.
    /// </summary>
    public override void ScheduleJobsToPushGPUData(
        InserterDefinition resourceType,
        GPUI_Manager.MachineGpuiUpdateType updateMode,
        ref StreamedMatrixData streamedMatrixData,
        NativeArray<JobHandle> inputDependencies)
    {
        var worldMatrices = streamedMatrixData.CurrentWorldMatrices;
        var renderingInfo = streamedMatrixData.RenderingInformation;
        var splitterDirectionalityStatus = streamedMatrixData.InserterDirectionalityStatuses;

        var gpuiManInstance = GPUI_Manager.instance;
        // Indexed first by definition id, then by group: 0 dynamic, 1 static, 2 dynamic map, 3
        // static map.
        var groupLookup = gpuiManInstance.groupLookup;
        var id = resourceType.uniqueId;
        var builderPrefab = resourceType.rawBuilderPrefab;
        var datas = gpuiManInstance.allMeshDatas;
        var visPrefab = resourceType.visualsPrefab;
        var inputIndex = visPrefab.machineInputArrowIndex;
        var outputIndex = visPrefab.machineOutputArrowIndex;

        // Schedule for normal meshes
        ref var dynamicMeshIndices = ref groupLookup[id][0];
        // Dynamic meshes keep their variation settings and set HideMeshes to true.
        for (int i = 0; i < dynamicMeshIndices.Length; i++)
        {
            // Grab data for this mesh.
            int datasIndex = dynamicMeshIndices[i];
            var data = datas[datasIndex];

            // Schedule job with this data.
            inputDependencies[datasIndex] = new AppendMatrixAndVariationDataToBuffer
            {
                WorldMatrices = worldMatrices,
                RenderingInformation = renderingInfo,
                OutputMatrices = data.objectMatrices,
                OutputVariation = data.objectVariations,
                NumberOfWorldMatricesPerInstance = builderPrefab.bakedData.matrices.Length,
                MatrixIndex = builderPrefab.gpuiDynamicMeshes[i].matrixIndex,
                HasVariationBuffer = data.hasVariationBuffer,
                UseVariationBufferOverride = data.useVariationBufferOverride,
                HideMeshes = true
            }.Schedule(inputDependencies[datasIndex]);
        }

        // Schedule for dynamic map meshes
        ref var dynamicMapMeshIndices = ref groupLookup[id][2];
        // Map meshes pass false for both variation buffer settings.
        for (int i = 0; i < dynamicMapMeshIndices.Length; i++)
        {
            // Grab data for this mesh.
            int datasIndex = dynamicMapMeshIndices[i];
            var data = datas[datasIndex];

            // Schedule job with this data.
            inputDependencies[datasIndex] = new AppendMatrixAndVariationDataToBuffer
            {
                WorldMatrices = worldMatrices,
                RenderingInformation = renderingInfo,
                OutputMatrices = data.objectMatrices,
                OutputVariation = data.objectVariations,
                NumberOfWorldMatricesPerInstance = builderPrefab.bakedData.matrices.Length,
                MatrixIndex = builderPrefab.gpuiDynamicMapMeshes[i].matrixIndex,
                HasVariationBuffer = false,
                UseVariationBufferOverride = false,
                HideMeshes = false
            }.Schedule(inputDependencies[datasIndex]);
        }

        // Static meshes are unique in that we need to update the directionality of the inserters 
        // shaders so they know what to paint as inputs/outputs
        if ((updateMode & GPUI_Manager.MachineGpuiUpdateType.StaticMeshes) == GPUI_Manager.MachineGpuiUpdateType.StaticMeshes)
        {
            // schedule for static meshes
            ref var staticMeshIndices = ref groupLookup[id][1];
            // Static meshes use the inserter-specific job, which also reads the directionality
            // lists. The mesh at the prefab's input or output arrow index is flagged as such.
            for (int i = 0; i < staticMeshIndices.Length; i++)
            {
                // Grab data for this mesh.
                int datasIndex = staticMeshIndices[i];
                var data = datas[datasIndex];

                // Schedule job with this data.
                inputDependencies[datasIndex] = new AppendInserterStaticMeshesMatricesToBuffer
                {
                    WorldMatrices = worldMatrices,
                    RenderingInformation = renderingInfo,
                    OutputMatrices = data.objectMatrices,
                    OutputVariation = data.objectVariations,
                    NumberOfWorldMatricesPerInstance = builderPrefab.bakedData.matrices.Length,
                    MatrixIndex = builderPrefab.gpuiStaticMeshes[i].matrixIndex,
                    HasVariationBuffer = data.hasVariationBuffer,
                    UseVariationBufferOverride = data.useVariationBufferOverride,
                    IsInputIndex = inputIndex == i,
                    IsOutputIndex = outputIndex == i,
                    InserterDirectionalityStatus = splitterDirectionalityStatus
                }.Schedule(inputDependencies[datasIndex]);
            }
        }

        // schedule for static maps
        if ((updateMode & GPUI_Manager.MachineGpuiUpdateType.StaticMaps) == GPUI_Manager.MachineGpuiUpdateType.StaticMaps)
        {
            // schedule for static map meshes
            ref var staticMapMeshIndices = ref groupLookup[id][3];
            for (int i = 0; i < staticMapMeshIndices.Length; i++)
            {
                // Grab data for this mesh.
                int datasIndex = staticMapMeshIndices[i];
                var data = datas[datasIndex];

                // Schedule job with this data.
                inputDependencies[datasIndex] = new AppendMatrixAndVariationDataToBuffer
                {
                    WorldMatrices = worldMatrices,
                    RenderingInformation = renderingInfo,
                    OutputMatrices = data.objectMatrices,
                    OutputVariation = data.objectVariations,
                    NumberOfWorldMatricesPerInstance = builderPrefab.bakedData.matrices.Length,
                    MatrixIndex = builderPrefab.gpuiStaticMapMeshes[i].matrixIndex,
                    HasVariationBuffer = false,
                    UseVariationBufferOverride = false,
                    HideMeshes = false
                }.Schedule(inputDependencies[datasIndex]);
            }
        }
    }

    /// <summary>
    /// Runs only when the meshes are shown. A held item is drawn at the world matrix given by
    /// resXfmMatrixIndex through the conveyor resource drawing call, and the machine's lights are
    /// then updated.
    /// </summary>
    public override void UpdateGpuiFunctionWorldMatrices(ref InserterInstance curInst, ref StreamedMachineData<InserterInstance, InserterDefinition> visData, GPUI_Manager gpuiMan, GPUI_Manager.MachineGpuiUpdateType updateMode, System.Span<Matrix4x4> worldMatrices)
    {
        ref CommonMachineInfo info = ref curInst.commonInfo;
        if (visData.commonData.showGPUIMeshes)
        {
            if(curInst.currentHeldResType >= 0)
            {
                GPUI_Manager.instance.DrawConveyorResource(curInst.currentHeldResType, in worldMatrices[curInst._myDef.visualsPrefab.resXfmMatrixIndex]);
            }

            GenericMachineInstanceRef genericRef = info.CreateGenericRef();
            MachineLightManager.UpdateMachineLights<InserterInstance, InserterDefinition>(updateMode, typeEnum, in genericRef, curInst.myDef, worldMatrices, ref visData);
        }
    }
}
