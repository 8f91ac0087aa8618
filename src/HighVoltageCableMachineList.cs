/*
 * Sets up per-port splitter data and drives a high voltage cable's dynamic matrices, colliders and
 * meshes from its start and end connections. HvcSplitterData gives each splitter four ports, each
 * a quarter turn from the last, and can copy another splitter's ports. HighVoltageCableMachineList
 * reads the two dynamic matrix slots from the builder prefab in Init and fills them in
 * UpdateMatrices on each GPU instancing update. It then appends world matrices for the dynamic
 * meshes, drawing meshes 2 and 3 only when the matching splitter exists. Destroy also erases the
 * cable's bezier mesh through HvcMeshManager.
 */
using System;
using Unity.Collections;
using Unity.Jobs;
using UnityEngine;

[Serializable]
public struct HvcSplitterData
{
    /// <summary>
    /// Counts the ports whose status is InUse. portConns must already be allocated, because its
    /// Length is read without a null check.
    /// </summary>
    public int NumConnections
    {
        get
        {
            int val = 0;
            for (int i = 0; i < portConns.Length; ++i)
            {
                if (portConns[i].status != HVCPortStatus.InUse)
                    continue;
                val++;
            }

            return val;
        }
    }

    public Vector3Int minGridPos;
    public HVCPortConnection[] portConns;

    /// <summary>
    /// Copies only while the splitter is on, or when this splitter has no port array yet. An off
    /// splitter keeps its current ports and position, but an empty one is still filled once.
    /// </summary>
    public void CopyFrom(in HvcSplitterData toCopy, in bool isOn)
    {
        if (isOn || portConns == null)
        {
            WELVEREL_Utils.CopySimpleStructArray<HVCPortConnection>(ref portConns, toCopy.portConns);
            minGridPos = toCopy.minGridPos;
        }
    }
    
    /// <summary>
    /// A splitter that doesn't have an owner
    /// </summary>
    public void Configure()
    {
        minGridPos = Vector3Int.zero;

        // Any array that is missing or not exactly four long is replaced, so the loop below always
        // sets four ports.
        if (portConns == null || portConns.Length != 4)
            portConns = new HVCPortConnection[4];
        
        for (int i = 0; i < portConns.Length; ++i)
        {
            // Init resets each port before the splitter fields are set. portIndex -1 maps the port
            // to no machine port, unlike the owned overload, which assigns 0 to 7.
            portConns[i].Init();
            portConns[i].isSplitterConnection = true;
            portConns[i].splitterIndex = i;
            portConns[i].portIndex = -1;
        }
    }

    /// <summary>
    /// Lays out four owned ports around the splitter center. Unlike the ownerless overload it does
    /// not call Init, so port fields it does not set keep their earlier values.
    /// </summary>
    public void Configure(Vector3Int minSplitterPos, bool isStartSplitter, GenericMachineInstanceRef owner)
    {
        minGridPos = minSplitterPos;
        if (portConns == null || portConns.Length != 4)
            portConns = new HVCPortConnection[4];

        // Example: minSplitterPos (10,0,10) gives a center of (11,1,11), and each attach point is
        // offset from there.
        Vector3Int splitterCenter = minSplitterPos + Vector3Int.one;
        Vector3 outDir = new Vector3(0, 0, 1);
        for (int i = 0; i < portConns.Length; ++i)
        {
            portConns[i].isSplitterConnection = true;
            portConns[i].splitterIndex = i;
            // Start splitter ports get portIndex 0–3 and end splitter ports get 4–7, so the two
            // splitters of one cable never share an index.
            portConns[i].portIndex = i + (isStartSplitter ? 0 : 4);
            
            // Gives 0, 90, 180 and 270 for ports 0 to 3, matching outDir, which turns 90 degrees
            // after each port.
            portConns[i].rotation = i * 90;
            portConns[i].cableAttachPos = splitterCenter + WELVEREL_Utils.GetNearestVoxel(outDir);
            portConns[i].owner = owner;
            
            // Rotates after the port is written, so port 0 uses +Z and each later port uses the
            // next quarter turn.
            WELVEREL_Utils.RotateVectorXZ(90, ref outDir);
        }   
    }
}

