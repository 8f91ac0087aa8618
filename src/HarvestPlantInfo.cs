/// <summary>
/// Applies a harvest on host and clients. It empties the plant slot, removes a single unit from the
/// output slot with the same index, and refreshes the planter UI if it is open. An unknown machine
/// id is ignored.
/// </summary>
[System.Serializable]
public class HarvestPlantInfo : NetworkActionInfo {
	public override void ProcessOnClient() {
		HarvestPlant();
	}

	public void HarvestPlant() {
		if(!MachineManager.instance.GetRefFromId(machineID, out var machine)) {
			return;
		}
		
		ref var planter = ref machine.Cast<PlanterInstance>().Get();
		planter.plantSlots[this.plantIndex].MakeEmpty();
		planter.GetOutputInventory().RemoveResourcesFromSlot(plantIndex, SlotTransferMode.Single);

		if(UIManager.instance.IsMenuOpen(UIManager.instance.planterUI)) {
			UIManager.instance.planterUI.Refresh(true);
		}
	}

	public override string ToString() => base.ToString() +" HarvestPlantInfo: tick: "+tick+", machineID: "+machineID+", plantIndex: "+plantIndex;

	public uint machineID;
	public int plantIndex;
}
