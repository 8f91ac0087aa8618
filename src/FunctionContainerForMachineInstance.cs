/*
 * Builds and stores delegates for the inventory operations shared across machine instance types T:
 * checking, taking, adding, validating, listing on deconstruction, and computing efficiency. Each
 * Create method captures the slot indices it receives, assigns the delegate to the matching field
 * and returns it. A builder can therefore call them once at setup and afterwards invoke the fields
 * with a ref to the instance. A negative output slot makes the give and take delegates report
 * nothing available.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

/// <summary>
/// Container for all functions common to the different builders.
/// Stored & passed in to reduce boilerplate number of function calls
/// for builders.
/// </summary>
public struct FunctionContainerForMachineInstance<T> where T : struct, IMachineInstance<T>
{
    public bool hasInit;
    //Hacky replacement for inheritance that lets me not have these declarations littered and keeps the function calls clean

    public RefreshInventoryStateDel refreshInventoryState;
    public AddResourcesDel addResources;
    public ValidateAddResourcesDel validateAddResources;

    /// <summary>
    /// References the facility's HasResources functionality.
    /// </summary>
    public CanGiveAnyResourceDel canGiveAnyResource;
    /// <summary>
    /// References the facility's HasResources functionality.
    /// </summary>
    public CanGiveResourcesDel canGiveResources;
    /// <summary>
    /// References the facility's Take Resources functionality.
    /// </summary>
    public TakeAvailableResDel takeAvailableRes;
    /// <summary>
    /// References the facility's Take Resources functionality.
    /// </summary>
    public TakeAllDel takeAll;

    public PeekResourcesToTakeDel peekResourcesToTake;

    public GetAllResourcesOnDeconstructDel getAllResourcesOnDeconstruct;

    public GetCurEfficiencyDel getCurEfficiency;

    // ------------------------------------

    public CanGiveResourcesDel CreateCanGiveResources(int outputInventorySlot)
    {
        // All of this below can be AoTd.
        if (outputInventorySlot < 0)
        {
            // The static lambda captures nothing and answers false for any request when there is
            // no output inventory.
            canGiveResources = static (ref T me, int resId, int count) => {
                return false; //can't give anything
            };
        }
        else
        {
            // Captures outputInventorySlot and defers to that inventory's HasResources for the
            // requested id and count.
            canGiveResources = (ref T me, int resId, int count) => {
                var inv = me.GetInventory(outputInventorySlot);
                return inv.HasResources(resId, count);
            };
        }

        return canGiveResources;
    }

    public CanGiveAnyResourceDel CreateCanGiveAnyResource(int outputInventorySlot)
    {
        if (outputInventorySlot < 0)
        {
            this.canGiveAnyResource = static (ref T me) =>
            {
                return false;
            };
        }
        else
        {
            this.canGiveAnyResource = (ref T me) =>
            {
                var inv = me.GetInventory(outputInventorySlot);
                // Reports true as soon as the output inventory holds anything at all.
                return !inv.isEmpty;
            };
        }

        return canGiveAnyResource;
    }

    public TakeAvailableResDel CreateTakeAvailableRes(int outputInventorySlot)
    {
        if (outputInventorySlot < 0)
        {
            this.takeAvailableRes = static (ref T me, out ResourceStack stack, in Vector3Int takePos, int filterType, int maxCount) => {
                // The out stack must be assigned on every path, so it is set to an empty stack
                // before returning false.
                stack = ResourceStack.CreateEmptyStack();
                return false;
            };
        }
        else
        {
            this.takeAvailableRes = (ref T me, out ResourceStack stack, in Vector3Int takePos, int filterType, int maxCount) => {
                var inv = me.GetInventory(outputInventorySlot);
                // filterType and maxCount are passed straight through to the inventory's
                // TakeAvailableRes.
                var success = inv.TakeAvailableRes(out stack, filterType, maxCount);
                return success;
            };
        }

        return takeAvailableRes;
    }

    public AddResourcesDel CreateAddResources(int inputInventorySlot, int fuelInventorySlot = -1)
    {
        // Fuel ids go to the fuel inventory first, and the remainder it reports becomes the count
        // offered to the input inventory. For example, if the fuel inventory reports 4 left over
        // out of 10, the input inventory is offered 4. The result is true when either add
        // succeeds.
        addResources = (ref T me, int resId, out int remainder, int count) => {
            var retVal = false;
            // remainder starts at count, so if neither slot applies the caller sees that nothing
            // was placed.
            remainder = count;
            if (fuelInventorySlot >= 0)
            {
                if (GameDefines.IsResIdFuel(resId))
                {
                    ref var invRef = ref me.GetInventory(fuelInventorySlot);
                    retVal = invRef.AddResources(resId, out remainder, count, true, true);
                    count = remainder;
                }
            }

            if (inputInventorySlot >= 0)
            {
                ref var invRef = ref me.GetInventory(inputInventorySlot);
                // The input add sits on the left of ||, so it runs even when the fuel add already
                // succeeded. remainder then reflects this last attempt.
                return invRef.AddResources(resId, out remainder, count, true, true) || retVal;
            }

            return retVal;
        };

        return addResources;
    }

    public ValidateAddResourcesDel CreateValidateAddResources(int inputInventorySlot, int fuelInventorySlot = -1)
    {
        // The limit is read once, when the delegate is created, so later changes to
        // inserterFuelLimit do not reach this delegate.
        var fuelLimit = GameDefines.instance.inserterFuelLimit;
        validateAddResources = (ref T me, int resId, int inventoryIndex, out int slotNum, AddResourceValidationType validationType) => {
            slotNum = -1;
            // For the input slot, only InserterReady validation checks capacity; every other
            // validation type is accepted.
            if (inventoryIndex == inputInventorySlot)
            {
                if (validationType == AddResourceValidationType.InserterReady)
                {
                    ref var invRef = ref me.GetInventory(inventoryIndex);
                    return invRef.CanAddResources(resId);
                }
                
                return true;
            }
            else if (inventoryIndex == fuelInventorySlot)
            {
                if (!GameDefines.IsResIdFuel(resId))
                {
                    return false;
                }

                if (validationType == AddResourceValidationType.InserterReady)
                {
                    ref var invRef = ref me.GetInventory(inventoryIndex);
                    var invRes = invRef.myStacks[0];
                    // Only the first fuel stack is inspected. It is accepted when empty, or when
                    // it holds the same id, is below fuelLimit and is not full. For example, with
                    // a limit of 10, a same-id stack of 9 passes and one of 10 fails.
                    return invRes.isEmpty || (invRes.id == resId && invRes.count < fuelLimit && !invRes.isFull);
                }

                return true;
            }

            // Any other inventory index accepts only InventoryTransfer validations. slotNum stays
            // -1 on every path.
            return validationType == AddResourceValidationType.InventoryTransfer;
        };

        return validateAddResources;
    }

    public TakeAllDel CreateTakeAll(int outputInventorySlot)
    {
        takeAll = (ref T me) => {
            var myRes = new List<ResourceStack>();
            if (outputInventorySlot >= 0)
            {
                ref var invRef = ref me.GetInventory(outputInventorySlot);

                // Each resource type is removed in full. The count actually removed is emitted as
                // stacks, and the loop subtracts each stack's count until the whole amount is
                // listed.
                foreach (var resId in invRef.GetAllResourceTypeIds())
                {
                    var count = invRef.TryRemoveResources(resId, invRef.GetResourceCount(resId));
                    while (count > 0)
                    {
                        var stack = ResourceStack.CreateSimpleStack(resId, count);
                        myRes.Add(stack);
                        count -= stack.count;
                    }
                }
            }
            return myRes;
        };

        return takeAll;
    }

    public PeekResourcesToTakeDel CreatePeekResourcesToTake(int outputInventorySlot)
    {
        peekResourcesToTake = (ref T me) => {
            if (outputInventorySlot < 0)
            {
                return new List<ResourceStack>();
            }

            ref var invRef = ref me.GetInventory(outputInventorySlot);
            // Copies every entry of myStacks into a new list, so nothing is removed from the
            // inventory.
            var retVal = new List<ResourceStack>(invRef.myStacks);
            return retVal;
        };
        return peekResourcesToTake;
    }

    public GetAllResourcesOnDeconstructDel CreateGetAllResourcesOnDeconstruct()
    {
        getAllResourcesOnDeconstruct = static (ref T me) =>
        {
            List<ResourceStack> myRes = new List<ResourceStack>();

            var common = me.GetCommonInfo();
            // The list starts with one unit of the machine's own resId, then appends every stack
            // of every inventory from 0 to numInventories - 1 as-is.
            myRes.Add(ResourceStack.CreateSimpleStack(common.resId, 1));

            for (int i = 0; i < me.numInventories; i++)
            {
                ref var invRef = ref me.GetInventory(i);
                myRes.AddRange(invRef.myStacks);
            }

            return myRes;
        };

        return getAllResourcesOnDeconstruct;
    }

    public GetCurEfficiencyDel CreateGetCurEfficiency(bool usePower)
    {
        getCurEfficiency = (ref T me) => {
            // A damaged machine gets 0. A power user gets its powerSatisfaction unless it is a
            // generator, is outside the power system, or the maxPower cheat is on; those cases
            // give 1. For example, a satisfaction of 0.5 yields 0.5. The value is also written
            // back to curEfficiency through the ref.
            ref var commonRef = ref me.GetCommonInfoRef(ref me);
            float efficiency = 0;
            if (commonRef.isDamaged)
            {
                efficiency = 0;
            }
            else if (usePower)
            {
                ref var pRef = ref me.GetPowerInfoRef(ref me);
                if (pRef.usesPowerSystem && !pRef.isGenerator && !Player.instance.cheats.maxPower)
                {
                    efficiency = pRef.powerSatisfaction;
                }
                else
                {
                    efficiency = 1.0f;
                }
            }
            else
            {
                efficiency = 1.0f;
            }

            commonRef.curEfficiency = efficiency;
            return efficiency;
        };

        return getCurEfficiency;
    }

    /// <summary>
    /// Every delegate takes the instance by ref, so changes such as inventory edits or
    /// curEfficiency land on the caller's struct.
    /// </summary>
    public delegate bool AddResourcesDel(ref T me, int resId, out int remainder, int count = 1);

    public delegate bool CanGiveAnyResourceDel(ref T me);

    public delegate bool CanGiveResourcesDel(ref T me, int resId, int count = 1);

    public delegate bool CanTakeResourceDel(ref T me, int resId);

    public delegate List<ResourceStack> GetAllResourcesOnDeconstructDel(ref T me);

    public delegate float GetCurEfficiencyDel(ref T me);

    public delegate List<ResourceStack> PeekResourcesToTakeDel(ref T me);

    public delegate void RefreshInventoryStateDel(ref T me);

    public delegate ResourceStack RemoveResourcesDel(ref T me, ResourceInfo info, int count = 1);

    public delegate List<ResourceStack> TakeAllDel(ref T me);

    public delegate bool TakeAvailableResDel(ref T me, out ResourceStack stack, in Vector3Int takePos, int filterType = -1, int maxCount = 1);

    public delegate bool ValidateAddResourcesDel(ref T me, int resId, int inventoryIndex, out int slot, AddResourceValidationType validationType);
}
