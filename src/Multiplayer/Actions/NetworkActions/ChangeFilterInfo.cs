using System.Collections.Generic;
using static SaveState;
using UnityEngine;

namespace Multiplayer.Actions.NetworkActions
{
    [System.Serializable]
    public class ChangeFilterInfo : NetworkActionInfo
    {
        public uint machineID;
        public MachineTypeEnum machineType;
        public int filterID;

        /// <summary>
        /// If the machine id isn't found, nothing happens. For assemblers, the returned refunds are
        /// discarded here; crediting them happens on the host in ChangeFilterAction.ProcessOnHost.
        /// </summary>
        public override void ProcessOnClient()
        {
            if (MachineManager.instance.GetRefFromId(machineID, out var machineRef))
            {
                Debug.Log("Updating filter on client");
                switch (machineType)
                {
                    case MachineTypeEnum.Assembler:
                        ref AssemblerInstance assembler = ref machineRef.Cast<AssemblerInstance>().Get();
                        ClearInvalidAssemblerInventoryForReassignment(ref assembler, filterID);
                        if (UIManager.instance.IsMenuOpen(UIManager.instance.assemblerMenu))
                        {
                            Debug.Log("Refreshing assembler UI");
                            UIManager.instance.assemblerMenu.RefreshAfterPicking();
                        }
                        break;
                    case MachineTypeEnum.Inserter:
                        ref InserterInstance inserter = ref machineRef.Cast<InserterInstance>().Get();
                        inserter.SetFilter(filterID);
                        break;
                    default:
                        return;
                }
            }
        }

        /// <summary>
        /// Returns the stacks to refund and the per-inventory deltas. The delta lists are only
        /// filled when peekOnly is set; otherwise the recipe is set and the inventories are changed
        /// in place.
        /// </summary>
        public (List<InventorySaveInfo.ResourceStackSaveInfo>, MachineInventoryChange) ClearInvalidAssemblerInventoryForReassignment(ref AssemblerInstance assembler, int newSchematicResId, bool peekOnly = false)
        {
            List<NetworkInventorySlot> playerInventoryAdditions = new List<NetworkInventorySlot>();
            List<NetworkInventorySlot> machineInventoryAdditions = new List<NetworkInventorySlot>();

            // Captured before SetRecipe so that the crafting refund below uses the old recipe's
            // ingredients.
            SchematicsRecipeData previousRecipe = assembler.targetRecipe;
            SchematicsRecipeData newSchematic = GameDefines.instance.GetSchematicsRecipeDataById(newSchematicResId);
            if (!peekOnly)
            {
                // player is allowed to change the recipe setting to what they want,
                // even though we might need to give them extra resources to maintain crafting state
                assembler.SetRecipe(newSchematic);
            }
        
            List<InventorySaveInfo.ResourceStackSaveInfo> itemsRemoved = new List<InventorySaveInfo.ResourceStackSaveInfo>();

            // ----- Step 1: Clear out all existing inventory resources
            List<int> resourceTypeIndexesToRemove = new List<int>(); 
            foreach (var resourceType in assembler.GetOutputInventory().GetAllResourceTypeIds())
            {
                // skip empty slots
                if (resourceType < 0) continue;
                // The output keeps only the new recipe's first output type; a null schematic
                // clears every output type.
                if (newSchematic == null || newSchematic.outputTypes[0].uniqueId != resourceType)
                {
                    resourceTypeIndexesToRemove.Add(resourceType);
                }
            }

            RemoveResourcesFromInventory(resourceTypeIndexesToRemove, ref assembler.GetOutputInventory(), itemsRemoved, peekOnly, machineInventoryAdditions);
            resourceTypeIndexesToRemove.Clear();
        
            // clear items in inputs if they are not valid ingredients for the new schematic
            // (if swapping from smelting to another recipe)
            ref Inventory inputInventory = ref assembler.GetInputInventory();
            ref ResourceStack[] slots = ref inputInventory.myStacks;
            // Each input slot must end up holding the ingredient with the same index in the new
            // recipe, or nothing.
            for (int i = 0; i < slots.Length; i++)
            {            
                CheckAssemblerInventorySlot(index: i, newSchematic, ref assembler, ref itemsRemoved, peekOnly, playerInventoryAdditions);
            }
        
            // finally clear out remaining input resources afterwards 
            RemoveResourcesFromInventory(resourceTypeIndexesToRemove, ref inputInventory, itemsRemoved, peekOnly, playerInventoryAdditions);
        
            // now compensate for resources required to maintain or restart crafting, if player had been previously crafting
            if (assembler.isCrafting)
            {
                // In peek mode the crafting state stays as it is, so repeated peeks give the same
                // estimate.
                if (!peekOnly)
                {
                    // set crafting to false so a new recipe can be selected, but only if actually setting the recipe
                    assembler.isCrafting = false;
                    assembler.timeCrafting = 0;
                }

                // Refunds one cycle of the previous recipe, bounded by the shorter of the two
                // arrays, e.g. quantities [2, 1] with types [A, B] refund 2 A and 1 B.
                for (int i = 0; i < previousRecipe.runtimeIngQuantities.Length && i < previousRecipe.ingTypes.Length; i++)
                {
                    itemsRemoved.Add(new InventorySaveInfo.ResourceStackSaveInfo()
                    {
                        count = previousRecipe.runtimeIngQuantities[i],
                        resourceID = previousRecipe.ingTypes[i].uniqueId
                    });
                }
            }

            var machineInvChange = new MachineInventoryChange();
            // Key 0 holds output-inventory deltas and key 1 holds input-slot deltas.
            machineInvChange.Add(0, machineInventoryAdditions);
            machineInvChange.Add(1, playerInventoryAdditions);
            return (itemsRemoved, machineInvChange);
        }

