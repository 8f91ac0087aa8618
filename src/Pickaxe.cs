/*
 * A pickaxe whose OnSwing plays the swing sound and whose OnImpact does the work when the blade
 * lands. On impact it reuses the first-person camera hit, then damages a live destructible prop,
 * digs a voxel, or only plays a fitting sound. Prop and voxel damage are sent as network actions
 * rather than applied here. Strength and mining tier come from PickaxeInfo or a cheat, and
 * ShowRubbleSpawn plays break effects at a given position.
 */
using UnityEngine;
using Mirror;
using System.Collections.Generic;
using Rewired;
using PropStreaming;

public class Pickaxe : Equipment
{
    public string customName = "hello";
    /// <summary>
    /// Maximum camera-hit distance for an impact to count, also exposed as maxRange.
    /// </summary>
    [SerializeField] private float range = 9;
    [SerializeField] private Transform effectsXfm;
    [SerializeField] private GameObject decal1;
    [SerializeField] private GameObject decal2;
    [SerializeField] private ParticleSystem impactBurst;
    [SerializeField] private ParticleSystem rubble;

    [SerializeField] private FMODAudioSource impactSoundParams;
    [SerializeField] private FMODAudioSource breakSoundParams;

    public float maxRange => range;

    /// <summary>
    /// Dig power compared against voxel and prop break strength; the ultra cheat forces 100, and an
    /// info that is not a PickaxeInfo falls back to 1.
    /// </summary>
    public int strength =>
        Player.instance.cheats.ultraPickaxe ? 100 :
        (info is PickaxeInfo pInfo ? pInfo.digPower : 1);

    /// <summary>
    /// Tier compared against an ore's required mining tier, with the same cheat and fallback as
    /// strength.
    /// </summary>
    public int miningTier => 
        Player.instance.cheats.ultraPickaxe ? 100 :
        (info is PickaxeInfo pInfo ? pInfo.machineTier : 1);

    protected override void OnUpdate() { }

    /// <summary>
    /// Releases both FMOD sources immediately so neither keeps playing after the pickaxe is
    /// destroyed.
    /// </summary>
    private void OnDestroy()
    {
        impactSoundParams.Destroy(FMOD.Studio.STOP_MODE.IMMEDIATE);
        breakSoundParams.Destroy(FMOD.Studio.STOP_MODE.IMMEDIATE);
    }

    public void OnSwing()
    {
        Player.instance.audio.pickaxeSwing.PlayRandomClip(true);
    }