public class HighVoltageCableMachineList : MachineInstanceList<HighVoltageCableInstance, HighVoltageCableDefinition>
{
    protected int startConnIndex;
    protected int endConnIndex;
    
    /// <summary>
    /// rawBuilderPrefab must be a HighVoltageCableVisuals; otherwise `as` yields null and reading
    /// the index throws. Both indices are cached before base.Init runs.
    /// </summary>
    public override void Init(HighVoltageCableDefinition machineDef)
    {
        startConnIndex = (machineDef.rawBuilderPrefab as HighVoltageCableVisuals).startConnIndex;
        endConnIndex = (machineDef.rawBuilderPrefab as HighVoltageCableVisuals).endConnIndex;
        
        base.Init(machineDef);
    }

    public override void Destroy(int index, uint instance, bool showEraseAnimation = true)
    {
        base.Destroy(index, instance, showEraseAnimation);
        // After the base list removes the instance, the bezier mesh kept under the same instance
        // id is destroyed.
        HvcMeshManager.instance.EraseForInstance(instance);
    }

    protected override void AddCollider(int addedColliderIndex, Span<Matrix4x4> worldMatrices)
    {
        // Builds one flag per baked collider, all true. Colliders 2 and 3 then take the start and
        // end splitter flags, so colliderData needs at least four entries or the indexing throws.
        NativeList<bool> ignoredColliders = new NativeList<bool>(Allocator.Temp);
        ref var newInst = ref myArray[addedColliderIndex];
        
        for (int i = 0; i < newInst._myDef.bakedData.colliderData.Length; ++i)
        {
            bool newVal = true;
            ignoredColliders.Add(newVal);
        }

        ignoredColliders[2] = newInst.hasStartSplitter;
        ignoredColliders[3] = newInst.hasEndSplitter;
        
        PropStreaming.MachineColliderManager.AddCollider<HighVoltageCableInstance, HighVoltageCableDefinition>(
            addedColliderIndex, ref myArray, ref visualsList, ref visualsIndexMapping, ignoredColliders, true, worldMatrices);
    }
    
    /// <summary>
    /// Writes two local matrices in the machine's own frame. The startConnIndex slot gets a
    /// translation only, and the endConnIndex slot gets a translation plus the relative turn
    /// between the connections. Example: start rotation 90 and end rotation 270 give
    /// GridInfo.GetRotation(360).
    /// </summary>
    public void UpdateMatrices(ref HighVoltageCableInstance inst, Span<Matrix4x4> localDynamicMatrices)
    {
       Vector3 anchorPt = inst.gridInfo.BottomCenter;
       // Multiplying world offsets by the inverse grid rotation expresses them relative to the
       // machine's orientation.
       Quaternion toLocalRotation = Quaternion.Inverse(inst.gridInfo.Rotation);

       //180 because we move backwards
       Quaternion rotation = GridInfo.GetRotation(180 + inst.endConn.rotation - inst.startConn.rotation);

       //+1 on x and z because the Port Connection gets the bottom point of the voxel, but we want the center for the movement code <(" )
       Vector3 toStartConn = inst.startConn.minSplitterPos + new Vector3Int(1, 0, 1) - anchorPt;
       Vector3 toEndConn = inst.endConn.minSplitterPos + new Vector3Int(1, 0, 1) - anchorPt;

       var translationMat = WELVEREL_Utils.GetTranslationMatrix(toLocalRotation * toStartConn);
       var startToEndMat = WELVEREL_Utils.GetTRSMatrixOptimized(toLocalRotation * toEndConn, rotation);
		
       localDynamicMatrices[startConnIndex] = translationMat;
       localDynamicMatrices[endConnIndex] = startToEndMat;
    }

