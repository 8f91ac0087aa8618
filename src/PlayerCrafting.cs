/*
 * Handles a player's crafting. It looks up recipes, predicts how many of an item the player could
 * make from the inventory plus what the crafting queue expects to return, and turns a craft
 * request into queued jobs. Prediction and queueing share three dictionaries that simulate taking
 * and refunding resources without touching the real inventory, and InitDictionaryState resets them
 * before each query. Init must run first because it supplies the inventory, remap table and speed
 * factors; after that, FixedUpdate advances the queue each physics step.
 */
using System.Collections.Generic;
using Mirror;
using UnityEngine;

/// <summary>
/// Serialized pair that maps one resource to another. Init turns the list into an id lookup and
/// skips any pair with either side missing.
/// </summary>
[System.Serializable]
public class ResourceRemapping
{
    public ResourceInfo input;
    public ResourceInfo output;
}
public class PlayerCrafting : MonoBehaviour {

    [SerializeField] private List<ResourceRemapping> remaps;    

    [Space(10)]
    [SerializeField] private float _playerSlowDown = 1.5f;
    [SerializeField] private float _playerSmeltingSlowDown = 1.5f;

    public float playerSmeltingSlowDown
    {
        get => _playerSmeltingSlowDown;
    }

    public float playerSlowDown
    {
        get => _playerSlowDown;
    }

    public System.Collections.Generic.HashSet<ResourceInfo> craftedUniques = new System.Collections.Generic.HashSet<ResourceInfo>();
    private List<ResourceInfo> seenCraftingRecipes = new List<ResourceInfo>();
    
    public CraftingQueue craftingQueue = new CraftingQueue();

    private InventoryWrapper inventory;
    /// <summary>
    /// Maps an input resource id to an output id for ApplyRemaps. It is filled once in Init with
    /// Dictionary.Add, so each input may appear only once in the remap list.
    /// </summary>
    private Dictionary<int, int> remapsLookup = new();

    private bool _isActivePlayer;

    public bool IsActivePlayer
    {
        get => _isActivePlayer;
    }

    public bool IsNewRecipe(ResourceInfo res) => !seenCraftingRecipes.Contains(res);

	#region Recipe Lookup

	/// <summary>
	/// Accepts the recipe shown by this resource only if the player can craft it; otherwise the out
	/// recipe is null and the result is false. A craftable recipe the tech tree does not know yet
	/// also returns false but is still handed out, and RecursiveCraft_Helper uses that.
	/// </summary>
	public static bool GetHandcraftingRecipe(ResourceInfo res, out SchematicsRecipeData recipe) {
		if (res != null) {
			GameDefines gameDefines = GameDefines.instance;

			int id = gameDefines.GetRecipeForDisplayResource(res.uniqueId);
			recipe = gameDefines.GetSchematicsRecipeDataById(id);
		} else {
			recipe = null;
		}

		if (recipe == null || !recipe.IsPlayerCraftable()) {
			recipe = null;
			return false;
		}

		return TechTreeState.instance.IsRecipeKnown(recipe);
	}

	/// <summary>
	/// Same lookup without the player-craftable check, so recipes the player cannot craft are
	/// returned too. The result only says whether the tech tree knows the recipe.
	/// </summary>
	public static bool GetCraftingRecipe(ResourceInfo res, out SchematicsRecipeData recipe) {
		if (res != null) {
			GameDefines gameDefines = GameDefines.instance;

			int id = gameDefines.GetRecipeForDisplayResource(res.uniqueId);
			recipe = gameDefines.GetSchematicsRecipeDataById(id);
		} else {
			recipe = null;
		}

		return TechTreeState.instance.IsRecipeKnown(recipe);
	}

	public static bool CanCraftResourceWithCurrentTech(ResourceInfo res) {
		return GetHandcraftingRecipe(res, out _);
	}

	#endregion

    /// <summary>
    /// Adds a resource once, and refreshes the global new-recipe count only when the list actually
    /// changed.
    /// </summary>
    public void MarkCraftingRecipeAsSeen(ResourceInfo recipeDisplayResource) {
        if (recipeDisplayResource != null && !seenCraftingRecipes.Contains(recipeDisplayResource)) {
            seenCraftingRecipes.Add(recipeDisplayResource);
            GameState.instance.RefreshNumNewCraftingRecipes();
        }
    }
    
