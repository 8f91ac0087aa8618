/*
 * Asset holding shared settings for one kind of destructible prop: break threshold, rewards,
 * sound, break effects, local bounds and interaction. Its methods take a
 * PropStreaming.InstanceLookup and ask PropManager for that instance's state or spawn data, so one
 * asset serves many placed instances. Interaction leads to Pickup, which sends a network hit
 * strong enough to break the prop instead of changing it locally.
 */
using System.Collections;
using System.Collections.Generic;
using NaughtyAttributes;
using UnityEngine;

[CreateAssetMenu(fileName = "Destructible Data_", menuName = "Prop Data/Destructible Data")]
public class DestructibleData : ScriptableObject
{
    /// <summary>
    /// Hits below this value never break the prop, and Pickup raises its hit strength to at least
    /// this value.
    /// </summary>
    [ReadOnly] public int minBreakStrength = 0;

    [ReadOnly] public int startHealth;

    [Space(10), ReadOnly] public List<DestructibleReward> rewards;

    [Space(10), ReadOnly, Tooltip("What this material sounds like when walked over or impacted")]
    public SoundType soundType;

    // FX
    [Space(10), ReadOnly] public bool useParticles;

    [ReadOnly] public List<PooledParticleData> onBreakFX;
    [ReadOnly] public PooledParticleData impactBreakFX;

    // BOUNDS
    [Space(10), ReadOnly] public Vector3 boundsSize;

    /// <summary>
    /// Local-space box that GetBounds maps through each instance's matrix.
    /// </summary>
    [ReadOnly] public Vector3 boundsCenter;

    // INTERACT
    [Space(10)] public bool interactable;
    [ReadOnly, ButtonPromptOverride] public string interactButtonPromptOverride;


    #region Public Methods

    /// <summary>
    /// Returns 0 when no state is found, so a missing instance looks the same as one with no
    /// health.
    /// </summary>
    public int GetCurrentHealth(PropStreaming.InstanceLookup lookup)
    {
        if (PropStreaming.PropManager.instance.GetPropState(in lookup, out PropStreaming.PropState state))
        {
            return state.currentHealth;
        }

        return 0;
    }

    /// <summary>
    /// With minBreakStrength 3 and health 5, a hit of 4 returns false and a hit of 6 returns true;
    /// with health 1, a hit of 2 returns false because it is below the minimum.
    /// </summary>
    public bool WouldBeDestroyed(PropStreaming.InstanceLookup lookup, int hitStrength)
    {
        return PropStreaming.PropManager.instance.GetPropState(in lookup, out PropStreaming.PropState state)
               && hitStrength >= minBreakStrength && hitStrength >= state.currentHealth;
    }

    /// <summary>
    /// Without spawn data nothing plays. Null effect entries are skipped, the impact effect is
    /// turned to face the camera, and the break sound plays even when useParticles is false.
    /// </summary>
    public void OnBreak(in PropStreaming.InstanceLookup lookup, in float radius, in float force, in Vector3 center, in bool showImpactFX)
    {
        if (!PropStreaming.PropManager.instance.GetPropData(in lookup, out PropStreaming.SpawnData spawnData))
        {
            return;
        }

        if (useParticles)
        {
            foreach (var particle in onBreakFX)
            {
                if (particle == null) continue;
                particle.Play(WELVEREL_Utils.GetPositionFast(spawnData.matrix), spawnData.rot, GetBounds(spawnData));
            }

            if (showImpactFX && impactBreakFX != null)
            {
                impactBreakFX.Play(center,
                    Quaternion.LookRotation((Player.instance.cam.transform.position - center).normalized));
            }
        }

        Player.instance.audio.GetActionSoundType(PlayerAction.Break, soundType)
            .PlayAtPosition(WELVEREL_Utils.GetPositionFast(spawnData.matrix));
    }
    #endregion

    #region Private Methods

    /// <summary>
    /// The center goes through the full instance matrix, while size is only scaled, with no
    /// rotation applied.
    /// </summary>
    private Bounds GetBounds(in PropStreaming.SpawnData spawnData)
    {
        Matrix4x4 matrix = spawnData.matrix;

        return new Bounds(
            center: matrix.MultiplyPoint3x4(boundsCenter),
            size: spawnData.scale * boundsSize
        );
    }

    #endregion

    #region Interaction

    /// <summary>
    /// Unless the first TerrainManipulator's item is selected, the grab animation plays and pickup
    /// is delayed on Player's coroutine runner, because a ScriptableObject cannot start coroutines.
    /// GetAllEquipment must return at least one entry.
    /// </summary>
    public void Interact(PropStreaming.InstanceLookup lookup)
    {
        if (!interactable)
            return;

        if (!PropStreaming.PropManager.instance.ValidateProp(in lookup))
            return;

        if (Player.instance.toolbar.selectedInfo !=
            Player.instance.equipment.GetAllEquipment<TerrainManipulator>()[0].info)
        {
            Player.instance.fpcontroller.armsAnimator.SetTrigger("grab");
            Player.instance.StartCoroutine(DelayedPickup(lookup));
            return;
        }

        Pickup(lookup);
    }

    public IEnumerator DelayedPickup(PropStreaming.InstanceLookup lookup)
    {
        // Scaled time, so this wait stretches when Time.timeScale is lowered.
        yield return new WaitForSeconds(0.11f);
        Pickup(lookup);
    }

    public void Pickup(PropStreaming.InstanceLookup lookup)
    {
        if (!PropStreaming.PropManager.instance.GetPropState(in lookup, out PropStreaming.PropState state))
            return;

        // The strength becomes the larger of current health and the instance's minBreakStrength;
        // with health 2 and a minimum of 5 it is 5, which meets both tests in WouldBeDestroyed.
        int hitStrength = state.currentHealth;
        if (PropStreaming.PropManager.instance.GetDestructibleData(in lookup, out DestructibleData data)
            && data.minBreakStrength > hitStrength)
        {
            hitStrength = data.minBreakStrength;
        }

        HitDestructibleAction action = new HitDestructibleAction
        {
            info = new HitDestructibleInfo
            {
                hitStrength = hitStrength,
                impactPos = new[] {Player.instance.fpcontroller.camHit.point},
                impactRadius = 1,
                propLookups = new[] {lookup}
            }
        };

        NetworkMessageRelay.instance.SendNetworkAction(action);
    }

    #endregion
}
