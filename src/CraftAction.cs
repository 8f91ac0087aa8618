/*
 * Handles a player's craft request on the host. It picks the local or remote player's crafting
 * state, then either grants free-to-craft resources directly or runs a recursive craft into the
 * queue. On success it records the crafting quest hook and sends the queue info to a remote
 * sender; any failure is reported back with this action id.
 */
using Mirror;

[System.Serializable]
public class CraftAction : NetworkAction {
	public CraftAction() : base(NetworkActionType.Craft) { }

	public override NetworkActionInfo GetInfo() {
		return info;
	}

	public override bool ProcessOnHost(NetworkConnectionToClient sender) {
		var player = NetworkMessageRelay.GetPlayer(sender, out var localPlayer);
		PlayerCrafting crafting;
		if(localPlayer) {
			crafting = Player.instance.crafting;
		} else {
			crafting = player.serverCrafting;
		}
		var result = false;

		// A negative amount is rejected outright, while zero passes this check.
		if(this.amount < 0) {
			result = false;
		} else if(GameDefines.instance.IsResourceFreeToCraft(resID)) {
			var inv = NetworkMessageRelay.GetInventoryForPlayer(player, localPlayer);

			var info = SaveState.GetResInfoFromId(resID);
			var recipeID = GameDefines.instance.GetRecipeForDisplayResource(info.uniqueId);
			var recipe = GameDefines.instance.GetSchematicsRecipeDataById(recipeID);
			// Free resources skip crafting: the recipe's first output quantity times amount is
			// added, so output 2 and amount 3 adds 6.
			result = inv.AddResources(info, recipe.outputQuantities[0] * amount);

			if(result) {
				crafting.craftingQueue.SetInfo(ref this.info);
				PlayerQuestSystem.instance.OnCraftResource(info.uniqueId, 1);
				PlayerQuestSystem.instance.OnCraftResourceFromRaw(info.uniqueId);
			}
		} else {
			result = Process(crafting);
		}
		
		if(result) {
			PlayerQuestSystem.instance.IncrementInitiatedResourceCrafting(resID);
			// The local player already holds its queue state, so only remote senders get the
			// crafting response.
			if(!localPlayer) NetworkMessageRelay.instance.CraftResponse(sender, this.info);
		} else {
			NetworkMessageRelay.instance.SendFailure(sender, this.actionID);
		}

		return result;
	}

	bool Process(PlayerCrafting crafting) {
		// Clearing empties the queue and succeeds without crafting anything.
		if(this.clear) {
			crafting.craftingQueue.ClearQueue();
			crafting.craftingQueue.SetInfo(ref this.info);
			return true;
		} else {
			var res = SaveState.GetResInfoFromId(this.resID);
			PlayerCrafting.GetHandcraftingRecipe(res, out SchematicsRecipeData recipe);
			int outputCount = recipe.outputQuantities[0];

			var success = crafting.RecursiveCraft(res, this.amount*outputCount);
			crafting.craftingQueue.SetInfo(ref this.info);
			return success;
		}
	}

	public CraftInfo info;
	public bool clear;
	public int resID;
	public int amount;
}
