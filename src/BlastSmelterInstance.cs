/*
 * Simulates a blast smelter as a value-type machine with three inventories: output at index 0,
 * input at 1 and explosive fuel at 2. Each SimUpdate drains a cooldown, and once it reaches zero
 * with a known recipe, enough ingredients and one fuel unit taken, it runs several smelt
 * iterations that turn ingredients into outputs. The target recipe comes from the input contents:
 * AddResources and RefreshInventoryState lock it in when exactly one valid blast smelter recipe
 * matches, and UpdateCrafting clears it when input and output are both empty. ValidateAddResources
 * answers inserter and transfer queries per inventory index without changing any field.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using static Inventory;
using static MACHINE_INSTANCE_HELPER_EXTENSIONS;

[Serializable]
public struct BlastSmelterInstance : IMachineInstance<BlastSmelterInstance, BlastSmelterDefinition>
{
    public BlastSmelterDefinition _myDef;
    public BlastSmelterDefinition myDef { get => _myDef; set => _myDef = value; }
    public const int BASE_ITERATIONS_COUNT = 2;
    //- - - - - - - - - - - - - - - - -
    public GridInfo gridInfo;
    public PowerInfo powerInfo;
    public CommonMachineInfo commonInfo;
    public SchematicsRecipeData targetRecipe;
    /// <summary>
    /// ConsumeFuel only takes a fuel unit while this is null, so a non-null value blocks every
    /// craft.
    /// </summary>
    public ResourceInfo currentFuelInfo;
    /// <summary>
    /// Normalized cooldown: UpdateCrafting subtracts dt divided by the definition's runtime
    /// cooldown, so a value of 1 lasts that many time units; with a setting of 4 and dt 0.5, each
    /// update removes 0.125 and 1 takes 8 updates.
    /// </summary>
    public float cooldown;
    public bool hasFuel;
    /// <summary>
    /// Raised by UpdateCrafting after each craft cycle; no code in this struct lowers it.
    /// </summary>
    public bool queuedBlastAnim;
    /// <summary>
    /// Holds the uniqueId of the first fuel resource RefreshHasFuel saw, and keeps that value after
    /// the fuel inventory empties.
    /// </summary>
    public int lastFuel;
    /// <summary>
    /// Reset at the start of each craft cycle; lastOutputAmount then sums only the quantities that
    /// actually fit in the output inventory across all iterations.
    /// </summary>
    public int lastOutputResource;
    public int lastOutputAmount;
    public FunctionContainerForMachineInstance<BlastSmelterInstance> funcStruct => _myDef.funcContainer;

    public ref CommonMachineInfo GetCommonInfoRef(ref BlastSmelterInstance inst) => ref inst.commonInfo;
    public ref GridInfo GetGridInfoRef(ref BlastSmelterInstance inst) => ref inst.gridInfo;
    public ref PowerInfo GetPowerInfoRef(ref BlastSmelterInstance inst) => ref inst.powerInfo;

    public GridInfo GetMyGridInfo() => this.gridInfo;
    public void SetMyGridInfo(GridInfo newGridInfo) => gridInfo = newGridInfo;

    public int numInventories => commonInfo.inventories.Length;
    public float curEfficiency => funcStruct.getCurEfficiency(ref this);

    public void SetGameObjReference(GameObject obj) => commonInfo.refGameObj = obj;

    public static float smelterSpeedMultiplier = 1;

    /// <summary>
    /// Copies the shared machine info through the common helper, then the recipe, fuel info,
    /// cooldown and fuel flag; queuedBlastAnim and the last* fields are not copied.
    /// </summary>
    public void CopyFrom(in BlastSmelterInstance src)
    {
        CommonMachineInfo.CopyBasicInfoFrom(ref _myDef, ref commonInfo, ref gridInfo, ref powerInfo,
            src._myDef, src.commonInfo, src.gridInfo, src.powerInfo);

        targetRecipe = src.targetRecipe;
        currentFuelInfo = src.currentFuelInfo;
        cooldown = src.cooldown;
        hasFuel = src.hasFuel;
    }

    /// <summary>
    /// Explicit interface implementation that forwards to the public CopyFrom, so both call paths
    /// copy the same fields.
    /// </summary>
    void IMachineInstance<BlastSmelterInstance>.CopyFrom(in BlastSmelterInstance src)
    {
        CopyFrom(in src);
    }

    #region public functions


    /// <summary>
    /// Fixed index layout that the rest of the struct relies on; commonInfo.inventories needs at
    /// least three entries or these accessors throw.
    /// </summary>
    public ref Inventory GetOutputInventory() => ref commonInfo.inventories[0];
    public ref Inventory GetInputInventory() => ref commonInfo.inventories[1];
    public ref Inventory GetFuelInventory() => ref commonInfo.inventories[2];

    /// <summary>
    /// Crafting runs first so that showAsOn reflects a cooldown set by a craft in this same update;
    /// the recipe check afterwards only logs and changes nothing.
    /// </summary>
    public void SimUpdate(float dt)
    {
        UpdateCrafting(dt);
        // Show as ON if craft on cooldown
        commonInfo.showAsOn = cooldown > 0f;
        
        // debug verification
        if (targetRecipe != null && targetRecipe.craftingMethod != CraftingMethod.BlastSmelter)
            Debug.LogErrorFormat("Target Resource \"{0}\" does not need a blast smelter!", targetRecipe.outputTypes.Length > 0 ? targetRecipe.outputTypes[0].displayName : "null");
    }

    public void UpdateCrafting(float dt)
    {
        // Clamped at zero so a long dt cannot push the cooldown negative.
        cooldown = WELVEREL_Utils.Max(cooldown - (dt / myDef.runtimeSettings.cooldown), 0f);
        ref var outputInv = ref GetOutputInventory();
        ref var inputInv = ref GetInputInventory();

        //fuel stuff
        RefreshHasFuel();
        // The && chain short-circuits, and ConsumeFuel comes last, so fuel is spent only after the
        // recipe is known, the cooldown is done and at least one batch of ingredients is present.
        if (targetRecipe != null && TechTreeState.instance.IsRecipeKnown(targetRecipe) && cooldown <= 0f && HasResourcesToCraft() && ConsumeFuel())
        {
            cooldown = 0;

            /***** ACTUAL CRAFTING *****/
            //fuel stuff
            RefreshHasFuel();
            if (targetRecipe != null && targetRecipe.craftingMethod == CraftingMethod.BlastSmelter)
            {
                lastOutputAmount = 0;
                lastOutputResource = targetRecipe.outputTypes[0].uniqueId;
                // One fuel unit pays for this many smelts, and each iteration checks the
                // ingredients again; with 2 iterations and ingredients for only one batch, the
                // second iteration does nothing.
                int numberOfSmelts = GameState.instance.blastSmelterIterations;
                for (int i = 0; i < numberOfSmelts; i++)
                {
                    // we have the resources and enough room on the output inventory. let's do it!
                    if (HasResourcesToCraft())
                    {
                        // Ingredients are removed before output space is checked, and the inner
                        // loop stops at the shorter of the quantity and type arrays.
                        TakeResourcesToCraft();
                        for (int j = 0; j < targetRecipe.outputQuantities.Length && j < targetRecipe.outputTypes.Length; j++)
                        {
                            //if this happens, its a weird edge case that can make the game look like it is screwing up and not
                            // crafting fully. instead we just dont give you a free resource
                            if (outputInv.CanAddResources(targetRecipe.outputTypes[j].uniqueId, targetRecipe.outputQuantities[j]))
                            {
                                outputInv.AddResources(targetRecipe.outputTypes[j], targetRecipe.outputQuantities[j]);
                                lastOutputAmount += targetRecipe.outputQuantities[j];
                            }
                            // The quest notification runs for each output pair, whether or not it
                            // fit in the output inventory, but only when the machine has no
                            // protection status.
                            if (commonInfo.protectionStatus == ProtectionStatus.None)
                                PlayerQuestSystem.instance.OnSmelterCraft(targetRecipe.outputTypes[j], targetRecipe.outputQuantities[j]);
                        }
                    }
                }
            }

            // 1s cooldown
            cooldown = 1f;
            // Set after every cycle that consumed fuel, even when no iteration found enough
            // ingredients.
            queuedBlastAnim = true;
        }

        // Clearing the target once both inventories are empty lets the next insert pick a recipe
        // from scratch.
        if (inputInv.isEmpty && outputInv.isEmpty)
        {
            targetRecipe = null;
        }
    }

    /// <summary>
    /// Works on a copy of the input inventory and only reads it; ingredient entries with a null
    /// type or a non-positive quantity are skipped, so a recipe with no such entries counts as
    /// craftable. Needs targetRecipe to be non-null.
    /// </summary>
    bool HasResourcesToCraft()
    {
        var inVent = GetInputInventory();
        bool hasResources = true;
        for (int i = 0; i < targetRecipe.ingTypes.Length && i < targetRecipe.runtimeIngQuantities.Length; i++)
        {
            if (targetRecipe.ingTypes[i] != null && targetRecipe.runtimeIngQuantities[i] > 0)
            {
                hasResources = hasResources && inVent.HasResources(targetRecipe.ingTypes[i], targetRecipe.runtimeIngQuantities[i]);
            }
        }
        return hasResources;
    }
    /// <summary>
    /// Removes one batch of every counted ingredient; with takeAll each removal asks for 999
    /// instead of the recipe quantity. Callers here check HasResourcesToCraft first.
    /// </summary>
    void TakeResourcesToCraft(bool takeAll = false)
    {
        ref var inVent = ref GetInputInventory();
        for (int i = 0; i < targetRecipe.ingTypes.Length && i < targetRecipe.runtimeIngQuantities.Length; i++)
        {
            if (targetRecipe.ingTypes[i] != null && targetRecipe.runtimeIngQuantities[i] > 0)
            {
                int count = targetRecipe.runtimeIngQuantities[i];
                if (takeAll)
                {
                    count = 999;
                }
                inVent.TryRemoveResources(targetRecipe.ingTypes[i].uniqueId, count);
            }
        }
    }
    /// <summary>
    /// Takes one unit of the fuel in slot 0 as one charge; only fires while currentFuelInfo is
    /// null.
    /// </summary>
    bool ConsumeFuel()
    {
        ref var fuelVent = ref GetFuelInventory();
        // Removes a single unit from slot 0 and reports success only when one came out; with
        // currentFuelInfo set, the short-circuit skips the removal.
        return currentFuelInfo == null && fuelVent.RemoveResourcesFromSlot(0, SlotTransferMode.Single).count > 0;
    }
    void RefreshHasFuel()
    {
        // Reads a copy of the fuel inventory, so only the hasFuel and lastFuel fields change.
        var fuelVent = GetFuelInventory();
        hasFuel = !fuelVent.isEmpty;
        if (hasFuel)
        {
            lastFuel = fuelVent.GetFirstResource().info.uniqueId;
        }
    }

    /// <summary>
    /// Static forwarders take the instance by ref so they can be stored as delegates, the same way
    /// ChestDefinition fills its function container from ChestInstance.
    /// </summary>
    public static void RefreshInventoryState(ref BlastSmelterInstance me) => me.RefreshInventoryState();
    void RefreshInventoryState()
    {
        var inInvent = GetInputInventory();
        var allResourceIds = inInvent.GetAllResourceTypeIds();
        var recipes = GameDefines.instance.GetValidBlastSmelterRecipes(allResourceIds, myDef.machineTier, inInvent.numSlots, true);
        // A single matching recipe becomes the target; none or several leave the target null, so
        // an ambiguous input waits for more ingredients.
        if (recipes.Count == 1)
        {
            targetRecipe = recipes[0];
        }
        else
        {
            targetRecipe = null;
        }
    }

    public static List<ResourceStack> GetAllResourcesOnDeconstruct(ref BlastSmelterInstance me) => me.GetAllResourcesOnDeconstruct();
    List<ResourceStack> GetAllResourcesOnDeconstruct()
    {
        // The list starts with one unit of the machine itself, followed by every stack of every
        // inventory.
        List<ResourceStack> deconstructStacks = new List<ResourceStack>() { ResourceStack.CreateSimpleStack(commonInfo.resId, 1) };
        for (int i = 0; i < numInventories; i++)
        {
            deconstructStacks.AddRange(this.GetInventory(i).myStacks);
        }
        return deconstructStacks;
    }

    public static bool AddResources(ref BlastSmelterInstance me, int resId, out int remainder, int count = 1) => me.AddResources(resId, out remainder, count);
    bool AddResources(int resId, out int remainder, int count)
    {
        // Explosives bypass recipe logic and go straight into the fuel inventory.
        if (SaveState.GetResInfoFromId(resId) is ExplosiveDefinition)
        {
            return GetFuelInventory().AddResources(resId, out remainder, count);
        }
        else
        {
            ref var inInvent = ref GetInputInventory();
            // Asks for recipes as if resId were already in the input; zero matches rejects the
            // add, and exactly one locks the target.
            var allResourceIds = inInvent.GetAllResourceTypeIds();
            bool inInventHasThisResMatchingTarget = allResourceIds.Contains(resId);
            bool canTakeResource = true;
            if (!inInventHasThisResMatchingTarget)
            {
                allResourceIds.Add(resId);
            }
            var recipes = GameDefines.instance.GetValidBlastSmelterRecipes(allResourceIds, myDef.machineTier, inInvent.numSlots, true);
            canTakeResource = recipes.Count > 0;
            if (recipes.Count == 1)
            {
                targetRecipe = recipes[0];
            }
            // With no target yet, a refusal from CanTakeResourceHelper2 stores whatever target it
            // found, which may be null, and returns the whole count as remainder. Example: an
            // empty input and an ore that fits two recipes leaves the target null, but the helper
            // still accepts it when an empty slot exists.
            if (targetRecipe == null && resId >= 0 && !CanTakeResourceHelper2(resId, out var newTarget))
            {
                targetRecipe = newTarget;
                remainder = count;
                return false;
            }
            if (!canTakeResource)
            {
                remainder = count;
                return false;
            }
            // A new type may use any slot, while a type already present only tops up its existing
            // slots, so no second stack of it is started.
            if (!inInventHasThisResMatchingTarget)
            {
                return inInvent.AddResources(resId, out remainder, count);
            }
            else
            {
                return inInvent.AddResourcesToPreexistingSlots(resId, out remainder, count);
            }
        }
    }

    public static bool ValidateAddResources(ref BlastSmelterInstance me, int resId, int inventoryIndex, out int slotNum, AddResourceValidationType validationType)
        => me.ValidateAddResources(resId, inventoryIndex, out slotNum, validationType);
    /// <summary>
    /// slotNum stays -1 unless a matching input slot is found. Input index 1 checks recipes, fuel
    /// index 2 accepts only explosives, and other indices are open only to InventoryTransfer.
    /// </summary>
    bool ValidateAddResources(int resId, int inventoryIndex, out int slotNum, AddResourceValidationType validationType)
    {
        slotNum = -1;
        if (resId < 0)
        {
            return false;
        }
        else if (inventoryIndex == 1) // input
        {
            if (targetRecipe == null)
            {
                // With no target, any single-resource recipe is enough; the recipe found is
                // discarded, so validation never sets the target.
                return CanTakeResourceHelper(resId, out var newTarget);
            }
            else
            {
                int matchInRecipeIndex = -1;
                for (int i = 0; i < targetRecipe.ingTypes.Length; i++)
                {
                    if (targetRecipe.ingTypes[i] != null && targetRecipe.ingTypes[i].uniqueId == resId)
                    {
                        matchInRecipeIndex = i;
                        break;
                    }
                }

                if (matchInRecipeIndex >= 0)
                {
                    if (validationType == AddResourceValidationType.InserterResTypeCompatibility)
                        return true;

                    bool inInventHasEmpty = false;
                    ref var inInventStacks = ref GetInputInventory().myStacks;
                    // The scan stops at the first slot holding resId; if none holds it, the whole
                    // inventory is scanned and the add is allowed only when some slot is empty.
                    for (int i = 0; i < inInventStacks.Length && slotNum < 0; i++)
                    {
                        if (inInventStacks[i].isEmpty)
                        {
                            inInventHasEmpty = true;
                        }
                        else if (inInventStacks[i].id == resId)
                        {
                            slotNum = i;
                        }
                    }
                    if (slotNum < 0) return inInventHasEmpty;
                    ResourceStack interactStack = inInventStacks[slotNum];
                    // Inserters are refused when the matching stack is already full, while other
                    // validation types still pass.
                    if (validationType == AddResourceValidationType.InserterReady && interactStack.isFull) return false;
                    return true;
                }
                return false;
            }
        }
        else if (inventoryIndex == 2)//fuel
        {
            // only accept explosive fuel
            if (!(SaveState.GetResInfoFromId(resId) is ExplosiveDefinition))
                return false;

            if (validationType == AddResourceValidationType.InserterReady)
            {
                // Inserter checks look only at fuel slot 0: it must be empty, or hold the same
                // explosive and not be full.
                ResourceStack interactStack = GetFuelInventory().myStacks[0];
                if (interactStack.isEmpty)
                {
                    return true;
                }
                else
                {
                    return interactStack.id == resId && !interactStack.isFull;
                }
            }
            return true;
        }
        else if (validationType == AddResourceValidationType.InventoryTransfer)
        {
            // officially prohibits taking resources out of the output inv using the above statements.
            // This allows taking resources from the output inv via another machine, so you can sort.
            return inventoryIndex == 0
                && (targetRecipe == null || targetRecipe.outputTypes.Length <= 0 || resId == targetRecipe.outputTypes[0].uniqueId);
        }
        else
        {
            return false;
        }
    }

    /// <summary>validates adding a single resource from a user who just clicked it</summary>
    bool CanTakeResourceHelper2(int resId, out SchematicsRecipeData newTarget)
    {
        // add it for us to query
        newTarget = null;
        // Works on a copy of the input; zero recipes refuses, one fills newTarget, and several
        // leave newTarget null while space is still checked.
        var inInvent = GetInputInventory();
        var allResourceIds = inInvent.GetAllResourceTypeIds();
        bool inInventHasThisResMatchingTarget = allResourceIds.Contains(resId);
        if (!inInventHasThisResMatchingTarget)
        {
            allResourceIds.Add(resId);
        }
        var recipes = GameDefines.instance.GetValidBlastSmelterRecipes(allResourceIds, myDef.machineTier, inInvent.numSlots, true);
        if (recipes.Count == 1)
        {
            newTarget = recipes[0];
        }
        else if (recipes.Count == 0)
        {
            return false;
        }
        // A type already present needs its first stack to have room, and a new type needs an empty
        // slot.
        if (inInventHasThisResMatchingTarget)
        {
            return !inInvent.GetResourceStacks(resId).First().isFull;
        }
        else
        {
            return inInvent.HasEmptySlot();
        }
    }

    /// <summary>validates a user's intention to click it</summary>
    bool CanTakeResourceHelper(int resId, out SchematicsRecipeData newTarget)
    {
        newTarget = null;
        // Only resId on its own is matched against recipes, and the first result becomes newTarget
        // when there are several.
        var recipes = GameDefines.instance.GetValidBlastSmelterRecipesForSingle(resId, myDef.machineTier, GetInputInventory().numSlots, true);
        if (recipes.Count > 0)
        {
            newTarget = recipes[0];
            return true;
        }
        else
        {
            return false;
        }
    }
    #endregion
}
