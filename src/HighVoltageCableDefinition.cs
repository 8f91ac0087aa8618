/*
 * Defines the high-voltage cable machine type. It builds a cable from its saved start and end
 * connections, fills two four-port junction boxes (ports 0-3 at the start, 4-7 at the end), and
 * keeps the cable's streamed audio, hologram and mesh in step. OnBuild reads the JSON that
 * SaveStateData writes, configures the instance, fills the box ports, resolves connections, then
 * widens the chunk bounds to cover both attach points. The end-point position is stored as raw
 * bytes in the stream state: InitStreamingDataFunctions writes it, and the audio and transform
 * updates read it. OnDeconstruct passes a box on or drops it, then clears both port connections.
 */
using System;
using UnityEngine;
using Unity.Mathematics;
using Mirror;

public class HighVoltageCableDefinition
: MachineDefinition<HighVoltageCableInstance, HighVoltageCableDefinition>
{
	public override MachineTypeEnum GetInstanceType()
	{
		return MachineTypeEnum.HighVoltageCable;
	}

	/// <summary>
	/// Builds the hologram and an unbuilt streamed instance that point at each other.
	/// hasHologramPreview starts false, so the preview is only created later, when RefreshWires or
	/// SyncHologram call GetNewHologramPreview.
	/// </summary>
	public override StreamedHologramData GenerateUnbuiltHologramData()
	{
		var newHologramData = new HighVoltageCableHologramData(this);
		var unbuiltInstance = DefaultStreamedMachineInstance<HighVoltageCableInstance, HighVoltageCableDefinition>.GenerateUnbuilt(this, newHologramData);
		newHologramData.streamedInstanceRef = unbuiltInstance;
		newHologramData.hasHologramPreview = false;
		return newHologramData;
	}

	public override MachineInstanceList<HighVoltageCableInstance, HighVoltageCableDefinition> GenerateMachineList()
	{
		var newList = new HighVoltageCableMachineList();
		newList.Init(this);
		return newList;
	}

    public override void Register(MachineManager machineManager)
    {
	    // Sets up the shared cable mesh manager with this definition before the base registration
	    // runs.
	    HvcMeshManager.Setup(this);
	    base.Register(machineManager);
    }

	public float maxAngleBetweenConnections = 45f;

    public override void InitInstance(ref HighVoltageCableInstance newInstance)
    {
        base.InitInstance(ref newInstance);

        newInstance.startConn.Init();
        newInstance.endConn.Init();

        // Both ends start without a junction box, and each box is reset to default before
        // Configure so that Configure starts from empty port data.
        newInstance.hasStartSplitter = false;
        newInstance.startSplitter = default;
        newInstance.startSplitter.Configure();

        newInstance.hasEndSplitter = false;
        newInstance.endSplitter = default;
        newInstance.endSplitter.Configure();

        newInstance.distance = 0;
    }

	/// <summary>
	/// Extra save payload holding both end connections in their messagable form; SaveStateData
	/// writes it to stateJson and OnBuild reads it back.
	/// </summary>
	[System.Serializable]
	private class ExtraHVCSaveData
	{
		public MessagableHVCPortConnection startConn;
		public MessagableHVCPortConnection endConn;
	}

    public override void OnBuild(MachineInstanceRef<HighVoltageCableInstance> instRef, in SaveState.BuildableSaveData saveData)
    {
        // The first pass sets the connections, box positions and distance before the base build
        // runs. The second pass, after base.OnBuild, repeats it with the default argument values.
        if (saveData.IsValid())
        {
            var extraData = JsonUtility.FromJson<ExtraHVCSaveData>(saveData.stateJson);
            var buildInfo = new HvcBuildInfo()
            {
	            startConnection = extraData.startConn,
	            endConnection = extraData.endConn
            };
            instRef.Get().ConfigureFromBuildInfo(ref buildInfo, false, false);
        }
        base.OnBuild(instRef, in saveData);

        if (saveData.IsValid())
        {
            var extraData = JsonUtility.FromJson<ExtraHVCSaveData>(saveData.stateJson);
            var buildInfo = new HvcBuildInfo()
            {
	            startConnection = extraData.startConn,
	            endConnection = extraData.endConn
            };
            instRef.Get().ConfigureFromBuildInfo(ref buildInfo);
        }

        ref var inst = ref instRef.Get();
        // Ports 0-3 of the definition become the start box's four slots, placed relative to
        // startConn.minSplitterPos, with splitter index and port index both i.
        for (int i = 0; i < 4; ++i)
        {
	        ref HVCPortConnection splitterConn = ref inst.startSplitter.portConns[i];
	        PortInfo portInfo = inst._myDef.ports[i];
	        var genericRef = inst.CreateGenericRef<HighVoltageCableInstance>();
	        var posOffset = inst.startConn.minSplitterPos;
			splitterConn.SetFrom(portInfo, in genericRef, in posOffset, in inst.gridInfo.dims, 0, true, i, i);
        }

        // Ports 4-7 become the end box's slots: slot i-4, port index i, placed relative to
        // endConn.minSplitterPos.
        for (int i = 4; i < 8; i++)
        {
	        ref HVCPortConnection splitterConn = ref inst.endSplitter.portConns[i - 4];
	        PortInfo portInfo = inst._myDef.ports[i];
	        var genericRef = inst.CreateGenericRef<HighVoltageCableInstance>();
	        var posOffset = inst.endConn.minSplitterPos;
	        splitterConn.SetFrom(portInfo, in genericRef, in posOffset, in inst.gridInfo.dims, 0, true, i - 4, i);
        }

        // RefreshConnections can set or clear hasStartSplitter and hasEndSplitter, so the box
        // ports are copied into gridInfo again afterwards. Footprints are rebuilt only from the
        // final flags.
        inst.RefreshSplitterGridInfo();
        inst.RefreshConnections();
        inst.RefreshSplitterGridInfo();
        inst.ResetConnectorCubeFootprints();

        // Distance is taken after connections are resolved, because TryConnectToPort can replace
        // an end with the owner port's data.
        inst.distance = WELVEREL_Utils.Distance(inst.startConn.GetCableAttachPoint(), inst.endConn.GetCableAttachPoint());

        var startPos = inst.startConn.cableAttachPos.AsInt3();
        var endPos = inst.endConn.cableAttachPos.AsInt3();
        var curBoundsRef = instRef.GetChunkBounds();
        // Bounds only grow. For example, attach points (2,5,10) and (8,3,4) give min (2,3,4) and
        // max (8,5,10), which are then merged with the existing bounds.
        var newMin = math.min(startPos, endPos);
        var newMax = math.max(startPos, endPos);
        var minWithOld = math.min(newMin, curBoundsRef.minimumPosition);
        var maxWithOld = math.max(newMax, curBoundsRef.maximumPosition);
        var newAABB = new InstanceAABB(minWithOld, maxWithOld);
        instRef.SetChunkBounds(newAABB);
    }

    public override void OnDeconstruct(ref HighVoltageCableInstance erasedInstance)
    {
        base.OnDeconstruct(ref erasedInstance);

        // The start box is checked first; the end box is handled only when there is no start box.
        // ClearSplitterData passes a box to the lowest-id other cable on it, or drops it when none
        // is attached.
        if (erasedInstance.hasStartSplitter)
        {
	        erasedInstance.ClearSplitterData(true);
        }
        else if (erasedInstance.hasEndSplitter)
        {
	        erasedInstance.ClearSplitterData(false);
        }

        erasedInstance.ClearPortConnections();
    }


    /// <summary>
    /// Values index streamedData.audioInstances: 0 is the idle sound and 1 is the end-point sound.
    /// </summary>
    public enum HvcAudioSrcs
	{
		Idle = 0,
		EndPtIdle,
	}
	/// <summary>
	/// Copied as raw bytes into streamedData.stateInfo. endPtPos is where the end-point sound plays
	/// and where the deconstruct hologram's end box sits.
	/// </summary>
	[Serializable]
    public struct HvcVisStateData
	{
		public Vector3 endPtPos;
	}

    /// <summary>
    /// Turns visuals on or off by isOn, then refreshes audio. isOn is true when any voltage stepper
    /// on the cable's network is on, or any accumulator has power satisfaction above 0.5.
    /// </summary>
    public static void UpdateStreamedVisuals(ref HighVoltageCableInstance inst, Span<Matrix4x4> dynamicLocalMatrices, ref StreamedMachineData<HighVoltageCableInstance, HighVoltageCableDefinition> streamedData, float dt)
    {
	    streamedData.ToggleOnOff(inst.isOn);
        streamedData.RefreshAudioState();
    }

    static bool UpdateAudioState(ref HighVoltageCableInstance inst, ref StreamedMachineData<HighVoltageCableInstance, HighVoltageCableDefinition> streamedData)
    {
        WELVEREL_Utils.UnsafeReadFromBytes<HvcVisStateData>(out var visState, in streamedData.stateInfo);
        ref var audioInsts = ref streamedData.audioInstances;
        // An x below -99999 marks an unset end point. It is rebuilt as the end box's minimum
        // corner plus (1,0,1), so minSplitterPos (10,2,6) gives (11,2,7); the end-point sound is
        // moved there and the value is written back.
        if (visState.endPtPos.x < -99999f)
        {
	        visState.endPtPos = (Vector3)inst.endConn.minSplitterPos + new Vector3(1f, 0f, 1f);
	        audioInsts[1].activeAudio.SetPosition(visState.endPtPos);
            WELVEREL_Utils.UnsafeCopyToBytes(visState, ref streamedData.stateInfo);
        }

        //General Update
        var posToCheck = visState.endPtPos;
        // The end-point sound may play only while the camera is within audio range of the end
        // point; both sides of the test are squared distances.
        var shouldPlayGenerics = (posToCheck.SqrDistance(Player.instance.cam.transform.position) <= streamedData.audioRangeSqr);
        // Returns true when either UpdateShouldPlay call returns true. The idle sound follows isOn
        // alone.
        bool result = false;

        //idle
        ref MachineAudioInstance idleAudioInst = ref audioInsts[(int)HvcAudioSrcs.Idle];
        if (idleAudioInst.UpdateShouldPlay(inst.isOn))
        {
            result = true;
        }

        ref MachineAudioInstance endPoleAudioInst = ref audioInsts[(int)HvcAudioSrcs.EndPtIdle];
        if (endPoleAudioInst.UpdateShouldPlay(shouldPlayGenerics && inst.isOn))
        {
            result = true;
        }

        return result;
    }

    public override bool SetCustomAudioUpdateFunction(out UpdateAudioStateFunction<HighVoltageCableInstance, HighVoltageCableDefinition> func)
    {
        // The delegate is created once, cached in updateAudioStates, and handed out on every call.
        if (updateAudioStates == null)
	        updateAudioStates += new UpdateAudioStateFunction<HighVoltageCableInstance, HighVoltageCableDefinition>(UpdateAudioState);
        func = updateAudioStates;
        return true;
    }

    public override void InitStreamingDataFunctions(ref StreamedMachineData<HighVoltageCableInstance, HighVoltageCableDefinition> streamedData, ref HighVoltageCableInstance inst)
    {
        // Seeds stateInfo with the end point before the base setup runs: the end box's minimum
        // corner plus (1,0,1), which is the middle in x and z of its 2x2x2 footprint.
        WELVEREL_Utils.UnsafeCopyToBytes(new HvcVisStateData() { endPtPos = (Vector3)inst.endConn.minSplitterPos + new Vector3(1f, 0f, 1f) }, ref streamedData.stateInfo);
        base.InitStreamingDataFunctions(ref streamedData, ref inst);
    }

    protected override void CacheUpdateDelegates()
    {
        base.CacheUpdateDelegates();
        // Swaps the base transform and state delegates for this type's static UpdateTransforms and
        // UpdateStreamedVisuals.
        updateXfms = new UpdateTransformFunction<HighVoltageCableInstance, HighVoltageCableDefinition>(UpdateTransforms);
        updateStates = new UpdateStateFunction<HighVoltageCableInstance, HighVoltageCableDefinition>(UpdateStreamedVisuals);
    }

    /// <summary>
    /// Places the hologram at the start box matrix with identity rotation. The end transform and
    /// box visibility are set only once a preview exists, and each box shows only when it exists
    /// and has at most one connection.
    /// </summary>
    public static void NewHvcSyncHologramTransform(StreamedHologramData holo, ref HighVoltageCableInstance inst, BuilderInfo myType, in Matrix4x4 startSplitterTRSMatrix, in Matrix4x4 endSplitterTRSMatrix)
    {
	    if (holo == null)
		    return;

	    //okay essentially, we don't need to do most of what is in the standard one because its all managed internally by the custom preview holo.
	    holo.currentHologramPosition = startSplitterTRSMatrix.GetPositionFast();
	    holo.currentHologramRotation = Quaternion.identity;
	    holo.currentHologramTRSMatrix = startSplitterTRSMatrix;

	    //custom preview visuals
	    if (holo.hasHologramPreview)
	    {
		    myType.hologramData.SetHvcEndTransform(holo, endSplitterTRSMatrix);
		    myType.hologramData.SetHvcVisibility(holo, true, inst.hasStartSplitter && inst.startSplitter.NumConnections <= 1);
		    myType.hologramData.SetHvcVisibility(holo, false, inst.hasEndSplitter && inst.endSplitter.NumConnections <= 1);
	    }
    }

    /// <summary>
    /// Debug variant: logs both positions, creates the preview when missing, and shows both boxes
    /// whatever the instance state.
    /// </summary>
    public static void DebugHvcSyncHologramTransform(StreamedHologramData holo, BuilderInfo myType, in Matrix4x4 startSplitterTRSMatrix, in Matrix4x4 endSplitterTRSMatrix)
    {
	    if (holo == null)
		    return;

	    Debug.Log($"Syncing debug holo to {startSplitterTRSMatrix.GetPositionFast()}=>{endSplitterTRSMatrix.GetPositionFast()}");
	    holo.currentHologramPosition = startSplitterTRSMatrix.GetPositionFast();
	    holo.currentHologramRotation = Quaternion.identity;
	    holo.currentHologramTRSMatrix = startSplitterTRSMatrix;

	    //custom preview visuals
	    if (!holo.hasHologramPreview)
		    holo.GetNewHologramPreview();
	    myType.hologramData.SetHvcEndTransform(holo, endSplitterTRSMatrix);
	    myType.hologramData.SetHvcVisibility(holo, true, true);
	    myType.hologramData.SetHvcVisibility(holo, false, true);
    }

	public static void UpdateTransforms(ref HighVoltageCableInstance inst, ref StreamedMachineData<HighVoltageCableInstance, HighVoltageCableDefinition> streamedData)
	{
        // For HighVoltageCableHologramData, SetTransform is empty, so SyncHologramTransform is
        // what actually places the hologram.
        BaseUpdateTransformsHelper(ref inst.GetGridInfoRef(ref inst), ref streamedData, out Vector3 initPos, out Quaternion myRot);


        if (streamedData.hologramData != null)
        {
	        streamedData.hologramData.SetTransform(in initPos, in myRot, false);
	        streamedData.hologramData.SyncHologramTransform(false, true);
		}

        //ERASING VISUALS
        if (streamedData.hologramData != null)
        {
	        // While shown for deconstruction, the hologram is pinned between the start box centre
	        // (minSplitterPos plus (1,0,1)) and the stored end point.
	        if (streamedData.hologramData.currentMaterialType == StreamedHologramData.MaterialType.Deconstruct)
	        {
		        WELVEREL_Utils.UnsafeReadFromBytes<HvcVisStateData>(out var visState, in streamedData.stateInfo);

		        Matrix4x4 r_startSplitterTRSMatrix, r_endSplitterTRSMatrix;
		        var posRound = (Vector3)inst.startConn.minSplitterPos + new Vector3(1f, 0f, 1f);
		        r_startSplitterTRSMatrix = posRound.GetTranslationMatrix();
		        r_endSplitterTRSMatrix = visState.endPtPos.GetTranslationMatrix();
		        NewHvcSyncHologramTransform(streamedData.hologramData, ref inst, streamedData.type, r_startSplitterTRSMatrix, r_endSplitterTRSMatrix);
	        }
        }
	}

    public override void OnStreamIn(ref StreamedMachineData<HighVoltageCableInstance, HighVoltageCableDefinition> streamedData, ref HighVoltageCableInstance inst)
    {
	    base.OnStreamIn(ref streamedData, ref inst);
	    // Fetches the cable mesh, passing whether the machine is currently erase-highlighted.
	    HvcMeshManager.instance.GetMesh(ref inst, streamedData.commonData.inEraseHighlight);
    }

    public override void SaveStateData(ref HighVoltageCableInstance inst, ref SaveState.BuildableSaveData saveData)
    {
        base.SaveStateData(ref inst, ref saveData);
        // Only the two connections are saved; OnBuild rebuilds the boxes and the distance from
        // them.
        var data = new ExtraHVCSaveData();
        {
            data.startConn = inst.startConn.ToMessagable();
            data.endConn = inst.endConn.ToMessagable();
        }
        saveData.stateJson = JsonUtility.ToJson(data);
    }
}
