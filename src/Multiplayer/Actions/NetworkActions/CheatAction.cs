/*
 * Runs cheat requests on the host. Some keys grant stacks of items to the inventory resolved for
 * the sender. Other keys are tech or zone cheats that the host applies through
 * CheatInfo.ProcessOnClient and then broadcasts. A non-None cheatCode is applied and broadcast
 * separately, after the key switch.
 */
using Multiplayer.Actions;
using UnityEngine;

namespace Multiplayer.Actions.NetworkActions
{
    [System.Serializable]
    public class CheatAction : NetworkAction
    {
        public CheatInfo info;
        public CheatAction() : base(NetworkActionType.Cheat)
        {
            
        }

        public override NetworkActionInfo GetInfo()
        {
            return info;
        }

        public override bool ProcessOnHost(Mirror.NetworkConnectionToClient sender)
        {
            bool success = true;

            var hostInventory = NetworkMessageRelay.GetInventoryForPlayer(sender);
            switch (info.keyPressed)
            {
                case KeyCode.O:
                    TechTreeState.instance.RefreshKnownResources();
                    GameDefines gameDefines = GameDefines.instance;
                    foreach (ResourceInfo resource in TechTreeState.instance.knownResources)
                    {
                        SchematicsRecipeData recipe = gameDefines.GetSchematicsRecipeDataById(gameDefines.GetRecipeForDisplayResource(resource.uniqueId));
                        if (recipe == null || recipe.craftingMethod == CraftingMethod.Uncraftable || recipe.craftingMethod == CraftingMethod.Thresher)
                        {
                            hostInventory.AddResources(resource, resource.maxStackCount);
                        }
                    }
                    break;
                case KeyCode.I:
                    TechTreeState.instance.RefreshKnownResources();
                    foreach (SchematicsRecipeData recipe in TechTreeState.instance.knownRecipes)
                    {
                        if (recipe.craftingMethod == CraftingMethod.Smelter)
                        {
                            hostInventory.AddResources(recipe.outputTypes[0], recipe.outputTypes[0].maxStackCount);
                        }
                    }
                    break;
                case KeyCode.A:
                case KeyCode.D:
                case KeyCode.S:
                case KeyCode.U:
                case KeyCode.Z:
                    // The host applies these cheats to itself first, then relays the same info to
                    // every client.
                    info.ProcessOnClient();
                    NetworkMessageRelay.instance.Cheat(info);
                    break;
                default:
                    // Only an unhandled key sets the return to false. The cheatCode block below
                    // still runs.
                    success = false;
                    break;
            }
            
            // send out to everybody
            if (info.cheatCode != CheatInfo.ECheatCode.None)
            {
                // This runs whatever keyPressed was, so a request with key A and a cheat code goes
                // through ProcessOnClient and the broadcast twice.
                info.ProcessOnClient();   
                NetworkMessageRelay.instance.Cheat(info);
            }

            return success;
        }
    }
}
