/*
 * Conveyor build action that reuses the shared build-machine host path with its conveyor build
 * info, and charges resources per conveyor so vertical belts cost their height.
 */
using System.Collections.Generic;
using Mirror;
using UnityEngine;
using Multiplayer.Actions.NetworkActions;

public class ConveyorBuildAction : BuildMachineAction {
	
	public ConveyorBuildAction() : base(NetworkAction.NetworkActionType.BuildConveyor) { }

	public override List<NetworkInventorySlot> GetPlayerInventoryChanges() {
		return GetPlayerInventoryChanges(info);
	}

	public override NetworkActionInfo GetInfo() {
		return info;
	}

	public override bool ProcessOnHost(NetworkConnectionToClient sender) {
		return ProcessOnHost(info, sender);
	}

	/// <summary>
	/// Walks chainData and machineIds in step: each segment uses d.count ids starting at k, and
	/// only nonzero ids are charged, 1 each or d.height for vertical shapes. For example, one
	/// vertical segment with count 2, height 3 and ids {5, 0} costs 3.
	/// </summary>
	protected override int GetResourceUsageForValidatedMachines(NetworkBuildInfo buildInfo) {
		var i = 0;
		var ids = info.machineIds;
		if(ids != null) {

			int k = 0;
			for(int j = 0; j < info.chainData.Count; j++) {
				var d = info.chainData[j];

				for(int dC = 0; dC < d.count; dC++) {
					if(k >= ids.Count) {
						Debug.LogError($"Failed to count up to id {k}/{ids.Count}");
						break;
					}

					uint id = ids[k++];
					if(id != 0) {
					// the cost includes all spawned conveyors
						i += d.shape == ConveyorInstance.BeltShape.Vertical ? d.height : 1;
					}
				}

			}

		}
		return i;
	}

	public ConveyorBuildInfo info;
}
