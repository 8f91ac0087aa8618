/*
 * A small value type that identifies one machine of type T by slot index, unique instance id and
 * machine type. It forwards data access to the global MachineManager, which resolves it to the
 * stored instance and its common, grid, power and inventory records. Most accessors return refs,
 * so writes through them change the manager's storage rather than a copy. Resource operations
 * dispatch through the function table held on the instance, and conveyors take a position-aware
 * path. Equality and hashing use only the instance id, and IsValid looks only at the stored
 * fields.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

[Serializable]
public readonly struct MachineInstanceRef<T> : IMachineInstanceRef, IResourceContainer, IResourceTakeable, IEquatable<IMachineInstanceRef>, IEquatable<GenericMachineInstanceRef>, IEquatable<MachineInstanceRef<T>>
    where T : struct, IMachineInstance<T>
{
    /// <summary>
    /// Slot of the instance in its type's storage; -1 marks an empty reference.
    /// </summary>
    public readonly int _index;
    /// <summary>
    /// The identity used by every equality check and by the hash, so two references with the same
    /// id compare equal even if their index or type differ.
    /// </summary>
    public readonly uint _instanceId;
    public readonly MachineTypeEnum _typeIndex;

    public int index => _index;
    public uint instanceId => _instanceId;
    public MachineTypeEnum typeIndex => _typeIndex;

    public int resId => GetCommonInfo().resId;

    /// <summary>
    /// Returned by ref, so callers can change the stored grid record in place.
    /// </summary>
    public ref GridInfo gridInfo => ref MachineManager.instance.GetGridInfo<T>(this);
    public BuilderInfo builderInfo => MachineManager.instance.GetBuilderInfo<T>(this);

    public bool UsesPowerSystem => GetPowerInfo().usesPowerSystem;
    public bool HasPowerConnection => GetPowerInfo().hasPowerConnection;

    public float PowerSatisfaction
    {
        // The max-power cheat makes the getter report 1, while the setter still writes the stored
        // value.
        get => Player.instance.cheats.maxPower ? 1 : GetPowerInfo().powerSatisfaction;
        set => GetPowerInfo().powerSatisfaction = value;
    }

    public void SetBottomCenter(Vector3 bottomCenter)
    {
        WELVEREL_Utils.SetBottomCenter(ref MachineManager.instance.GetGridInfo<T>(this), in bottomCenter);
    }

    public bool GetStreamedMachineInstance(out IStreamedMachineInstance streamedInstance)
    {
        return MachineManager.instance.GetStreamedInstance<T>(in this, out streamedInstance);
    }

    public void SetYawRotation(int newYaw)
    {
        WELVEREL_Utils.SetYawRotation(ref MachineManager.instance.GetGridInfo<T>(this), in newYaw);
    }

    // Only call from main thread
    public IMachineList GetMachineList()
    {
        // The enum's integer value selects the per-type list, so typeIndex must match an entry of
        // typeBasedLists.
        return MachineManager.instance.typeBasedLists[(int)typeIndex];
    }

    // Only call from main thread
    public InstanceAABB GetChunkBounds()
    {
        return MachineManager.instance.typeBasedLists[(int)typeIndex].InstancesBoundsProperty[index];
    }

    // Only call from main thread
    public void SetChunkBounds(InstanceAABB bounds)
    {
        var bounds_list = MachineManager.instance.typeBasedLists[(int)typeIndex].InstancesBoundsProperty;
        bounds_list[index] = bounds;
    }

    public bool IsDamaged => GetCommonInfo().isDamaged;
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void Damage()
    {
        // Writes through the ref returned by the manager, so the stored common info changes.
        GetCommonInfo().isDamaged = true;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void Repair()
    {
        GetCommonInfo().isDamaged = false;
    }

    #region Constructors
    /// <summary>
    /// Reference to a specific machine instance.  Do not use if you don't know what you are doing.
    /// </summary>
    /// <param name="instance"> The machine instance to reference. </param>
    public MachineInstanceRef(T instance)
    {
        // The identity is copied once at construction; the readonly fields do not follow later
        // changes to the instance.
        var common_info = instance.GetCommonInfo();
        _index = common_info.index;
        _instanceId = common_info.instanceId;
        _typeIndex = common_info.typeIndex;
    }

    public MachineInstanceRef(in GenericMachineInstanceRef instance)
    {
        var common_info = instance.GetCommonInfo();
        _index = common_info.index;
        _instanceId = common_info.instanceId;
        _typeIndex = common_info.typeIndex;
    }

    /// <summary>
    /// Internal so that typed references with arbitrary values come only from Cast, which checks the
    /// type first, and from the properties that hold a typed reference untyped (the transit depots,
    /// the high-voltage port's cable), which were typed when stored.
    /// </summary>
    internal MachineInstanceRef(int newIndex, uint newInstanceId, MachineTypeEnum newTypeIndex)
    {
        _index = newIndex;
        _instanceId = newInstanceId;
        _typeIndex = newTypeIndex;
    }

    public MachineInstanceRef(MachineTypeEnum type = MachineTypeEnum.NONE)
    {
        // An index of -1 makes IsValid false whatever type is passed; INVALID_REFERENCE is this
        // with NONE.
        _index = -1;
        _instanceId = 0;
        _typeIndex = type;
    }
    #endregion
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public GenericMachineInstanceRef AsGeneric()
    {
        return GenericMachineInstanceRef.Create(this);
    }

    public static readonly MachineInstanceRef<T> INVALID_REFERENCE = new MachineInstanceRef<T>(MachineTypeEnum.NONE);
    public static void TryAssign(ref MachineInstanceRef<T> myRef, IMachineInstanceRef newVal)
    {
        // An invalid source resets the field to INVALID_REFERENCE instead of being cast.
        if (!newVal.IsValid())
        {
            myRef = INVALID_REFERENCE;
            return;
        }
        myRef = newVal.Cast<T>();
    }

    public static void TryAssign(ref MachineInstanceRef<T> myRef, GenericMachineInstanceRef newVal)
    {
        if (!newVal.IsValid())
        {
            myRef = INVALID_REFERENCE;
            return;
        }
        myRef = newVal.Cast<T>();
    }

    #region Public Interface
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public ref T Get()
    {
        return ref MachineManager.instance.Get<T>(this);
    }

    public void SetDebugInstance(ref DebugMachineInstance debugInstance)
    {
        debugInstance.Set(ref Get());
    }

    public bool VerifyType<U>() where U : struct, IMachineInstance<U>
    {
        // Compares only the type arguments; typeIndex is not consulted.
        return typeof(U).Equals(typeof(T));
    }

    public bool Verify()
    {
        return MachineManager.instance.VerifyRef(in this);
    }

    public void Destroy()
    {
        MachineManager.instance.Destroy(this);
    }

    public void Deconstruct()
    {
        var deconstruct_ref = this;
        ref var deconstruct_instance = ref deconstruct_ref.Get();

        // A damaged machine is refused with an error log, and the grid, the UI and storage are
        // left untouched.
        if (deconstruct_instance.GetCommonInfoRef(ref deconstruct_instance).isDamaged)
        {
            Debug.LogError($"Cannot deconstruct {this} as it is damaged");
            return;
        }

        var generic_ref = deconstruct_ref.AsGeneric();

        GridManager.instance.RemoveObj(generic_ref);
        UIManager.instance.HandleMachineErase(deconstruct_ref._instanceId);

        deconstruct_ref.Destroy();
    }

    public override bool Equals(object obj)
    {
        if (obj is MachineInstanceRef<T> machine_instance_ref)
        {
            // Only references of the same T can match here, and then by instance id alone.
            return machine_instance_ref.instanceId == instanceId;
        }

        return false;
    }

    public bool Equals(IMachineInstanceRef otherRef)
    {
        return otherRef != null && otherRef.instanceId == instanceId;
    }

    public bool Equals(GenericMachineInstanceRef otherRef)
    {
        return otherRef.instanceId == instanceId;
    }

    public bool Equals(MachineInstanceRef<T> otherRef)
    {
        return otherRef.instanceId == instanceId;
    }

    public override int GetHashCode()
    {
        // Equal ids give equal hashes, matching the Equals overloads. Ids above int.MaxValue wrap
        // to negative values under the default unchecked conversion.
        return (int)instanceId;
    }

    public override string ToString()
    {
        // E.g. a Conveyor with id 42 in slot 7 prints as Conveyor#42@7.
        return $"{_typeIndex}#{_instanceId}@{_index}";
    }

    public void SetPowerNetwork(int newNetwork)
    {
        // A negative network id means no network, both for the current value and for newNetwork.
        ref var power_info = ref GetPowerInfo();

        if (power_info.powerNetwork >= 0)
        {
            var old_network = PowerNetwork.GetNetwork(power_info.powerNetwork);

            // The machine leaves the old network's powered set only if that network exists and the
            // machine is not a registered power conduit. The same test guards the add below.
            if (old_network != null && PowerState.instance.LookupPowerConduit(AsGeneric()) == -1)
            {
                old_network.myPoweredObjects.Remove(AsGeneric());
            }
        }

        power_info.shouldRefreshPowerNetwork = false;
        // The callback runs before powerNetwork is overwritten, so it gets both ids. E.g. moving
        // from 2 to -1 passes (2, -1), then clears hasPowerConnection and skips the add.
        power_info.OnNetworkChange(power_info.powerNetwork, newNetwork, AsGeneric());

        power_info.powerNetwork = newNetwork;

        power_info.hasPowerConnection = newNetwork >= 0;

        if (newNetwork >= 0)
        {
            var new_network = PowerNetwork.GetNetwork(power_info.powerNetwork);

            if (new_network != null && PowerState.instance.LookupPowerConduit(AsGeneric()) == -1)
            {
                new_network.myPoweredObjects.Add(AsGeneric());
            }
        }
    }

    public MachineInstanceRef<T1> Cast<T1>() where T1: struct, IMachineInstance<T1>
    {
        // Only the type argument is checked; the new reference keeps the same index, id and type
        // enum.
        if (VerifyType<T1>())
        {
            return new MachineInstanceRef<T1>(index, instanceId, typeIndex);
        }

        Debug.LogError($"Can't cast MachineInstanceRef from type {typeof(T)} to {typeof(T1)}, {this}");
        // A mismatch is logged before InvalidCastException is thrown.
        throw new InvalidCastException();
    }
    #endregion

    #region Wrappers

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public ref CommonMachineInfo GetCommonInfo() => ref MachineManager.instance.GetCommonInfo<T>(this);
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public ref GridInfo GetGridInfo() => ref MachineManager.instance.GetGridInfo<T>(this);
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public ref PowerInfo GetPowerInfo() => ref MachineManager.instance.GetPowerInfo<T>(this);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public ref Inventory GetInventory(int inventoryNum) => ref MachineManager.instance.GetInventory<T>(this, inventoryNum);

    // Why does this look so hacky?  We need to ensure that the reference to the inventories list itself does not get garbage collected, meaning that we need to take the address of the inventories list.
    // According to C#, "inventories" isn't a managed variable, but rather stores a managed reference. We need to take the address of the managed reference itself, so we use this hacky solution.
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public ref Inventory[] GetInventoriesList() => ref GetCommonInfo().inventories;

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public IUntypedMachineInstance GetReadonlyUntyped() => (IUntypedMachineInstance)Get();

    /// <summary>
    /// Looks only at the stored fields without asking the manager; Verify is the check that
    /// consults MachineManager.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public bool IsValid() => index >= 0 && typeIndex != MachineTypeEnum.NONE;

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public ref T1 GetTyped<T1>() where T1 : struct, IMachineInstance<T1>
    {
        return ref MachineManager.instance.GetTyped<T1, T>(this);
    }

    /// <summary>
    /// Rotation also requires that no port of the machine is connected.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public bool CanRotate() => GetCommonInfo().canRotate && !gridInfo.IsAnyPortConnected();
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public bool CanErase() => GetCommonInfo().canErase;
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public bool CanModifyInventory() => GetCommonInfo().canModifyInventory;
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public bool CanModifyRecipe() => GetCommonInfo().canModifyRecipe;

      #region IResourceContainer Member Functions

    bool IResourceContainer.CanAcceptResourceFromInserter(int resId, in Vector3Int position) => CanAcceptResourceFromInserter(resId, in position);
    public bool CanAcceptResourceFromInserter(int resId, in Vector3Int posToAddAt)
    {
        // Conveyors are checked with the position through a ConveyorInstance static method. Other
        // types ignore the position and accept if any inventory validates the resource as
        // inserter-ready, so a machine with no inventories returns false.
        if (typeIndex == MachineTypeEnum.Conveyor)
        {
            return ConveyorInstance.CanAcceptResourceFromInserter(ref this.GetTyped<ConveyorInstance>(), resId, in posToAddAt);
        }

        ref var instance = ref Get();
        for(int i = 0; i < instance.numInventories; ++i)
        {
            if(instance.funcStruct.validateAddResources(ref instance, resId, i, out _, AddResourceValidationType.InserterReady)) return true;
        }
        return false;
    }

    bool IResourceContainer.TakeAvailableResAtPosition(out ResourceStack stack, in Vector3Int position, int filterType, int maxCount) => TakeAvailableResAtPosition(out stack, in position, filterType, maxCount);
    public bool TakeAvailableResAtPosition(out ResourceStack stack, in Vector3Int posToRemoveFrom, int filterType = -1, int maxCount = 1)
    {
        // Get returns the stored instance by ref, so the function table acts on stored data, not
        // on a copy.
        ref var instance = ref Get();
        return instance.funcStruct.takeAvailableRes(ref instance, out stack, in posToRemoveFrom, filterType, maxCount);
    }
    
    public bool AddResources(int resId, out int remainder, int count = 1)
    {
        ref var instance = ref Get();
        return instance.funcStruct.addResources(ref instance, resId, out remainder, count);
    }

    bool IResourceContainer.AddResourcesAtPosition(int resId, out int remainder, in Vector3Int position, int count) => AddResourcesAtPosition(resId, out remainder, in position, count);
    public bool AddResourcesAtPosition(int resId, out int remainder, in Vector3Int posToAddAt, int count = 1)
    {
        // Only conveyors use the position; every other type falls back to AddResources.
        if (typeIndex == MachineTypeEnum.Conveyor)
        {
            return ConveyorInstance.AddResourcesAtPosition(ref this.GetTyped<ConveyorInstance>(), resId, out remainder, in posToAddAt, count);
        }

        return AddResources(resId, out remainder, count);
    }

    public bool ValidateAddResources(int resId, int inventoryIndex, out int slotNum, AddResourceValidationType validationType)
    {
        ref var instance = ref Get();
        return instance.funcStruct.validateAddResources(ref instance, resId, inventoryIndex, out slotNum, validationType);
    }

    public void RefreshInventoryState()
    {
        ref var instance = ref Get();
        instance.funcStruct.refreshInventoryState(ref instance);
    }

    public List<ResourceStack> PeekResourcesToTake()
    {
        ref var instance = ref Get();
        return instance.funcStruct.peekResourcesToTake(ref instance);
    }

    public List<ResourceStack> TakeAll()
    {
        ref var instance = ref Get();
        return instance.funcStruct.takeAll(ref instance);
    }

    public List<ResourceStack> GetAllResourcesOnDeconstruct()
    {
        ref var instance = ref Get();
        return instance.funcStruct.getAllResourcesOnDeconstruct(ref instance);
    }

    #endregion
    #endregion
}
