/*
 * A serializable struct holding the per-machine state common to every machine type: scene object,
 * inventories, index and instance id, type, protection flags, build tick, efficiency and display
 * flags. The can* properties derive permissions from ProtectionStatus bit flags. CopyFrom
 * overwrites an existing value field by field and reuses its inventory array where it can.
 * CopyBasicInfoFrom combines that with the grid and power copies to duplicate a whole machine's
 * basic state.
 */
using System;
using UnityEngine;

[Serializable]
public struct CommonMachineInfo
{
    public GameObject refGameObj;

    /// <summary>
    /// Local Inventories.
    /// </summary>
    public Inventory[] inventories;
    /// <summary>
    /// Machine Index.
    /// </summary>
    public int index;
    /// <summary>
    /// Machine InstanceID.
    /// </summary>
    public uint instanceId;
    /// <summary>
    /// Type of machine.
    /// </summary>
    public MachineTypeEnum typeIndex;
    public ProtectionStatus protectionStatus;
    public int buildTick;

    /// <summary>
    /// Each permission holds while its flag bit is clear. For example, setting Protected blocks
    /// both erasing and rotating, while RestrictedInventory only blocks inventory changes.
    /// </summary>
    public bool canErase => (protectionStatus & ProtectionStatus.Protected) == 0;
    /// <summary>
    /// Rotation additionally requires that the machine type itself allows it.
    /// </summary>
    public bool canRotate => typeIndex.CanRotate() && (protectionStatus & ProtectionStatus.Protected) == 0;
    public bool canModifyInventory => (protectionStatus & ProtectionStatus.RestrictedInventory) == 0;

    public bool canModifyRecipe => (protectionStatus & ProtectionStatus.FixedRecipeSettings) == 0;
    public bool canMassCollect => (protectionStatus & ProtectionStatus.NoMassCollect) == 0;
    /// <summary>
    /// The ID of the resource spawned on deconstruction of machine
    /// </summary>
    public int resId;
    public float curEfficiency;
    public int variationIndex;
    public bool isDamaged;
    public bool showAsOn;

    public GenericMachineInstanceRef CreateGenericRef()
    {
        return GenericMachineInstanceRef.Create(this);
    }

    public static void CopyBasicInfoFrom<V>(
        ref V myDef,
        ref CommonMachineInfo myCommon,
        ref GridInfo myGrid,
        ref PowerInfo myPower,
        in V srcDef,
        in CommonMachineInfo srcCommon,
        in GridInfo srcGrid,
        in PowerInfo srcPower)
    {
        myCommon.CopyFrom(in srcCommon);
        // The definition is copied by plain assignment of V, while common, grid and power info
        // each go through their own CopyFrom.
        myDef = srcDef;
        myGrid.CopyFrom(in srcGrid);
        myPower.CopyFrom(in srcPower);
    }

    public void CopyFrom(in CommonMachineInfo info)
    {
        this.refGameObj = info.refGameObj;
        this.index = info.index;
        this.instanceId = info.instanceId;
        this.typeIndex = info.typeIndex;
        this.protectionStatus = info.protectionStatus;
        this.isDamaged = info.isDamaged;
        this.showAsOn = info.showAsOn;
        this.buildTick = info.buildTick;
        this.resId = info.resId;
        this.curEfficiency = info.curEfficiency;
        this.variationIndex = info.variationIndex;

        // info.inventories must not be null. This side's array is created, or resized to the
        // source length, so any extra inventories beyond that length are dropped.
        int len = info.inventories.Length;
        if (this.inventories == null)
        {
            this.inventories = new Inventory[len];
        }
        else if (this.inventories.Length != len)
        {
            Array.Resize(ref this.inventories, len);
        }

        for (int i = 0; i < len; i++)
        {
            // Each element is filled through Inventory.CopyFrom instead of sharing the source
            // array reference.
            inventories[i].CopyFrom(ref info.inventories[i]);
        }
    }
}
