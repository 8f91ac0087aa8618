/*
 * Value-type state for a chest with one main inventory at index 0 and an optional input limit.
 * AddResources fills slots up to that limit: first it tops up existing stacks of the same type,
 * working back from the last one, then it fills the empty slots right after that stack, then any
 * empty slot from the front. CanAddResources and ValidateAddResources answer the same questions
 * without changing anything, and the chest does no per-frame work.
 */
using System;
using UnityEngine;
using static MACHINE_INSTANCE_HELPER_EXTENSIONS;

[Serializable]
public struct ChestInstance : IMachineInstance<ChestInstance, ChestDefinition>
{
    public ChestDefinition _myDef;
    public ChestDefinition myDef { get => _myDef; set => _myDef = value; }
    public FunctionContainerForMachineInstance<ChestInstance> _funcStruct;
    public FunctionContainerForMachineInstance<ChestInstance> funcStruct => _myDef.funcContainer;

    public GridInfo gridInfo;
    public PowerInfo powerInfo;
    public CommonMachineInfo commonInfo;

    public const int mainInventory = 0;

    /// <summary>
    /// Zero means no limit; a positive N limits adds to slots 0 through N-1. ChestDefinition saves
    /// and loads this value.
    /// </summary>
    public int restrictInputToSlots;

    public ref CommonMachineInfo GetCommonInfoRef(ref ChestInstance inst) => ref inst.commonInfo;
    public ref GridInfo GetGridInfoRef(ref ChestInstance inst) => ref inst.gridInfo;
    public ref PowerInfo GetPowerInfoRef(ref ChestInstance inst) => ref inst.powerInfo;

    public GridInfo GetMyGridInfo() => this.gridInfo;
    public void SetMyGridInfo(GridInfo newGridInfo) => gridInfo = newGridInfo;

    public int numInventories => commonInfo.inventories.Length;
    public float curEfficiency => funcStruct.getCurEfficiency(ref this);
    public void SetGameObjReference(GameObject obj) => commonInfo.refGameObj = obj;

    #region public funcs

    public ref Inventory GetInventory() => ref commonInfo.inventories[0];

    /// <summary>
    /// Negative values become 0, which means no limit, and large values are clamped; with 56 slots,
    /// a request for 100 stores 56.
    /// </summary>
    public void RestrictInputToSlots(int slots)
    {
        if (slots < 0)
        {
            restrictInputToSlots = 0;
        }
        else
        {
            restrictInputToSlots = Math.Min(slots, GetInventory().numSlots);
        }
    }

