/*
 * Runs one smelter as a value-type machine record: each simulation tick it refreshes power, picks
 * up or continues a craft of its target recipe, burns fuel and writes finished outputs to its
 * output inventory. The instance holds three inventories in fixed order (output, input, fuel), and
 * every crafting, deconstruct and insertion path indexes them that way. The target recipe is
 * chosen from whatever is in the input inventory: AddResources and RefreshInventoryState set it
 * when exactly one recipe fits, and UpdateCrafting clears it once the machine is idle and empty.
 * ValidateAddResources answers whether an item may go into a given inventory without changing
 * anything.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// SmelterInstance Description:
/// 
/// In simulation terms a Smelter converts raw materials into plates.  It does so using predesignated, hardcoded, "Recipes".
/// 
/// In the physical world smelters are machines that can fit one single crux of resources/materials, and smelt them until
/// they are plates.
/// 
/// Smelters also require fuel to run.  
/// 
/// </summary>
[System.Serializable]
public struct SmelterInstance : IMachineInstance<SmelterInstance, SmelterDefinition>
{
    /// <summary>
    /// Global scale shared by every smelter; it multiplies progress gain in UpdateCrafting, so 2
    /// halves each craft's time.
    /// </summary>
    public static float smelterSpeedMultiplier = 1f;

    #region data
    public GridInfo gridInfo;
    public PowerInfo powerInfo;
    public CommonMachineInfo commonInfo;
    public SmelterDefinition _myDef;
    public SchematicsRecipeData targetRecipe;
    public ResourceInfo currentFuelInfo;
    /// <summary>
    /// Fraction of the current craft done; a craft finishes at 1, and any overshoot carries into a
    /// chained next craft.
    /// </summary>
    public float progress;
    public bool isCrafting;
    /// <summary>
    /// Cached result of RefreshHasFuel; HasResourcesToCraft and showAsOn read it, so it must be
    /// refreshed before those checks.
    /// </summary>
    public bool hasFuel;
    /// <summary>
    /// Share of the current fuel item still unburned, from 1 when a fuel stack is pulled down to 0;
    /// currentFuelInfo is null while no item is burning.
    /// </summary>
    public float fuelLeft;
    #endregion //data

    public SmelterDefinition myDef
    {
        get => _myDef;
        set => _myDef = value;
    }

    /// <summary>
    /// Per-machine behaviour such as curEfficiency is looked up through the definition, so _myDef
    /// must be set before these members are used.
    /// </summary>
    public FunctionContainerForMachineInstance<SmelterInstance> funcStruct => _myDef.funcContainer;

    public ref CommonMachineInfo GetCommonInfoRef(ref SmelterInstance inst)
    {
        return ref inst.commonInfo;
    }

    public ref GridInfo GetGridInfoRef(ref SmelterInstance inst)
    {
        return ref inst.gridInfo;
    }

    public ref PowerInfo GetPowerInfoRef(ref SmelterInstance inst)
    {
        return ref inst.powerInfo;
    }

    #region IMachineInstanceFunctionsBase CALLBACK IMPLEMENTATIONS
    public GridInfo GetMyGridInfo()
    {
        return gridInfo;
    }

    /// <summary>
    /// Sets the value of MyGridInfo. Created as a function to allow any derived definitions to override this and resynchronize
    /// their copies.
    /// </summary>
    /// <param name="newGridInfo"></param>
    public void SetMyGridInfo(GridInfo newGridInfo)
    {
        gridInfo = newGridInfo;
    }

    public int numInventories => commonInfo.inventories.Length;

    public float curEfficiency => funcStruct.getCurEfficiency(ref this);

    #endregion // IMachineInstanceFunctionsBase CALLBACK IMPLEMENTATIONS

    public void SetGameObjReference(GameObject obj) { commonInfo.refGameObj = obj; }

    #region DON'T MODIFY! Tedius Copying + Compiler Sanity
    /// <summary>
    /// Shared machine data goes through CopyBasicInfoFrom; every smelter-only field must also be
    /// copied below, or it is lost whenever an instance is copied.
    /// </summary>
    public void CopyFrom(in SmelterInstance src)
    {
        CommonMachineInfo.CopyBasicInfoFrom(ref _myDef, ref commonInfo, ref gridInfo, ref powerInfo,
            in src._myDef, in src.commonInfo, in src.gridInfo, in src.powerInfo);

        //Copy specific fields here
        targetRecipe = src.targetRecipe;
        currentFuelInfo = src.currentFuelInfo;
        progress = src.progress;
        isCrafting = src.isCrafting;
        hasFuel = src.hasFuel;
        fuelLeft = src.fuelLeft;
    }

    /// <summary>
    /// The interface version forwards to the public CopyFrom so both paths copy the same fields.
    /// </summary>
    void IMachineInstance<SmelterInstance>.CopyFrom(in SmelterInstance src)
    {
        this.CopyFrom(src);
    }
    #endregion // DON'T MODIFY! Tedius Copying + Compiler Sanity

    /// <summary>
    /// Inventory slots are fixed: 0 output, 1 input, 2 fuel; ValidateAddResources uses the same
    /// numbers for inventoryIndex.
    /// </summary>
    public ref Inventory GetOutputInventory()
    {
        return ref commonInfo.inventories[0];
    }

    public ref Inventory GetInputInventory()
    {
        return ref commonInfo.inventories[1];
    }

    public ref Inventory GetFuelInventory()
    {
        return ref commonInfo.inventories[2];
    }

    /// <summary>
    /// Power is updated before the recipe check, so an idle machine still reports its power use;
    /// usage is requested only while isCrafting.
    /// </summary>
    public void SimUpdate(float dt)
    {
        if (powerInfo.shouldRefreshPowerNetwork)
        {
            powerInfo.RefreshPowerNetwork(gridInfo.neighbors, this.CreateRef());
        }

        powerInfo.UpdateSimplePowerUsage(isCrafting);
        // Scaling dt by power satisfaction slows crafting and fuel burn together; at satisfaction
        // 0.5 a tick counts as half its length.
        dt *= powerInfo.powerSatisfaction;

        //Machines should stop performing actions if out of power

        if (targetRecipe == null)
        {
            commonInfo.showAsOn = false;
            return; //Silently quit
        }

        // A recipe for another crafting method is logged each tick and never crafted; showAsOn is
        // still computed below from the current flags.
        if (targetRecipe.craftingMethod != CraftingMethod.Smelter)
        {
            Debug.LogErrorFormat("Target Resource \"{0}\" does not need a smelter!", targetRecipe.outputTypes.Length > 0 ? targetRecipe.outputTypes[0].displayName : "null");
        }
        else
        {
            UpdateCrafting(dt);
        }
        // The machine appears on only while crafting, fuelled and above a quarter of full power.
        commonInfo.showAsOn = isCrafting && hasFuel && powerInfo.powerSatisfaction > 0.25f;
    }

    public void UpdateCrafting(float dt)
    {
        ref var outputInventory = ref GetOutputInventory();
        ref var inputInventory = ref GetInputInventory();

        // HasResourcesToCraft requires hasFuel, so the flag is refreshed before the start check.
        RefreshHasFuel();

        if (!isCrafting && HasResourcesToCraft() && outputInventory.CanAddRecipeOutput(targetRecipe))
        {
            //Init Craft
            isCrafting = true;
            progress = 0f;
            // Ingredients are removed when the craft starts, not when it ends;
            // GetAllResourcesOnDeconstruct returns them if the machine is torn down mid-craft.
            TakeResourcesToCraft();
        }

        if (isCrafting)
        {
            // ConsumeFuel returns the fuelled share of dt. Example: dt 0.5, full fuel, both
            // multipliers 1, duration 4 gives 0.5 / 4 = 0.125 per tick, so 8 ticks per craft.
            progress += (dt * ConsumeFuel(dt) * smelterSpeedMultiplier * _myDef.runtimeSettings.craftingEfficiency) / targetRecipe.duration;

            RefreshHasFuel();

            if (progress >= 1f)
            {
                // Quest progress is reported only for machines whose protection status is None;
                // outputs are added below either way.
                if (commonInfo.protectionStatus == ProtectionStatus.None)
                {
                    for (int i = 0; i < targetRecipe.outputQuantities.Length && i < targetRecipe.outputTypes.Length; i++)
                    {
                        PlayerQuestSystem.instance.OnSmelterCraft(targetRecipe.outputTypes[i], targetRecipe.outputQuantities[i]);
                    }
                }


                //Create Result
                for (int i = 0; i < targetRecipe.outputQuantities.Length && i < targetRecipe.outputTypes.Length; i++)
                {
                    outputInventory.AddResources(targetRecipe.outputTypes[i], targetRecipe.outputQuantities[i]);
                }

                // Chaining subtracts 1 instead of zeroing, so progress 1.1 starts the next craft
                // at 0.1 and no time is lost between crafts.
                if (HasResourcesToCraft() && outputInventory.CanAddRecipeOutput(targetRecipe))
                {
                    progress -= 1f;
                    TakeResourcesToCraft();
                }
                else
                {
                    progress = 0f;
                    isCrafting = false;
                }
            }
        }

        // With nothing crafting and both input and output empty, the recipe is dropped so the next
        // item inserted can pick a new one.
        if (!isCrafting && inputInventory.isEmpty && outputInventory.isEmpty)
        {
            targetRecipe = null;
        }
    }

    /// <summary>
    /// Checks every ingredient slot up to the shorter of the two recipe arrays, skipping null types
    /// and quantities of zero or less, then also requires hasFuel.
    /// </summary>
    private bool HasResourcesToCraft()
    {
        var inv = GetInputInventory();

        bool hasAllInputs = true;
        for (int i = 0; i < targetRecipe.ingTypes.Length && i < targetRecipe.runtimeIngQuantities.Length; i++)
        {
            if (targetRecipe.ingTypes[i] != null && targetRecipe.runtimeIngQuantities[i] > 0)
            {
                hasAllInputs = hasAllInputs && inv.HasResources(targetRecipe.ingTypes[i], targetRecipe.runtimeIngQuantities[i]);
            }
        }
        hasAllInputs = hasAllInputs && hasFuel;

        return hasAllInputs;
    }

    /// <summary>
    /// Removes the same ingredients HasResourcesToCraft checked, with the same skipping rules; it
    /// is called only after that check passed.
    /// </summary>
    private void TakeResourcesToCraft()
    {
        ref var inv = ref GetInputInventory();

        for (int i = 0; i < targetRecipe.ingTypes.Length && i < targetRecipe.runtimeIngQuantities.Length; i++)
        {
            if (targetRecipe.ingTypes[i] != null && targetRecipe.runtimeIngQuantities[i] > 0)
            {
                inv.TryRemoveResources(targetRecipe.ingTypes[i].uniqueId, targetRecipe.runtimeIngQuantities[i]);
            }
        }
    }


    /// <summary>
    /// Returns the efficiency a smelter should work at because of fuel. 0f -- 1f for now.
    /// </summary>        
    private float ConsumeFuel(float deltaTime)
    {
        // Machines that do not use fuel always run at full rate.
        if (!_myDef.usesFuel)
        {
            return 1f;
        }

        ref var inv = ref GetFuelInventory();

        // With no item burning, the top fuel stack is pulled and fuelLeft restarts at 1; an empty
        // fuel inventory gives 0 and crafting stalls.
        if (currentFuelInfo == null)
        {
            var stack = inv.RemoveTopResourceStack();
            if (stack.count > 0)
            {
                currentFuelInfo = stack.info;
                fuelLeft = 1f;
            }
            else
            {
                fuelLeft = 0f;
                return 0f;
            }
        }

        float fuelMult = GameState.instance.fuelMultipliers[currentFuelInfo.uniqueId];
        // Seconds the remaining fuel can burn. Example: fuelAmount 10, multiplier 1, fuelLeft 1,
        // consumption rate 2 gives 10 / 2 = 5 seconds.
        float secondsFuelLasts = (currentFuelInfo.fuelAmount * fuelMult * fuelLeft) / _myDef.runtimeSettings.fuelConsumptionRate;
        if (secondsFuelLasts >= deltaTime)
        {
            // Burns the share of one item used in deltaTime: with the numbers above and deltaTime
            // 0.5, fuelLeft drops by 0.5 * 2 / 10 = 0.1, to 0.9.
            fuelLeft -= ((deltaTime * _myDef.runtimeSettings.fuelConsumptionRate) / (currentFuelInfo.fuelAmount * fuelMult));
            if (fuelLeft == 0f)
            {
                currentFuelInfo = null;
            }
            return 1f;
        }
        else
        {
            currentFuelInfo = null;
            fuelLeft = 0f;
            // Fuel ran out mid-tick, so the result is a time-weighted blend. Example: 0.2 s of
            // fuel left in a 0.5 s tick gives 0.4, and the other 0.6 of the tick takes the rate of
            // the next item via recursion, which ends once the fuel inventory is empty.
            float consumeRemainder = (secondsFuelLasts / deltaTime);
            return consumeRemainder + (1f - consumeRemainder) * ConsumeFuel(deltaTime - secondsFuelLasts);
        }
    }

    /// <summary>
    /// Sets hasFuel to true or false depending on the fuelLeft or whether there is fuel in the fuelInventory.
    /// </summary>
    private void RefreshHasFuel()
    {
        if (_myDef.usesFuel)
        {
            var fuelInv = GetFuelInventory();
            // Fuel counts as present while an item is still burning or any fuel waits in the fuel
            // inventory.
            hasFuel = fuelLeft > 0f || !fuelInv.isEmpty;
            return;
        }

        hasFuel = true;
    }

    /// <summary>
    /// Static wrappers take the instance by ref, so changes land on the caller's stored struct
    /// rather than on a copy.
    /// </summary>
    public static void RefreshInventoryState(ref SmelterInstance me)
    {
        me.RefreshInventoryState();
    }

    private void RefreshInventoryState()
    {
        ref var inputInventory = ref GetInputInventory();
        var inputTypes = inputInventory.GetAllResourceTypeIds();
        // Recipe matching uses the set of resource types in the input, this machine's tier and the
        // input slot count.
        var newTargets = GameDefines.instance.GetValidSmelterRecipes(inputTypes, myDef.machineTier, inputInventory.numSlots, true);
        var targetCnt = newTargets.Count;
        if (targetCnt == 1)
        {
            targetRecipe = newTargets[0];
            return;
        }
        else
        {
            // With zero or several matching recipes, the target is kept during a craft so that
            // craft can still finish, and cleared otherwise.
            if (!isCrafting)
            {
                targetRecipe = null;
            }
            return;
        }
    }

    /// <summary>
    /// Returns all the resources in the smelter as if destroying it
    /// </summary>
    /// <returns></returns>
    public static List<ResourceStack> GetAllResourcesOnDeconstruct(ref SmelterInstance me)
    {
        return me.GetAllResourcesOnDeconstruct();
    }

    private List<ResourceStack> GetAllResourcesOnDeconstruct()
    {
        var stacks = new List<ResourceStack>();

        // The list starts with the machine itself as one unit of its resource id, then adds every
        // stack in every inventory.
        stacks.Add(ResourceStack.CreateSimpleStack(commonInfo.resId, 1)); //SELF

        for (int i = 0; i < numInventories; i++)
        {
            stacks.AddRange(this.GetInventory(i).myStacks);
        }

        // Ingredients already removed by TakeResourcesToCraft for the craft in progress are handed
        // back as well.
        if (isCrafting && targetRecipe != null)
        {
            for (int i = 0; i < targetRecipe.ingTypes.Length && i < targetRecipe.runtimeIngQuantities.Length; i++)
            {
                if (targetRecipe.ingTypes[i] != null && targetRecipe.runtimeIngQuantities[i] > 0)
                {
                    stacks.Add(ResourceStack.CreateSimpleStack(targetRecipe.ingTypes[i].uniqueId, targetRecipe.runtimeIngQuantities[i]));
                }
            }
        }

        return stacks;
    }

    //Static function so it can be used by reference to the base type
    public static bool AddResources(ref SmelterInstance me, int resId, out int remainder, int count = 1)
    {
        return me.AddResources(resId, out remainder, count);
    }

    /// <summary>
    /// Fuel goes to the fuel inventory when this smelter uses fuel. Any other item is accepted only
    /// if the input's types plus this one still match at least one recipe; remainder equals count
    /// when it is refused.
    /// </summary>
    private bool AddResources(int resId, out int remainder, int count)
    {
        if (myDef.usesFuel && GameDefines.IsResIdFuel(resId))
        {
            return GetFuelInventory().AddResources(resId, out remainder, count);
        }

        ref var inputInventory = ref GetInputInventory();
        var inputTypes = inputInventory.GetAllResourceTypeIds();
        var containsResId = inputTypes.Contains(resId);
        var canTakeResource = true;
        if (!containsResId) //Add if not originally present
            inputTypes.Add(resId);

        // Exactly one match fixes the target recipe right away; several matches leave the current
        // target unchanged.
        var newTargets = GameDefines.instance.GetValidSmelterRecipes(inputTypes, myDef.machineTier, inputInventory.numSlots, true);
        canTakeResource = newTargets.Count > 0;
        if (newTargets.Count == 1)
        {
            targetRecipe = newTargets[0];
        }
        // With no target yet, CanTakeResourceHelper2 checks for a slot with room; on refusal its
        // result, possibly null, becomes the target.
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

        // A type not yet in the input needs a new slot, while a type already present is only
        // topped up in the slots holding it.
        if (!containsResId)
        {
            return inputInventory.AddResources(resId, out remainder, count);
        }
        else
        {
            return inputInventory.AddResourcesToPreexistingSlots(resId, out remainder, count);
        }
    }

    public static bool ValidateAddResources(ref SmelterInstance me, int resId, int inventoryIndex, out int slotNum, AddResourceValidationType validationType)
    {
        return me.ValidateAddResources(resId, inventoryIndex, out slotNum, validationType);
    }

    /// <summary>
    /// Only answers whether resId may go into inventory inventoryIndex; slotNum stays -1 unless an
    /// input slot already holding resId is found. Negative ids are always refused.
    /// </summary>
    private bool ValidateAddResources(int resId, int inventoryIndex, out int slotNum, AddResourceValidationType validationType)
    {
        slotNum = -1;

        if (resId < 0)
            return false;

        //Ordered by 'likeliness'
        if (inventoryIndex == 1) //Input
        {
            // With no recipe yet, any resource that starts at least one recipe on its own is
            // accepted.
            if (targetRecipe == null)
            {
                return CanTakeResourceHelper(resId, out _);
            }

            //Check if it's a valid ingredient for the recipe
            int ingNdx = -1;
            for (int i = 0; i < targetRecipe.ingTypes.Length; i++)
            {
                if (targetRecipe.ingTypes[i] != null && targetRecipe.ingTypes[i].uniqueId == resId)
                {
                    ingNdx = i;
                    break;
                }
            }

            if (ingNdx >= 0) //Is a valid ingredient?
            {
                // This check only asks whether the type fits the recipe, so slot space is not
                // examined.
                if (validationType == AddResourceValidationType.InserterResTypeCompatibility)
                {
                    return true;
                }
                ref var myInventory = ref GetInputInventory();

                // The scan stops at the first slot holding resId, so hasEmpty only reflects empty
                // slots before it.
                bool hasEmpty = false;
                ref var stacks = ref myInventory.myStacks;
                //Find preexisting non full slot with resId
                for (int i = 0; i < stacks.Length && slotNum < 0; i++)
                {
                    if (stacks[i].isEmpty)
                    {
                        hasEmpty = true;
                    }
                    else if (stacks[i].id == resId)
                    {
                        slotNum = i;
                    }
                }
                // Without a slot already holding the type, the answer depends on whether an empty
                // slot was seen.
                if (slotNum < 0) //Didn't find a preexisting slot
                {
                    return hasEmpty;
                }

                var resStack = stacks[slotNum];

                if (validationType == AddResourceValidationType.InserterReady)
                {
                    if (resStack.isFull)
                    {
                        return false;
                    }
                    // Inserters stop feeding at a multiple of one craft's need: quantity 2 with
                    // inserterInputLimit 3 accepts while the stack holds fewer than 6.
                    int threshold = targetRecipe.runtimeIngQuantities[ingNdx] * GameDefines.instance.inserterInputLimit;
                    return resStack.count < threshold;
                }

                //Transfer OR Inserter Take should always be true if it got this far!
                //Because if it gets to here, it means it's a valid resource 
                else
                {
                    return true;
                }

            }
            else
            {
                return false;
            }
        }
        else if (inventoryIndex == 2) //FUEL
        {
            if (!myDef.usesFuel || !GameDefines.IsResIdFuel(resId))
            {
                return false;
            }

            // For inserters only the first fuel slot is checked: empty accepts, otherwise it must
            // be the same fuel, not full and below inserterFuelLimit.
            if (validationType == AddResourceValidationType.InserterReady)
            {
                var stack = GetFuelInventory().myStacks[0];
                if (stack.isEmpty)
                    return true;
                return stack.id == resId && !stack.isFull && stack.count < GameDefines.instance.inserterFuelLimit;
            }
            else
            {
                return true;
            }
        }
        else if (validationType == AddResourceValidationType.InventoryTransfer)
        {
            // The output inventory takes items only by transfer, and only the first output type of
            // the target recipe, or anything when no recipe or no outputs are set.
            return (inventoryIndex == 0 && (targetRecipe == null || targetRecipe.outputTypes.Length == 0 || resId == targetRecipe.outputTypes[0].uniqueId));
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Same recipe test as AddResources with resId added. Returns false when no recipe matches;
    /// otherwise true if resId's first stack has room or, for a new type, an empty slot exists.
    /// newTarget is set only when exactly one recipe matches.
    /// </summary>
    private bool CanTakeResourceHelper2(int resId, out SchematicsRecipeData newTarget)
    {
        newTarget = null;
        ref var inputInventory = ref GetInputInventory();
        var inputTypes = inputInventory.GetAllResourceTypeIds();
        var containsResId = inputTypes.Contains(resId);

        if (!containsResId) //Add if not originally present
            inputTypes.Add(resId);

        var newTargets = GameDefines.instance.GetValidSmelterRecipes(inputTypes, myDef.machineTier, inputInventory.numSlots, true);

        if (newTargets.Count == 1)
        {
            newTarget = newTargets[0];
        }
        else if (newTargets.Count == 0)
        {
            return false;
        }

        if (containsResId)
        {
            // Only the first stack of this type is checked for room.
            return !inputInventory.GetResourceStacks(resId).First().isFull;
        }
        else
        {
            return inputInventory.HasEmptySlot();
        }

    }

    /// <summary>
    /// Looks for recipes that this one resource can start by itself and takes the first match as
    /// the suggested target.
    /// </summary>
    private bool CanTakeResourceHelper(int resId, out SchematicsRecipeData newTarget)
    {
        newTarget = null;
        var newTargets = GameDefines.instance.GetValidSmelterRecipesForSingle(resId, myDef.machineTier, GetInputInventory().numSlots, true);
        if (newTargets.Count > 0)
        {
            newTarget = newTargets[0];
            return true;
        }
        return false;
    }
}
