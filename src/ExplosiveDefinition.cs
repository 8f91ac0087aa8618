/*
 * Holds the per-type settings for explosive buildings (blast depth, radius, maximum hardness and
 * shape) and the behaviour that all explosive instances share. InitInstance sets the default
 * vectors on each new instance. InitStreamingDataFunctions then packs an ExplosiveVisStateData
 * into the stream's stateInfo bytes, and UpdateTransforms, cached as updateXfms, reads those bytes
 * back, recomputes the mesh pose and passes it to the hologram. TriggerDetonationFx plays the
 * prefab's particles and sounds at the grid centre. The three per-instance vectors are kept across
 * saves as JSON in stateJson, written on save and restored after the base load.
 */
using System;
using UnityEngine;
using static WELVEREL_Utils;

/// <summary>
/// The base class for the ExplosiveCharge building type. Think console card definitions.
/// </summary>
public class ExplosiveDefinition : MachineDefinition<ExplosiveInstance, ExplosiveDefinition>
{
    [Header("Explosives")]
    public int explosionDepth;
    public int explosionRadius;
    public int maxHardness;
    public ExplodeActionInfo.Shape shape;

    public enum ExplosiveAudioSrcs { Idle, RockBurst, Explode }
    [Serializable]
    public struct ExplosiveVisStateData
    {
        public bool needExplodeSfx;
        public Vector3 meshPos;
        public Quaternion meshRot;

        public void SetPosFromInst(in ExplosiveInstance inst) 
        {
            // MultiplyPoint turns the local offset into a world-space point, so a zero offset
            // gives just the translation part of the root matrix; the rotation applies the grid
            // rotation first and then the Euler orientation.
            meshPos = inst.gridInfo.ComputeRootMatrix().MultiplyPoint(inst.visualPositionOffset);
            meshRot = inst.gridInfo.Rotation * Quaternion.Euler(inst.visualOrientation);
        }
    }

    public override MachineTypeEnum GetInstanceType()
    {
        return MachineTypeEnum.Explosive;
    }

    protected override FunctionContainerForMachineInstance<ExplosiveInstance> CreateResourceContainerImplementation()
    {
        var output = CreateDefaultResourceContainerImplementation();
        // Deconstruction goes through the instance's own function, which refunds the building only
        // while it has not detonated.
        output.getAllResourcesOnDeconstruct = ExplosiveInstance.GetAllResourcesOnDeconstruct;

        return output;
    }

    public override void InitInstance(ref ExplosiveInstance newInstance)
    {
        base.InitInstance(ref newInstance);
        // visualOrientation is read as Euler degrees by Quaternion.Euler, so Vector3.forward here
        // means a 1-degree rotation about Z; the blast faces -Z.
        newInstance.blastDirection = Vector3.back;
        newInstance.visualOrientation = Vector3.forward;
        newInstance.visualPositionOffset = Vector3.zero;
        newInstance.detonated = false;
    }

    public void TriggerDetonationFx(ref ExplosiveInstance inst)
    {
       // Effects come from the prefab's visuals rather than a streamed copy, and each one plays at
       // the grid centre facing blastDirection.
       ExplosiveVisuals visuals = rawBuilderPrefab as ExplosiveVisuals;
       Vector3 center = inst.gridInfo.Center;
       Quaternion dir = Quaternion.LookRotation(inst.blastDirection);

        for(int i = 0; i < visuals.explodeFX.Count; i++)
        {
            var fx = visuals.explodeFX[i];
            // Null entries in explodeFX are skipped, so empty slots in the list are allowed.
            if (fx != null)
                fx.Play(center, dir);
        }
        visuals.rockBurst.PlayAtPosition(center);
        visuals.explosion.PlayAtPosition(center);
    }


