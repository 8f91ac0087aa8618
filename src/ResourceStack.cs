/*
 * Value type describing one inventory slot: a resource id, how many items it holds, and its
 * capacity. An id below zero marks the slot as unassigned. `info` resolves the id through
 * `SaveState` on every access. The `Init` methods overwrite the slot in place, and the static
 * factories build new stacks. A "simple" stack has a capacity equal to its count, so it starts
 * exactly full.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Stores an id for a ResourceInfo, as well as a count and a maxStack
/// </summary>
[System.Serializable]
public struct ResourceStack
{
    public int count;
    public int id;
    public int maxStack;

    /// <summary>
    /// Returns the ResourceInfo associated with this id.
    /// </summary>
    public ResourceInfo info => SaveState.GetResInfoFromId(id);
    /// <summary>
    /// This goes negative if `count` has been set above `maxStack`, for example by `InitForStack`
    /// without resizing.
    /// </summary>
    public int availableSpace => maxStack - count;

    public bool isFull => count >= maxStack;
    public bool isUnassigned => id < 0;
    public bool isEmpty => count <= 0;

    /// <summary>
    /// Returns the number of resources to transfer for a given mode
    /// </summary>
    /// <param name="mode"></param>
    /// <returns></returns>
    public int GetTransferAmount(SlotTransferMode mode)
    {
        // `Single` returns 1 whatever the count is, so the caller must check that the stack is not
        // empty.
        if (mode == SlotTransferMode.Single)
        {
            return 1;
        } else if (mode == SlotTransferMode.All || mode == SlotTransferMode.AllTypeForInventory)
        {
            return count;
        } 
        else if (mode == SlotTransferMode.Half)
        {
            // `Half` rounds down but never returns 0 for a single item: count 7 gives 3, count 1
            // gives 1, count 0 gives 0. Modes not listed here transfer nothing.
            return count == 1 ? 1 : count / 2;
        } 
        else
        {
            return 0;
        }
    }

    /// <summary>
    /// Assigns values to this ResourceStack
    /// </summary>
    public void InitForStack(int newId, int newCount, bool shouldResize)
    {
        id = newId;
        count = newCount;

        if (shouldResize)
        {
            // `isEmpty` reads the count just assigned. An empty stack is sized to 1 without
            // looking up `info`, which also avoids resolving a resource for an empty slot.
            maxStack = isEmpty ? 1 : info.maxStackCount;
        }
    }

    public void InitAsEmpty(bool shouldResize)
    {
        id = -1;
        count = 0;

        if (shouldResize)
        {
            maxStack = 1;
        }
    }

    public static ResourceStack CreateSimpleStack(int resId, int stackCount)
    {
        return new ResourceStack
        {
            id = resId,
            count = stackCount,
            maxStack = stackCount
        };
    }

    public static ResourceStack CreateSimpleStack(ResourceInfo resType, int stackCount)
    {
        return new ResourceStack
        {
            id = SaveState.GetIdForResInfo(resType),
            count = stackCount,
            maxStack = stackCount
        };
    }

    public static ResourceStack CreateEmptyStack()
    {
        return new ResourceStack
        {
            id = -1,
            count = 0,
            maxStack = 1
        };
    }

    public static List<ResourceStack> MakeResourceStacks(Dictionary<ResourceInfo, int> resourceCounts)
    {
        var stacks = new List<ResourceStack>();

        foreach (var kvp in resourceCounts) {
            // Resources with a zero or negative count get no stack. The output order follows the
            // dictionary's enumeration order.
            if (kvp.Value > 0) {
                stacks.Add(CreateSimpleStack(kvp.Key, kvp.Value));    
            }
        }

        return stacks;
    }

    public override string ToString()
    {
        // The resource is only resolved for assigned ids. Negative ids print as "Unassigned".
        if (!isUnassigned) {
            return $"{info}({id})x{count}";
        }
        return "Unassigned";
    }
}
