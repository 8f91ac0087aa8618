/*
 * Network action for a single voxel hit. The host checks that the voxel's current material matches
 * the previousMaterial the client sent, and works out minBreakStrength itself. It then applies the
 * dig and hands rewards and follow-up prop damage to MOLEAction.PostTerrainManipulationHelper
 * before relaying the info. A material mismatch sends a failure instead.
 */
using Mirror;
using System;
using UnityEngine;

[Serializable]
public class HitVoxelAction : NetworkAction
{
    public HitVoxelInfo info;
    public int previousMaterial;

    public HitVoxelAction() : base(NetworkActionType.HitVoxel) { }

    public override NetworkActionInfo GetInfo()
    {
        return info;
    }

    public override void HandleResponse(bool success)
    {
        base.HandleResponse(success);

        if (!success)
        {
            Player.instance.audio.error.PlayRandomClip(true);
            UIManager.instance.hud.FlashInventoryFull();
        }
    }

    public override bool ProcessOnHost(NetworkConnectionToClient sender)
    {
        var material = VoxelManager.instance.GetVoxelType(info.coord);
        // -1 stands for no material at the coordinate, so a client that reports -1 for an empty
        // voxel still matches.
        int newMat = -1;
        if (material != null)
        {
            newMat = material.uniqueId;
            // Ore always gets 0, so the crack check in HitVoxelInfo passes for any dig power of
            // zero or more. Other materials use a hardness adjusted for this coordinate,
            // overriding whatever the client sent.
            info.minBreakStrength = material.isOre ? 0 : VoxelManager.instance.GetAdjustedVoxelHardness(info.coord, material.minBreakStrength);
        }

        bool success = previousMaterial == newMat;
        if (success)
        {
            var inventory = NetworkMessageRelay.GetInventoryForPlayer(sender);

            PlayerDigger.DigResultInfo digResultInfo = new PlayerDigger.DigResultInfo();
            digResultInfo.Init();
            info.HitVoxel(out bool madeChanges, ref digResultInfo);
            MOLEAction.PostTerrainManipulationHelper(sender, info.tick, madeChanges, ref digResultInfo);
            NetworkMessageRelay.instance.HitVoxel(info);
        }
        else
        {
            Debug.Log("Client attempted to operate on " + previousMaterial + ", but material actually " + newMat);
            NetworkMessageRelay.instance.SendFailure(sender, actionID);
        }

        return success;
    }
}
