/*
 * Payload for a single voxel hit. HitVoxel digs at the voxel coordinate and, when nothing was
 * removed, draws cracks instead, reading the integrity stored in PendingVoxelChanges. The host and
 * clients both run it.
 */
using Mirror;
using NaughtyAttributes;
using System;
using UnityEngine;

[Serializable]
public class HitVoxelInfo : NetworkActionInfo
{
    public int digPower;
    public int minBreakStrength;
    public int miningTier;
    public Vector3Int coord;

    public override void ProcessOnClient()
    {
        PlayerDigger.DigResultInfo digResultInfo = new PlayerDigger.DigResultInfo();
        digResultInfo.Init();
        HitVoxel(out bool madeChanges, ref digResultInfo);
    }

    public void HitVoxel(out bool madeChanges, ref PlayerDigger.DigResultInfo digResultInfo)
    {
        madeChanges = PlayerDigger.instance.DigArea(WELVEREL_Utils.FromVoxel(coord), 0, false, digPower, miningTier, true, ref digResultInfo, true);

        if (!madeChanges)
        {
            // Cracks are drawn only when this dig power reaches the minimum break strength. They
            // use the integrity and material recorded for the coordinate.
            if (minBreakStrength <= digPower)
            {
                ref var coordStatus = ref PendingVoxelChanges.instance.GetCoordStatus(coord);
                VoxelMaterial material = VoxelManager.GetVoxMatFromBiomeIndex(coordStatus.curVoxType);
                VoxelManager.instance.cracksManager.SetCracks(coord, coordStatus.integrity, material);
            }
        }
    }

    public override string ToString()
    {
        return base.ToString() + "HitVoxelInfo: tick: " + tick + ", coord: " + coord + ", digPower: " + digPower + ", miningTier: " + miningTier;
    }
}
