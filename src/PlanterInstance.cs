/*
 * Models one planter machine as a value type whose plant slots pair index for index with the slots
 * of its first inventory, the output inventory. SimUpdate draws power for each growing slot and
 * advances growth, scaled by power satisfaction and crafting efficiency. When a plant finishes,
 * SimUpdate swaps its seed for the plant in the matching inventory slot. Seeds come in through
 * AddResources, harvests leave through TakeAll or TakeAvailableRes, and RefreshInventoryState
 * rebuilds the slots from the inventory when the two disagree. Static wrappers take the instance
 * by ref so calls act on the stored struct itself.
 */
using System.Collections.Generic;
using MessagePack;
using UnityEngine;

[System.Serializable]
public struct PlanterInstance : IMachineInstance<PlanterInstance, PlanterDefinition> {
    public GridInfo gridInfo;
    public PowerInfo powerInfo;
    public CommonMachineInfo commonInfo;
    public PlanterDefinition _myDef;
    public PlantSlot[] plantSlots;
    public bool isRunning;
    /// <summary>
    /// Power demand from the last SimUpdate: the per-plant maximum times the number of growing
    /// slots.
    /// </summary>
    public int adjustedMaxPowerConsumption;
    /// <summary>
    /// Power satisfaction recorded by the last SimUpdate, next to the demand above.
    /// </summary>
    public float adjustedPowerSatisfaction;

    public PlanterDefinition myDef {
        get {
            return _myDef;
        }
        set {
            _myDef = value;
        }
    }

    public FunctionContainerForMachineInstance<PlanterInstance> funcStruct => _myDef.funcContainer;

    public ref CommonMachineInfo GetCommonInfoRef(ref PlanterInstance inst) {
        return ref inst.commonInfo;
    }
    public ref GridInfo GetGridInfoRef(ref PlanterInstance inst) {
        return ref inst.gridInfo;
    }
    public ref PowerInfo GetPowerInfoRef(ref PlanterInstance inst) {
        return ref inst.powerInfo;
    }

    public GridInfo GetMyGridInfo() {
        return gridInfo;
    }

    public void SetMyGridInfo(GridInfo newGridInfo) {
        gridInfo = newGridInfo;
    }

    public int numInventories => commonInfo.inventories.Length;

    public float curEfficiency => funcStruct.getCurEfficiency(ref this);

    public void SetGameObjReference(GameObject obj) {
        commonInfo.refGameObj = obj;
    }

    /// <summary>
    /// Copies the shared machine info through CommonMachineInfo, then the planter's own slot array
    /// and running flag; the adjusted power fields are not copied and are set again by the next
    /// SimUpdate.
    /// </summary>
    public void CopyFrom(in PlanterInstance src) {
        CommonMachineInfo.CopyBasicInfoFrom(ref _myDef, ref commonInfo, ref gridInfo,
                                            ref powerInfo, in src._myDef, in src.commonInfo,
                                            in src.gridInfo, in src.powerInfo);

        //copy your unique machine info...
        WELVEREL_Utils.CopySimpleStructArray(ref plantSlots, in src.plantSlots);
        isRunning = src.isRunning;
    }

    /// <summary>
    /// Inventory 0 also shows the state of each slot: slot i holds the seed while plant i grows and
    /// the plant once it is harvestable.
    /// </summary>
    public ref Inventory GetOutputInventory() {
        return ref commonInfo.inventories[0];
    }

