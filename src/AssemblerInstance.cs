/*
 * Holds one assembler's simulation state and runs its crafting each tick. SimUpdate refreshes
 * power, scales dt by power satisfaction, checks the recipe, then calls UpdateCrafting.
 * UpdateCrafting takes ingredients from inventory 1 when a craft starts, adds up time, and puts
 * output into inventory 0 when progress reaches 1, then tries to chain the next craft at once. The
 * static wrappers take the instance by ref and forward to private methods.
 * assemblerSpeedMultiplier is shared by every assembler.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public struct AssemblerInstance : IMachineInstance<AssemblerInstance, AssemblerDefinition>
{
  /// <summary>
  /// Shared by all assemblers; UpdateCrafting multiplies each tick's power-scaled dt by it.
  /// </summary>
  public static float assemblerSpeedMultiplier = 1.0F;
  public GridInfo gridInfo;
  public PowerInfo powerInfo;
  public CommonMachineInfo commonInfo;

  public AssemblerDefinition _myDef;
  public AssemblerDefinition myDef { get => _myDef; set => _myDef = value; }
  public FunctionContainerForMachineInstance<AssemblerInstance> funcStruct => _myDef.funcContainer;
  public ref CommonMachineInfo GetCommonInfoRef(ref AssemblerInstance inst) => ref inst.commonInfo;
  public ref GridInfo GetGridInfoRef(ref AssemblerInstance inst) => ref inst.gridInfo;
  public ref PowerInfo GetPowerInfoRef(ref AssemblerInstance inst) => ref inst.powerInfo;

  public GridInfo GetMyGridInfo() => gridInfo;
  public void SetMyGridInfo(GridInfo newGridInfo) => gridInfo = newGridInfo;
  public int numInventories => commonInfo.inventories.Length;

  public float curEfficiency => funcStruct.getCurEfficiency(ref this);

  public void SetGameObjReference(GameObject obj)
  {
    commonInfo.refGameObj = obj;
  }
  /// <summary>
  /// 0 - just started crafting, 1 - completely done.
  /// </summary>
  public float progress
  {
    get
    {
      if (!isCrafting) return 0;

      // Example: duration 10 and craftingEfficiency 2 give curCraftingDuration 5, so timeCrafting
      // 2.5 reads 0.5. Clamp01 makes any overshoot read as 1.
      return Mathf.Clamp01(timeCrafting / curCraftingDuration);
    }
  }
  public float curCraftingDuration
  {
    get
    {
      // When idle it returns 1 instead of reading targetRecipe.
      if (!isCrafting) return 1.0F;
      return targetRecipe.duration / _myDef.runtimeSettings.craftingEfficiency;
    }
  }
  public SchematicsRecipeData targetRecipe;
  public bool isCrafting;
  /// <summary>
  /// SimUpdate logs an error and skips crafting for any recipe with more ingredient types than
  /// this.
  /// </summary>
  public int maxIngredients;
  /// <summary>
  /// Seconds of crafting so far, already scaled by power and the speed multiplier. It keeps any
  /// overshoot after a finished craft.
  /// </summary>
  public float timeCrafting;
  public void CopyFrom(in AssemblerInstance src)
  {
    CommonMachineInfo.CopyBasicInfoFrom(ref _myDef, ref commonInfo, ref gridInfo, ref powerInfo, in src._myDef, in src.commonInfo, in src.gridInfo, in src.powerInfo);
    this.isCrafting = src.isCrafting;
    this.maxIngredients = src.maxIngredients;
    this.timeCrafting = src.timeCrafting;
    // The recipe goes through SetRecipe after the plain fields are copied.
    this.SetRecipe(src.targetRecipe);
  }
  void IMachineInstance<AssemblerInstance>.CopyFrom(in AssemblerInstance src)
  {
    CopyFrom(in src);
  }
  public ref Inventory GetOutputInventory()
  {
    // Inventory index 0 is output and 1 is input. ValidateAddResources and AddResources follow the
    // same layout.
    return ref commonInfo.inventories[0];
  }
  public ref Inventory GetInputInventory()
  {
    return ref commonInfo.inventories[1];
  }
  public void SimUpdate(float dt)
  {
    if (powerInfo.shouldRefreshPowerNetwork) powerInfo.RefreshPowerNetwork(this.gridInfo.neighbors, this.CreateRef());
    // Power is asked for only while crafting and not blocked. A finished craft with a full output
    // draws nothing.
    powerInfo.UpdateSimplePowerUsage(isCrafting && (progress < 1 || HasSpaceToCraftOutput()));
    // Example: satisfaction 0.5 halves crafting speed, and 0 stops it.
    dt *= powerInfo.powerSatisfaction;
    // Power usage is already updated above, so an assembler with no recipe still reports its usage
    // before going idle.
    if (targetRecipe == null) { commonInfo.showAsOn = false; return; }

    // Each invalid-recipe case logs and skips crafting for this tick, but still falls through to
    // set showAsOn.
    if (targetRecipe.outputTypes.Length == 0)
    {
      Debug.LogErrorFormat("Target recipe \"{0}\" has no outputs??", targetRecipe.uniqueId);
    }
    else if (targetRecipe.craftingMethod != CraftingMethod.Assembler)
    {
      Debug.LogErrorFormat("Target recipe \"{0}\" ({1}) not craftable in assembler!", targetRecipe.outputTypes[0].displayName, targetRecipe.uniqueId);
    }
    else if (targetRecipe.ingTypes.Length > maxIngredients)
    {
      Debug.LogErrorFormat("Target recipe \"{0}\" ({3}) has {1} ingredients, this assembler has a max of {2}.", targetRecipe.outputTypes[0].displayName, targetRecipe.ingTypes.Length, maxIngredients, targetRecipe.uniqueId);
    }
    else UpdateCrafting(dt);
    // Shown as on only with more than 25% power. The 0.99999 tolerance treats a nearly finished
    // craft as done, so it also needs output space.
    commonInfo.showAsOn = isCrafting && powerInfo.powerSatisfaction > 0.25f && (progress < 0.99999f || HasSpaceToCraftOutput());
  }
  /// <summary>
  /// Example: outputQuantities[0] of 2 and outputEfficiency 3 give 6 items per craft.
  /// </summary>
  public int GetOutputAmount() => targetRecipe.outputQuantities[0] * _myDef.runtimeSettings.outputEfficiency;
  /// <summary>
  /// Runs the start phase then the continue phase, so a craft can start and advance in the same
  /// tick.
  /// </summary>
  void UpdateCrafting(float dt)
  {
    //Do start crafting calcs
    if (!isCrafting)
    {
      //if the target recipe is unknown to player since assembler load... need to grab a new one.
      if (targetRecipe != null && targetRecipe.outputTypes.Length > 0 && !TechTreeState.instance.IsRecipeKnown(targetRecipe.uniqueId))
      {
        // The recipe is checked only while idle. If the player no longer knows it, it is cleared
        // and this tick does nothing more.
        SetRecipe(null);
        //If this assembler is open and this is the one that was using the product being removed from the tech tree, then refresh the menu.
        if (UIManager.instance.assemblerMenuOpen)
          UIManager.instance.assemblerMenu.HardRefresh();
        return;
      }
      if (HasResourcesToCraft())
      {
        isCrafting = true;
        // Ingredients are removed when a craft starts, not when it ends.
        TakeResourcesToCraft();
      }
    }

    //Do continue crafting calcs
    if (isCrafting)
    {
      timeCrafting += dt * assemblerSpeedMultiplier;
      if (progress >= 1.0F)
      {
        // When the output is full, time is pinned at one duration. Progress stays 1, overshoot is
        // dropped, and the craft waits.
        if (!HasSpaceToCraftOutput()) { timeCrafting = curCraftingDuration; return; }
        ref Inventory inv = ref GetOutputInventory();
        // Subtracts one duration but keeps the overshoot. Example: duration 5 and timeCrafting 5.3
        // leave 0.3 for the next craft.
        timeCrafting -= targetRecipe.duration / _myDef.runtimeSettings.craftingEfficiency;
        int amount = GetOutputAmount();
        PlayerQuestSystem.instance.OnCraftResource(targetRecipe.outputTypes[0].uniqueId, amount);
        inv.AddResources(targetRecipe.outputTypes[0], amount);
        // OnCraftResource fires for every craft, but these two quest events fire only for
        // unprotected machines.
        if (commonInfo.protectionStatus == ProtectionStatus.None)
        {
          PlayerQuestSystem.instance.OnAssemblerCraft(targetRecipe.outputTypes[0], amount);
          PlayerQuestSystem.instance.OnCraftRecipe(targetRecipe);
        }

        //try to start on next crafting operation.  if it's a fail, move on.
        if (HasResourcesToCraft())
        {
          // Chains the next craft at once while isCrafting stays true.
          TakeResourcesToCraft();
        }
        else
        {
          isCrafting = false;
          timeCrafting = 0.0F;
        }
      }
    }

  }
  /// <summary>
  /// Looks only at the first stack of the output inventory. An empty stack always passes.
  /// </summary>
  public bool HasSpaceToCraftOutput()
  {
    if (targetRecipe == null) return false;
    ref ResourceStack stack = ref (GetOutputInventory()).myStacks[0];
    if (stack.isEmpty) return true;

    //^ that is the layman check.  we also want to limit the output stack to the productionOutputLimit (from game defines) number of crafts.
    var amount = GetOutputAmount();
    if (!(stack.id == targetRecipe.outputTypes[0].uniqueId && stack.availableSpace >= amount)) return false;
    // Caps the stack at productionOutputLimit crafts. Example: 2 items per craft and a limit of 5
    // block crafting once it holds 10.
    return stack.count < amount * GameDefines.instance.productionOutputLimit;
  }
  public bool HasResourcesToCraft()
  {
    if (targetRecipe == null) return false;
    ref Inventory inv = ref GetInputInventory();
    // Walks only as far as the shorter of the two arrays. An empty ingredient list counts as
    // enough.
    for (int i = 0; i < targetRecipe.ingTypes.Length && i < targetRecipe.runtimeIngQuantities.Length; i++)
    {
      if (!inv.HasResources(targetRecipe.ingTypes[i], targetRecipe.runtimeIngQuantities[i])) return false;
    }
    return true;
  }
  /// <summary>
  /// Called only after HasResourcesToCraft has passed, so each removal is expected to find enough.
  /// </summary>
  void TakeResourcesToCraft()
  {
    if (targetRecipe == null) return;
    ref Inventory inv = ref GetInputInventory();
    for (int i = 0; i < targetRecipe.ingTypes.Length && i < targetRecipe.runtimeIngQuantities.Length; i++)
    {
      inv.TryRemoveResources(targetRecipe.ingTypes[i].uniqueId, targetRecipe.runtimeIngQuantities[i]);
    }
  }
  public void SetRecipe(SchematicsRecipeData recipe)
  {
    targetRecipe = recipe;
  }
  public static List<ResourceStack> GetAllResourcesOnDeconstruct(ref AssemblerInstance me)
  {
    return me.GetAllResourcesOnDeconstruct();
  }
  /// <summary>
  /// Returns one of the machine itself, every stack of every inventory, and the ingredients of a
  /// craft in progress. Those were taken out when the craft started.
  /// </summary>
  List<ResourceStack> GetAllResourcesOnDeconstruct()
  {
    var resourcesToEmit = new List<ResourceStack>();
    resourcesToEmit.Add(ResourceStack.CreateSimpleStack(commonInfo.resId, 1));
    for (int i = 0; i < numInventories; i++)
      resourcesToEmit.AddRange(this.GetInventory(i).myStacks);
    if (isCrafting && targetRecipe != null)
    {
      for (int i = 0; i < targetRecipe.ingTypes.Length && i < targetRecipe.runtimeIngQuantities.Length; i++)
      {
        resourcesToEmit.Add(ResourceStack.CreateSimpleStack(targetRecipe.ingTypes[i].uniqueId, targetRecipe.runtimeIngQuantities[i]));
      }
    }
    return resourcesToEmit;
  }
  public static bool ValidateAddResources(ref AssemblerInstance me, int resId, int inventoryIndex, out int slotNum, AddResourceValidationType validationType)
  {
    return me.ValidateAddResources(resId, inventoryIndex, out slotNum, validationType);
  }
  private bool ValidateAddResources(int resId, int inventoryIndex, out int slotNum, AddResourceValidationType validationType)
  {
    // slotNum stays -1 unless an input ingredient slot is found.
    slotNum = -1;
    if (targetRecipe == null || resId < 0) return false;

    if (inventoryIndex == 1)
    {
      slotNum = targetRecipe.GetIngredientIndex(resId);
      if (slotNum < 0) return false;
      if (validationType == AddResourceValidationType.InserterReady)
      {
        // For inserters, the slot must be empty or hold the same unfilled resource, below the
        // ingredient quantity times inserterInputLimit. Example: quantity 3 and limit 4 accept up
        // to 11.
        ResourceStack stack = commonInfo.inventories[inventoryIndex].myStacks[slotNum];
        if (stack.isEmpty)
          return true;

        if (stack.id != resId || stack.isFull) return false;

        //also check max count for this slot.
        int limit = targetRecipe.runtimeIngQuantities[slotNum] * GameDefines.instance.inserterInputLimit;
        return stack.count < limit;
      }
    }
    else
    {
      // Other inventories accept only an inventory transfer into inventory 0 of the recipe's first
      // output.
      if (validationType != AddResourceValidationType.InventoryTransfer) return false;
      if (inventoryIndex != 0 || resId != targetRecipe.outputTypes[0].uniqueId) return false;
    }
    return true;
  }
  public static bool AddResources(ref AssemblerInstance me, int resId, out int remainder, int count = 1)
  {
    return me.AddResources(resId, out remainder, count);
  }
  /// <summary>
  /// Always fills the input inventory, in the slot matching the ingredient's index. Anything not an
  /// ingredient is returned in full as remainder.
  /// </summary>
  private bool AddResources(int resId, out int remainder, int count)
  {
    if (targetRecipe == null || resId < 0)
    {
      remainder = count;
      return false;
    }
    ref Inventory inv = ref GetInputInventory();
    int slotNum = targetRecipe.GetIngredientIndex(resId);
    if (slotNum >= 0)
    {
      return inv.AddResourcesToSlot(resId, slotNum, out remainder, count);
    }
    remainder = count;
    return false;
  }
  public bool CanCraftRecipe(SchematicsRecipeData recipe)
  {
    // Compares the definition's machine tier with the recipe's required tier.
    return this._myDef.machineTier >= recipe.craftTierRequired;
  }
}
