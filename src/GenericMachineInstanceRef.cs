/*
 * Acts as a small value handle to one machine: a storage slot index, a unique instance id and a
 * machine type. Nothing else is cached. Every property and getter looks the machine up again
 * through the MachineManager singleton, so it always sees current data, and ref getters write
 * straight into that storage. Typed access through Get and Cast checks the stored type first.
 * Rotate and variant changes are sent as network actions rather than applied locally. ConnectTo,
 * DisconnectFrom and the power network methods keep the neighbor list, PowerState and network
 * membership in step.
 */
using System;
using System.Runtime.CompilerServices;
using UnityEngine;

[Serializable]
public readonly struct GenericMachineInstanceRef : IEquatable<GenericMachineInstanceRef>, IEquatable<IMachineInstanceRef>
{
    /// <summary>
    /// Built with index -1 and type NONE, so IsValid is false for it. TryAssign and the port
    /// records use it as their cleared value.
    /// </summary>
    public static readonly GenericMachineInstanceRef INVALID_REFERENCE = new GenericMachineInstanceRef(MachineTypeEnum.NONE);
    
    /// <summary>
    /// Slot index MachineManager uses to find the machine's data; -1 marks an unassigned reference.
    /// Equality and hashing ignore it.
    /// </summary>
    public readonly int _index;
    /// <summary>
    /// Identity of the machine. Equality, hashing, network actions and id lookups all use this
    /// value alone.
    /// </summary>
    public readonly uint _instanceId;
    public readonly MachineTypeEnum _typeIndex;
    
    public int index => _index;
    public uint instanceId => _instanceId;

    public MachineTypeEnum typeIndex => _typeIndex;
    
    public int ResId => GetCommonInfo().resId;

    /// <summary>
    /// Returns a ref into MachineManager's storage, so writes through it change the machine itself,
    /// as with GetGridInfo.
    /// </summary>
    public ref GridInfo MyGridInfo => ref MachineManager.instance.GetGridInfo(this);
    public BuilderInfo MyBuilderInfo => MachineManager.instance.GetBuilderInfo(this);

    public bool UsesPowerSystem => GetPowerInfo().usesPowerSystem;
    public int MaxPowerConsumption => GetPowerInfo().maxPowerConsumption;
    public bool IsGenerator => GetPowerInfo().isGenerator;
    public bool IsAllOrNothing => GetPowerInfo().isAllOrNothing;

    /// <summary>
    /// Decided from the machine type alone, without reading any instance data.
    /// </summary>
    public bool IsResourceContainer => EXTENSIONS_ForMachineTypeEnum.IsResourceContainer(_typeIndex);
    public bool IsResourceTakeable => EXTENSIONS_ForMachineTypeEnum.IsResourceTakeable(_typeIndex);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public bool CanRotate()
    {
        // A custom voxel footprint also blocks rotation, on top of the building's flag and any
        // port connection.
        ref GridInfo gridInfo = ref GetGridInfo();
        
        // can rotate if building allows it, and isn't attached to anything
        return GetCommonInfo().canRotate && !gridInfo.IsAnyPortConnected() && !gridInfo.HasCustomVoxelFootprint;
    }
    
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public bool CanChangeVariant()
    {
        // Delegates to the builder info and passes this reference, so the check can read this
        // instance.
        return MyBuilderInfo.CanChangeVariant(this);
    }
    
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public bool CanErase()
    {
        return GetCommonInfo().canErase;
    }
    
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public bool CanModifyInventory()
    {
        return GetCommonInfo().canModifyInventory;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public bool CanModifyRecipe()
    {
        return GetCommonInfo().canModifyRecipe;
    }

    /// <summary>
    /// Doesn't rotate locally. It sends a RotateMachineAction with the instance id and a signed
    /// angle through the network relay, then plays the rotate sound. colliderIndex only matters for
    /// vertical conveyor belts.
    /// </summary>
    public void IssueRotateCommand(bool rotateRight, int colliderIndex = -1)
    {
        Vector3Int machineSize = MyGridInfo.Dimensions;
        // if it's square, assume it's rotationally symmetrical & only needs 90, else 180
        var numRots = machineSize.x != machineSize.z ? 180 : 90;
        // Only x and z are compared; height is ignored. Example: a 2x1x3 footprint gives 180, and
        // rotating left sends -180. A 2x1x2 footprint rotating right sends 90.
        var rotationDirectionMultiplier = rotateRight ? 1 : -1;
        var behaviorType = RotateMachineInfo.SpecialBehavior.Rotate;

        // Check for valid cases we need to deal with
        if (this._typeIndex == MachineTypeEnum.Conveyor)
        {
            // The Conveyor check above ensures this cast's type check passes.
            var conveyor = this.Cast<ConveyorInstance>().Get();
            if (conveyor.isVerticalBelt)
            {
                // Collider indices 6, 7 and 8 select Rotate, FlipDirection and
                // RotateVerticalBeltTop. Any other index keeps the default Rotate.
                if (colliderIndex == 6)
                {
                    behaviorType = RotateMachineInfo.SpecialBehavior.Rotate;
                }
                else if (colliderIndex == 7)
                {
                    behaviorType = RotateMachineInfo.SpecialBehavior.FlipDirection;
                }
                else if (colliderIndex == 8)
                {
                    behaviorType = RotateMachineInfo.SpecialBehavior.RotateVerticalBeltTop;
                }
            }
        }
        var action = new RotateMachineAction()
        {
            amount = numRots * rotationDirectionMultiplier,
            info = new RotateMachineInfo()
            {
                machineID = this._instanceId,
                behaviorType = behaviorType
            }
        };
        NetworkMessageRelay.instance.SendNetworkAction(action);
        Player.instance.audio.rotateBuildingOnGrid.PlayRandomClip(true);
    }

    /// <summary>
    /// Like rotation, the swap is sent as a network action keyed by instance id, and the same
    /// rotate sound plays.
    /// </summary>
    public void IssueSwapVariationCommand(int variantIndex)
    {
        var action = new SwapVariantAction()
        {
            variantIndex = variantIndex,
            info = new SwapVariantInfo
            {
                machineID = this._instanceId
            }
        };
        NetworkMessageRelay.instance.SendNetworkAction(action);
        Player.instance.audio.rotateBuildingOnGrid.PlayRandomClip(true);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void SetBottomCenter(Vector3 bottomCenter)
    {
        // Writes through the ref into stored grid info, so every other reference to this machine
        // sees the change.
        ref var gridInfo = ref MachineManager.instance.GetGridInfo(this);
        WELVEREL_Utils.SetBottomCenter(ref gridInfo, in bottomCenter);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public bool GetStreamedMachineInstance(out IStreamedMachineInstance streamedInstance)
    {
        return MachineManager.instance.GetStreamedInstance(in this, out streamedInstance);
    }

    /// <summary>
    /// Returns null when MachineManager has no streamed instance for this machine.
    /// </summary>
    public MachineBasedLogisticsObject GetLogObjectRef()
    {
        if (GetStreamedMachineInstance(out var inst))
        {
            return inst.GetLogisticsObject();
        }

        return null;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void SetYawRotation(int newYaw)
    {
        ref var gridInfo = ref MachineManager.instance.GetGridInfo(this);
        WELVEREL_Utils.SetYawRotation(ref gridInfo, in newYaw);
    }

    public float PowerSatisfaction
    {
        // With the maxPower cheat on, the getter reports full satisfaction (1) without changing
        // the stored value. The setter always writes the stored value.
        get => Player.instance.cheats.maxPower ? 1 : GetPowerInfo().powerSatisfaction;
        set => GetPowerInfo().powerSatisfaction = value;
    }

    public int CurPowerConsumption => GetPowerInfo().curPowerConsumption;

    public bool IsDamaged => GetCommonInfo().isDamaged;

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void Damage()
    {
        // While this flag is set, Deconstruct refuses the machine until Repair clears it.
        GetCommonInfo().isDamaged = true;
    }
    
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void Repair()
    {
        GetCommonInfo().isDamaged = false;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void RefreshInventoryState()
    {
        MachineManager.instance.RefreshInventoryState(this);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public bool ValidateAddResources(int resId, int inventoryIndex, out int slotNum, AddResourceValidationType validationType)
    {
        return MachineManager.instance.ValidateAddResources(this, resId, inventoryIndex, out slotNum, validationType);
    }
    
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static GenericMachineInstanceRef Create<T>(in MachineInstanceRef<T> typedRef) where T : struct, IMachineInstance<T>
    {
        // Copies the three identity fields, so the generic and typed references compare equal by
        // instance id.
        return new GenericMachineInstanceRef(typedRef._index, typedRef._instanceId, typedRef._typeIndex);
    }
    
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static GenericMachineInstanceRef Create<T>(ref T inst) where T : struct, IMachineInstance<T>
    {
        // Takes the identity from the instance's own common info, so the result points at the slot
        // that info records.
        ref var common = ref inst.GetCommonInfoRef(ref inst);
        return new GenericMachineInstanceRef(common.index, common.instanceId, common.typeIndex);
    }
    
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static GenericMachineInstanceRef Create(in CommonMachineInfo commonInfo)
    {
        return new GenericMachineInstanceRef(commonInfo.index, commonInfo.instanceId, commonInfo.typeIndex);
    }

    private GenericMachineInstanceRef(int newIndex, uint newInstanceId, MachineTypeEnum newTypeIndex)
    {
        _index = newIndex;
        _instanceId = newInstanceId;
        _typeIndex = newTypeIndex;
    }

    /// <summary>
    /// With no argument this gives an invalid reference. Even with a type, index -1 keeps IsValid
    /// false.
    /// </summary>
    public GenericMachineInstanceRef(MachineTypeEnum type = MachineTypeEnum.NONE)
    {
        _index = -1;
        _instanceId = 0;
        _typeIndex = type;
    }

    /// <summary>
    /// Copies only the identity of newVal when it is valid; otherwise it stores INVALID_REFERENCE.
    /// </summary>
    public static void TryAssign(ref GenericMachineInstanceRef myRef, IMachineInstanceRef newVal)
    {
        if (newVal.IsValid())
        {
            myRef = new GenericMachineInstanceRef(newVal.index, newVal.instanceId, newVal.typeIndex);
        }
        else
        {
            myRef = INVALID_REFERENCE;
        }
    }

    public ref T Get<T>() where T : struct, IMachineInstance<T>
    {
        // On a type mismatch this throws InvalidCastException, and the message includes the
        // reference.
        if (this.VerifyType<T>())
        {
            return ref MachineManager.instance.Get<T>(this);
        }
        
        throw new InvalidCastException($"Can't cast GenericMachineInstanceRef from type {this.typeIndex} to {typeof(T)}, {this}");
    }
    
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public bool VerifyType<T>() where T : struct, IMachineInstance<T>
    {
        return _typeIndex.VerifyType<T>();
    }
    
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public bool Verify()
    {
        // IsValid only looks at the fields; this asks MachineManager to check the reference
        // itself.
        return MachineManager.instance.VerifyRef(in this);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void Destroy(bool showEraseAnimation = true)
    {
        MachineManager.instance.Destroy(this, showEraseAnimation);
    }

    /// <summary>
    /// Steps run in order: refuse a damaged machine, remove it from the grid, let the UI drop state
    /// tied to the instance id, then destroy it with the optional erase animation.
    /// </summary>
    public void Deconstruct(bool showEraseAnimation = true)
    {
        if (GetCommonInfo().isDamaged)
        {
            Debug.LogError($"Cannot deconstruct {this} as it is damaged");
            return;
        }
        
        GridManager.instance.RemoveObj(this);
        
        // Ensure we dump all info
        UIManager.instance.HandleMachineErase(_instanceId);

        Destroy(showEraseAnimation);
    }
    
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public override bool Equals(object obj)
    {
        // Only the instance id is compared, so references with the same id but a different index
        // or type are equal. GetHashCode hashes the same id, which keeps the two consistent.
        return obj is IMachineInstanceRef otherRef && otherRef.instanceId == this._instanceId;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public bool Equals(GenericMachineInstanceRef otherRef)
    {
        return otherRef._instanceId == this._instanceId;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public bool Equals(IMachineInstanceRef otherRef)
    {
        return otherRef != null && otherRef.instanceId == this._instanceId;
    }
    
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public bool Equals<T>(MachineInstanceRef<T> otherRef) where T : struct, IMachineInstance<T>
    {
        return otherRef._instanceId == this._instanceId;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public override int GetHashCode()
    {
        return (int) this._instanceId;
    }

    public override string ToString()
    {
        // The text has the form type#instanceId@index, for example Conveyor#42@7.
        return $"{_typeIndex}#{_instanceId}@{_index}";
    }

    /// <summary>
    /// Adds other to this machine's neighbor list only; the other machine's list is not touched. A
    /// repeated connection logs an error and returns before any handler runs.
    /// </summary>
    public void ConnectTo(GenericMachineInstanceRef other)
    {
        ref var gridInfo = ref GetGridInfo();
        if (gridInfo.neighbors.Contains(other))
        {
            Debug.LogError($"{this} already connected to {other}");
            return;
        }
        
        gridInfo.neighbors.Add(other);
        
        // The branches are checked in order and exclude each other. Any type that can be a power
        // conduit goes only to PowerState.
        if (PowerState.CanTypeBePowerConduit(in _typeIndex))
        {
            PowerState.instance.UpdatePowerConduitConnectionsChange(this, in other, true);
        }
        else if (_typeIndex == MachineTypeEnum.Stairs)
        {
            ref var ramp = ref this.Get<StairsInstance>();
            ramp.HandleConnectionChange(in other, true);
        }
        else if (_typeIndex == MachineTypeEnum.Conveyor)
        {
            ref var conveyor = ref this.Get<ConveyorInstance>();
            conveyor.HandleConnectionChange(in other, true);
        }
    }
    
    public void DisconnectFrom(GenericMachineInstanceRef other)
    {
        // The removal result isn't checked, so the handlers below run even if other was not a
        // neighbor.
        GetGridInfo().neighbors.Remove(other);
        
        if (PowerState.CanTypeBePowerConduit(in _typeIndex))
        {
            PowerState.instance.UpdatePowerConduitConnectionsChange(this, in other, false);
        }
        else if (_typeIndex == MachineTypeEnum.Stairs)
        {
            ref var ramp = ref this.Get<StairsInstance>();
            ramp.HandleConnectionChange(in other, false);
        }
        else if (_typeIndex == MachineTypeEnum.Conveyor)
        {
            ref var conveyor = ref this.Get<ConveyorInstance>();
            conveyor.HandleConnectionChange(in other, false);
        }
    }

    /// <summary>
    /// Moves this machine from its current power network to newNetwork. A negative number means no
    /// network.
    /// </summary>
    public void SetPowerNetwork(int newNetwork, bool markForPowerRefresh = false)
    {
        ref PowerInfo myPowerInfo = ref GetPowerInfo();
        
        if (myPowerInfo.powerNetwork >= 0)
        {
            var curNetwork = PowerNetwork.GetNetwork(myPowerInfo.powerNetwork);
            if (curNetwork != null)
            {
                // A machine that is a power conduit both by type and by builder info stays out of
                // myPoweredObjects. Every other machine is listed there.
                if (!PowerState.CanTypeBePowerConduit(in _typeIndex) || !PowerState.IsPowerConduit(MyBuilderInfo))
                {
                    curNetwork.myPoweredObjects.Remove(this);
                }
            }
        }

        // The refresh flag is cleared first and set again at the end only when markForPowerRefresh
        // is true.
        myPowerInfo.shouldRefreshPowerNetwork = false;
        // This runs before powerNetwork is overwritten, so it receives both the old and the new
        // network number.
        myPowerInfo.OnNetworkChange(myPowerInfo.powerNetwork, newNetwork, this);
        myPowerInfo.powerNetwork = newNetwork;
        // Example: newNetwork -1 leaves hasPowerConnection false and skips adding the machine to
        // any network below.
        myPowerInfo.hasPowerConnection = newNetwork >= 0;
        
        if (newNetwork >= 0)
        {
            var newNetworkRef = PowerNetwork.GetNetwork(myPowerInfo.powerNetwork);
            if (newNetworkRef != null)
            {
                if (!PowerState.CanTypeBePowerConduit(in _typeIndex) || !PowerState.IsPowerConduit(MyBuilderInfo))
                {
                    newNetworkRef.myPoweredObjects.Add(this);
                }
            }
        }

        if (markForPowerRefresh)
        {
            myPowerInfo.shouldRefreshPowerNetwork = true;
        }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void MarkForPowerNetworkRefresh()
    {
        GetPowerInfo().shouldRefreshPowerNetwork = true;
    }

    public void RefreshPowerNetwork()
    {
        ref PowerInfo powerInfo = ref GetPowerInfo();
        // Does nothing until MarkForPowerNetworkRefresh, or SetPowerNetwork with
        // markForPowerRefresh set, has raised the flag. PowerInfo then refreshes from the neighbor
        // list.
        if (!powerInfo.shouldRefreshPowerNetwork)
        {
            return;
        }

        ref var gridInfo = ref GetGridInfo();
        powerInfo.RefreshPowerNetwork(gridInfo.neighbors, this);
    }
    
    
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public MachineInstanceRef<T> Cast<T>() where T : struct, IMachineInstance<T>
    {
        // Unlike Get, this logs the message and throws an InvalidCastException without one.
        if (!this.VerifyType<T>())
        {
            Debug.LogError($"Can't cast GenericMachineInstanceRef from type {this.typeIndex} to {typeof(T)}, {this}");
            throw new InvalidCastException();
        }

        return new MachineInstanceRef<T>(in this);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public IMachineInstanceRef CastToInterface()
    {
        var interfaceRef = this.GenerateReference();
        // Throws only when the reference is valid by its fields but fails Verify. An invalid
        // reference is returned as it is.
        if (!interfaceRef.Verify() && interfaceRef.IsValid())
        {
            Debug.LogError($"Failed to cast GenericMachineInstanceRef {this}");
            throw new InvalidCastException();
        }

        return interfaceRef;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public ref CommonMachineInfo GetCommonInfo()
    {
        return ref MachineManager.instance.GetCommonInfo(this);
    }
    
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public ref GridInfo GetGridInfo()
    {
        return ref MachineManager.instance.GetGridInfo(this);
    }
    
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public ref PowerInfo GetPowerInfo()
    {
        return ref MachineManager.instance.GetPowerInfo(this);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public ref Inventory GetInventory(int inventoryNum)
    {
        return ref MachineManager.instance.GetInventory(this, inventoryNum);
    }
    
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public ref Inventory[] GetInventoriesList()
    {
        // Returns a ref to the array field itself, so assigning through it replaces the machine's
        // inventory array.
        return ref GetCommonInfo().inventories;
    }
    
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public bool IsValid()
    {
        // Checks the fields only; a reference that passes here can still fail Verify.
        return _index >= 0 && _typeIndex != MachineTypeEnum.NONE;
    }
    
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public ref T GetTyped<T>() where T : struct, IMachineInstance<T>
    {
        return ref MachineManager.instance.GetTyped<T>(this);
    }
}