    public void Init(InventoryWrapper playerInventory, bool isActivePlayer) {
        craftingQueue.Init(this, playerInventory);
        inventory = playerInventory;
        
        _isActivePlayer = isActivePlayer;

        _playerSlowDown = 1f / GameDefines.instance.playerCraftingSpeed;
		_playerSmeltingSlowDown = 1f / GameDefines.instance.playerSmeltingSpeed;
        
        if (remaps == null) {
            Player thisPlayer = Player.instance;
            remaps = thisPlayer.crafting.remaps;
        }

        foreach (ResourceRemapping remap in remaps) {
            if (remap.input != null && remap.output != null) {
                remapsLookup.Add(remap.input.uniqueId, remap.output.uniqueId);
            }
        }
    }

    protected void FixedUpdate() {
        craftingQueue.UpdateQueue(Time.fixedDeltaTime);
    }

    /// <summary>
    /// Negative ids come back unchanged; other ids map through the lookup or pass through. With a
    /// remap of 5 to 9, an id of 5 becomes 9 and 7 stays 7.
    /// </summary>
    public int ApplyRemaps(int id) {
        // Return invalid resources or resources that shouldn't be overriden
        if (id < 0) {
            return id;
        }

        if (remapsLookup.ContainsKey(id)) {
            return remapsLookup[id];
        }

        return id;
    }

    /// <summary>
    /// Net amount per id the plan would take from the real inventory. It starts at minus the
    /// queue's expected return, so queued returns are used up before real stock.
    /// </summary>
    private readonly Dictionary<int, int> _pendingTakeFromInventory = new Dictionary<int, int>();
    private readonly List<QueuedCraftable.ResCount> _cachedConsumedResources = new List<QueuedCraftable.ResCount>();
    /// <summary>
    /// Simulated stock per id. It is seeded lazily from inventory plus expected returns, then
    /// lowered by takes and raised by refunds.
    /// </summary>
    private readonly Dictionary<int, int> _pendingTotalResAvailable = new Dictionary<int, int>();
    /// <summary>
    /// Net simulated change per id since the last clear. RecursiveCraft turns it into each queued
    /// job's consumed and output lists.
    /// </summary>
    private readonly Dictionary<int, int> _pendingNetResourceChange = new Dictionary<int, int>();
	/// <summary>
	/// Simulates one craft at a time until one fails or 999 attempts pass. The result is the
	/// target's net simulated change rather than the loop count, so a recipe giving 2 per cycle
	/// that succeeds three times returns 6. If the target is never refunded, TryGetValue leaves 0.
	/// </summary>
	public int GetMaxNumProducableResources(ResourceInfo targetResType) {
        if (CanCraftResourceWithCurrentTech(targetResType) == false) return 0;

        int maxConfident = 0;
        int maxUnsafeRecursions = 999;

        InitDictionaryState();

        for (; maxConfident < maxUnsafeRecursions; ++maxConfident) {
            if (CanRecursiveCraft(targetResType, 1) == false) break;
        }

        _pendingNetResourceChange.TryGetValue(targetResType.uniqueId, out maxConfident);
        return maxConfident;
    }
    
    
    /// <summary>
    /// Returns how many full cycles succeed, using the recipe even if the player could not
    /// handcraft it, and reports for each ingredient how much of one cycle's need is covered. The
    /// arrays hold four entries, and ingredients with zero quantity stay at 0 and false.
    /// </summary>
    public int GetMaxNumProducableResourcesWithIngredientCounts(ResourceInfo targetResType, out int[] ingCountAvailable, out bool[] ingUsedRecCraft) {
        ingCountAvailable = new int[4];
        ingUsedRecCraft = new bool[4];
        
        if (GetCraftingRecipe(targetResType, out var recipe) == false) return 0;

        int maxConfident = 0;
        int maxUnsafeRecursions = 999;

        InitDictionaryState();

        for (int i = 0; i < recipe.ingTypes.Length; ++i) {
            int quan = recipe.runtimeIngQuantities[i];
            if (quan > 0) {
                ResourceInfo targetIngredient = recipe.ingTypes[i];
                int targetIngredientId = targetIngredient.uniqueId;
                // Taking zero only seeds the ingredient's simulated stock, so the lookup after it
                // sees inventory plus expected returns.
                PretendTakeResources(targetIngredientId, 0);
                _pendingTotalResAvailable.TryGetValue(targetIngredientId, out int num);
                // True when stock alone covers one cycle's quantity. The count starts at the full
                // need and is lowered only by the zero-cycle recheck.
                ingUsedRecCraft[i] = (num >= quan);
                ingCountAvailable[i] = quan;
            }
		}

        for (; maxConfident < maxUnsafeRecursions; ++maxConfident) {
            if (CanRecursiveCraft(recipe, targetResType, 1) == false) break;
        }
        
        // With no successful cycle, each ingredient is retaken in turn and its shortfall is
        // crafted one unit at a time until that fails. A need of 4 with 1 in stock leaves a
        // shortfall of 3; if two units craft, 1 remains and 3 is reported. Ingredients share
        // state, so earlier ones claim shared sub-ingredients first.
        if (maxConfident == 0) {
            InitDictionaryState();
            // Recheck where we wouldn't get by using the most raw materials first
            for (int i = 0; i < recipe.ingTypes.Length; ++i) {
                int quan = recipe.runtimeIngQuantities[i];
                if (quan > 0) {
                    ResourceInfo targetIngredient = recipe.ingTypes[i];
                    int targetIngredientId = targetIngredient.uniqueId;
                    int lastIngQuantity = PretendTakeResources(targetIngredientId, quan);

                    for (; lastIngQuantity > 0; --lastIngQuantity) {
                        if (CanRecursiveCraft_Helper(targetIngredient, 1) == false) break;
                    }

                    ingCountAvailable[i] = quan - lastIngQuantity;
                }
            }
        }
        
        return maxConfident;
    }
    

    
    private bool CanRecursiveCraft(ResourceInfo targetResource, int quantity = 1) {
        if (GetHandcraftingRecipe(targetResource, out SchematicsRecipeData recipe) == false) return false;
        
        return CanRecursiveCraft(recipe, targetResource, quantity);
    }
    
