using Mirror;

/*
	Controls networked action flow so the server isn't being spammed asynchronously trying to action scripts whilst other networked actions are being queued up.
	
	As an example, if two clients try moving the same networkedStation object, the first networkAction might set the playerID near the end of its method, then the second action might see the object is occupied (based on playerID) and override the player in an unpredictable fashion before the first udpate's action can even pivot the station and construct an offset.
	
	To fix this, we need to *FULLY* resolve a server-sent action before queueing a new one, which guarantees a full-update datachannel communication sequence and event ordering on the client side for each action (since action data is the only thing being got, and its guaranteed to add new actions to the end of the queue until its emptied)
*/

public class EnqueuedNetworkAction {
	/// <summary>
	/// Records the client that sent the action so it can be resolved later in queue order, one
	/// action at a time.
	/// </summary>
	public NetworkConnectionToClient sender;
	public NetworkAction action;
	
	public EnqueuedNetworkAction(NetworkAction action, NetworkConnectionToClient sender) {
		this.action = action;
		this.sender = sender;
	}
}