    public static bool AddResources(ref ChestInstance me, int resId, out int remainder, int count = 1) => me.AddResources(resId, out remainder, count);
    bool AddResources(int resId, out int remainder, int count)
    {
        // Remainder starts at count, so invalid ids or counts return false with nothing placed.
        remainder = count;
        if (resId >= 0
            && count > 0)
        {
            bool anyAdded = false;
            ref Inventory inventory = ref GetInventory();
            int inventoryUseUpToIndex = inventory.numSlots;
            if (restrictInputToSlots > 0)
            {
                inventoryUseUpToIndex = restrictInputToSlots;
            }
            // get last slot with id
            int lastSlotIdx = -1;
            // Example: iron in slots 2 and 5, slot 6 empty and copper in slot 7. Slots 5 and then
            // 2 are topped up, then slot 6 is filled, and the empty-slot run stops at 7 because
            // the slots after the last match have to be empty in an unbroken run.
            for (int i = inventoryUseUpToIndex - 1; i >= 0; i--)
            {
                if (inventory.myStacks[i].id == resId)
                {
                    lastSlotIdx = i;
                    break;
                }
            }

            // prioritize last matching-id'd slot
            if (lastSlotIdx != -1)
            {
                for (int prioritySlotLocalCounter = lastSlotIdx; prioritySlotLocalCounter >= 0 && remainder > 0; prioritySlotLocalCounter--)
                {
                    if (inventory.myStacks[prioritySlotLocalCounter].id == resId && !inventory.myStacks[prioritySlotLocalCounter].isFull)
                    {
                        inventory.AddResourcesToSlotHelper(resId, prioritySlotLocalCounter, out remainder, ref anyAdded, remainder);
                    }
                }

                // prioritize empty slots directly after matching-id'd slots
                for (int emptySlotLocalCounter = lastSlotIdx + 1; emptySlotLocalCounter < inventoryUseUpToIndex && remainder > 0 && inventory.myStacks[emptySlotLocalCounter].isEmpty; emptySlotLocalCounter++)
                {
                    // empty slot stacking
                    inventory.AddResourcesToSlotHelper(resId, emptySlotLocalCounter, out remainder, ref anyAdded, remainder);
                }
            }

            //if still haven't found anywhere to put the item, then iterate to find any open slot
            if (remainder > 0)
            {
                // Fallback fill from the front, into any empty slot under the limit.
                for (int normalCounter = 0; normalCounter < inventoryUseUpToIndex && remainder > 0; normalCounter++)
                {
                    // empty slot
                    if (inventory.myStacks[normalCounter].isEmpty)
                    {
                        inventory.AddResourcesToSlotHelper(resId, normalCounter, out remainder, ref anyAdded, remainder);
                    }
                }
            }
            // True if any unit was placed, even a partial amount; remainder gives what is left
            // over.
            return anyAdded;
        }
        return false;
    }

    public static bool ValidateAddResources(ref ChestInstance me, int resId, int inventoryIndex, out int slotNum, AddResourceValidationType validationType) => me.ValidateAddResources(resId, inventoryIndex, out slotNum, validationType);
    bool ValidateAddResources(int resId, int inventoryIndex, out int slotNum, AddResourceValidationType validationType)
    {
        slotNum = -1;

        // The main inventory only checks space for InserterReady and accepts other validation
        // types outright; other indices pass only for InventoryTransfer. slotNum is always -1.
        return inventoryIndex == mainInventory
            ? (validationType != AddResourceValidationType.InserterReady || CanAddResources(resId))
            : validationType == AddResourceValidationType.InventoryTransfer;
    }

    /// <summary>
    /// True as soon as a slot under the limit is empty or holds resId without being full; negative
    /// ids are always false.
    /// </summary>
    public bool CanAddResources(int resId)
    {
        if (resId >= 0)
        {
            ref var mainInvent = ref GetInventory();
            int inventoryUseUpToIndex = mainInvent.numSlots;
            if (restrictInputToSlots > 0)
            {
                inventoryUseUpToIndex = restrictInputToSlots;
            }
            //check if we can stack it in an existing slot or in a new slot
            for (int i = 0; i < inventoryUseUpToIndex; i++)
            {
                if (mainInvent.myStacks[i].isEmpty
                    || (mainInvent.myStacks[i].id == resId && !mainInvent.myStacks[i].isFull))
                {
                    return true;
                }
            }
        }
        return false;
    }
    #endregion

    // defines what happens every frame.
    // for example, generators supply power. Crafting machines advance craft time.
    public void SimUpdate(float dt) { }

    /// <summary>
    /// Copies the input limit and then the shared machine info.
    /// </summary>
    public void CopyFrom(in ChestInstance src)
    {
        restrictInputToSlots = src.restrictInputToSlots;

        CommonMachineInfo.CopyBasicInfoFrom(ref _myDef, ref commonInfo, ref gridInfo, ref powerInfo,
            src._myDef, src.commonInfo, src.gridInfo, src.powerInfo);
    }

    /// <summary>
    /// Explicit interface implementation that forwards to the public CopyFrom.
    /// </summary>
    void IMachineInstance<ChestInstance>.CopyFrom(in ChestInstance src)
    {
        CopyFrom(in src);
    }
}
