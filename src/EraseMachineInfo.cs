/*
 * Erases machines by id on clients: damaged ones are repaired first, every machine found is
 * deconstructed, and unknown ids are logged and skipped.
 */
using Mirror;
using UnityEngine;

[System.Serializable]
public class EraseMachineInfo : NetworkActionInfo {
	public override void ProcessOnClient() {
		foreach(var machineID in machineIDs) {
			if(MachineManager.instance.GetRefFromId(machineID, out var gristMill)) {

				if(gristMill.IsDamaged) {
					gristMill.Repair();
				}
				gristMill.Deconstruct();
			} else {
				Debug.LogError($"Couldn't find machine to erase with id {machineID}");

			}
		}

	}

	/// <summary>
	/// Only the first id is shown, with a note when there are more.
	/// </summary>
	public override string ToString() => base.ToString() + "EraseMachineInfo: tick: " +tick +", machineIDs: "+(machineIDs.Length > 0?machineIDs[0].ToString():"none")+(machineIDs.Length > 1?" and others.":"");

	public uint[] machineIDs;
}
