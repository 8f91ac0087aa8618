/*
 * Erases machines and returns their deconstruction resources to a player. The client predicts its
 * inventory changes once and caches them. The host rejects each id when permabuild is on, the
 * machine is missing, or it is damaged with no repair kit. It pays one kit per damaged machine and
 * deconstructs the rest. Finally it answers the sender with the granted resources and rejected
 * ids, and broadcasts only the erased ids.
 */
using Mirror;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class EraseMachineAction : NetworkAction {
	public EraseMachineAction() : base(NetworkActionType.EraseMachine) { }

	public override NetworkActionInfo GetInfo() {
		return info;
	}

	public override List<NetworkInventorySlot> GetPlayerInventoryChanges() {
		// The prediction is built once and cached in playerChanges, so later calls return the same
		// list even if inventories change.
		if(this.playerChanges == null) {
			this.playerChanges = new List<NetworkInventorySlot>();

			int repairsNeeded = 0;
			foreach(var id in info.machineIDs) {
				if(MachineManager.instance.GetRefFromId(id, out var gristMill)) {
					if(gristMill.IsDamaged) {
						repairsNeeded++;
					}
					// repairsNeeded counts the damaged machines seen so far, so a damaged
					// machine's resources are predicted only while the kit count covers all of
					// them. With 1 kit, the first damaged machine is included and the second is
					// not.
					if(!gristMill.IsDamaged || Player.instance.equipment.numRepairKits >= repairsNeeded) {
						foreach(var res in gristMill.GetAllResourcesOnDeconstruct()) {
							if(!res.isEmpty)
								Player.instance.inventory.CanAddResources(res.id, res.count, this.playerChanges);
						}
					}
				}
			}
			if(repairsNeeded > 0) {
				// The kits for all damaged machines are checked through the same change list as
				// the resources.
				Player.instance.inventory.HasResources(SaveState.GetIdForResInfo(Player.instance.equipment.repairKit.info), repairsNeeded, this.playerChanges);
			}
		}

		return this.playerChanges;
	}

	public override bool ProcessOnHost(NetworkConnectionToClient sender) {
		var player = NetworkMessageRelay.GetPlayer(sender, out var localPlayer);
		var inv = NetworkMessageRelay.GetInventoryForPlayer(player, localPlayer);

		var repairKit = Player.instance.equipment.repairKit.info;

		var invalidMachines = new List<uint>();
		var validMachines = new List<uint>();
		var resUpdates = new List<NetworkInventorySlot>();

		var permaBuild = GameState.instance.gameModeSettings.GetBoolValue(EGameModeSettingType.General_Permabuild);

		foreach(var machineID in info.machineIDs) {
			// With permabuild on, every id is rejected and nothing is erased.
			if(permaBuild) {
				Debug.LogWarning($"Received Erase Action for machine id {machineID} from {sender} while permabuild is active");
				invalidMachines.Add(machineID);
				continue;
			}
			if(!MachineManager.instance.GetRefFromId(machineID, out var machine)) {
				Debug.LogError($"Couldn't find machine to erase for id {machineID}");
				invalidMachines.Add(machineID);
				continue;
			}
			var repairKitCount = inv.GetResourceCount(repairKit, false);

			if(!machine.IsDamaged) {
				foreach(var res in machine.GetAllResourcesOnDeconstruct()) {
					if(!res.isEmpty) {
						if(inv.AddResources(res.id, res.count)) {
							resUpdates.Add(res);
						}
					}
				}
				machine.Deconstruct();
				validMachines.Add(machineID);
			} else {
				// A damaged machine needs at least one repair kit; it is repaired before
				// deconstruction and costs one kit.
				if(repairKitCount > 0) {
					foreach(var res in machine.GetAllResourcesOnDeconstruct()) {
						if(!res.isEmpty) {
							if(inv.AddResources(res.id, res.count)) {
								resUpdates.Add(res);
							}
						}
					}

					inv.TryRemoveResources(repairKit, 1);
					machine.Repair();
					machine.Deconstruct();
					validMachines.Add(machineID);
				} else {
					invalidMachines.Add(machineID);
				}
			}
		}
		
		NetworkMessageRelay.instance.EraseMachineResponse(sender, resUpdates.ToArray(), invalidMachines.ToArray());

		// The broadcast carries only the machines actually erased, so rejected ids are not
		// deconstructed on clients.
		info.machineIDs = validMachines.ToArray();
		NetworkMessageRelay.instance.EraseMachine(info);

		return true;
	}

	public EraseMachineInfo info;
}
