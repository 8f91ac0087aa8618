/*
 * Describes a shot sent from the shooter to the host and from the host to clients. The hit type
 * decides how hitData is read: as a hit player's net ID or as a hit voxel's unique ID. The
 * properties below parse it for either case. On clients that are not the host, ProcessOnClient
 * reapplies the hit and adopts the host's runtime state. Every receiver except the shooter draws
 * the shot.
 */
using System;
using UnityEngine;

[Serializable]
public class ShootInfo : NetworkActionInfo
{
    public enum EHitType : ushort
    {
        NoHit = 0,
        DefaultHit = 1,
        Player = 2,
        Voxel = 3,
        Water = 4,
    }

    public EHitType hitType;

    public Vector3 origin;

    public Vector3 target;

    public Vector3 hitNormal;

    // only valid for Player and Voxel hit types
    // for Player: net id of the hit player, converted to a string
    // for Voxel: Unique id of the hit voxel
    public string hitData;

    public Vector3 playerHitPosition;

    public uint shooterNetId;
    public MultiplayerGameState.GameRuntimeState updatedRuntimeState;

    /// <summary>
    /// This relies on NoHit being 0 and every hit type having a larger value.
    /// </summary>
    public bool DidHitAnything => hitType > 0;
    public bool DidHitPlayer => hitType == EHitType.Player;
    public bool DidHitVoxel => hitType == EHitType.Voxel;
    public bool DidHitWater => hitType == EHitType.Water;
    public bool IsLocalPlayerHit
    {
        get
        {
            if (DidHitPlayer)
            {
                // This is a string comparison, so hitData must match netId.ToString() exactly; for
                // example, "42" matches net ID 42.
                return hitData == Player.instance.networkedPlayer.netId.ToString();
            }
            return false;
        }
    }

    public uint TargetPlayerHitNetId
    {
        get
        {
            if (DidHitPlayer)
            {
                // Returns 0 for non-player hits and for hitData that is not a valid uint, such as
                // null or "abc".
                if (uint.TryParse(hitData, out var netId))
                {
                    return netId;
                }
            }
            return 0u;
        }
    }

    /// <summary>
    /// Non-voxel hits give -1. For a voxel hit, int.Parse throws if hitData is null or not an
    /// integer.
    /// </summary>
    public int HitVoxelUniqueId => DidHitVoxel ? int.Parse(hitData) : -1;

    public override void ProcessOnClient()
    {
        if (!GameState.instance.isHost)
        {
            // Provide results to clients so they can update health
            if (DidHitAnything)
            {
                MultiplayerGameState.instance.OnShotHit(this);
            }
            MultiplayerGameState.instance.Client_UpdateStateFromHost(updatedRuntimeState);
        }

        // The shooter's own client skips ShowShot when this relayed info arrives.
        if (shooterNetId != Player.instance.networkedPlayer.netId)
        {
            LaserGun.ShowShot(this);
        }
    }

    public override string ToString()
    {
        return $"{base.ToString()} ShootInfo: tick:{tick}. hitType={hitType}. origin={origin:N2}. target={target:N2}. hitData={hitData}.";
    }
}
