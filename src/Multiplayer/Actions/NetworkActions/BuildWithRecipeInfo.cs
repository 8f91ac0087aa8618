/*
 * Build info for a single machine that also carries a recipe, and it selects the default machine
 * builder. The copy constructor and Clone copy only type, position, rotation, id and recipe.
 * Clients apply it by building directly from the network data.
 */
using System;
using UnityEngine;

namespace Multiplayer.Actions.NetworkActions
{
    [Serializable]
    public class BuildWithRecipeInfo : SimpleBuildInfo
    {
        public int recipe;

        /// <summary>
        /// This fixed override decides which builder handles this info kind.
        /// </summary>
        public override BuilderInfo.BuilderType builderType
        {
            get { return BuilderInfo.BuilderType.MachineInstanceDefaultBuilder; }
        }

        public BuildWithRecipeInfo()
        {
        }

        /// <summary>
        /// Fields not listed here, such as tick or recipeId, keep their defaults. minGridPos is
        /// rebuilt as a new vector from the source components.
        /// </summary>
        public BuildWithRecipeInfo(SimpleBuildInfo info, int recipe)
        {
            this.machineType = info.machineType;
            this.minGridPos = new Vector3Int(info.minGridPos.x, info.minGridPos.y, info.minGridPos.z);
            this.rotation = info.rotation;
            this.machineId = info.machineId;
            this.recipe = recipe;
        }

        public override void ProcessOnClient()
        {
            // The client passes true, where the host's BuildMachineAction passes false for the
            // same call.
            Player.instance.builder.BuildFromNetworkData(this, true);
        }

        /// <summary>
        /// Mirrors the copy constructor, so the recipe survives but unlisted base fields do not.
        /// </summary>
        public override NetworkBuildInfo Clone()
        {
            return new BuildWithRecipeInfo()
            {
                machineType = machineType,
                minGridPos = new Vector3Int(minGridPos.x, minGridPos.y, minGridPos.z),
                rotation = rotation,
                machineId = machineId,
                recipe = recipe
            };
        }

        public override string ToString()
        {
            return base.ToString() + " defaultRecipe: " + recipe;
        }
    }
}