    public void SimUpdate(float dt) {

        var desiredPowerConsumption = powerInfo.maxPowerConsumption;
        int numGrowing = 0;
        for(int i = 0; i < plantSlots.Length; i++) {
            if(plantSlots[i].state == PlantState.Growing) numGrowing++;
        }
        // Demand scales with growing slots: with a maximum of 10 and three slots growing the
        // planter asks for 30, and with none growing it asks for 0 and reports not running.
        desiredPowerConsumption *= numGrowing;
        isRunning = numGrowing > 0;

        if(powerInfo.shouldRefreshPowerNetwork) {
            powerInfo.RefreshPowerNetwork(gridInfo.neighbors, this.CreateRef());
        }

        powerInfo.UpdatePowerUsage(desiredPowerConsumption);

        // Growth time is scaled by how much of the demand was met, so at 0.5 satisfaction a 1
        // second step grows plants by half a second before crafting efficiency is applied.
        dt *= powerInfo.powerSatisfaction;


        adjustedMaxPowerConsumption = desiredPowerConsumption;
        adjustedPowerSatisfaction = powerInfo.powerSatisfaction;

        for(int j = 0; j < plantSlots.Length; j++) {
            ref var plant = ref plantSlots[j];
            if(plant.state != PlantState.Growing)
                continue;

            // UpdateGrowth returns true once progress reaches the duration and flips the slot to
            // Harvestable, so this branch runs once per crop because later frames skip non-growing
            // slots.
            if(plant.UpdateGrowth(dt * myDef.runtimeSettings.craftingEfficiency)) {
                //harvest it if it's done
                ref var inv = ref GetOutputInventory();

                // The seed in output slot j is cleared and replaced by one plant, keeping the
                // inventory in step with the slot state.
                inv.RemoveResourcesFromSlot(j, SlotTransferMode.All);
                inv.AddResourcesToSlot(plant.plantId, j, out _, 1);
                PlayerQuestSystem.instance.OnGrowPlant(plant.plantId);
            }
            
        }
    }

    /// <summary>
    /// Lists one stack of one plant per harvestable slot; with actuallyTake false it is only a
    /// preview, otherwise each listed slot and its inventory slot are also emptied.
    /// </summary>
    public List<ResourceStack> TakeAll(bool actuallyTake) {
        var result = new List<ResourceStack>();
        for(int i = 0; i < plantSlots.Length; i++) {
            ref var plant = ref plantSlots[i];
            if(plant.state != PlantState.Harvestable)
                continue;

            result.Add(ResourceStack.CreateSimpleStack(plant.plantId, 1));
            if(actuallyTake) {
                plant.MakeEmpty();
                GetOutputInventory().RemoveResourcesFromSlot(i, SlotTransferMode.All);
            }
        }
        return result;
    }


    /// <summary>
    /// Reconciles slot state with the output inventory, e.g. after items were moved directly. The
    /// expected id is the seed while growing, the plant when harvestable and -1 when empty.
    /// </summary>
    public void RefreshInventoryState() {
        ref var outStacks = ref GetOutputInventory().myStacks;
        for(int i = 0; i < plantSlots.Length; i++) {
            ref var plant = ref plantSlots[i];
            //this works because if a plant is growing, the output slot will contain the seed...
            int expectedId = plant.state switch {
                PlantState.Growing => plant.GetSeedId(),
                PlantState.Harvestable => plant.plantId,
                _ => -1
            };

            if(expectedId != outStacks[i].id) {
                Debug.Log($"Refreshing {this.CreateRef()} slot#{i} from '{SaveState.GetResInfoFromId(expectedId)}' to '{outStacks[i].info}'");
                // A mismatched slot is cleared first, so if the inventory slot is empty the plant
                // slot simply stays Empty.
                plant.MakeEmpty();
                if(!outStacks[i].isEmpty) {
                    bool isSeed = false;
                    // The stack is tried as a seed first, and a hit restarts growth from zero;
                    // otherwise it is tried as a plant output, and that case sets isSeed so growth
                    // is pushed to completion below.
                    var recipe = GameDefines.instance.GetPlanterRecipeBySeedInputId(outStacks[i].id);
                    if(recipe == null) {
                        recipe = GameDefines.instance.GetPlanterRecipeByPlantOutputId(outStacks[i].id);
                        isSeed = true;
                    }

                    // Only recipes made in a planter are accepted; anything else is logged and
                    // leaves the slot empty.
                    if(recipe != null && recipe.craftingMethod == CraftingMethod.Planter) {
                        plant.InitForRecipe(recipe);
                        //if the recipe was the output of the plant, it's already done...
                        if(isSeed) {
                            // Passing the duration plus 100 makes UpdateGrowth mark the slot
                            // Harvestable at once.
                            plant.UpdateGrowth(recipe.duration + 100); //add some extra...
                        }
                    }
                    else {
                        Debug.LogError($"Didn't know how to handle {outStacks[i].info} in {commonInfo.CreateGenericRef()}");
                    }
                }
            }

        }
    }

