/*
 * Handles a detonation on the host. After every listed charge passes the shape check, it records
 * the voxel material each charge faces and runs the explosion with the shared post-dig handling.
 * It fires a quest event for faced materials that failed to dig, broadcasts the info, and only
 * then deconstructs the charges. A failed check sends a failure instead.
 */
using System.Collections.Generic;
using Mirror;
using UnityEngine;

[System.Serializable]
public class ExplodeAction : NetworkAction {
	public ExplodeAction() : base(NetworkActionType.Explode) { }

	public override NetworkActionInfo GetInfo() {
		return info;
	}

	public override bool ProcessOnHost(NetworkConnectionToClient sender) {
		bool success = info.ValidateExplosionShape();
		if(success) {
			var materialsWithChargesOnThem = new HashSet<VoxelMaterial>();

			var results = new PlayerDigger.DigResultInfo { };
			results.Init();

			foreach(var explodeID in info.explosiveIDs) {
				if(MachineManager.instance.GetRefFromId<ExplosiveInstance>(explodeID, out var charge)) {
					// The voxel one step from the charge's grid centre along its blast direction
					// is taken as the material the charge sits on.
					var voxelMat = VoxelManager.instance.GetVoxelType(charge.gridInfo.Center + charge.Get().blastDirection);
					if(voxelMat != null) {
						materialsWithChargesOnThem.Add(voxelMat);
					}
                }
            }

			info.Explode(out success, ref results);
			MOLEAction.PostTerrainManipulationHelper(sender, info.tick, success, ref results);

			// Quest trigger from crumble
			foreach(var v in results.materialsFailedToDig) {
				if(materialsWithChargesOnThem.Contains(v)) {
					PlayerQuestSystem.instance.OnFailToMineMaterialWithCharge(v);
				}
			}
			
			NetworkMessageRelay.instance.ExplodeAction(info);

			// consume the explosive
			foreach(var explodeID in info.explosiveIDs) {
				// Charges are removed only after Explode, which needs them to exist to read their
				// settings.
				if(!MachineManager.instance.GetRefFromId<ExplosiveInstance>(explodeID, out var charge)) {
					Debug.LogError($"Couldn't find charge to explode for id {explodeID}");
					continue;
				}

				charge.Deconstruct();
			}
		} else {
			NetworkMessageRelay.instance.SendFailure(sender, this.actionID);
		}

		return success;
	}

	public ExplodeActionInfo info;
}