    /// <summary>
    /// Needs each ingredient's quantity times the request. An ingredient with zero quantity or no
    /// type is logged and ignored instead of failing the check, and &amp;&amp; stops simulating
    /// after the first failure. On success one cycle of the first output is refunded regardless of
    /// quantity; the callers here pass 1.
    /// </summary>
    private bool CanRecursiveCraft(SchematicsRecipeData recipe, ResourceInfo targetResource, int quantity) {
        if (recipe == null) return false;
        
        bool canCraft = true;
        int totalOut = quantity;
        for (int i = 0; i < recipe.ingTypes.Length; i++) {
            ResourceInfo res = recipe.ingTypes[i];
            int quan = recipe.runtimeIngQuantities[i];
            if (quan > 0 && res != null) {
                canCraft = canCraft && CanRecursiveCraft_Helper(res, (totalOut * quan));
            } else {
                Debug.LogError($"Invalid ingredient for {targetResource}", targetResource);
            }
        }

        if (canCraft) {
            PretendRefundResources(recipe.outputTypes[0].uniqueId, recipe.outputQuantities[0]);
        }
        
        return canCraft;
    }

    /// <summary>
    /// Takes what stock covers and crafts only the shortfall, with cycles rounded up: a shortfall
    /// of 5 at 2 per cycle runs 3 cycles, and the 1 left over is refunded once every sub-ingredient
    /// succeeds. The crafted units that cover the shortfall are not added to stock, since they are
    /// spent at once. Takes made before a failure stay in the dictionaries.
    /// </summary>
    private bool CanRecursiveCraft_Helper(ResourceInfo targetResource, int quantity) {
        if (quantity <= 0) return true;
        int targetResourceId = targetResource.uniqueId;
        int ingQuantityToCraft = PretendTakeResources(targetResourceId, quantity);
        if (ingQuantityToCraft <= 0) return true;

        if (GetHandcraftingRecipe(targetResource, out SchematicsRecipeData ingRecipe) == false) {
            return false;                   // This isn't supposed to happen. This would only happen if you didn't have enough resources and could craft the resource
        }               
        
        int outputQuantity = ingRecipe.outputQuantities[0];
        int numCycles = Mathf.CeilToInt(ingQuantityToCraft / (float)outputQuantity);
        int ingQuantityLeftOver = (outputQuantity * numCycles) - ingQuantityToCraft;

        // Unverified, assume valid by default (prevent infinite recursion)
        bool canCraftIngredient = true;
        // Each sub-ingredient needs its quantity times the cycle count. Zero quantities succeed at
        // once through the first check.
        for (int i = 0; i < ingRecipe.ingTypes.Length; ++i) {
            canCraftIngredient = canCraftIngredient && CanRecursiveCraft_Helper(ingRecipe.ingTypes[i], (ingRecipe.runtimeIngQuantities[i] * numCycles));
        }

        if (canCraftIngredient) {
            PretendRefundResources(targetResourceId, ingQuantityLeftOver);
        }

        return canCraftIngredient;
    }