    /// <summary>
    /// Takes harvestable plants of one type, up to maxCount. A negative filterType accepts any
    /// type, but the first plant taken fixes the filter: slots harvestable as A, B, A with filter
    /// -1 and maxCount 5 give one stack of A with count 2 and leave B. With maxCount 0 nothing is
    /// taken, the stack stays empty and the result is false.
    /// </summary>
    public bool TakeAvailableRes(out ResourceStack stack, int filterType, int maxCount) {
        stack = ResourceStack.CreateEmptyStack();

        int amountTaken = 0;
        for(int i = 0; i < plantSlots.Length; i++) {
            ref var plant = ref plantSlots[i];
            if(plant.state != PlantState.Harvestable)
                continue;

            if(filterType >= 0 && plant.plantId != filterType)
                continue;

            // Reaching maxCount skips the remaining slots rather than leaving the loop.
            if(amountTaken >= maxCount)
                continue;

            amountTaken++;
            filterType = plant.plantId;
            plant.MakeEmpty();
            GetOutputInventory().RemoveResourcesFromSlot(i, SlotTransferMode.All);
        }

        if(amountTaken > 0) {
            stack = ResourceStack.CreateSimpleStack(filterType, amountTaken);
        }

        return amountTaken > 0;
    }

    public static List<ResourceStack> GetAllResourcesOnDeconstruct(ref PlanterInstance me) {
        return me.GetAllResourcesOnDeconstruct();
    }

    /// <summary>
    /// Returns the planter itself as one stack, plus one seed for each growing slot and one plant
    /// for each harvestable slot; empty slots add nothing.
    /// </summary>
    private List<ResourceStack> GetAllResourcesOnDeconstruct() {
        var result = new List<ResourceStack>();
        result.Add(ResourceStack.CreateSimpleStack(commonInfo.resId, 1));
        for(int i = 0; i < plantSlots.Length; i++) {
            ref var plant = ref plantSlots[i];
            if(plant.state == PlantState.Growing) {
                result.Add(ResourceStack.CreateSimpleStack(plant.GetSeedId(), 1));
            }

            if(plant.state == PlantState.Harvestable) {
                result.Add(ResourceStack.CreateSimpleStack(plant.plantId, 1));
            }
        }
        return result;
    }

    public static bool ValidateAddResources(ref PlanterInstance me, int resId, int inventoryIndex,
                                            out int slotNum, AddResourceValidationType validationType) {
        return me.ValidateAddResources(resId, inventoryIndex, out slotNum, validationType);
    }
    /// <summary>
    /// Seeds go through checks by validation type: InventoryTransfer always passes, an unknown seed
    /// fails, InserterResTypeCompatibility then passes, and any other type needs an empty slot.
    /// Non-seeds pass only as an InventoryTransfer of a plant output. slotNum is always -1.
    /// </summary>
    private bool ValidateAddResources(int resId, int inventoryIndex, out int slotNum,
                                            AddResourceValidationType validationType) {
        slotNum = -1;
        if(GameDefines.instance.GetPlanterRecipeBySeedInputId(resId) != null) {
            //allow for craftable seeds in case they make an inserter do a transfer wrong, or in case "parts" should have some "seeds"
            if(validationType == AddResourceValidationType.InventoryTransfer)
                return true;
            if(!TechTreeState.instance.IsResourceKnown(resId))
                return false;
            if(validationType == AddResourceValidationType.InserterResTypeCompatibility)
                return true;

            bool emptySlotExists = false;
            // The loop stops at the first empty slot it finds.
            for(int i = 0; i < plantSlots.Length && !emptySlotExists; i++) {
                emptySlotExists = plantSlots[i].state == PlantState.Empty;
            }
            
            return emptySlotExists;
        }

        return validationType == AddResourceValidationType.InventoryTransfer 
            && GameDefines.instance.GetPlanterRecipeByPlantOutputId(resId) != null;
    }

