/*
 * Network action for terrain-manipulator operations. The host validates the shape, applies the
 * edit, and then calls PostTerrainManipulationHelper before relaying the info so clients replay
 * the edit. The helper credits dug resources to the sender and reports hits on protected areas. It
 * also builds a HitDestructibleAction for props attached to modified voxels or modified directly,
 * and processes it on the host right away. HitVoxelAction uses the same helper.
 */
using Mirror;
using PropStreaming;
using System;
using System.Collections.Generic;
using UnityEngine;
using static MOLEActionInfo;

[Serializable]
public class MOLEAction : NetworkAction
{
    public MOLEActionInfo info;

    public MOLEAction() : base(NetworkActionType.MOLE) { }

    public override NetworkActionInfo GetInfo() => info;

    public override bool ProcessOnHost(NetworkConnectionToClient sender)
    {
        // Invalid mode and shape combinations are refused before any terrain is touched.
        bool success = info.ValidateMOLEShape();

        if (success)
        {
            PlayerDigger.DigResultInfo digResultInfo = new PlayerDigger.DigResultInfo();
            digResultInfo.Init();
            info.ManipulateTerrain(out bool madeChanges, ref digResultInfo);
            PostTerrainManipulationHelper(sender, info.tick, madeChanges, ref digResultInfo);
            NetworkMessageRelay.instance.MOLEAction(info);
        }
        else
        {
            NetworkMessageRelay.instance.SendFailure(sender, actionID);
        }

        return success;
    }

    public static void PostTerrainManipulationHelper(NetworkConnectionToClient sender, int tick, bool madeChanges, ref PlayerDigger.DigResultInfo digResultInfo)
    {
        if (digResultInfo.resourceCounts != null && digResultInfo.resourceCounts.Count > 0)
        {
            InventoryWrapper inventory = NetworkMessageRelay.GetInventoryForPlayer(sender);

            List<NetworkInventorySlot> inventoryChanges = new List<NetworkInventorySlot>();

            foreach (KeyValuePair<ResourceInfo, int> pair in digResultInfo.resourceCounts)
            {
                // Only pairs the inventory accepted are added to the list reported back to the
                // instigator.
                if (inventory.AddResources(pair.Key, pair.Value))
                {
                    inventoryChanges.Add(pair);
                }
            }

            //Send to instigator
            NetworkMessageRelay.instance.NotifyInventoryAdd(sender, inventoryChanges.ToArray());
        }

        if (digResultInfo.hitProtectedVoxel)
        {
            NetworkMessageRelay.instance.NotifyProtectedArea(sender);
        }

        // Prop damage runs only when the edit changed terrain; otherwise a warning is logged.
        if (madeChanges)
        {
            //Hold on to this to check for duplicates from terrain and associated props
            List<InstanceLookup> destructableLookups = new List<InstanceLookup>();

            //We are going to damage anything that gets exposed to air by an operation

            List<Vector3> impactPointsList = new List<Vector3>();

            float impactRadius = 1;
            // int.MaxValue is the largest strength the field can hold, so props exposed by the
            // edit get the strongest possible hit.
            int impactStrength = int.MaxValue;

            //Just stash something in here.  So if, you know, you have any floats at all or you know do your tick math right this will be accurate
            Vector3 impactPoint = Vector3.zero;

            if (digResultInfo.coordsModified != null && digResultInfo.coordsModified.Count > 0)
            {
                VoxelManager voxelManager = VoxelManager.instance;

                foreach (var coord in digResultInfo.coordsModified)
                {
                    if (voxelManager.GetAssociatedFrillsFromSurfaceVoxel(coord, out var associatedPropLookups))
                    {
                        // The impact point is the voxel's center; for example, coordinate (3,4,5)
                        // gives (3.5,4.5,5.5). Each associated prop gets this same point, which
                        // keeps impactPointsList aligned with destructableLookups.
                        impactPoint = (Vector3)coord + .5f * Vector3.one;

                        for (int i = 0; i < associatedPropLookups.Count; i++)
                        {
                            impactPointsList.Add(impactPoint);
                        }

                        destructableLookups.AddRange(associatedPropLookups);
                    }
                }
            }

            if (digResultInfo.propsModified != null && digResultInfo.propsModified.Count > 0)
            {
                PropManager propManager = PropManager.instance;

                foreach (var propLookup in digResultInfo.propsModified)
                {
                    // Props already collected through modified voxels are skipped, so each lookup
                    // appears only once; Contains does a linear search of the list.
                    if (!destructableLookups.Contains(propLookup) && propManager.GetPropData(in propLookup, out SpawnData data))
                    {
                        impactPoint = WELVEREL_Utils.GetPositionFast(data.matrix) + .5f * Vector3.one;
                        impactPointsList.Add(impactPoint);
                        destructableLookups.Add(propLookup);
                    }
                }
            }

            if (destructableLookups.Count > 0)
            {
                // The actionID and actionType are copied from a new HitDestructibleAction so the
                // info matches that action.
                var newInfo = new HitDestructibleAction();

                var propInfo = new HitDestructibleInfo()
                {
                    tick = tick,

                    actionID = newInfo.actionID,
                    actionType = newInfo.actionType,

                    hitStrength = impactStrength,
                    impactPos = impactPointsList.ToArray(),
                    impactRadius = impactRadius,
                    propLookups = destructableLookups.ToArray()
                };

                newInfo.info = propInfo;

                // This runs in the same call on the host with the instigator as sender, so that
                // player gets any reward or failure messages. HitDestructibleAction then relays
                // the hit to clients.
                newInfo.ProcessOnHost(sender);
            }
        }
        else
        {
            Debug.LogWarning("Attempted to use terrain manipulator with a valid action but nothing happened!");
        }
    }
}
