/*
 * Abstract base for a procedural scene object that stands for a machine. It holds animation data,
 * tracked transforms, the untyped machine instance and overlay billboard settings, and leaves the
 * typed reference, init state, audio copying, material updates and overlay refresh to subclasses.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class MachineBasedLogisticsObject : ProceduralObject {
    [Space(10)]
    public MachineAnimComponent anims;
    public MachineAnimations.AnimClipData animData;
    
    public List<Transform> trackedXfms = new List<Transform>();
    public IUntypedMachineInstance myUntypedInst;
    
    public abstract IMachineInstanceRef MyCoreObject {
        get;
        set;
    }

    public abstract GenericMachineInstanceRef MyGenericInstRef { get; }

    [Space(10)] 
    public bool useOverlayMode;
    public float overlayBillboardScale = 1f;
    public float overlayBillboardHeight = 1f;

    public bool useOverlayIcon;

    public abstract bool HasInit { get; }

    public abstract void SetCachedReference(GenericMachineInstanceRef machineRef);
    public abstract void CopyAudio(ref MachineFMODSource[] audioSources);
    // Allows us to avoid pain from a lot of inputs to each function like NotWorking, etc.
    protected abstract bool UpdateMaterialProps();

    /// <summary>
    /// resourceInfo defaults to null, so callers may refresh the overlay from the machine status
    /// alone.
    /// </summary>
    protected abstract void RefreshOverlayMode(MachineStatus newStatus, ResourceInfo resourceInfo = null);
}
