/*
 * Completes a resource gate on a client by looking it up from machineId. A gate this client cannot
 * find is logged and ignored.
 */
using Mirror;
using UnityEngine;

[System.Serializable] public class CompleteResourceGateInfo : NetworkActionInfo {
	public override void ProcessOnClient() {
		if(!MachineManager.instance.GetRefFromId(machineId, out MachineInstanceRef<ResourceGateInstance> unlockInstance)) {
			Debug.LogError($"Couldn't find resource gate for instance {machineId}");
			return;
		}
		MarkResourceGateComplete(ref unlockInstance.Get());
	}

	public void MarkResourceGateComplete(ref ResourceGateInstance resourceGate) {
		// The upgrade runs only when the gate's own resource check passes. If it fails, nothing
		// changes and no UI is refreshed.
		if(resourceGate.CheckForRequiredResources()) {
			resourceGate.ProcessUpgrade();
			if(UIManager.instance.productionTerminalMenu.isOpen) {
				UIManager.instance.productionTerminalMenu.HardRefresh();
			}
		}
	}

	public override string ToString() => base.ToString() + " CompleteResourceGateInfo: machineID: " + machineId + " unlockLevel: " + unlockLevel;

	public uint machineId;
	public int unlockLevel;
}
