/*
 * Moves a quantity of one resource between a player and a machine inventory. Direct exchanges use
 * the player's inventory; when directExchange is false, the player side goes through the mouse
 * buffer. The client predicts player, buffer and machine changes from the info and caches each.
 * The host checks the machine and quantity, then takes one of two paths. Adding without an
 * inventory index searches for a compatible machine inventory, while a given index transfers
 * between that inventory and the player. info.quantity may shrink to the amount actually moved
 * before it is broadcast, and on failure the player is flagged for an inventory refresh.
 */
using Mirror;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class ExchangeMachineAction : NetworkAction {
	public ExchangeMachineAction() : base(NetworkActionType.ExchangeWithMachine) { }

	public override NetworkActionInfo GetInfo() {
		return info;
	}

	public override List<NetworkInventorySlot> GetPlayerInventoryChanges() {
		// Only direct exchanges build a predicted player change list; buffer exchanges are
		// predicted by GetMouseBufferChange instead.
		if(directExchange && this.playerChanges == null) {
			// if the exchange is not direct, do-nothing in the actual inventory and let mouse buffer work it out
			this.playerChanges = new List<NetworkInventorySlot>();
			if(info.addingToMachine) {
				// Take from player
				Player.instance.inventory.HasResources(info.resID, info.quantity, this.playerChanges);
			} else {
				// Give to player
				Player.instance.inventory.CanAddResources(info.resID, info.quantity, this.playerChanges);
			}
		}

		return this.playerChanges;
	}

	public override MouseBufferChange GetMouseBufferChange() {
		// Buffer exchanges predict a signed delta: adding 5 to the machine gives -5 in the buffer,
		// and removing 5 gives +5.
		if(this.mouseBufferChange == null && !directExchange) {
			this.mouseBufferChange = new MouseBufferChange {
				resID = info.resID,
				deltaQuantity = (info.addingToMachine?-info.quantity:info.quantity)
			};
		}
		return this.mouseBufferChange;
	}

	public override Dictionary<uint, MachineInventoryChange> GetMachineInventoryChanges() {
		// Machine changes are predicted only when a specific inventory index is given and the
		// machine exists; the any-input path predicts none.
		if(this.machineChanges == null && info.inventoryIndex >= 0 && MachineManager.instance.GetRefFromId(info.machineID, out var machine)) {
			ref var machineInventory = ref machine.GetInventory(info.inventoryIndex);
			var unpackedResUpdates = new List<NetworkInventorySlot>();

			if(info.addingToMachine) {
				// Add to machine
				if(info.destInventorySlot >= 0) {
					// A known destination slot is recorded directly with the full quantity.
					// Otherwise the machine inventory's own add check fills the list.
					unpackedResUpdates.Add(new NetworkInventorySlot {
						resID = info.resID,
						slotIndex = info.destInventorySlot,
						quantity = info.quantity,
					});
				} else {
					machineInventory.CanAddResources(info.resID, info.quantity, unpackedResUpdates);
				}
            } else {
				// Remove from machine
			   if(info.sourceInventorySlot >= 0) {
					// Removal records a negative quantity on the source slot, or uses the
					// inventory's HasResources check when no slot is given.
					unpackedResUpdates.Add(new NetworkInventorySlot {
						resID = info.resID,
						slotIndex = info.sourceInventorySlot,
						quantity = -info.quantity,
					});
			   } else {
					machineInventory.HasResources(info.resID, info.quantity, unpackedResUpdates);
			   }
			}

			this.machineChanges = new Dictionary<uint, MachineInventoryChange>();
			this.machineChanges.Add(info.machineID, new MachineInventoryChange(info.inventoryIndex, unpackedResUpdates));
		}
		return this.machineChanges;
	}

	/// <summary>
	/// Picks the inventory for one side of a transfer. The machine side always gets machineInv. The
	/// player side gets playerInv for direct exchanges and the zero-slot emptyInventory for buffer
	/// exchanges, which ProcessOnHost creates on each call.
	/// </summary>
	ref Inventory GetInventoryRefHelper(bool usePlayer, bool directExchange, ref Inventory playerInv, ref Inventory machineInv, ref Inventory emptyInventory) {
		if(usePlayer) {
			if(directExchange) {
				return ref playerInv;
            } else {
				// Buffer exchange does not modify inventory in this way
				return ref emptyInventory;
			}
        } else {
			return ref machineInv;
        }
	}

	public override bool ProcessOnHost(NetworkConnectionToClient sender) {
		bool success = false;
		var player = NetworkMessageRelay.GetPlayer(sender, out var localPlayer);
		// inv is taken by ref to myInv, so the edits below write into that field rather than into
		// a copy.
		ref var inv = ref NetworkMessageRelay.GetInventoryForPlayer(player, localPlayer).myInv;
		Inventory emptyInventory = new Inventory {
			numSlots = 0,
		};

		// A negative quantity is only logged here; the next branch rejects it together with zero.
		if(info.quantity < 0) {
			Debug.LogWarning("Tried to exchange with machine with negative quantity");
		}
		if(!MachineManager.instance.GetRefFromId(info.machineID, out var machine)) {
			Debug.LogWarning($"Tried to exchange inventory with an invalid machine!");
			success = false;
        } else if(info.quantity <= 0) {
			Debug.LogWarning($"Tried to exchange with machine with 0 quantity");
			success = false;

		} else if(info.addingToMachine && info.inventoryIndex < 0) {
			// Put any resource into ANY machine input
			if(directExchange) {
				success = inv.HasResources(info.resID, info.quantity);
			} else {
				success = player.mouseBuffer.resID == info.resID && player.mouseBuffer.quantity >= info.quantity;
            }
			
			int machineInventoryIndex = -1;
			int machineInvSlot = -1;
			if(success) {
				success = false;
				var machineIOs = machine.GetInventoriesList();
				// Scans the machine's inventories in order and stops at the first one that is
				// type-compatible for an inserter. The break skips the increment, so if only
				// inventory 2 accepts the resource, machineInventoryIndex stays at 2.
				for(machineInventoryIndex = 0; !success && machineInventoryIndex < machineIOs.Length; machineInventoryIndex++) {
					if(!machine.ValidateAddResources(info.resID, machineInventoryIndex, out var _, AddResourceValidationType.InserterResTypeCompatibility))
						continue;

					success = true;
					break;
				}
				
				if(success) {
					// The chosen inventory is then validated as a UI command, which may also yield
					// a specific slot in machineInvSlot.
					success = machine.ValidateAddResources(info.resID, machineInventoryIndex, out machineInvSlot, AddResourceValidationType.UI_Command);
					if(!success) Debug.LogError($"Failed to add resource {SaveState.GetResInfoFromId(info.resID)} to {machine} for inventory #{machineInventoryIndex} at slot #{machineInvSlot}", machine.AsGeneric().GetLogObjectRef());
				} else {
					Debug.LogError($"Trying to add incompatible resource {SaveState.GetResInfoFromId(info.resID)} to {machine}", machine.AsGeneric().GetLogObjectRef());
				}
			}

		    if(success) {
                int rejectedByMachine;
				if(machineInvSlot < 0) {
					machine.AddResources(info.resID, out rejectedByMachine, info.quantity);
				} else {
					machine.GetInventory(machineInventoryIndex).AddResourcesToSlot(info.resID, machineInvSlot, out rejectedByMachine, info.quantity);
				}

				// If some amount was not accepted, actually adjust the exchange before updating player/machine
				if(rejectedByMachine > 0) {
					info.quantity -= rejectedByMachine;
				}

				if(directExchange) {
					// extra starts as the full quantity, so without a valid source slot all of it
					// is removed by type. Otherwise only what the slot call reports as extra is
					// removed that way.
					int extra = info.quantity;
					if(info.sourceInventorySlot >= 0 && inv.VerifyContentsOfSlot(info.sourceInventorySlot, info.resID, 1, out var _)) {
						inv.RemoveResourcesFromSlot(info.sourceInventorySlot, out extra, info.quantity, mode == SlotTransferMode.AllTypeForInventory);
					}
					if(extra > 0) {
						inv.TryRemoveResources(info.resID, extra);
					}
				} else {
					// Buffer exchanges take the accepted quantity from the mouse buffer instead of
					// the inventory.
					ModifyMouseBufferAction.ModifyMouseBuffer(false, player, ref inv, this.clearBuffer, info.resID, info.quantity);
				}
		    } else {
				Debug.LogError($"Adding {SaveState.GetResInfoFromId(info.resID)} to {machine} without inventory index, but couldn't find resources in buffer or inventory", machine.AsGeneric().GetLogObjectRef());
			}
		} else if(info.inventoryIndex >= 0) {
			// Find specific inventory index. If we're removing from machine, we can just set the destination to empty inventory

			ref var machineInv = ref machine.GetInventory(info.inventoryIndex);
			// addInventory is the side resources leave and removeInventory the side they enter.
			// With addingToMachine true, addInventory is the player inventory (or the empty one
			// for buffer exchanges) and removeInventory is the machine inventory; when removing,
			// the roles swap.
			ref var addInventory = ref GetInventoryRefHelper(info.addingToMachine, directExchange, ref inv, ref machineInv, ref emptyInventory);
			ref var removeInventory = ref GetInventoryRefHelper(!info.addingToMachine, directExchange, ref inv, ref machineInv, ref emptyInventory);

			if(info.addingToMachine && !directExchange) {
				// Adding from the buffer requires it to hold this resource in at least the
				// requested amount.
				success = player.mouseBuffer.resID == info.resID && player.mouseBuffer.quantity >= info.quantity;
            } else {
				// Otherwise the source must hold at least one unit, and the quantity is clamped to
				// what it holds: asking for 10 with 4 present moves 4.
				success = addInventory.HasResources(info.resID, 1);
				int res = addInventory.GetResourceCount(info.resID, false);
				if(success && res < info.quantity) {
					Debug.LogWarning($"Trying to take {info.quantity} from machine {info.machineID} but it only has {res}");
					info.quantity = res;
                }
            }

			int destSlot = -1;
			if(!success) {
				Debug.LogError($"Trying to exchange with machine but could not find materials in {(info.addingToMachine && !directExchange ? "mouse buffer" : "source inventory")}");
			} else {
				if(!info.addingToMachine && !directExchange) {
					// Taking into the buffer works only when it is empty (resID -1) or already
					// holds this resource.
					success = player.mouseBuffer.resID == -1 || player.mouseBuffer.resID == info.resID;
			    } else {
				    // The receiving side only has to accept one unit here; any shortfall is
				    // handled later by shrinking info.quantity.
				    success = removeInventory.CanAddResources(info.resID, 1);

				    // if we removing and adding, we need to also validate the transfer specifically for that inventory
				    if(info.addingToMachine) {
					    success = success && machine.ValidateAddResources(info.resID, info.inventoryIndex, out destSlot, AddResourceValidationType.InventoryTransfer);
					    if(success) {
							// If we want a specific destination slot, make sure it is valid
						    success = destSlot == info.destInventorySlot || destSlot < 0 || info.destInventorySlot < 0;
					    }
				    }
				}
				if(!success) {
					Debug.LogError($"Trying to exchange with machine but {(!info.addingToMachine && !directExchange? "mouse buffer":"destination inventory")} can't accept resources");
				}
            }

			
			if(success) {
				// if we found a intermediate IO compatible slot, update the remove info to use it.
				if(destSlot >= 0) {
					info.destInventorySlot = destSlot;
				}

				// If we validated we can add or remove...
				// First, add any resources
				if(!info.addingToMachine && !directExchange) {
					ModifyMouseBufferAction.ModifyMouseBuffer(true, player, ref inv, this.clearBuffer, info.resID, info.quantity);
                } else {
					var destSlotIndex = info.destInventorySlot;
					if(destSlotIndex >= 0) {
						// Sometimes the desired slot is full, use AddResourcesWithGrouping as a fallback
						removeInventory.AddResourcesToSlot(info.resID, destSlotIndex, out var extra, info.quantity);
						// Overflow from the chosen slot is regrouped elsewhere only when machine
						// validation gave no slot. Whatever still does not fit is subtracted from
						// info.quantity, so the removal and the broadcast use the amount actually
						// moved.
						if(extra > 0) {
							int extra2 = extra;
							if(destSlot < 0) {
								removeInventory.AddResourcesWithGrouping(info.resID, out extra2, extra);
							}
							info.quantity -= extra2;
						}
					} else {
						removeInventory.AddResourcesWithGrouping(info.resID, out var extra, info.quantity);
						info.quantity -= extra;
					}
				}

				// Then remove resources
				if(info.addingToMachine && !directExchange) {
                    ModifyMouseBufferAction.ModifyMouseBuffer(false, player, ref inv, this.clearBuffer, info.resID, info.quantity);
				} else {
					// The named source slot is used first if it holds the resource, then any
					// remainder is removed by type.
					int extra = info.quantity;
					if(info.sourceInventorySlot >= 0 && addInventory.VerifyContentsOfSlot(info.sourceInventorySlot, info.resID, 1, out var _)) {
						addInventory.RemoveResourcesFromSlot(info.sourceInventorySlot, out extra, info.quantity);
					}
					if(extra > 0) {
						addInventory.TryRemoveResources(info.resID, extra);
					}
				}
			}
		}
		
		if(success) {
			// The broadcast carries the possibly reduced quantity and chosen destination slot, so
			// clients replay the host's result.
			machine.RefreshInventoryState();
			NetworkMessageRelay.instance.ExchangeMachineInventory(info);
		} else {
			// Something went wrong, so tell the client to refresh their inventories
			player.flagForInvRefresh = true;
			NetworkMessageRelay.instance.SendFailure(sender, actionID);
		}

		if(!directExchange) {
            // send the updated mouse buffer back to the player
			NetworkMessageRelay.instance.UpdateMouseBuffer(sender, player.mouseBuffer);
		}

		return success;
	}

	/// <summary>
	/// Client-side rollback for a rejected exchange: instead of reversing the prediction, the local
	/// inventory is reloaded from network state.
	/// </summary>
	public override void Undo() {
		Debug.Log("Failed to exchange with machine. Hard refreshing from network inventory");
		Player.instance.inventory.HardRefreshFromNetwork();
	}

	public override string ToString() => $"actionID: {actionID}, playerInventorySlot: {info.sourceInventorySlot}, transferMode: {mode}, info: {info}";

	public ExchangeMachineInfo info;
	public SlotTransferMode mode;
	public bool clearBuffer;
	/// <summary>
	/// Defaults to a direct exchange with the player inventory; false routes the player side
	/// through the mouse buffer.
	/// </summary>
	public bool directExchange = true;
}