    public static void UpdateTransforms(ref ExplosiveInstance inst, ref StreamedMachineData<ExplosiveInstance, ExplosiveDefinition> streamedData)
    {
        BaseUpdateTransformsHelper(ref inst.gridInfo, ref streamedData, out Vector3 rootPos, out Quaternion rootRot);
        if (streamedData.hasMachineVisuals)
        {
            ExplosiveVisuals visuals = streamedData.machineVisuals as ExplosiveVisuals;
            if (visuals != null) //set position
            {
                var meshXfm = visuals.meshXfm;
                // These are local values, so the offset and orientation are relative to the mesh's
                // parent transform.
                meshXfm.localPosition = inst.visualPositionOffset;
                meshXfm.localRotation = Quaternion.Euler(inst.visualOrientation);
                
            }
        }
        if (streamedData.hologramData != null)
        {
            // This is a read-modify-write of the state bytes, so needExplodeSfx keeps its value
            // while only the pose is recomputed.
            UnsafeReadFromBytes(out ExplosiveVisStateData stateData, in streamedData.stateInfo);
            stateData.SetPosFromInst(in inst);
            UnsafeCopyToBytes(stateData, ref streamedData.stateInfo);

            // The hologram receives the world-space pose worked out in SetPosFromInst, not the
            // local values used for meshXfm.
            streamedData.hologramData.SetTransform(stateData.meshPos, stateData.meshRot); //set position via mesh
            streamedData.hologramData.SyncHologramTransform(false, true);
            
        }
    }

    protected override void CacheUpdateDelegates()
    {
        base.CacheUpdateDelegates();
        // Assigned after the base call so that this method replaces any transform updater that the
        // base class registers.
        updateXfms = UpdateTransforms;
    }

    public override void InitStreamingDataFunctions(ref StreamedMachineData<ExplosiveInstance, ExplosiveDefinition> streamedData, ref ExplosiveInstance inst)
    {
        // needExplodeSfx starts false, and the initial pose is written before the streamed data is
        // first used.
        ExplosiveVisStateData visState = new ExplosiveVisStateData { needExplodeSfx = false };
        visState.SetPosFromInst(in inst);
        UnsafeCopyToBytes(visState, ref streamedData.stateInfo);
        base.InitStreamingDataFunctions(ref streamedData, ref inst); //call at end because update functions will override position setting
    }

    /// <summary>
    /// JsonUtility only serializes a [Serializable] class's public fields, which is why the vectors
    /// use this holder.
    /// </summary>
    [Serializable]
    class ExtraEplosiveSaveData
    {
        public SerializableVector3 visualPositionOffset;
        public SerializableVector3 visualOrientation;
        public SerializableVector3 blastDirection;
    }

    //this is where we implement saving extra data for this building type
    public override void SaveStateData(ref ExplosiveInstance inst, ref SaveState.BuildableSaveData saveData)
    {
        base.SaveStateData(ref inst, ref saveData);   
        var extraSaveData = new ExtraEplosiveSaveData { };

        extraSaveData.visualPositionOffset = inst.visualPositionOffset;
        extraSaveData.visualOrientation = inst.visualOrientation;
        extraSaveData.blastDirection = inst.blastDirection;

        // stateJson is overwritten here, so it carries only these three vectors.
        saveData.stateJson = JsonUtility.ToJson(extraSaveData);
    }


    //this is where we implement loading and overwriting data with extra saved data
    public override void LoadStateData(ref ExplosiveInstance inst, in SaveState.BuildableSaveData saveData)
    {
        base.LoadStateData(ref inst, in saveData);
        // If parsing yields null, the instance keeps whatever values it already has for the three
        // vectors.
        var extraSaveData = JsonUtility.FromJson<ExtraEplosiveSaveData>(saveData.stateJson);
        if (extraSaveData != null)
        {
            inst.visualPositionOffset = extraSaveData.visualPositionOffset;
            inst.visualOrientation = extraSaveData.visualOrientation;
            inst.blastDirection = extraSaveData.blastDirection;
        }

    }

}