    /// <summary>
    /// Clears all three dictionaries. Then, for each nonzero expected return, stock is set to
    /// inventory plus that return and the pending take to its negative, which leaves net change
    /// empty.
    /// </summary>
    private void InitDictionaryState() {
        _pendingNetResourceChange.Clear();
        _pendingTakeFromInventory.Clear();
        _pendingTotalResAvailable.Clear();
        
        foreach (var resource in craftingQueue.expectedReturns) {
            // Init incoming changes with current inv + expectedreturn
            if (resource.Value != 0) {
                _pendingTotalResAvailable[resource.Key] = resource.Value + inventory.GetResourceCount(resource.Key);
                _pendingTakeFromInventory[resource.Key] = -resource.Value;            // expectedreturn exceedes the current quantity that should be inside the inventory.  Take this from inventory first
            }                            
        }
    }

    /// <summary>Attempts to take the resources to reach a specific quantity</summary>
    /// <param name="resId">The resource slot to take from.</param>
    /// <param name="quantity">The quantity to take.</param>
    /// <returns>Returns the number of resources that were not able to be removed</returns>
    private int PretendTakeResources(int resId, int quantity) {
        // An untracked id is seeded from its expected return plus inventory before anything is
        // taken.
        if (_pendingTotalResAvailable.TryGetValue(resId, out int ingResource) == false) {
            craftingQueue.expectedReturns.TryGetValue(resId, out ingResource);         // This will get called whenever CraftingQueueElement would normally take items, however these resources haven't been taken yet.  Add those expectedreturn into QuantityAvailable
            ingResource += inventory.GetResourceCount(resId);
            _pendingTotalResAvailable[resId] = ingResource;
        }
        // With no stock nothing changes, and the whole quantity is the shortfall.
        if (ingResource <= 0) return quantity;

        int resultingQuantity;

        // Takes at most what is in stock: with 3 in stock and 5 asked, 3 are taken and 2 returned.
        if (quantity > ingResource) {
            resultingQuantity = quantity - ingResource;
            quantity = ingResource;          // Don't overflow
        } else {
            resultingQuantity = 0;
        }

        _pendingTotalResAvailable[resId] = ingResource - quantity;
        _pendingNetResourceChange.TryGetValue(resId, out int delta);               // These are used for updating the quantity demands of the queue in preview mode
        _pendingNetResourceChange[resId] = delta - quantity;
        _pendingTakeFromInventory.TryGetValue(resId, out int take);                // These are used to determine if the resources can be taken from the inventory in reality
        _pendingTakeFromInventory[resId] = take + quantity;

        return resultingQuantity;
    }
    
    /// <summary>
    /// Adds to stock and net change and lowers the pending take. An untracked id is seeded from
    /// inventory only, without expected returns.
    /// </summary>
    private void PretendRefundResources(int resId, int quantity) {
        if (_pendingTotalResAvailable.TryGetValue(resId, out int ingResource) == false) {
            ingResource = inventory.GetResourceCount(resId);
            _pendingTotalResAvailable[resId] = ingResource;
        }

        _pendingTotalResAvailable[resId] = ingResource + quantity;
        _pendingNetResourceChange.TryGetValue(resId, out int delta);
        _pendingNetResourceChange[resId] = delta + quantity;
        _pendingTakeFromInventory.TryGetValue(resId, out int take);
        _pendingTakeFromInventory[resId] = take - quantity;
    }

