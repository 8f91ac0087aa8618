/*
 * Simulates resources moving along conveyor belts and through hubs, and feeds belt meshes,
 * colliders and resource positions to GPU-instanced rendering. When belts are added or removed,
 * UpdateAll rebuilds a processing order: ReorderBelts follows each belt's main output chain depth
 * first, so downstream belts are listed before the belts that feed them, and hubs are appended at
 * the end. Each update first lets every hub pull resources from its input belts, then advances
 * resources on every active belt in that order. Movement keeps a minimum gap between resources and
 * hands items to the next belt or an intake port once they pass a belt's end. On refresh,
 * per-resource-type visual lists are rebuilt and later pushed to the GPUI manager; ConveyorVisuals
 * supplies hologram data.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

using METHODIMPL = System.Runtime.CompilerServices.MethodImplOptions;

using UnityEngine;
using Unity.Mathematics;
using Unity.Jobs;
using Unity.Collections;
using Unity.Burst;

using Mirror;

using PropStreaming;



using static MACHINE_INSTANCE_HELPER_EXTENSIONS;

/// <summary>
/// Ordinary belts and hubs are stored together in the inherited myArray. The tick-order state below
/// is rebuilt by ReorderBelts whenever needRefreshBeltOrder is set.
/// </summary>
public class ConveyorMachineList : MachineInstanceList<ConveyorInstance, ConveyorDefinition> {

    /// <summary>
    /// Set by Init, Add and Destroy. UpdateAll calls ReorderBelts while it is true, and
    /// ReorderBelts clears it.
    /// </summary>
    public bool needRefreshBeltOrder = true;

    /// <summary>
    /// Indices into myArray in tick order. Non-hub belts come first and hubs fill [firstHubIndex,
    /// numActiveBelts). The array grows to myArray.Length and is never shrunk.
    /// </summary>
    private int[] beltProcessOrder = new int[0];
    
    /// <summary>
    /// Hub indices collected during reordering. The array grows by 16 when full and is copied onto
    /// the tail of beltProcessOrder.
    /// </summary>
    private int[] hubsToProcess = new int[16];

    /// <summary>
    /// Marks belts already placed by the depth-first walk, so a closed loop of belts ends instead
    /// of recursing forever.
    /// </summary>
    private readonly HashSet<int> visitedBelts = new HashSet<int>();

    /// <summary>
    /// Shared scratch buffer for TickHubInput, kept sorted by descending score. Only the first
    /// hubCandidateCount entries of the current call are meaningful.
    /// </summary>
    private HubInputCandidate[] hubInputCandidates = new HubInputCandidate[15]; 

    /// <summary>
    /// Minimum gap in belt-position units between consecutive resources. Hubs with more than one
    /// input and more than one output halve it.
    /// </summary>
    public const float MIN_RESOURCE_SEPARATION = 0.42f;

    public const int VERT_BOT_INP_OFFSET = 0;
    public const int VERT_BOT_OUT_OFFSET = 1;
    public const int VERT_MID_UP_OFFSET = 2;
    public const int VERT_MID_DWN_OFFSET = 3;
    public const int VERT_TOP_INP_OFFSET = 4;
    public const int VERT_TOP_OUT_OFFSET = 5;

    /// <summary>
    /// Offsets of the two map meshes drawn for every wall segment of a vertical belt.
    /// </summary>
    public const int VERT_MAP_MID_RIGHT_OFFSET = 2; //chuting right
    public const int VERT_MAP_MID_LEFT_OFFSET = 1; //chuting left

    /// <summary>
    /// Index in worldMatrices of a vertical belt's base matrix; walls and the top platform are
    /// placed relative to it.
    /// </summary>
    public const int VERT_MIDDLE_PLATFORM_INDEX = 0;

    /// <summary>
    /// Count of used entries in beltProcessOrder, including hubs.
    /// </summary>
    protected int numActiveBelts = 0;
    
    /// <summary>
    /// Offsets from the Vertical shape index to its bottom, middle and top collider entries.
    /// </summary>
    public const int VERT_COLL_BOT = 0;
    public const int VERT_COLL_MID = 1;
    public const int VERT_COLL_TOP = 2;

    /// <summary>
    /// Position in beltProcessOrder where the appended hubs start.
    /// </summary>
    protected int firstHubIndex;
    protected int numActiveHubs;
    

    //Practically only used visually
    public List<ResVisualData>[] resVisuals;

    /// <summary>
    /// Appended in place of a world matrix when showGPUIMeshes is false, so an instance still
    /// appends the same number of entries whether shown or hidden.
    /// </summary>
    public static readonly Matrix4x4 ZERO_MATRIX = Matrix4x4.zero;

    /// <summary>
    /// Besides the base data, copies the processing order and hub bookkeeping. The copy ticks in
    /// the same order and reorders only if the source had a refresh pending.
    /// </summary>
    protected override void CopyTo(MachineInstanceList<ConveyorInstance, ConveyorDefinition> newList, bool keepVisualsData) {
        base.CopyTo(newList, keepVisualsData);
        if (newList is ConveyorMachineList conveyorList) {
            conveyorList.needRefreshBeltOrder = needRefreshBeltOrder;
            conveyorList.numActiveBelts = numActiveBelts;
            WELVEREL_Utils.CopySimpleStructArray(ref conveyorList.beltProcessOrder, beltProcessOrder);
            conveyorList.firstHubIndex = firstHubIndex;
            conveyorList.numActiveHubs = numActiveHubs;
            WELVEREL_Utils.CopySimpleStructArray(ref conveyorList.hubsToProcess, hubsToProcess);
        }
    }

    /// <summary>
    /// Creates one empty visual list per resource id up to GameDefines.GetMaxResId, and forces a
    /// reorder on the first update.
    /// </summary>
    public override void Init(ConveyorDefinition machineDef) {
        base.Init(machineDef);
        needRefreshBeltOrder = true;

        var numRes = GameDefines.GetMaxResId();
        resVisuals = new List<ResVisualData>[numRes];
        for (int i = 0; i < numRes; ++i) {
            resVisuals[i] = new List<ResVisualData>();
        }
    }



    /// <summary>
    /// A new belt can change the output chains, so the order is marked stale.
    /// </summary>
    public override MachineInstanceRef<ConveyorInstance> Add(ref ConveyorInstance newObj, uint newID) {
        needRefreshBeltOrder = true;
        var res = base.Add(ref newObj, newID);
        return res;
    }

    /// <summary>
    /// Removing a belt can break a chain or leave a stale index in beltProcessOrder, so the order
    /// is rebuilt on the next update.
    /// </summary>
    public override void Destroy(int index, uint instance, bool showEraseAnimation = true) {
        base.Destroy(index, instance, showEraseAnimation);
        needRefreshBeltOrder = true;
    }

    /// <summary>
    /// Maps the instance index to its visual slot through visualsIndexMapping and builds default
    /// streamed data from that slot and the instance's definition.
    /// </summary>
    protected override ITypedStreamedMachineInstance<ConveyorInstance, ConveyorDefinition> GenerateData(int instIndex) {
        var visIndex = visualsIndexMapping[instIndex];
        var machineData = visualsList[visIndex];

        return DefaultStreamedMachineInstance<ConveyorInstance, ConveyorDefinition>.Generate(visIndex, ref visualsList, myArray[instIndex].myDef);
    }

    /// <summary>
    /// Fixed step passed as dt to the hub and belt ticks. For example, beltSpeed 1 moves a resource
    /// 0.015625 units per update.
    /// </summary>
    const float inv64 = 1f / 64f;

    /// <summary>
    /// The order of steps matters. Hubs pull resources that would cross their inputs' ends before
    /// any belt moves, and each belt's limit reads the already-moved state of the belt it feeds.
    /// </summary>
    public override void UpdateAll(bool shouldElapseTime, bool isRefresh) {

        if (isRefresh) {
            UpdatePlayerPos();
        }

        if (needRefreshBeltOrder) {
            ReorderBelts();
        }

        //UPDATE HUBS FIRST

        for (int i = firstHubIndex; i < numActiveBelts; ++i) {
            // Hubs occupy the tail of beltProcessOrder from firstHubIndex, so only hubs get an
            // intake pass.
            var idxB = beltProcessOrder[i];
            TickHubInput(ref myArray[idxB], inv64);
        }

        //all inputs are done, so do the ticking
        for (int i = 0; i < numActiveBelts; ++i) {
            // Downstream belts come first, so a belt's maxPos uses the next belt's rearmost
            // resource after that belt has moved this update.
            var idxB = beltProcessOrder[i];
            // Inactive entries are skipped.
            if (!IsActive[idxB]) {
                continue;
            }

            ref var curBelt = ref myArray[idxB];
            BaseUpdate(ref curBelt, shouldElapseTime, isRefresh);
            TickMovementOnBelt(ref curBelt, inv64);
        }

        if (isRefresh) {
            RefreshVisualPositions();
        }
    }

    /// <summary>
    /// Clears every per-type list, then records one entry per resource on each on-map belt. Hubs
    /// are excluded, so resources sitting on a hub are not added here.
    /// </summary>
    public void RefreshVisualPositions() {
        for (int i = 0; i < resVisuals.Length; ++i) {
            resVisuals[i].Clear();
        }

        foreach (var idx in IndicesOnMap) {
            ref var belt = ref myArray[idx];
            if (belt.curResCount <= 0 || belt.beltShape == ConveyorInstance.BeltShape.Hub) {
                continue;
            }

            for (int i = 0; i < belt.curResCount; ++i) {

                ref var curRes = ref belt.curResPositions[i];
                resVisuals[curRes.resType].Add(belt.RecordPosition(i));

            }

        }
    }

    /// <summary>
    /// Schedules no jobs and leaves inputDependencies untouched.
    /// </summary>
    public override void ScheduleJobsToPushGPUData(ConveyorDefinition resourceType, GPUI_Manager.MachineGpuiUpdateType updateMode, ref StreamedMatrixData streamedMatrixData, NativeArray<JobHandle> inputDependencies) {

    }

    /// <summary>
    /// Marks which of the definition's baked colliders this belt uses and places the vertical
    /// belt's extra colliders. The belt shape's enum value doubles as the index of its first
    /// collider entry.
    /// </summary>
    protected override void AddCollider(int addedColliderIndex, Span<Matrix4x4> worldMatrices) {


        //We need to maintain wether belt is on ground.
        ref var toAdd = ref myArray[addedColliderIndex];
        var def = toAdd.myDef;

        var numCols = def.bakedData.colliderData.Length;
        // One flag per baked collider, all false to start. Only the flags for this shape's
        // colliders are set below.
        var groundedness = new NativeList<bool>(Allocator.Temp);
        for (int i = 0; i < numCols; ++i) {
            var curBool = false;
            groundedness.Add(curBool);
        }

        var indicesBaked = def.bakedData;

        var shape = (int)toAdd.beltShape;
        groundedness[shape] = true;

        // Vertical belts use three colliders. The bottom one uses the base matrix. The middle one
        // is scaled to height - 2 and lifted one unit. The top one is lifted height - 1; with
        // verticalHeight 5 the middle spans three units and the top sits four units up.
        if (toAdd.beltShape == ConveyorInstance.BeltShape.Vertical) {
            groundedness[shape + VERT_COLL_MID] = true;
            groundedness[shape + VERT_COLL_TOP] = true;

            var height = toAdd.verticalHeight;
            worldMatrices[indicesBaked.colliderData[shape + VERT_COLL_BOT].matrixIndex] = worldMatrices[0];
            worldMatrices[indicesBaked.colliderData[shape + VERT_COLL_MID].matrixIndex] = worldMatrices[0] * (Matrix4x4.Translate(Vector3.up) * Matrix4x4.Scale(new Vector3(1, height - 2, 1)));
            worldMatrices[indicesBaked.colliderData[shape + VERT_COLL_TOP].matrixIndex] = worldMatrices[0] * Matrix4x4.Translate(Vector3.up * (height - 1));

        }


        // Hands the flags and placed matrices to the shared collider manager for this instance.
        PropStreaming.MachineColliderManager.AddCollider(addedColliderIndex, ref myArray, ref visualsList, ref visualsIndexMapping, groundedness, true, worldMatrices);
    }

    /// <summary>
    /// Visual update functions run only in frames whose update mode includes static meshes; the
    /// flag is read by UpdateGpuiFunction.
    /// </summary>
    protected override GPUI_Manager.MachineGpuiUpdateType DetermineUpdateMode() {
        var baseRes = base.DetermineUpdateMode();

        shouldRunVisUpdateFuncsThisFrame = (baseRes & GPUI_Manager.MachineGpuiUpdateType.StaticMeshes) != 0;
        return baseRes;
    }

    /// <summary>
    /// Updates the stored player distance and the audio range only in frames flagged for distance
    /// updates, and instance visuals only when static meshes are refreshed.
    /// </summary>
    public override void UpdateGpuiFunction(ref ConveyorInstance curInst, ref StreamedMachineData<ConveyorInstance, ConveyorDefinition> visData,
        GPUI_Manager gpuiMan, float dt, GPUI_Manager.MachineGpuiUpdateType updateMode, Span<Matrix4x4> localDynamicMatrices) {

        ref var gridInfo = ref curInst.gridInfo;
        if (shouldUpdatePlayerDistThisFrame) {
            visData.commonData.curPlayerSqrDist = gridInfo.GetSqrDistToPos(playerPos);
        }

        if (shouldRunVisUpdateFuncsThisFrame) {
            visData.UpdateMachineVisuals(ref curInst, localDynamicMatrices, dt, visData.commonData.showGPUIMeshes);
        }

        if (shouldUpdatePlayerDistThisFrame) {
            visData.UpdateAudioRange(in visData.commonData.curPlayerSqrDist);
        }
    }

    /// <summary>
    /// Appends this belt's instances to the GPUI mesh groups. groupLookup row 1 holds static
    /// meshes, row 3 map meshes and row 0 dynamic resource meshes, each indexed by shape index plus
    /// offset. Non-vertical belts add one mesh per mode. Vertical belts add a base, a top platform
    /// and verticalHeight - 2 wall segments.
    /// </summary>
    public override void UpdateGpuiFunctionWorldMatrices(ref ConveyorInstance curInst, ref StreamedMachineData<ConveyorInstance, ConveyorDefinition> visData,
    GPUI_Manager gpuiMan, GPUI_Manager.MachineGpuiUpdateType updateMode, Span<Matrix4x4> worldMatrices) {

        ref var commonInfo = ref curInst.commonInfo;
        //Special case vertical coveyors.
        ref var grid = ref curInst.gridInfo;

        // Every belt (except the vertical, see below) uses one only one mesh
        // - this simplifies visual updates
        // but the vertical takes up to 3
        var belt = curInst._myDef.rawBuilderPrefab;
        

        ref var indices = ref gpuiMan.groupLookup[commonInfo.resId];

        int beltId = (int)(curInst.beltShape);
        bool doGpui = (updateMode & GPUI_Manager.MachineGpuiUpdateType.StaticMeshes) != 0;

        ref var curMatState = ref visData.commonData.materialPropState;

        if (doGpui) {

            // dynamic meshes pass in world matrices
            if (curInst.beltShape == ConveyorInstance.BeltShape.Vertical) {
                // inputBottom decides which end of the shaft gets the input-style platform and
                // which way the wall mesh points.
                int baseMeshId = beltId + (curInst.inputBottom ? VERT_BOT_INP_OFFSET : VERT_BOT_OUT_OFFSET);
                int wallId = beltId+(curInst.inputBottom ? VERT_MID_UP_OFFSET : VERT_MID_DWN_OFFSET);
                int topPlatId = beltId + (curInst.inputBottom ? VERT_TOP_OUT_OFFSET : VERT_TOP_INP_OFFSET);


                // For verticalHeight 4 the top platform sits 3 units up, and two walls are drawn
                // at 1 and 2 units.
                float platHeight = curInst.verticalHeight - 1;
                int wallCount = curInst.verticalHeight - 2;
                var rot = Quaternion.AngleAxis(curInst.topYawRot, Vector3.up);
                // The top platform uses only the base position plus its own topYawRot, so it does
                // not inherit the base matrix's rotation.
                var topPlatMat = Matrix4x4.Translate(worldMatrices[VERT_MIDDLE_PLATFORM_INDEX].GetPosition() + (Vector3.up * platHeight)) * Matrix4x4.Rotate(rot);
                var wallMat = worldMatrices[VERT_MIDDLE_PLATFORM_INDEX] * Matrix4x4.Translate(Vector3.up);

                // Any failure here, such as a bad mesh index, is logged as a warning and the rest
                // of this vertical belt's static append is skipped.
                try { 
                var visMat = visData.commonData.showGPUIMeshes ? worldMatrices[VERT_MIDDLE_PLATFORM_INDEX] : ZERO_MATRIX;
                gpuiMan.allMeshDatas[indices[1][baseMeshId]].Append(belt.gpuiStaticMeshes[baseMeshId], visMat, curMatState);

                visMat = visData.commonData.showGPUIMeshes ? topPlatMat : ZERO_MATRIX;
                gpuiMan.allMeshDatas[indices[1][topPlatId]].Append(belt.gpuiStaticMeshes[topPlatId], visMat, curMatState);

                // Each visible wall is stacked one unit above the previous one. When hidden, the
                // same number of zero-matrix entries is still appended.
                for (int i=0;i < wallCount; ++i) {
                        if (visData.commonData.showGPUIMeshes) {
                                gpuiMan.allMeshDatas[indices[1][wallId]].Append(belt.gpuiStaticMeshes[wallId], wallMat, curMatState);
                                wallMat = wallMat * Matrix4x4.Translate(Vector3.up);
                        } else {
                            gpuiMan.allMeshDatas[indices[1][wallId]].Append(belt.gpuiStaticMeshes[wallId], ZERO_MATRIX, curMatState);
                        }
                }
                }
                catch {
                    Debug.LogWarning("Something went wrong with Vertical Beltshape GPUI Indices");
                }

            }
            else {
                if (visData.commonData.showGPUIMeshes) {
                    gpuiMan.allMeshDatas[indices[1][beltId]].Append(belt.gpuiStaticMeshes[beltId], worldMatrices[0], curMatState);
                } else {
                    gpuiMan.allMeshDatas[indices[1][beltId]].Append(belt.gpuiStaticMeshes[beltId], ZERO_MATRIX, curMatState);
                }
            }
        }


        // The map mesh at the shape index is appended for every shape. Vertical belts add it again
        // at the top platform, then a left and a right wall map mesh per segment.
        if ((updateMode & GPUI_Manager.MachineGpuiUpdateType.StaticMaps) == GPUI_Manager.MachineGpuiUpdateType.StaticMaps) {


            gpuiMan.allMeshDatas[indices[3][beltId]].Append(belt.gpuiStaticMapMeshes[beltId], worldMatrices[0], curMatState);

            //just to be careful, will work anyway
            if (curInst.beltShape == ConveyorInstance.BeltShape.Vertical) {

                //these could be cached somewhere if needed
                float platHeight = curInst.verticalHeight - 1;
                int wallCount = curInst.verticalHeight - 2;
                var topPlatMat = Matrix4x4.Translate(worldMatrices[VERT_MIDDLE_PLATFORM_INDEX].GetPosition() + (Vector3.up * platHeight));
                var wallMat = worldMatrices[VERT_MIDDLE_PLATFORM_INDEX] * Matrix4x4.Translate(Vector3.up);

                int idxL = beltId + VERT_MAP_MID_LEFT_OFFSET;
                int idxR = beltId + VERT_MAP_MID_RIGHT_OFFSET;

                try {
                    gpuiMan.allMeshDatas[indices[3][beltId]].Append(belt.gpuiStaticMapMeshes[beltId], topPlatMat);
                    for (int i = 0; i < wallCount; ++i) {
                        gpuiMan.allMeshDatas[indices[3][idxL]].Append(belt.gpuiStaticMapMeshes[idxL], wallMat);
                        gpuiMan.allMeshDatas[indices[3][idxR]].Append(belt.gpuiStaticMapMeshes[idxR], wallMat);
                        wallMat = wallMat * Matrix4x4.Translate(Vector3.up);
                    }
                }
                catch {
                    Debug.LogWarning("Something went wrong with Vertical Beltshape MAP GPUI Indices");
                }
            }
        }

        //Dynamic Resources
        if ((updateMode & GPUI_Manager.MachineGpuiUpdateType.DynamicMeshes) != 0) {

            // Only vertical belts append their resources here, and only those inside the wall
            // section.
            if (curInst.beltShape == ConveyorInstance.BeltShape.Vertical && curInst.curResCount > 0) {

                // Example: BottomCenter.y 10 and verticalHeight 5 give minY 11 and maxY 14, so
                // resources on the bottom and top platforms are not drawn here.
                float minY = grid.BottomCenter.y + 1;
                float maxY = minY + (curInst.verticalHeight - 2);

                for (int i = 0, iCount = curInst.curResCount; i < iCount; ++i) {

                    var pos = curInst.RecordPosition(i).pos;
                    if (visData.commonData.showGPUIMeshes && pos.y >= minY && pos.y <= maxY) {
                        var worldMatsDyn = Matrix4x4.Translate(pos) * Matrix4x4.Rotate(grid.Rotation);
                        var curInd = indices[0];
                        gpuiMan.allMeshDatas[curInd[0]].Append(belt.gpuiDynamicMeshes[0], worldMatsDyn, curMatState);
                    }
                }
            }
        }
    }

    /// <summary>
    /// After the base world-matrix update, sends the per-type resource lists to the GPUI manager.
    /// </summary>
    public override void RunWorldMatrixVisualUpdate(float dt, ref VisibilityData changedIndices, ref LocalMatrixUpdateData updateData) {
        base.RunWorldMatrixVisualUpdate(dt, ref changedIndices, ref updateData);
        GPUI_Manager.instance.UpdateConveyorResourceVisuals(ref resVisuals);
    }


    /// <summary>
    /// Indexes myArray directly with the reference's index, with no validity check.
    /// </summary>
    private ref ConveyorInstance FastGetConveyorInstance(in GenericMachineInstanceRef machineRef) {
        return ref this.myArray[machineRef.index];
    }

    private ref ConveyorInstance FastGetConveyorInstance(in MachineInstanceRef<ConveyorInstance> machineRef) {
        return ref this.myArray[machineRef.index];
    }

    /// <summary>
    /// Pulls resources that would run past an input belt's end this step onto the start of the hub.
    /// Inputs are scanned round-robin from nextTakeIndex and every crossing resource becomes a
    /// candidate. Candidates are taken best first while the hub's start still has room.
    /// </summary>
    private void TickHubInput(ref ConveyorInstance belt, float dt) {
        belt.GetHubConnectionCounts(out int inputCount, out int outputCount);

        if (inputCount == 0) {
            return;
        }

        // Distance the hub itself moves in one step, subtracted later because TickMovementOnBelt
        // advances the hub by that much in the same update.
        float belt_length = belt.beltSpeed * dt;
        float separation = MIN_RESOURCE_SEPARATION;

        if (inputCount > 1 && outputCount > 1) {
            separation *= 0.5f;
        }

        // The cap for a newly inserted resource is 0.5, or less if the hub's rearmost resource
        // (index 0) is closer than separation to that point.
        float defaultMaxS = 0.5f;
        if (belt.curResCount > 0)
            defaultMaxS = Mathf.Min(belt.curResPositions[0].beltPos - separation, defaultMaxS);
        // find inputs which could move stuff onto us
        // if two inputs near the same time, choose whichever is
        // on the inputs that are closer to the end
        int hubCandidateCount = 0;

        int connIndex = belt.GetValidHubInputIndex(belt.nextTakeIndex);
        bool hasCandidate = true;
        // Ends early only when an input is not a conveyor, which returns from the whole method.
        for (int i = 0; i < inputCount && hasCandidate; ++i) {
            if (i > 0) {
                connIndex = belt.GetValidHubInputIndex(connIndex + 1);
            }

            var inRef = belt.hubConns[connIndex];
            if (!inRef.IsConveyor()) {
                Debug.LogError($"{inRef} is not a conveyor input to hub {belt.CreateRef()}");
                return;
            }

            ref var inBelt = ref FastGetConveyorInstance(inRef.machineRef);
            if (inBelt.curResCount == 0)
                continue;
            var outBeltSpeed = inBelt.beltSpeed;
            var outDt = outBeltSpeed * dt;

            // Stopped input belts cannot push anything onto the hub.
            if (outDt < 1e-7f)
                continue;

            // A resource crosses this step if its position exceeds the length minus one step. p is
            // its overshoot past the end after moving.
            float inBeltLength = inBelt.myLength - outDt;
            for (int j = inBelt.curResCount - 1; j >= 0; --j) {
                var p = inBelt.curResPositions[j].beltPos - inBeltLength;
                if (p <= 0f)
                    continue;
                // Score is the fraction of this step spent past the end, so an earlier arrival
                // scores higher. Example: speed 1 gives outDt 0.015625; length 4 and position 3.99
                // give p 0.005625 and score 0.36. The tiny i term breaks ties in favour of inputs
                // scanned earlier.
                var inputCand = new HubInputCandidate() {
                    connIndex = connIndex,
                    resIndex = j,
                    score = p / outDt - 0.00001f * (float)i
                };
                // Insertion sort that keeps the buffer in descending score order. k == -1 places
                // the candidate at the front.
                for (int k = hubCandidateCount - 1; k >= -1; k--) {
                    if (k == -1 || hubInputCandidates[k].score > inputCand.score) {
                        hubInputCandidates[k + 1] = inputCand;
                        break;
                    } else {
                        hubInputCandidates[k + 1] = hubInputCandidates[k];
                    }
                }
                hubCandidateCount++;
            }
        }

        if (hubCandidateCount == 0)
            return;

        //get inputs
        // earliest valid input idx is the next output. move it there and clamp everything
        //  to ensure a resource's separation. if this results
        //  in a negative position, refuse the intake and try the next-best input.
        for (int i = 0; i < hubCandidateCount && defaultMaxS >= 0; ++i) {
            connIndex = hubInputCandidates[i].connIndex;
            var inRef = belt.hubConns[connIndex];
            ref var inBelt = ref FastGetConveyorInstance(inRef.machineRef);

            var inBeltSpeed = inBelt.beltSpeed;
            var inDt = inBeltSpeed * dt;

            var res = inBelt.curResPositions[hubInputCandidates[i].resIndex];
            // The resource lands at its overshoot, capped by defaultMaxS, then is lowered by
            // belt_length so that the hub's own move this update brings it back to that point.
            res.beltPos = Mathf.Min(res.beltPos + inDt - inBelt.myLength, defaultMaxS) - belt_length;
            belt.AddResAt(res, 0);
            inBelt.RemoveResAt(hubInputCandidates[i].resIndex);

            // The next candidate must end at least separation behind this one. Example: a landing
            // at 0.01 makes the cap 0.01 - 0.42, which is negative and stops further intake.
            defaultMaxS = res.beltPos + belt_length - separation;

            //try set next take index
            belt.nextTakeIndex = connIndex + 1;
        }
    }

    [System.Serializable]
    private struct HubInputCandidate {
        public int connIndex;
        public int resIndex;
        public float score;
    }

    /// <summary>
    /// Chooses the next output index for a hub, and returns a suggested maximum position for the
    /// resource leaving the hub.
    /// </summary>
    /// <param name="belt">The hub whose output will be chosen</param>
    /// <param name="curOutputRef">A reference to the chosen conveyor (can be Invalid).</param>
    /// <param name="newConnIndex">Index of the chosen output</param>
    /// <param name="maxRange">Maximum relevant beltPos</param>
    /// <returns>The maximum position the resource can reach before an imminent collision.</returns>
    /// <comment>
    /// algorithm steps:
    /// - consider output candidates
    /// - if available conveyor (meaning: has next, no resouces close to max)
    ///     - set max = maxRange
    ///     - Early exit
    /// - if has next conveyor but conveyor is full 
    ///     - if max &lt; nextConveyor->firstRes->beltPos
    ///         - set max = maxRange; newConnIndex = thatIndex
    ///         - Early exit
    /// - continue over list (maybe just pick maximal overall)
    /// </comment>
    private float ChooseNextOutput(ref ConveyorInstance belt, out ConveyorConnection curOutputRef, out int newConnIndex, float maxRange, int numOutputs) {
        newConnIndex = -1;
        float maxVal = -100f;
        int nextGiveIndex = belt.nextGiveIndex;
        // Widened by the separation, so an output counts as free only if its rearmost resource is
        // at least that far past where the outgoing item would land.
        maxRange += MIN_RESOURCE_SEPARATION;
        for (int i = 0; i < numOutputs; ++i) {
            // Starts from the hub's stored nextGiveIndex, giving round-robin preference to
            // outputs.
            nextGiveIndex = belt.GetValidHubOutputIndex(nextGiveIndex);
            var output = belt.hubConns[nextGiveIndex];
            if (output.IsConveyor()) {
                ref var otherBelt = ref FastGetConveyorInstance(output.machineRef);
                // An empty output reports its whole length as free space. If no conveyor output
                // exists, the method returns -100 with index -1.
                float curMaxRange = otherBelt.curResCount > 0 ?
                        otherBelt.curResPositions[0].beltPos : otherBelt.myLength;
                if (curMaxRange >= maxRange) {
                    maxVal = maxRange;
                    newConnIndex = nextGiveIndex;
                    break;
                }
                else if (curMaxRange > maxVal) {
                    maxVal = curMaxRange;
                    newConnIndex = nextGiveIndex;
                }
            }
            nextGiveIndex++;
        }
        curOutputRef = newConnIndex >= 0 ? belt.hubConns[newConnIndex] : ConveyorConnection.INVALID_REFERENCE;
        return maxVal;
    }

    /// <summary>
    /// Advances every resource on a belt by one step, front-most first, keeping each one at least
    /// separation behind the one ahead. Items that pass the end go to the next belt or an intake
    /// port; afterwards the belt may pull from an input port.
    /// </summary>
    private void TickMovementOnBelt(ref ConveyorInstance belt, float dt) {
        float separation = MIN_RESOURCE_SEPARATION;

        bool isHub = belt.isHub;
        int numOutputs = 0;
        int nextGiveIndex = belt.nextGiveIndex;
        if (isHub) {
            belt.GetHubConnectionCounts(out int numInputs, out int numOut);
            numOutputs = numOut;
            if (numInputs > 1 && numOut > 1) {
                separation *= 0.5f;
            }
        }
        var conveyorLength = belt.myLength;
        float maxPos = conveyorLength;

        if (belt.curResCount > 0) {
            var beltSpeed = belt.beltSpeed;
            var nextConvRef = belt.mainOutputRef;
            if (isHub) {
                // Overshoot the hub's front-most resource would have this step, used to pick an
                // output with room for it.
                var maxRange = beltSpeed * dt + belt.curResPositions[belt.curResCount - 1].beltPos - conveyorLength;
                ChooseNextOutput(ref belt, out nextConvRef, out nextGiveIndex, maxRange, numOutputs);
            }

            bool hasNextConveyor = belt.canUseOutputRef && nextConvRef.IsConveyor();

            bool canMoveitems = belt.canUseOutputRef && nextConvRef.IsValid();
            if (canMoveitems)
                maxPos = canMoveitems ? (conveyorLength) : (conveyorLength - separation * 0.5f);

            // sucks that I have to traverse the data in reverse, but that is needed
            // to properly handle resource separation.
            bool shouldPutIntoIntakePort = canMoveitems && (!isHub) && (!hasNextConveyor);

            // A non-hub next belt extends the limit into that belt, up to its rearmost resource
            // minus the separation, or 0.21 short of its end when empty. A hub next is treated as
            // no next belt, so items wait at the end until the hub pulls them in TickHubInput.
            if (hasNextConveyor) {
                ref var nextConv = ref FastGetConveyorInstance(nextConvRef.machineRef);

                if (nextConv.isHub) {
                    hasNextConveyor = false;
                }
                else if (nextConv.curResCount <= 0)
                    maxPos = conveyorLength + nextConv.myLength - 0.21f;
                else
                    maxPos = conveyorLength + nextConv.curResPositions[0].beltPos - MIN_RESOURCE_SEPARATION;
            }



            // Front to back: each resource is clamped to maxPos, and maxPos then drops to that
            // position minus separation. Example: length 4 and a front item reaching 4.0056 is
            // held at 4, so the next item may reach at most 3.58.
            for (int i = belt.curResCount - 1; i >= 0; --i) {
                ref var s = ref belt.curResPositions[i];

                //handle placing into custom intakeports
                var newPos = s.beltPos + dt * beltSpeed;
                // The first refusal disables port attempts for the rest of this update, so the
                // items behind queue at the belt end.
                if (shouldPutIntoIntakePort && newPos > conveyorLength) {
                    if (nextConvRef.TryHandleOutgoingIntoIntakePort(s.resType, newPos)) {
                        belt.RemoveResAt(i);
                        continue;
                    } else {
                        shouldPutIntoIntakePort = false;
                    }
                }
                



                // newPos <= maxPos needed for correct separation check
                newPos = Mathf.Min(maxPos, newPos);
                // maxPos must be updated regardless of whether it moved
                maxPos = newPos - separation;
                // A negative limit means no room; the resource stays at the belt start.
                if (newPos < 0f) {
                    newPos = 0f;
                }
                // The overshoot becomes the position on the next belt, inserted at index 0 as its
                // rearmost resource.
                if (newPos > conveyorLength && hasNextConveyor) {
                    s.beltPos = (newPos - conveyorLength);
                    FastGetConveyorInstance(nextConvRef.machineRef).AddResAt(s, 0);
                    // move s to next conveyor
                    belt.RemoveResAt(i);
                    // For hubs, advances round-robin and picks an output for the next resource
                    // using its own overshoot. maxPos is raised if that output has more room.
                    if (isHub) {
                        belt.nextGiveIndex = nextGiveIndex+1;

                        var prev = i > 0 ? belt.curResPositions[i - 1].beltPos + beltSpeed * dt - conveyorLength : -1;

                        if (prev > 0f) {
                            var potentialPos = ChooseNextOutput(ref belt, out nextConvRef, out nextGiveIndex, prev, numOutputs) + conveyorLength - MIN_RESOURCE_SEPARATION;
                            if (potentialPos > maxPos) {
                                maxPos = potentialPos;
                            }
                        }
                    }
                } else {
                    if (newPos > conveyorLength) {
                        newPos = conveyorLength;
                    }
                    s.beltPos = newPos;
                    belt.curResPositions[i] = s;
                }
            }
        }

        // if we are using a real input port and we had intake on,
        // attempt to take resources from it.

        if (belt.mainInputRef.IsPort()) {
            // After the loop, maxPos holds the room behind the rearmost resource, so the intake is
            // capped by that and by one step's travel.
            belt.mainInputRef.TryHandleIncomingFromConnectedOutputPort(Mathf.Min(maxPos, dt * belt.beltSpeed), ref belt);
        }
    }

    //NOTE: This uses IsActive, not IsOnMap!
    private void ReorderBelts() {
        // Rebuilds beltProcessOrder from scratch, covering indices below curCount.
        visitedBelts.Clear();
        numActiveBelts = 0;
        firstHubIndex = 0;
        numActiveHubs = 0;

        if (beltProcessOrder.Length < myArray.Length) {
            Array.Resize(ref beltProcessOrder, myArray.Length);
        }

        for (int i = 0; i < curCount; ++i) {
            if (IsActive[i] && !visitedBelts.Contains(i)) {
                ReorderBeltsHelper(myArray[i].CreateRef());
            }
        }

        // Hubs are appended after all ordinary belts, which is where UpdateAll's hub intake pass
        // starts.
        firstHubIndex = numActiveBelts;
        if (numActiveHubs > 0) {
            Array.Copy(hubsToProcess, 0, beltProcessOrder, numActiveBelts, numActiveHubs);
            numActiveBelts += numActiveHubs;
        }

        needRefreshBeltOrder = false;
    }

    /// <summary>
    /// Depth-first walk along mainOutputRef that places a belt only after its downstream chain.
    /// Hubs end the walk; they are queued separately, and the belts after them are reached from
    /// ReorderBelts' outer loop.
    /// </summary>
    private void ReorderBeltsHelper(MachineInstanceRef<ConveyorInstance> beltRef) {
        ref var curBelt = ref beltRef.Get();
        var idx = beltRef.index;
        visitedBelts.Add(idx);

        if (curBelt.isHub) {


            // Counts the hub first, then grows the buffer by 16 if the new count no longer fits.
            if(hubsToProcess.Length < ++numActiveHubs) {
                Array.Resize(ref hubsToProcess, hubsToProcess.Length+16);
            }
            hubsToProcess[numActiveHubs - 1] = idx;
            return;
        }

        var nextBelt = curBelt.mainOutputRef;

        // Recurses only through a usable conveyor output not yet visited, so a loop stops at the
        // first belt already seen.
        if (curBelt.canUseOutputRef && nextBelt.IsConveyor() && !visitedBelts.Contains(nextBelt.machineRef.index)) {
            ReorderBeltsHelper(nextBelt.Cast<ConveyorInstance>());
        }
        beltProcessOrder[numActiveBelts++] = idx;
    }

    /// <summary>
    /// Computes the same limit as TickMovementOnBelt's inline code. With no next belt, it stops
    /// 0.21 short of this belt's end.
    /// </summary>
    private float GetMaxPos(bool hasNext, float beltLength, GenericMachineInstanceRef nextBeltRef) {
        float maxPos;
        if (hasNext) {
            ref var otherBelt = ref FastGetConveyorInstance(nextBeltRef);
            if (otherBelt.curResCount <= 0) {
                maxPos = beltLength + otherBelt.myLength - 0.21f;
            }
            else
                maxPos = beltLength + otherBelt.curResPositions[0].beltPos - MIN_RESOURCE_SEPARATION;
        }
        else {
            maxPos = beltLength - 0.21f;
        }

        return maxPos;
    }

}

/// <summary>
/// Supplies conveyor-specific hologram data for streamed conveyor instances.
/// </summary>
public class ConveyorVisuals : MachineVisuals<ConveyorInstance, ConveyorDefinition> {

    //This should probably change, but is not super relevant as this system is not dynamic
    public List<BeltShapeVisuals> visuals;
    public override StreamedHologramData GenerateHologramData(ref StreamedMachineData<ConveyorInstance, ConveyorDefinition> visData) {
        // Creates the hologram from the instance type and streamed instance, stores it on visData
        // and returns that stored object.
        visData.hologramData = new ConveyorHologramData(visData.type, visData.streamedInstance, visData.myInstRef.AsGeneric());
        visData.hologramData.streamedInstanceRef = visData.streamedInstance;
        return visData.hologramData;
    }
}