    public bool CanGiveAnyResource() {
        for(int i = 0; i < plantSlots.Length; i++) {
            if(plantSlots[i].state == PlantState.Harvestable)
                return true;
        }
        return false;
    }
    /// <summary>
    /// Counts down once per harvestable slot holding resId and succeeds when count reaches zero:
    /// with count 2 and three matching slots it returns true at the second; a count of 0 or less
    /// still needs one match.
    /// </summary>
    public bool CanGiveResources(int resId, int count = 1) {
        //copied from miners - atm there is only 1 possible output, but this does gives us free support for >1 output in the future 
        for(int i = 0; i < plantSlots.Length; i++) {
            ref var plant = ref plantSlots[i];
            if(plant.plantId != resId || plant.state != PlantState.Harvestable)
                continue;

            count--;
            if(count <= 0) {
                return true;
            }
        }
        return false;
    }

    public static bool AddResources(ref PlanterInstance me, int resId, out int remainder, int count = 1) {
        return me.AddResources(resId, out remainder, count);
    }

    /// <summary>
    /// Plants one seed per empty slot, in slot order, until count is used up, recording each seed
    /// in the matching inventory slot. Returns true if at least one was planted, and remainder
    /// holds seeds that found no slot: 3 seeds into 2 empty slots leave 1. Non-seed ids return
    /// false with remainder equal to count.
    /// </summary>
    private bool AddResources(int resId, out int remainder, int count) {
        remainder = count;
        ref var inv = ref GetOutputInventory();
        var recipe = GameDefines.instance.GetPlanterRecipeBySeedInputId(resId);

        if(recipe != null) {
            for(int i = 0; i < plantSlots.Length && remainder > 0; i++) {
                ref var plant = ref plantSlots[i];
                if(plant.state != PlantState.Empty)
                    continue;
                plant.InitForRecipe(recipe);
                inv.AddResourcesToSlot(resId, i, out _, 1);
                remainder--;
            }
            return remainder < count;
        }
        return false;
    }

    void IMachineInstance<PlanterInstance>.CopyFrom(in PlanterInstance src) {
        CopyFrom(in src);
    }

    /// <summary>
    /// Growth state of one planter position; plantId is the recipe's first output, and the seed is
    /// looked up through recipeId.
    /// </summary>
    public struct PlantSlot {
        public int plantId;
        public int recipeId;
        public PlantState state;

        public float growthProgress;
        public float totalGrowthDuration;
        public float progress {
            get {
                if(state == PlantState.Empty) 
                    return 0;
                // Fraction grown, 0 for empty slots; a harvestable slot reads 1 because
                // UpdateGrowth clamps progress to the duration.
                return growthProgress / totalGrowthDuration;
            }
        }

        public void MakeEmpty() {
            // Only state and ids are reset; growthProgress and totalGrowthDuration keep their old
            // values.
            this.state = PlantState.Empty;
            plantId = -1;
            recipeId = -1;
        }

        public int GetSeedId() {
            // The seed is the first ingredient of the slot's recipe; -1 when the slot has no
            // recipe, the recipe is not found or it has no ingredients.
            if(recipeId == -1)
                return -1;

            var recipe = GameDefines.instance.GetSchematicsRecipeDataById(recipeId);
            if(recipe != null && recipe.ingTypes.Length > 0) {
                return recipe.ingTypes[0].uniqueId;
            }

            return -1;
        }
        public void InitForRecipe(SchematicsRecipeData recipe) {
            recipeId = recipe.uniqueId;
            plantId = recipe.outputTypes[0].uniqueId;

            state = PlantState.Growing;
            // Duration is clamped to at least 1e-07 so progress never divides by zero for a
            // zero-length recipe.
            totalGrowthDuration = Mathf.Max(recipe.duration, 1e-07f);
            growthProgress = 0;
        }

        /// <summary>
        /// Adds deltaTime and, once progress reaches the duration, clamps it, marks the slot
        /// Harvestable and returns true; it also returns true on every later call, so callers check
        /// the state first.
        /// </summary>
        public bool UpdateGrowth(float deltaTime) {
            growthProgress += deltaTime;
            if(growthProgress >= totalGrowthDuration) {
                state = PlantState.Harvestable;
                growthProgress = totalGrowthDuration;
                return true;
            }

            return false;
        }
    }

    public enum PlantState {
        Empty,
        Growing,
        Harvestable
    }
}