    public override void UpdateGpuiFunction(ref HighVoltageCableInstance curInst, ref StreamedMachineData<HighVoltageCableInstance, HighVoltageCableDefinition> visData, GPUI_Manager gpuiMan, float dt, GPUI_Manager.MachineGpuiUpdateType updateMode, Span<Matrix4x4> localDynamicMatrices)
    {
        
        ref GridInfo gridInfo = ref curInst.gridInfo;
        bool showGPUIMeshes = visData.commonData.showGPUIMeshes;
        if (shouldUpdatePlayerDistThisFrame)
            visData.commonData.curPlayerSqrDist = gridInfo.GetSqrDistToPos(in playerPos);

        if (shouldRunVisUpdateFuncsThisFrame)
            visData.UpdateMachineVisuals(ref curInst, localDynamicMatrices, in dt, in showGPUIMeshes);
        
        // if we have audio updates or we need to update the player's distance this frame
        if (hasAudioUpdates | shouldUpdatePlayerDistThisFrame)
            visData.UpdateAudioRange(in visData.commonData.curPlayerSqrDist);
        
        // Runs after the visuals and audio updates, so the two connection slots hold these values
        // whatever earlier steps wrote there.
        UpdateMatrices(ref curInst, localDynamicMatrices);
    }

    /// <summary>
    /// No jobs are scheduled for this machine type; the override does nothing.
    /// </summary>
    public override void ScheduleJobsToPushGPUData(HighVoltageCableDefinition resourceType, GPUI_Manager.MachineGpuiUpdateType updateMode,
        ref StreamedMatrixData streamedMatrixData, NativeArray<JobHandle> inputDependencies)
    {
    }
    
    public override void UpdateGpuiFunctionWorldMatrices(ref HighVoltageCableInstance curInst, ref StreamedMachineData<HighVoltageCableInstance, HighVoltageCableDefinition> visData, GPUI_Manager gpuiMan, GPUI_Manager.MachineGpuiUpdateType updateMode, Span<Matrix4x4> worldMatrices)
    {
        ref var commonInfo = ref curInst.commonInfo;
        ref GridInfo gridInfo = ref curInst.gridInfo;
        int[][] groupLookup = gpuiMan.groupLookup[commonInfo.resId];
        bool showGPUIMeshes = visData.commonData.showGPUIMeshes;

        // Ports are rebuilt only when meshes are shown and a full port update is pending.
        // StaticMeshes is added to the mode for that call.
        if (showGPUIMeshes && isFullPortsUpdate != 0)
        {
            GenericMachineInstanceRef instanceReference = commonInfo.CreateGenericRef();
            PropStreaming.MachinePortManager.UpdateMachinePorts<HighVoltageCableInstance, HighVoltageCableDefinition>
                (updateMode | GPUI_Manager.MachineGpuiUpdateType.StaticMeshes, typeEnum, in instanceReference, curInst.myDef, worldMatrices, ref visData, ref gridInfo,
                    portTypesToRebuild, isFullPortsUpdate);
        }
        
        if ((updateMode & GPUI_Manager.MachineGpuiUpdateType.DynamicMeshes) != 0)
        {
            //dynamic meshes
            var visInstance = curInst._myDef.rawBuilderPrefab;
            // Cable dynamic meshes are taken from lookup group 0.
            ref var groupsTmp = ref groupLookup[0];
            if (showGPUIMeshes)
            {
                for (int j = 0; j < groupsTmp.Length; j++)
                {
                    // && binds tighter than ||, so meshes 0 and 1 are always drawn, 2 only with a
                    // start splitter, 3 only with an end splitter, and index 4 or higher never.
                    // These are the same indices 2 and 3 used in AddCollider.
                    if (j < 2 || j == 2 && curInst.hasStartSplitter  || j == 3 && curInst.hasEndSplitter)
                        gpuiMan.allMeshDatas[groupsTmp[j]].AppendWorldMatrix(worldMatrices[visInstance.gpuiDynamicMeshes[j].matrixIndex]);
                }
            }
        }
    }
}