    /// <summary>Attempts to craft the specified resource.</summary>
    /// <param name="targetResource">The resource to attempt to craft.</param>
    /// <param name="quantity">The quantity that should be produced.</param>
    /// <returns>Whether the quantityToCraft could be produced.</returns>
	public bool RecursiveCraft(ResourceInfo targetResource, int quantity) {
        if (quantity <= 0 || GetMaxNumProducableResources(targetResource) < quantity || GetHandcraftingRecipe(targetResource, out SchematicsRecipeData recipe) == false) {
            Debug.LogWarning("Can't craft. quantity " + quantity.ToString() + " num craftable: " + GetMaxNumProducableResources(targetResource).ToString() + " can craft with tech: " + GetHandcraftingRecipe(targetResource, out _));
            return false;
        }

        int targetResourceId = targetResource.uniqueId;
        
        // The prediction call above leaves simulation state behind, so it is reset before
        // planning.
        InitDictionaryState();
            
        // Iteratively add-up the ingredients to craft (we don't know how many times we need to run the recipe)
        while (quantity > 0) {
            // Each pass queues one cycle of the target recipe as its own job, so a request of 5 at
            // 2 per cycle queues three jobs and produces 6.
            QueuedCraftable targetCraftable = new QueuedCraftable();

            int outputQuantity = recipe.outputQuantities[0];

            // Add as many outputs as we can this cycle (some crafting can yield more than one output)
            for (int i = 0; i < recipe.ingTypes.Length; ++i) {
                if (recipe.runtimeIngQuantities[i] > 0)
                {
                    RecursiveCraft_Helper(recipe.ingTypes[i], recipe.runtimeIngQuantities[i], ref targetCraftable);
                }
                else
                {
                    Debug.LogError($"Invalid ingredient for {targetResource}", targetResource);
                }
            }

            // The target step is added after the ingredient steps the helper recorded, so each job
            // lists its sub-crafts before the final craft.
            targetCraftable.AddCraftingStep(targetResourceId, outputQuantity);
            PretendRefundResources(targetResourceId, outputQuantity);

            // Add the state of the crafting dictionary to the consumed dictionary (resources refunded through intermediary crafting are no longer consumed)
            targetCraftable.consumed = new();
            // Negative net changes become the job's consumed list and positive ones its outputs,
            // such as leftovers from rounded-up sub-crafts.
            foreach (var resource in _pendingNetResourceChange) {
                if (resource.Value < 0) {
                    targetCraftable.consumed.Add(new QueuedCraftable.ResCount { resType = resource.Key, quantity = -resource.Value });
                } else if (resource.Value > 0) {
                    targetCraftable.output.Add(new QueuedCraftable.ResCount { resType = resource.Key, quantity = resource.Value });
                }
            }
            
            craftingQueue.Enqueue(targetCraftable);

            quantity -= outputQuantity;
            
            // Net change is cleared for each job, while stock and pending take keep accumulating
            // across all jobs.
            _pendingNetResourceChange.Clear();
        }

        // Only the server withdraws from the real inventory. Only positive pending takes are
        // withdrawn, and a take below minus the id's expected return is logged as an increase.
        if (NetworkServer.active) {
            // Actually subtract the resources from the inventory
            _cachedConsumedResources.Clear();
            foreach (var resource in _pendingTakeFromInventory) {
                craftingQueue.expectedReturns.TryGetValue(resource.Key, out int e);         // Subtract expected items returned because they can be used while crafting as well
                if (-resource.Value >= e) {
                    if (-resource.Value > e) {
                        Debug.LogError($"Increased the quantity of {SaveState.GetResInfoFromId(resource.Key)} from {e} to {-resource.Value}");
                    }
                } else if (resource.Value > 0) {
                    _cachedConsumedResources.Add(new QueuedCraftable.ResCount {resType = resource.Key, quantity = resource.Value});
                }
            }

            // Withdraws in reverse list order and logs any amount the inventory could not supply.
            for (int i = (_cachedConsumedResources.Count - 1); i >= 0; --i) {
                int requestedQuantity = _cachedConsumedResources[i].quantity;
                int actualQuantity = inventory.TryRemoveResources(_cachedConsumedResources[i].resType, _cachedConsumedResources[i].quantity);
                if (actualQuantity != requestedQuantity) {
                    Debug.LogError($"Tried to withdraw {requestedQuantity} {SaveState.GetResInfoFromId(_cachedConsumedResources[i].resType)} for crafting, but only got {actualQuantity}", targetResource);
                }
            }
        }
        
        return true;
    }
    
    
    /// <summary>
    /// Takes what stock covers, then crafts the shortfall in rounded-up cycles and refunds the
    /// excess before recursing into sub-ingredients. A recipe the tech tree does not know yet is
    /// logged but still used; with no recipe at all, the shortfall is dropped. Sub-ingredient steps
    /// are added before this one, so steps come out deepest first.
    /// </summary>
    private void RecursiveCraft_Helper(ResourceInfo targetResource, int quantity, ref QueuedCraftable targetCraftable) {
        if (quantity <= 0) return;

        int targetResourceId = targetResource.uniqueId;

        int ingQuantityToCraft = PretendTakeResources(targetResourceId, quantity);
        
        if (ingQuantityToCraft <= 0) return;

        // Determine the recipe for the child ingredient cast
        if (GetHandcraftingRecipe(targetResource, out SchematicsRecipeData ingRecipe) == false) {
            Debug.LogError($"Trying To Craft {ingQuantityToCraft} {targetResource}(s) without an eligible recipe '{ingRecipe}'!", targetResource);
            // Use the unsafe recipe to determine the required ingredients
            if (ingRecipe == null) {
                return;
            }
        }
        
        int outputQuantity = ingRecipe.outputQuantities[0];
        int numCycles = Mathf.CeilToInt(ingQuantityToCraft / (float)outputQuantity);            // Ceil the recipe cycle execution count
        int ingQuantityLeftOver = (outputQuantity * numCycles) - ingQuantityToCraft;            // Determine the amount by which the number of ingredients being crafted now exceeds the amount actually desired

        PretendRefundResources(targetResourceId, ingQuantityLeftOver);
        
        for (int i = 0; i < ingRecipe.ingTypes.Length; ++i) {
            RecursiveCraft_Helper(ingRecipe.ingTypes[i], (ingRecipe.runtimeIngQuantities[i] * numCycles), ref targetCraftable);
        }
        
        targetCraftable.AddCraftingStep(targetResourceId, numCycles * outputQuantity);            // Add the child crafting process to the crafting queue
    }

    
    
