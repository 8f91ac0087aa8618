/*
 * Runs a machine build request on the host for any build-info kind. ProcessOnHost first fills in
 * the cost amount, owner and recipe on the info. It then checks resources and builds, and on
 * failure only sends a failure back. On success it collects the grid cells of the built machines,
 * destroys props tied to those cells, and charges the player's inventory, with mass transit
 * splitting the charge between two resource types. Last, it broadcasts the build. Subclasses
 * supply the info and can override the resource check and the validated-usage count.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mirror;
using PropStreaming;
using UnityEngine;

namespace Multiplayer.Actions.NetworkActions
{
    [Serializable]
    public abstract class BuildMachineAction : NetworkAction
    {
        /// <summary>
        /// Resource charged per build. It is compared with the mass transit cable id to choose how
        /// the charge is split.
        /// </summary>
        public int resourceCostID;
        /// <summary>
        /// This is an estimate at first. Multi-builds overwrite it with GetQuantityToBuild, and the
        /// charge step can overwrite it again with the count of validated machines.
        /// </summary>
        public int resourceCostAmount;
        public int recipeId;
        /// <summary>
        /// When false, the prop-clearing pass after a successful build is skipped.
        /// </summary>
        public bool destroyPropsOnBuild = true;

        public BuildMachineAction(NetworkActionType actionType) : base(actionType)
        {

        }

        /// <summary>
        /// The result is cached in playerChanges, so later calls return the first list whatever
        /// info they pass. HasResources receives the list to fill instead of removing anything.
        /// </summary>
        public List<NetworkInventorySlot> GetPlayerInventoryChanges(NetworkBuildInfo info)
        {
            if (playerChanges != null)
                return playerChanges;
            
            playerChanges = new List<NetworkInventorySlot>();
            if (info is MultiBuildInfo multiInfo)
            {
                resourceCostAmount = multiInfo.GetQuantityToBuild();
            }
            Player.instance.inventory.HasResources(resourceCostID, resourceCostAmount, playerChanges);

            return playerChanges;
        }
        
        /// <summary>
        /// Cheating short-circuits, so no inventory check happens at all for a host with infinite
        /// crafting.
        /// </summary>
        public virtual bool CheckForResources(NetworkedPlayer player, bool isHost, bool cheating, bool actuallyTake = false)
        {
            InventoryWrapper inventory = NetworkMessageRelay.GetInventoryForPlayer(player, isHost);
            return cheating || inventory.HasResources(resourceCostID, resourceCostAmount);
        }

        public bool ProcessOnHost(NetworkBuildInfo info, Mirror.NetworkConnectionToClient sender)
        {
            NetworkedPlayer player = NetworkMessageRelay.GetPlayer(sender, out var isHost);
            // Only the host can cheat, because a client's infiniteCrafting flag is never
            // consulted.
            bool cheating = isHost && Player.instance.cheats.infiniteCrafting;

            if (info is MultiBuildInfo multiInfo)
            {
                // This must happen before CheckForResources, so that the check and the later
                // charge use the real quantity rather than the serialized estimate.
                resourceCostAmount = multiInfo.GetQuantityToBuild();

                if (multiInfo is ConveyorBuildInfo cbi)
                {
                    // The owner comes from the connection that sent the request, not from anything
                    // the client filled in.
                    cbi.ownerID = player.NetworkID;
                }
            }

            if (info is SimpleBuildInfo simpleInfo)
            {
                // BuildWithRecipeInfo also matches here, since it derives from SimpleBuildInfo.
                simpleInfo.recipeId = recipeId;
            }
            
            // The && means the build is attempted only when resources suffice. Resources are
            // checked here but removed only after the build succeeds.
            bool success = CheckForResources(player, isHost, cheating) && Player.instance.builder.BuildFromNetworkData(info, false);

            if (!success)
            {
                // Nothing is charged or broadcast on this path.
                NetworkMessageRelay.instance.SendFailure(sender, actionID);
            }
            else
            {
                // coords collects the grid cells of every built machine for obstruction props.
                // occupiedSurfaceCoords keeps only the cells of floors, for surface props.
                List<Vector3Int> coords = new List<Vector3Int>();
                List<Vector3Int> occupiedSurfaceCoords = new List<Vector3Int>();
                List<uint> ids = new List<uint>();
                if (info is MultiBuildInfo multi)
                {
                    ids = multi.machineIds;
                }
                else if (info is SimpleBuildInfo simple)
                {
                    // This branch also catches BuildWithRecipeInfo, because it is a
                    // SimpleBuildInfo.
                    ids.Add(simple.machineId);
                }
                else if (info is BuildWithRecipeInfo buildWithRecipeInfo)
                {
                    ids.Add(buildWithRecipeInfo.machineId);
                }
                else if (info is MassTransitChainBuildInfo mtci)
                {
                    ids = mtci.machineIds;
                }
                else
                {
                    // ids stays empty, so no coords are gathered and no props are destroyed for
                    // this build.
                    Debug.LogWarning("Unknown machine IDs for build info " + info);
                }

                foreach (uint id in ids)
                {
                    // Ids that no longer resolve to a valid machine, such as 0 entries for failed
                    // pieces, are skipped.
                    if (MachineManager.instance.GetGenericRefFromId(id, out var machineRef) && machineRef.IsValid())
                    {
                        // coords is passed by ref and shared across every id in the loop.
                        GridManager.instance.GetCoordsForObj(machineRef, ref coords);
                        // Floors feed both lists: their cells are checked for surface frills as
                        // well as obstruction frills.
                        if (machineRef.typeIndex == MachineTypeEnum.Floor)
                        {
                            occupiedSurfaceCoords.AddRange(coords);
                        }
                    }
                }

                if (destroyPropsOnBuild)
                {
                    List<Vector3> propsPositions = new List<Vector3>();
                    List<InstanceLookup> propsToDestroy = new List<InstanceLookup>();
                    float radiusToDestroyProps = 1f;
                    // Max-int damage inside a radius of 1 ensures that one hit destroys every
                    // collected prop.
                    int damage = Int32.MaxValue;
                    
                    // find any rocks and other props included in the chunk spawn needed for the surface blocks built
                    foreach (Vector3Int coord in occupiedSurfaceCoords)
                    {
                        if (VoxelManager.instance.GetAssociatedFrillsFromSurfaceVoxel(coord, out var frills))
                        {
                            // Each frill is paired by index with the center of the voxel it came
                            // from. A cell at (2,0,5) gives an impact point of (2.5,0.5,5.5).
                            Vector3 center = coord + 0.5f * Vector3.one;
                            foreach (var frill in frills)
                            {
                                propsPositions.Add(center);
                                propsToDestroy.Add(frill);
                            }
                        }
                    }
                
                    // find any rocks and other props included in the obstruction chunk spawn needed by the machine built
                    foreach (Vector3Int coord in coords)
                    {
                        if (GridManager.instance.GetAssociatedFrillsFromObstructionVoxel(coord, out var frills))
                        {
                            Vector3 center = coord + 0.5f * Vector3.one;
                            foreach (var frill in frills)
                            {
                                propsPositions.Add(center);
                                propsToDestroy.Add(frill);
                            }
                        }
                    }

                    // infinitely hit each collected prop to ensure destruction happens insta-fast
                    if (propsToDestroy.Count > 0)
                    {
                        // A fresh hit action carries the build's tick and is run on the host right
                        // away under the same sender, instead of being queued.
                        HitDestructibleAction hitAction = new();
                        HitDestructibleInfo hitInfo = new HitDestructibleInfo()
                        {
                            tick = info.tick,
                            actionID = hitAction.actionID,
                            actionType =  hitAction.actionType,
                            hitStrength = damage,
                            impactPos = propsPositions.ToArray(),
                            impactRadius = radiusToDestroyProps,
                            propLookups = propsToDestroy.ToArray()
                        };
                        hitAction.info = hitInfo;
                        hitAction.ProcessOnHost(sender);    
                    }
                }

                // A cheating host builds for free, so every deduction below is skipped.
                if (!cheating)
                {
                    int cableTypeID = Player.instance.builder.MassTransitCableId;
                    // The split charge applies only when the primary cost is not the cable itself.
                    // If the player builds with cables as the cost, the else branch charges them
                    // like any other build.
                    bool isMassTransitWithCables = (info is MassTransitBuildInfo || info is MassTransitChainBuildInfo) && resourceCostID != cableTypeID;
                    if (isMassTransitWithCables)
                    {
                        var inventoryForPlayer = NetworkMessageRelay.GetInventoryForPlayer(player, isHost);
                        // The primary resource is charged at the full resourceCostAmount here,
                        // without the validated-machine correction used in the else branch.
                        inventoryForPlayer.TryRemoveResources(resourceCostID, resourceCostAmount);
                    
                        // separate removal of resources for cable count for mass transit as they utilize 2 resource types
                        int cablesUsedForCount = 0;
                        if (info is MassTransitBuildInfo mtbi)
                        {
                            cablesUsedForCount = mtbi.cableIds.Count;
                            if (mtbi.erasedCableId != 0)
                            {
                                // An erased cable is replaced rather than newly used, so one fewer
                                // is charged. Three cable ids with one erased cost 2 cables.
                                cablesUsedForCount--;
                            }
                        }
                        else if(info is MassTransitChainBuildInfo mtci)
                        {
                            cablesUsedForCount = mtci.cableIds.Count;
                        }

                        if (cablesUsedForCount > 0)
                        {
                            inventoryForPlayer.TryRemoveResources(cableTypeID, cablesUsedForCount);   
                        }
                    }
                    else
                    {
                        // The result is -1 for info kinds other than multi and chain builds, and 0
                        // when no ids survived. Both leave the estimate in place. With an estimate
                        // of 5 and 4 non-zero ids, the warning fires and 4 is charged.
                        int numValidatedMachines = GetResourceUsageForValidatedMachines(info);
                        if (numValidatedMachines > 0)
                        {
                            if (resourceCostAmount != numValidatedMachines)
                            {
                                Debug.LogWarning($"Estimated amount constructed doesn't match actual amount! Estimated: {resourceCostAmount}, Actual: {numValidatedMachines}");
                            }

                            resourceCostAmount = numValidatedMachines;
                        }
                        
                        NetworkMessageRelay.GetInventoryForPlayer(player, isHost).TryRemoveResources(resourceCostID, resourceCostAmount);
                    }
                }
            
                // The broadcast goes out only after the charge, and only on success.
                NetworkMessageRelay.instance.SendBuildMachine(info);
            }

            return success;
        }

        /// <summary>
        /// The virtual hook lets subclasses count the resources used differently. By default it
        /// counts the non-zero machine ids.
        /// </summary>
        protected virtual int GetResourceUsageForValidatedMachines(NetworkBuildInfo info)
        {
            return GetNumValidMachineIDs(info);
        }

        private int GetNumValidMachineIDs(NetworkBuildInfo info)
        {
            int num = 0;
            List<uint> allMachineIDs;
            if (info is MultiBuildInfo multi)
            {
                allMachineIDs = multi.machineIds;
            }
            else if (info is MassTransitChainBuildInfo mtci)
            {
                allMachineIDs = mtci.machineIds;
            }
            else
            {
                // -1 marks "not countable" for single builds, unlike a real count of 0.
                return -1;
            }
            
            if (allMachineIDs != null)
            {
                for (int i = 0; i < allMachineIDs.Count; i++)
                {
                    // A 0 id stands for a piece that was not built, so it is not charged. A null
                    // list yields 0.
                    if (allMachineIDs[i] != 0)
                    {
                        num++;
                    }
                }    
            }

            return num;
        }
    }
}
