/*
 * Replays a host-approved exchange on each client, changing only the machine side; the player side
 * is not touched here. With an inventory index, it adds to or removes from the given slot first
 * and sends any remainder through a type-based add or remove. Without an index it can only add,
 * and the machine chooses the inventory.
 */
using Mirror;
using UnityEngine;

[System.Serializable]
public class ExchangeMachineInfo : NetworkActionInfo {
	public override void ProcessOnClient() {
		// Cannot update client buffer here because we might be host!
		Debug.Log($"{(addingToMachine?"Adding ":"Removing ")}{quantity} of res ID {resID} from machine {machineID}");
		if(!MachineManager.instance.GetRefFromId(machineID, out var machine)) {
			// A machine unknown to this client is skipped silently, with no refresh.
			return;
		}
        
		if(inventoryIndex >= 0) {
			// Find specific inventory index
			ref var inv = ref machine.GetInventory(inventoryIndex);
			if(addingToMachine) {
				// Add to machine
				var extra = quantity;
				if(destInventorySlot >= 0) {
					inv.AddResourcesToSlot(resID, destInventorySlot, out extra, quantity);
				}
				if(extra > 0) {
					inv.AddResources(resID, extra, true);
				}
			} else {
				// Remove from machine
				var extra = quantity;
				if(sourceInventorySlot >= 0) {
					inv.RemoveResourcesFromSlot(sourceInventorySlot, out extra, quantity);
				}
				if(extra > 0) {
					inv.TryRemoveResources(resID, extra);
				}
			}
		} else {
			// Find any inv index
			if(addingToMachine) {
				// Add to machine
				machine.AddResources(resID, out var _, quantity);
			} else {
				// Remove from machine
				Debug.LogError($"Can't remove from machine with no inventory ID specified");
			}
		}
		machine.RefreshInventoryState();
	}

	public override string ToString() => $"ExchangeMachineInfo: machineID: {machineID}, addingToMachine: {addingToMachine}, quantity: {quantity}, resID: {resID}, destInventorySlot: {destInventorySlot}" +
		$"sourceInventorySlot: {sourceInventorySlot}, machine inventory index: {inventoryIndex}";

	public uint machineID;
	public bool addingToMachine;
	public int quantity;
	public int resID;
	public int sourceInventorySlot;
	public int destInventorySlot;
	public int inventoryIndex;
}
