/*
 * Deactivates a tech by unlockID through the tech tree state, and writes a system log entry with
 * the sender's name only if that succeeds; used by both host and client.
 */
using UnityEngine;

[System.Serializable]
public class DeactivateTechInfo : NetworkActionInfo {
	public override void ProcessOnClient() {
		DeactivateTech();
	}

	public bool DeactivateTech() {
		if(TechTreeState.instance.DeactivateTech(unlockID)) {
			UIManager.instance.systemLog.OnTechActive(unlockID, senderDisplayNameRichText);
			return true;
		}
		return false;
	}

	public override string ToString() => base.ToString() + "DeactivateTechInfo: unlockID: "+unlockID;

	public int unlockID;
}
