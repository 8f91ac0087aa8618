/*
 * Carries a crafting queue snapshot from the host; on a client it replaces the local player's
 * queue, main ingredient indices and current timer with it.
 */
using Mirror;

[System.Serializable]
public class CraftInfo : NetworkActionInfo {
	public override void ProcessOnClient() {
		Player.instance.crafting.craftingQueue.SetClientQueue(in newCraftingQueue, in mainIngIndices, _curTimer);
	}

	public override string ToString() => base.ToString()+" tick: "+tick+", timer: "+_curTimer+" queue length: "+(this.newCraftingQueue?.Length.ToString() ?? "null");

	public QueuedCraftable.ResCount[] newCraftingQueue;
	public int[] mainIngIndices;
	public float _curTimer;
}
