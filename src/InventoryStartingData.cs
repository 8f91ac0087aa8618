/*
 * Seeds a new inventory from a serialized list of starting stacks, either into a live inventory or
 * straight into player save data. Both methods walk the same list with the same rules. Stacks with
 * a negative count or no resource are logged and skipped. A stack flagged to be added as recipe
 * components is replaced by its recipe's ingredients, each multiplied by the stack count: a stack
 * of 3 whose recipe takes 2 of one ingredient and 1 of another yields 6 and 3. A stack whose
 * recipe cannot be found is logged and dropped.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class InventoryStartingData
{
    public List<SerializedResourceStack> startingResources;

    /// <summary>
    /// Player overload: fills the player's inner inventory and marks it as a player, so equippable
    /// items are checked.
    /// </summary>
    public bool InitializeInventory(ref PlayerInventory inv) {
        return InitializeInventory(ref inv.myInv, true);
    }

    /// <summary>
    /// Returns true only for a player inventory, and only when an equippable resource was added but
    /// the inventory still does not hold at least one of it afterwards.
    /// </summary>
    public bool InitializeInventory(ref Inventory inv, bool isPlayer = false) {
        bool sendScheamticWindow = false;
        var gameDefines = GameDefines.instance;
        for (int i = 0; i < startingResources.Count; i++) {
            SerializedResourceStack stack = startingResources[i];
            if (stack.count < 0) {
                Debug.LogError($"Trying to add {stack.count} '{stack.info}' for starting inventory");
                continue;
            }

            if (stack.info == null) {
                Debug.LogError($"Missing resource for starting inventory");
                continue;
            }
            
            if (stack.addAsRecipeComponents) {
                // The recipe is found through the resource it displays, the same lookup crafting
                // uses, so the components match what crafting that item would cost.
                int recipeId = gameDefines.GetRecipeForDisplayResource(stack.info.uniqueId);
                SchematicsRecipeData recipe = gameDefines.GetSchematicsRecipeDataById(recipeId);
                if (recipe == null) {
                    Debug.LogError("Missing recipe for starting inventory item: " + stack.info.name + ":" + stack.info.displayName);
                    continue;
                }
                
                for (int j = 0; j < recipe.runtimeIngQuantities.Length; j++) {
					if (recipe.ingTypes[j] != null) {
						inv.AddResources(recipe.ingTypes[j].uniqueId, recipe.runtimeIngQuantities[j] * stack.count, true);
					}
				}
            } else {
                inv.AddResources(stack.info.uniqueId, stack.count, true);
                if (isPlayer && stack.info.equippable && !inv.HasResources(stack.info, 1)) {
                    sendScheamticWindow = true;
                }
            }
        }

        return sendScheamticWindow;
    }
    
    public void WriteStartingResourcesToSave(SaveState.PlayerSaveInfo saveData) {
        List<SaveState.InventorySaveInfo.ResourceStackSaveInfo> saveStacksData = saveData.inventory.stacks;
        // Existing save stacks are cleared first, so after this call the save holds exactly the
        // expanded starting list rather than a merge with earlier contents.
        saveStacksData.Clear();
        var gameDefines = GameDefines.instance;
        foreach (SerializedResourceStack stack in startingResources) {
            if (stack.count < 0 || stack.info == null) {
                Debug.LogError($"Trying to add {stack.count} '{stack.info}' for starting inventory");
                continue;
            }

            if (stack.addAsRecipeComponents) {
                int recipeId = gameDefines.GetRecipeForDisplayResource(stack.info.uniqueId);
                SchematicsRecipeData recipe = gameDefines.GetSchematicsRecipeDataById(recipeId);
                if (recipe == null) {
                    Debug.LogError("Missing recipe for starting inventory item: " + stack.info.name + ":" + stack.info.displayName);
                    continue;
                }
                for (int j = 0; j < recipe.runtimeIngQuantities.Length; j++) {
                    if (recipe.ingTypes[j] != null) {
                        saveStacksData.Add(new SaveState.InventorySaveInfo.ResourceStackSaveInfo {
                            count = recipe.runtimeIngQuantities[j] * stack.count,
                            resourceID = recipe.ingTypes[j].uniqueId
                        });
                    }
                }
            } else {
                saveStacksData.Add(new SaveState.InventorySaveInfo.ResourceStackSaveInfo {
                    count = stack.count,
                    resourceID = stack.info.uniqueId
                });
            }
        }
    }
}
