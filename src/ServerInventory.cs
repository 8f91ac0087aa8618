using System.Collections.Generic;
using Mirror;
using UnityEngine;
using UnityEngine.Assertions;

/*
	Helps control the syncing of player inventories over the network, which aren't classified as components of the player or else networkVars could get clobbered aggressively and mess everything up
*/
public class ServerInventory : InventoryWrapper {
	private NetworkedPlayer player;
	/// <summary>
	/// Refresh requests are set on the player, not on this field.
	/// </summary>
	private bool flagForRefresh;

	public ServerInventory(NetworkedPlayer player) {
		this.player = player;
		InitWithDefaultSettings();
	}
	
	public void UpdateNetworkedInventory() {
		ref var stacks = ref myInv.myStacks;
		Debug.Log("Updating network inventory on server");

		for (int i = 0; i < stacks.Length; i++) {
			ref var stack = ref stacks[i];
			
			// The networked dictionary mirrors only non-empty slots; emptied slots are removed.
			if (stack.isEmpty && player.networkedInventory.ContainsKey(i)) {
				player.networkedInventory.Remove(i);
			} else if (!stack.isEmpty) {
				if (player.networkedInventory.ContainsKey(i)) {
					// Update existing inventory stack
					var netStack = player.networkedInventory[i];
					// Unchanged stacks are left alone so no update is sent for them.
					if (netStack.resID != stack.id || netStack.quantity != stack.count) {
						// Update with wholly new reference, this lets Mirror identify a diff and send update packets
						player.networkedInventory[i] = new NetworkInventorySlot() {
							slotIndex = i,
							resID = stack.id,
							quantity = stack.count
						};
					}
				} else {
					player.networkedInventory.Add(i, new NetworkInventorySlot() {
						slotIndex = i,
						resID = stack.id,
						quantity = stack.count
					});
				}
			}
		}
	}
	
	
	/// <summary>
	/// Changes only raise the player's refresh flag; the sync itself happens later in
	/// UpdateNetworkedInventory.
	/// </summary>
	public override void OnAddedResource(int resId) {
		player.flagForInvRefresh = true;
	}

	public override void OnRemovedResource(int resId) {
		player.flagForInvRefresh = true;
	}
}
