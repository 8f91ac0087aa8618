/*
 * Deactivates a tech on the host. On success it broadcasts the info and refreshes the tech tree
 * sidebar when a UI manager exists; on failure it sends a failure for this action id.
 */
using Mirror;

[System.Serializable]
public class DeactivateTechAction : NetworkAction {
	public DeactivateTechAction() : base(NetworkActionType.DeactivateTech) { }

	public override NetworkActionInfo GetInfo() {
		return info;
	}

	public override bool ProcessOnHost(NetworkConnectionToClient sender) {
		var success = info.DeactivateTech();
		if(success) {
			NetworkMessageRelay.instance.DeactivateTech(info);

			if(UIManager.instance != null){
				UIManager.instance.techTreeMenu.RefreshSidebarInfo(info.unlockID);
				return success;
			}
		} else {
			NetworkMessageRelay.instance.SendFailure(sender, this.actionID);
		}

		return success;
	}

	public DeactivateTechInfo info;
}