        // slight misnomer as the changes are applied in reverse order for the provided inventories
        // because we're moving resources to another inventory as it's prepped for a different recipe
        void CheckAssemblerInventorySlot(int index, SchematicsRecipeData newSchematic, ref AssemblerInstance assembler, ref List<InventorySaveInfo.ResourceStackSaveInfo> itemsRemoved, bool peekOnly, List<NetworkInventorySlot> deltas)
        {
            // A misplaced stack is removed. If it belongs in another slot, that slot is processed
            // first so its own misplaced stack is cleared before this one moves in.
            ref Inventory inventory = ref assembler.GetInputInventory();
            ref ResourceStack[] slots = ref inventory.myStacks;
            ref ResourceStack stack = ref slots[index];
            if (stack.isEmpty) return;
        
            // find if resource matches any needed ingredients
            int ingredientIndex = -1;
            if (newSchematic != null)
            {
                ingredientIndex = newSchematic.GetIngredientIndex(stack.id);
            }
            // Index -1, meaning no recipe or not an ingredient, never matches a slot, so the stack
            // is always removed.
            if (ingredientIndex != index)
            {
                // item is unused / doesn't belong in the prior slot, so we need to remove it
                int removedResId = stack.id;
                int removedResCount = stack.count;
                if (!peekOnly)
                {
                    inventory.RemoveResourcesFromSlot(index, stack.count);
                }
                else
                {
                    // check if this delta needs to be included, just in case two or more items in the input
                    // land in this category; removals are recorded as negative quantities
                    for (int i = 0; i < deltas.Count; i++)
                    {
                        // Stops on a slot already recorded. In peek mode the slot isn't emptied,
                        // so this check is what ends a two-slot swap cycle.
                        if (deltas[i].slotIndex == index && deltas[i].resID == stack.id && deltas[i].quantity == -removedResCount)
                        {
                            return;
                        }
                    }
                    deltas.Add(new NetworkInventorySlot()
                    {
                        slotIndex = index, resID = stack.id, quantity = -removedResCount
                    });
                }
            
                // In non-peek mode the slot was emptied just above, so revisiting it through a
                // cycle returns at the isEmpty check.
                if (ingredientIndex >= 0 && ingredientIndex < slots.Length)
                {
                    // item is valid for one of the input slots, so move resource to that slot instead
                    CheckAssemblerInventorySlot(ingredientIndex, newSchematic, ref assembler, ref itemsRemoved, peekOnly, deltas);
                    if (!peekOnly)
                    {
                        inventory.AddResourcesToSlot(removedResId, ingredientIndex, out var amountLeft, removedResCount);
                        // Whatever the target slot can't hold is refunded to the player instead of
                        // being lost.
                        if (amountLeft > 0)
                        {
                            // need to refund amount left over to player
                            Debug.LogError($"Failed to find space for {amountLeft}/{removedResCount} '{GetResInfoFromId(removedResId)}' at slot {ingredientIndex} when changing recipe to '{newSchematic}' for {assembler.CreateRef<AssemblerInstance>()}");
                            itemsRemoved.Add(new InventorySaveInfo.ResourceStackSaveInfo()
                            {
                                count = amountLeft,
                                resourceID = removedResId
                            });    
                        }   
                    }
                    else
                    {
                        // += Remove from this slot
                        deltas.Add(new NetworkInventorySlot()
                        {
                            slotIndex = ingredientIndex, quantity = removedResCount, resID = removedResId
                        });
                    }                
                }
                else
                {
                    // item is invalid for all other slots too, need to refund it to the player
                    itemsRemoved.Add(new InventorySaveInfo.ResourceStackSaveInfo()
                    {
                        count = removedResCount,
                        resourceID = removedResId
                    });    
                }
            }
        }

        /// <summary>
        /// Refunds the full count of each listed type. In peek mode the removal is only recorded
        /// into deltas through HasResources.
        /// </summary>
        void RemoveResourcesFromInventory(List<int> typesToRemove, ref Inventory inventory, List<InventorySaveInfo.ResourceStackSaveInfo> itemsRemoved, bool peekOnly, List<NetworkInventorySlot> deltas)
        {
            foreach (int resourceID in typesToRemove)
            {
                // Read before removal so the refund matches what was taken.
                int totalCount = inventory.GetResourceCount(resourceID);
                itemsRemoved.Add(new InventorySaveInfo.ResourceStackSaveInfo()
                {
                    count = totalCount,
                    resourceID = resourceID
                });
                if (!peekOnly)
                {
                    inventory.TryRemoveResources(resourceID, totalCount);
                }
                else
                {
                    inventory.HasResources(resourceID, totalCount, deltas);
                }
            }
        }

        public override string ToString()
        {
            return base.ToString() + " ChangeFilterInfo: tick: " + tick + ", machineID: " + machineID + ", machineType: " + machineType + ", filterID: " + filterID;
        }
    }
}
