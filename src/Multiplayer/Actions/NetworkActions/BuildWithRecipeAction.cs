/*
 * Wraps a BuildWithRecipeInfo so the shared BuildMachineAction logic can run it. The
 * inventory-change preview and host processing both just pass the stored info to the base
 * overloads.
 */
using System;
using System.Collections.Generic;
using Multiplayer.Actions;
using UnityEngine;

namespace Multiplayer.Actions.NetworkActions
{
    [Serializable]
    public class BuildWithRecipeAction : BuildMachineAction
    {
        /// <summary>
        /// The same instance is returned by GetInfo and passed to the base host logic, which sets
        /// its recipeId.
        /// </summary>
        public BuildWithRecipeInfo info;
        
        public BuildWithRecipeAction() : base(NetworkActionType.BuildWithRecipe)
        {
            
        }
        
        public BuildWithRecipeAction(BuildWithRecipeInfo info) : base(NetworkActionType.BuildWithRecipe)
        {
            this.info = info;
        }

        /// <summary>
        /// Goes through the base cache, so only the first call actually computes the changes.
        /// </summary>
        public override List<NetworkInventorySlot> GetPlayerInventoryChanges()
        {
            return GetPlayerInventoryChanges(info);
        }

        public override NetworkActionInfo GetInfo()
        {
            return info;
        }

        public override bool ProcessOnHost(Mirror.NetworkConnectionToClient sender)
        {
            return ProcessOnHost(info, sender);
        }
    }
}
