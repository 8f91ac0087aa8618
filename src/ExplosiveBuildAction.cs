/*
 * Explosive build action that reuses the shared build-machine host path with its explosive build
 * info, clearing destroyPropsOnBuild before each host-side build.
 */
using System.Collections.Generic;
using Mirror;
using UnityEngine;
using Multiplayer.Actions.NetworkActions;

public class ExplosiveBuildAction : BuildMachineAction {

	public ExplosiveBuildAction() : base(NetworkActionType.BuildExplosive) { }

	public override List<NetworkInventorySlot> GetPlayerInventoryChanges() {
		return GetPlayerInventoryChanges(info);
	}

	public override NetworkActionInfo GetInfo() => info;

	public override bool ProcessOnHost(NetworkConnectionToClient sender) {
		this.destroyPropsOnBuild = false;
		return ProcessOnHost(info, sender);
	}

	public ExplosiveBuildInfo info;
}