    public void OnImpact()
    {
        // Uses the controller's latest camera hit; no hit, or a hit beyond range, does nothing.
        var hit = Player.instance.fpcontroller.camHit;
        if (!Player.instance.fpcontroller.hasCamHit || hit.distance > range) 
            return;

        var startPoint = Player.instance.cam.transform.position;
        var impactDir = (hit.point - startPoint).normalized;
        // The voxel comes from its own ray from the camera toward the hit point. That ray also
        // yields the voxel index used for the protection, hardness and water checks.
        VoxelMaterial voxel = VoxelManager.instance.GetStruckVoxelPoint(new Ray(startPoint, impactDir), out Vector3Int voxelIndex);

        bool voxelModifiable = VoxelManager.instance.CanModifyVoxelAt(voxelIndex);
        // A Frobbable-tagged collider takes the prop path; every other collider takes the voxel,
        // machine or fallback path.
        bool unique = hit.collider.CompareTag("Frobbable");
        if (unique)
        {
            // Handle Pickaxe hits
            var frob = hit.collider.GetComponent<Frobbable>();
            // Only live props react; a missing component or a dead prop gives no feedback.
            if (frob != null && PropManager.instance.GetPropState(frob.lookup, out var state) && state.isAlive)
            {
                // Props that cannot be broken but can be scanned flash the need-scanner hint and
                // still go on to the sound checks below.
                if (PropManager.instance.GetFrobbableData(frob.lookup.typeID, out var fData) &&
                    !fData.isDestructible && fData.isScannable)
                {
                    UIManager.instance.hud.FlashNeedScanner();
                }

                if (PropManager.instance.GetDestructibleData(frob.lookup, out var dData))
                {
                    // Break strength is compared with strength directly; for example,
                    // minBreakStrength 3 with strength 2 only plays the impact sound.
                    if (dData.minBreakStrength <= strength)
                    {
                        // The prop is not damaged here; the hit is only sent, with one impact
                        // point and radius 1.
                        var action = new HitDestructibleAction() { info = new HitDestructibleInfo()
                        {
                            hitStrength = strength,
                            impactPos = new[] { hit.point },
                            impactRadius = 1,
                            propLookups = new[] { frob.lookup },
                        }};
                        NetworkMessageRelay.instance.SendNetworkAction(action);

                        // This message isn't exactly correct, since the impact might not break it, but
                        // the sound will play before the thing explodes, and break timings are fast, so
                        // it's "good enough" for now...
                        if (dData.WouldBeDestroyed(frob.lookup, strength))
                        {
                            Player.instance.audio.GetActionSoundType(PlayerAction.Break, dData.soundType).PlayRandomClip();
                        }

                        PerlinScreenShake.instance.AddTrauma(0.3f);
                        InputHandler.ShakeController(0.6f, 0.6f, 0.2f);
                    }
                    else
                    {
                        Player.instance.audio.GetActionSoundType(PlayerAction.PickaxeImpact, dData.soundType).PlayRandomClip();
                    }
                }
                else
                {
                    // Props without destructible data play the default impact sound.
                    Player.instance.audio.GetActionSoundType(PlayerAction.PickaxeImpact, SoundType.Default).PlayRandomClip();
                }
            }
        }
        else
        {
            if (voxel != null && voxelModifiable)
            {
                int adjustedHardness = VoxelManager.instance.GetAdjustedVoxelHardness(voxelIndex, voxel.minBreakStrength);
                // Ores are gated by mining tier against the ore resource's required tier. Other
                // voxels are gated by this position's adjusted hardness against strength; for
                // example, adjusted hardness 4 with strength 3 fails and flashes
                // need-stronger-tool.
                bool valid = voxel.isOre ? SaveState.GetResInfoFromId(voxel.oreTypeUniqueId).miningTierRequired <= miningTier : adjustedHardness <= strength;
                if (valid)
                {
                    // Quest progress is reported before the action is sent, and only ores play an
                    // impact sound here.
                    PlayerQuestSystem.instance.OnMineMaterialWithPickaxe(voxel);

                    if (voxel.isOre)
                    {
                        Player.instance.audio.GetActionSoundType(PlayerAction.PickaxeImpact, voxel.soundType).PlayRandomClip();

                        PlayerQuestSystem.instance.OnMineOreWithPickaxe();
                    }

                    // The action carries the material being hit and the adjusted hardness that
                    // passed the check above.
                    var action = new HitVoxelAction()
                    {
                        previousMaterial = voxel.uniqueId,
                        info = new HitVoxelInfo()
                        {
                            coord = voxelIndex,
                            digPower = strength,
                            minBreakStrength = adjustedHardness,
                        },
                    };
                    NetworkMessageRelay.instance.SendNetworkAction(action);
                }
                else
                {
                    Player.instance.audio.pickaxeUnbreakableClang.PlayRandomClip();
                    PlayerQuestSystem.instance.OnFailToMineMaterialWithPickaxe(voxel);
                    UIManager.instance.hud.FlashNeedStrongerTool();
                }

                // Impact particles, sound, shake and rumble play for every modifiable voxel hit,
                // whether or not it could be broken.
                effectsXfm.position = hit.point;
                impactBurst.transform.position = hit.point;
                impactBurst.transform.up = hit.normal;
                impactBurst.Play();
                impactSoundParams.PlayRandomClip(false);

                PerlinScreenShake.instance.AddTrauma(0.3f);
                InputHandler.ShakeController(0.6f, 0.6f, 0.2f);
            }
            else if (MachineColliderManager.gameObjectToColliderInformation.TryGetValue(hit.collider.gameObject, out ColliderInformation collider) && collider.SoundType != SoundType.Default)
            {
                // Machine colliders are recognised through a lookup keyed by the hit GameObject,
                // and only give a sound when their sound type is not Default.
                Player.instance.audio.GetActionSoundType(PlayerAction.PickaxeImpact, collider.SoundType).PlayRandomClip();
            }
            else
            {
                // Water above the struck voxel gives a water sound, otherwise a clang. A voxel
                // that cannot be modified also flashes the protected-area hint.
                if (HitWater(voxelIndex))
                {
                    Player.instance.audio.GetActionSoundType(PlayerAction.PickaxeImpact, SoundType.Water).PlayRandomClip();
                }
                else
                {
                    Player.instance.audio.pickaxeUnbreakableClang.PlayRandomClip();
                }

                if (!voxelModifiable)
                    UIManager.instance.hud.FlashProtectedArea();
            }
        }
    }

    /// <summary>
    /// Checks the four voxels directly above coord, y+1 through y+4; coord is a copied struct, so
    /// the caller's index is unchanged.
    /// </summary>
    private bool HitWater(Vector3Int coord)
    {
        var struckWater = false;

        for (int i = 0; i <= 3; i++)
        {
            coord.y++;
            if (GridManager.instance.CheckWaterVoxelAt(coord))
            {
                struckWater = true;
                break;
            }
        }

        return struckWater;
    }

    /// <summary>
    /// Moves the rubble system to pos and plays the break sound now, while the rubble itself plays
    /// a frame later.
    /// </summary>
    public void ShowRubbleSpawn(Vector3 pos)
    {
        rubble.transform.position = pos;
        StartCoroutine(DelayedRubbleSpawn());

        breakSoundParams.PlayRandomClip(true);
    }

    private System.Collections.IEnumerator DelayedRubbleSpawn()
    {
        // Have to delay a frame because the particle system will attempt to clone
        // our "root" PS at the time of calling Play, which uses Unity's poolsys.
        // This will replicate our recycle poolsys's particle system...
        yield return null;
        rubble.Play();
    }
}
