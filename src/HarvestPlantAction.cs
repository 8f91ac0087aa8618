/*
 * Harvests one fruit from a planter slot. The client predicts adding one unit of the slot's plant
 * to the player inventory. The host checks the slot index, that the plant is harvestable and that
 * the matching output slot has fruit. It then gives one unit to the sender, applies and broadcasts
 * the harvest, or sends a failure.
 */
using System.Collections.Generic;
using Mirror;

[System.Serializable]
public class HarvestPlantAction : NetworkAction {
	public HarvestPlantAction() : base(NetworkActionType.HarvestPlant) { }

	public override NetworkActionInfo GetInfo() => info;

	public override List<NetworkInventorySlot> GetPlayerInventoryChanges() {
		if(this.playerChanges == null) {
			this.playerChanges = new List<NetworkInventorySlot>();
			MachineManager.instance.GetRefFromId(info.machineID, out var machine);
			// A prediction is built only for planters; any other machine yields an empty list.
			if(machine.VerifyType<PlanterInstance>()) {
				ref var plantSlot = ref machine.Cast<PlanterInstance>().Get().plantSlots[info.plantIndex];
				Player.instance.inventory.CanAddResources(plantSlot.plantId, 1, this.playerChanges);
			}
		}

		return this.playerChanges;
	}

	public override bool ProcessOnHost(NetworkConnectionToClient sender) {
		var success = true;
		MachineManager.instance.GetRefFromId(info.machineID, out var machine);
		if(machine.VerifyType<PlanterInstance>()) {

			ref var planter = ref machine.Cast<PlanterInstance>().Get();
			if(info.plantIndex >= 0 && info.plantIndex < planter.plantSlots.Length) {
				ref var plant = ref planter.plantSlots[info.plantIndex];
				ref var outputContainer = ref planter.GetOutputInventory();
				// Output stacks are indexed like plant slots, so slot i's fruit is at myStacks[i],
				// and the index is bounds-checked against both arrays.
				bool canTakeFruit = info.plantIndex < outputContainer.myStacks.Length && outputContainer.myStacks[info.plantIndex].count >= 1; 
				
				if(plant.state == PlanterInstance.PlantState.Harvestable && canTakeFruit) {
					var inv = NetworkMessageRelay.GetInventoryForPlayer(sender);
					// The harvest is applied only if the sender's inventory accepts the unit.
					if(inv.AddResources(plant.plantId, 1)) {
						info.HarvestPlant();
						NetworkMessageRelay.instance.HarvestPlant(info);
					} else {
						success = false;
					}
				} else {
					success = false;
				}
			} else {
				success = false;
			}
		} else {
			success = false;
		}

		if(!success) {
			NetworkMessageRelay.instance.SendFailure(sender, this.actionID);
		}
		return success;
	}

	public HarvestPlantInfo info;
}