    /// <summary>
    /// Creates crafting data if it is missing. Expected returns and cancel returnables are
    /// flattened into int lists of alternating id and count, so {12: 3} becomes [12, 3]. The
    /// queue's contents replace the saved jobs, and seen recipes and crafted uniques are rewritten
    /// as resource ids.
    /// </summary>
    public void WriteSaveState(SaveState.PlayerSaveInfo playerSave) {
        SaveState.CraftingSaveData crafting = playerSave.crafting;
        if (crafting == null) {
            Debug.LogError("No crafting queue found for old save");
            crafting = new SaveState.CraftingSaveData();
            playerSave.crafting = crafting;
        }
        if (crafting.expectedReturns == null) {
            crafting.expectedReturns = new();
        } else {
            crafting.expectedReturns.Clear();
        }

        foreach (var obj in craftingQueue.expectedReturns) {
            crafting.expectedReturns.Add(obj.Key);
            crafting.expectedReturns.Add(obj.Value);
        }

        if (crafting.onCancel == null) {
            crafting.onCancel = new();
        } else {
            crafting.onCancel.Clear();
        }

        foreach (var obj in craftingQueue.returnablesOnCancel) {
            crafting.onCancel.Add(obj.Key);
            crafting.onCancel.Add(obj.Value);
        }

        if (crafting.craftData == null) {
            crafting.craftData = new(craftingQueue.GetQueue());
        } else {
            crafting.craftData.Clear();
            crafting.craftData.AddRange(craftingQueue.GetQueue());
        }

        crafting.discoveredRecipes = new();
        foreach (ResourceInfo t in seenCraftingRecipes) {
            crafting.discoveredRecipes.Add(SaveState.GetIdForResInfo(t));
        }
        
        crafting.craftedUniques = new();
        foreach (ResourceInfo uniqueItem in craftedUniques) {
            crafting.craftedUniques.Add(SaveState.GetIdForResInfo(uniqueItem));
        }
    }

    /// <summary>
    /// Adds the loaded state to what is already held instead of replacing it: seen recipes skip
    /// duplicates through AddUnique, and crafted uniques go into the set. A save without crafting
    /// data gets an empty one.
    /// </summary>
    public void ReadSaveState(SaveState.PlayerSaveInfo playerSave) {
        if (playerSave.crafting == null) {
            playerSave.crafting = new SaveState.CraftingSaveData();
        }
        SaveState.CraftingSaveData crafting = playerSave.crafting;
        
        craftingQueue.ReadFromSaveData(ref crafting);
        foreach (int t in crafting.discoveredRecipes) {
            seenCraftingRecipes.AddUnique(SaveState.GetResInfoFromId(t));
        }

        if (crafting.craftedUniques != null) {
            foreach (int craftedUnique in crafting.craftedUniques) {
                craftedUniques.Add(SaveState.GetResInfoFromId(craftedUnique));
            }
        }
        
        Player.instance.equipment.RefreshInventory(); // Unique items are checked here
    }
}
