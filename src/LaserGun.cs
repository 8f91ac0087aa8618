/*
 * Runs a first-person laser gun through four states (ready, cooling down, locked and invincible),
 * with timers advanced in OnUpdate and mirrored to UI fills, labels and indicators. A press either
 * plays a dry-shot cue or fires. ShootNow raycasts from the screen centre, classifies the hit,
 * shows it locally through the static ShowShot and relays the same ShootInfo over the network.
 * ShowShot, used for both local and received shots, plays sounds, spawns pooled line and particle
 * effects into a static list and triggers hit feedback. OnUpdate fades and recycles that list,
 * fades the on-hit post-process and then steps the state machine.
 */
using Mirror;
using Rewired;
using Rewired.UI;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Events;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.UI;

public class LaserGun : Equipment
{
    /// <summary>
    /// True only while a local player exists and its toolbar selection is a LaserGunInfo; it needs
    /// no gun instance.
    /// </summary>
    public static bool IsSelected => Player.instance != null && Player.instance.toolbar.selectedEquippableResource is LaserGunInfo;

    /// <summary>
    /// ReadyToFire moves to OnCooldown on a shot and back once the cooldown timer reaches the
    /// cooldown. LockGun enters Locked, which becomes Invincible after lockDuration. Invincible
    /// returns to ReadyToFire or OnCooldown after invincibilityDuration, and ResetState forces
    /// ReadyToFire.
    /// </summary>
    public enum EState
    {
        ReadyToFire,
        OnCooldown,
        Locked,
        Invincible
    }
    public EState State { get; private set; }

    /// <summary>
    /// Cooldown progress from 0 to 1; for example, a 2 second cooldown with 0.5 seconds elapsed
    /// gives 0.25. It casts info on each read, so info must be a LaserGunInfo.
    /// </summary>
    public float NormalisedCooldown => Mathf.Clamp01(_cooldownTimer / ((LaserGunInfo)info).cooldown);

    [Header("Laser Gun")]
    [SerializeField] private Transform _shotOrigin = null;
    [SerializeField] private PostProcessVolume _onHitPostProcess = null;

    [Header("Laser Gun UI")]
    [SerializeField] private GameObject _invincibilityIndicator = null;
    [SerializeField] private GameObject _lockedIndicator = null;
    [SerializeField] private Image _cooldownFill = null;
    [SerializeField] private Image _lockFill = null;
    [SerializeField] private TMPro.TextMeshProUGUI _lockCountdownLabel = null;

    [Header("Laser Gun UI - Team")]
    [SerializeField] private GameObject _teamIndicator = null;
    [SerializeField] private Image _teamIcon = null;

    private float _cooldownTimer;
    private float _lockTimer;
    private float _invincibilityTimer;

    /// <summary>
    /// Reused buffer for RaycastNonAlloc; a single cast returns at most 32 hits.
    /// </summary>
    private RaycastHit[] _raycastHits = new RaycastHit[32];
    private bool _hasRaycastHit;
    /// <summary>
    /// Time the local-player hit effect began; zero means no effect is fading.
    /// </summary>
    private float _postProcessStartTime;

    /// <summary>
    /// Closest usable hit from the latest UpdateRaycast, meaningful only while _hasRaycastHit is
    /// true.
    /// </summary>
    private RaycastHit _raycastHit;

    /// <summary>
    /// Pairs one shot's pooled line with its optional hit particles and spawn time, so OnUpdate can
    /// fade and recycle both together.
    /// </summary>
    private struct ShotVFXInstance
    {
        public LineRenderer lineRenderer;
        public ParticleSystem hitParticleSystem;
        public float TimeSpawned;
    }

    /// <summary>
    /// Base colours for shot lines; OnUpdate scales only their alpha while fading.
    /// </summary>
    private static Color _lineRendererDefaultStartColour = Color.white;
    private static Color _lineRendererDefaultEndColour = Color.white;

    /// <summary>
    /// Static, so shots from every source, local or networked, share one list that ShowShot fills
    /// and OnUpdate drains.
    /// </summary>
    private static List<ShotVFXInstance> _shotVFXInstances = new List<ShotVFXInstance>();

    /// <summary>
    /// While invincible the gun can still fire, but only once the cooldown bar is full; a locked or
    /// cooling gun cannot fire.
    /// </summary>
    public bool CanFire => State == EState.ReadyToFire || (State == EState.Invincible && NormalisedCooldown >= 1.0f);

    /// <summary>
    /// Registers the gun with PlayerEquipment, where the shot and game code look it up.
    /// </summary>
    protected override void Start() { base.Start(); }

    /// <summary>
    /// Ignored while already locked, so a repeat call does not restart the countdown, and ignored
    /// while invincible, the state a finished lock turns into.
    /// </summary>
    public void LockGun()
    {
        if (State == EState.Locked)
        {
            return;
        }

        if (State == EState.Invincible)
        {
            return;
        }

        // The timer and label are reset before the state switch, so the indicator enabled by
        // SetState shows the full lock duration.
        _lockTimer = 0.0f;
        UpdateLockCountdownDisplay();
        SetState(EState.Locked);
    }

    /// <summary>
    /// Unconditional: it restarts the invincibility window from any state and leaves the cooldown
    /// timer as it is, so the cooldown keeps counting during invincibility.
    /// </summary>
    public void BecomeInvincible()
    {
        _invincibilityTimer = 0.0f;
        SetState(EState.Invincible);
    }

    /// <summary>
    /// Allows firing at once while restarting the cooldown timer at zero; OnUpdate then counts that
    /// timer up again and rewrites the fill from it.
    /// </summary>
    public void ResetState()
    {
        _cooldownTimer = 0.0f;
        _cooldownFill.fillAmount = 1.0f;

        _lockTimer = 0.0f;
        SetState(EState.ReadyToFire);
    }

    /// <summary>
    /// The team indicator is hidden for NONE, but the icon is still looked up and assigned for
    /// every team value.
    /// </summary>
    public void SetTeam(EMultiplayerTeam team)
    {
        _teamIndicator.SetActive(team != EMultiplayerTeam.NONE);
        _teamIcon.sprite = GameDefines.instance.NexusDefinition.GetIconForTeam(team);
    }

    /// <summary>
    /// Cooldown and lock each play their own dry-shot sound with the same arm trigger. An
    /// invincible gun whose cooldown is not full gives no feedback at all, since CanFire is false
    /// and no branch handles it.
    /// </summary>
    public void OnPress()
    {
        if (State == EState.OnCooldown)
        {
            Player.instance.audio.laserGunCooldownDryShot.PlayRandomClip();
            Player.instance.fpcontroller.armsAnimator.SetTrigger("laserGunDryShot");

            return;
        }

        if (State == EState.Locked)
        {
            Player.instance.audio.laserGunLockedDryShot.PlayRandomClip();
            Player.instance.fpcontroller.armsAnimator.SetTrigger("laserGunDryShot");

            return;
        }

        if (CanFire)
        {
            ShootNow();

            // Firing always restarts the cooldown, but only a ready gun moves to OnCooldown. An
            // invincible gun stays invincible and waits for the bar to refill before its next
            // shot.
            _cooldownTimer = 0;

            if (State == EState.ReadyToFire)
            {
                SetState(EState.OnCooldown);
            }
        }
    }


    /// <summary>
    /// Works only from ShootInfo and the global LaserGunInfo, not from a gun instance, so received
    /// shots can be shown without a sender-side gun.
    /// </summary>
    public static void ShowShot(ShootInfo info)
    {
        LaserGunInfo laserGunInfo = GameDefines.instance.LaserGunInfo;

        if (laserGunInfo == null)
        {
            Debug.LogError("Got a Laser Shot to show over the network but Laser Gun Info doesn't exist??");
            return;
        }

        Player.instance.audio.laserGunShoot.PlayAtPosition(info.origin);

        // Impact sounds follow the first matching hit kind: player, then water, then voxel, then
        // any other hit. A voxel hit is silent when the biome has no material for the recorded id,
        // and a miss plays only the shot sound.
        if (info.DidHitPlayer)
        {
            Player.instance.audio.laserGunHitPlayer.PlayAtPosition(info.target);
        }
        else if (info.DidHitWater)
        {
            Player.instance.audio.laserGunHitWater.PlayAtPosition(info.target);
        }
        else if (info.DidHitVoxel)
        {
            if (FlowManager.instance.curLevel.biome.GetMaterialForId(info.HitVoxelUniqueId) != null)
            {
                Player.instance.audio.laserGunHit.PlayAtPosition(info.target);
            }
        }
        else if (info.DidHitAnything)
        {
            Player.instance.audio.laserGunHit.PlayAtPosition(info.target);
        }

        //Shot vector and normalised
        Vector3 shotVector = info.target - info.origin;
        Vector3 shotVectorNormalised = shotVector.normalized;

        ShotVFXInstance shotVFXInstance = new ShotVFXInstance();
        shotVFXInstance.TimeSpawned = Time.time;

        // The pooled line is stretched from origin to target and reset to full colour, since
        // OnUpdate leaves each line faded when it recycles it.
        LineRenderer lineRenderer = WELVEREL_Utils.PoolInstantiateCom<LineRenderer>(laserGunInfo.lineTracePrefab, info.origin, Quaternion.LookRotation(shotVectorNormalised));
        lineRenderer.SetPosition(0, info.origin);
        lineRenderer.SetPosition(1, info.target);
        lineRenderer.startColor = _lineRendererDefaultStartColour;
        lineRenderer.endColor = _lineRendererDefaultEndColour;
        shotVFXInstance.lineRenderer = lineRenderer;

        if (info.DidHitAnything)
        {
            Vector3 particlePosition = info.target;

            // Non-voxel hits push the particles forward along the shot by vfxForwardPush; voxel
            // hits keep them at the hit point.
            if (info.DidHitVoxel == false)
            {
                particlePosition += shotVectorNormalised * laserGunInfo.vfxForwardPush;
            }

            // Player hits use a separate effect; the particles are rotated to face along the
            // surface normal.
            ParticleSystem ps = WELVEREL_Utils.PoolInstantiateCom<ParticleSystem>(info.DidHitPlayer ? laserGunInfo.hitPlayerIndicatorVFX : laserGunInfo.hitIndicatorVFX, particlePosition, Quaternion.LookRotation(info.hitNormal));
            ps.Play();
            shotVFXInstance.hitParticleSystem = ps;
        }

        _shotVFXInstances.Add(shotVFXInstance);

        if (info.DidHitPlayer)
        {
            // Only the player who was hit gets screen shake and the post-process flash. The flash
            // starts at full weight and is faded by that player's own gun in OnUpdate.
            if (info.IsLocalPlayerHit)
            {
                LaserGun laserGun = Player.instance.equipment.GetEquipment<LaserGun>(laserGunInfo);

                PerlinScreenShake.instance.AddTrauma(laserGunInfo.ownHitScreenShakeIntensity);

                laserGun._onHitPostProcess.weight = 1;
                laserGun._postProcessStartTime = Time.time;
            }
            else
            {
                // Other players are found by the net id text ShootNow stored in hitData, and are
                // shown the hit only if still known to GameState.
                if (GameState.instance.TryGetPlayerByNetId(info.hitData, out NetworkedPlayer networkedPlayer))
                {
                    networkedPlayer.display.OnHitByAShot(info);
                }
            }
        }
    }

    protected override void OnUpdate()
    {
        // Skips everything, including the shot fade, during level transitions or when info is not
        // a LaserGunInfo.
        if (FlowManager.isTransitioning || laserGunInfo == null) return;

        Player.instance.fpcontroller.armsAnimator.SetBool("laserGunOut", this.isActive);

        //Handle shot VFX instances

        float lineRendererDuration = laserGunInfo.timeToLeaveShotOnScreen;
        AnimationCurve lineTraceAlphaCurve = laserGunInfo.lineTraceAlphaCurve;

        //Fade out shot VFX over time
        Color currentLineRendererStartColour = _lineRendererDefaultStartColour;
        Color currentLineRendererEndColour = _lineRendererDefaultEndColour;

        // Iterates backwards so RemoveAt does not skip an entry. Alpha is the default alpha times
        // one minus the curve. For example, with a 0.5 second duration, a shot 0.25 seconds old
        // gives t 0.5, and if the curve reads 0.3 there, the alpha is 0.7.
        for (int i = _shotVFXInstances.Count - 1; i >= 0; i--)
        {
            float lineTimeNormalised = Mathf.Clamp01((Time.time - _shotVFXInstances[i].TimeSpawned) / lineRendererDuration);
            float lineTraceCurveEvaluation = 1.0f - lineTraceAlphaCurve.Evaluate(lineTimeNormalised);

            currentLineRendererStartColour.a = _lineRendererDefaultStartColour.a * lineTraceCurveEvaluation;
            currentLineRendererEndColour.a = _lineRendererDefaultEndColour.a * lineTraceCurveEvaluation;

            _shotVFXInstances[i].lineRenderer.startColor = currentLineRendererStartColour;
            _shotVFXInstances[i].lineRenderer.endColor = currentLineRendererEndColour;

            if (lineTimeNormalised >= 1.0f)
            {
                WELVEREL_Utils.Recycle(_shotVFXInstances[i].lineRenderer);

                if (_shotVFXInstances[i].hitParticleSystem != null)
                {
                    WELVEREL_Utils.Recycle(_shotVFXInstances[i].hitParticleSystem);
                }

                _shotVFXInstances.RemoveAt(i);
            }
        }

        //Handle post process
        if (_postProcessStartTime > 0.0f)
        {
            float effectTime = Time.time;

            // Weight runs down from one as the curve rises over ownHitPostProcessDuration; for
            // example, at half the duration with the curve at 0.4, the weight is 0.6.
            float postProcessTimeNormalised = Mathf.Clamp01((effectTime - _postProcessStartTime) / laserGunInfo.ownHitPostProcessDuration);
            float postProcessCurveEvaluation = laserGunInfo.ownHitAnimationCurve.Evaluate(postProcessTimeNormalised);

            _onHitPostProcess.weight = 1.0f - postProcessCurveEvaluation;

            if (postProcessTimeNormalised > 1.0f)
            {
                _postProcessStartTime = 0;
                _onHitPostProcess.weight = 0;
            }
        }

        // The fade work above runs first, so shots still fade while locked. Returning here also
        // freezes the cooldown timer for the whole lock.
        if (State == EState.Locked)
        {
            _lockTimer += Time.deltaTime;

            UpdateLockCountdownDisplay();

            if (_lockTimer >= laserGunInfo.lockDuration)
            {
                BecomeInvincible();
            }
            return;
        }

        // The cooldown counts in every unlocked state, including invincible, so the bar can
        // already be full when invincibility ends.
        if (NormalisedCooldown < 1.0f)
        {
            _cooldownTimer += Time.deltaTime;
            _cooldownFill.fillAmount = NormalisedCooldown;
        }

        if (State == EState.Invincible)
        {
            _invincibilityTimer += Time.deltaTime;

            if (_invincibilityTimer >= laserGunInfo.invincibilityDuration)
            {
                // On leaving invincibility the state follows the cooldown: a full bar goes
                // straight to ready, otherwise the gun goes to OnCooldown for the remainder.
                SetState(NormalisedCooldown >= 1.0f ? EState.ReadyToFire : EState.OnCooldown);
            }
            return;
        }

        if (State == EState.OnCooldown)
        {
            if (_cooldownTimer >= laserGunInfo.cooldown)
            {
                SetState(EState.ReadyToFire);
            }
            return;
        }

        // The aim raycast is refreshed each frame only while ready and equipped; ShootNow casts
        // again anyway before building a shot.
        if (isActive == false)
        {
            return;
        }

        UpdateRaycast();
    }

    private LaserGunInfo laserGunInfo => (LaserGunInfo)info;

    /// <summary>
    /// Builds one ShootInfo, shows it locally with ShowShot and relays it as a ShootAction, so the
    /// firing client and remote clients render from the same data.
    /// </summary>
    private void ShootNow()
    {
        UpdateRaycast();

        //Define shoot info
        ShootInfo shootInfo = new ShootInfo
        {
            hitType = ShootInfo.EHitType.NoHit,
            origin = _shotOrigin.position,
        };

        // The hit kind is decided in order: a non-local networked player, then water along the
        // shot, then a voxel material, otherwise DefaultHit with only a target and normal.
        if (_hasRaycastHit)
        {
            shootInfo.hitType = ShootInfo.EHitType.DefaultHit;
            shootInfo.target = _raycastHit.point;
            shootInfo.hitNormal = _raycastHit.normal;

            //Player hit detection
            if (_raycastHit.collider.TryGetComponent(out NetworkedPlayer player) && player.isLocalPlayer == false)
            {
                shootInfo.hitType = ShootInfo.EHitType.Player;
                shootInfo.playerHitPosition = player.transform.position;

                shootInfo.hitData = player.netId.ToString();
            }
            else if (DidHitWater(shootInfo.origin, shootInfo.target))
            {
                shootInfo.hitType = ShootInfo.EHitType.Water;
            }
            //Voxel hit detection
            else if (VoxelManager.instance.GetVoxelType(shootInfo.target + (shootInfo.target - shootInfo.origin) * 0.2f) is VoxelMaterial voxelMaterial && voxelMaterial != null)
            {
                // The voxel was found by probing past the hit by a fifth of the shot vector; for
                // example, origin (0,0,0) and target (0,0,10) probe at (0,0,12).
                shootInfo.hitType = ShootInfo.EHitType.Voxel;
                shootInfo.hitData = voxelMaterial.uniqueId.ToString();
            }
        }
        else //hit the skies, use max ray distance
        {
            // A miss ends the shot at rayDistance along the camera's forward, measured from the
            // muzzle rather than the camera, and hitNormal stays zero.
            shootInfo.target = shootInfo.origin + Player.instance.fpcontroller.cam.transform.forward * laserGunInfo.rayDistance;
        }

        Player.instance.fpcontroller.armsAnimator.SetTrigger("laserGunShoot");

        //Show shot locally as if recived from network
        ShowShot(shootInfo);

        //Send relay action
        NetworkMessageRelay.instance.SendNetworkAction(new ShootAction { info = shootInfo });
    }

    /// <summary>
    /// Walks back from the target toward the origin in 0.5 unit steps, each sample raised 0.5
    /// units, while the step stays under 10 and under the shot length. For example, a 3 unit shot
    /// checks 5 points, and no shot checks more than 19.
    /// </summary>
    private bool DidHitWater(Vector3 origin, Vector3 target)
    {
        Vector3 toTarget = origin - target;
        var toTargetDir = toTarget.normalized;

        var dist = toTarget.magnitude;

        for (float t = 0.5f; t < 10 && t < dist; t += 0.5f)
        {
            var pos = target + Vector3.up * 0.5f + toTargetDir * t;
            if (GridManager.instance.CheckWaterVoxelAt(pos.GetVoxel()))
                return true;
        }

        return false;
    }

    /// <summary>
    /// The only setter of State, so the locked and invincible indicators are updated with every
    /// state change.
    /// </summary>
    private void SetState(EState newState)
    {
        State = newState;

        _lockedIndicator.SetActive(newState == EState.Locked);
        _invincibilityIndicator.SetActive(newState == EState.Invincible);
    }

    private void UpdateRaycast()
    {
        Camera cam = Player.instance.fpcontroller.cam;

        float dist = laserGunInfo.rayDistance;
        // Adds the Player layer to the aim mask so networked players can be hit; triggers are
        // ignored.
        var layers = Player.instance.fpcontroller.AimLayerMask | (1 << LayerMask.NameToLayer("Player"));
        int hits = Physics.RaycastNonAlloc(cam.ViewportPointToRay(new Vector2(0.5f, 0.5f)), _raycastHits, dist, layers, QueryTriggerInteraction.Ignore);

        // RaycastNonAlloc returns hits in no particular order, so the loop keeps the nearest
        // accepted one, starting from a MaxValue bound.
        _hasRaycastHit = false;
        _raycastHit.distance = float.MaxValue;

        for (int i = 0; i < hits; i++)
        {
            if (_raycastHits[i].distance > _raycastHit.distance) continue;
            // We aren't interested in hits against something that's part of the player, so skip those
            if (_raycastHits[i].collider.transform.root.TryGetComponent(out PlayerFirstPersonController _))
                continue;
            // Also skips the local networked player; remote players remain hittable.
            if (_raycastHits[i].collider.transform.root.TryGetComponent(out NetworkedPlayer networkedPlayer) && networkedPlayer.isLocalPlayer)
                continue;

            _raycastHit = _raycastHits[i];
            _hasRaycastHit = true;
        }

        // Clears the MaxValue bound so a miss leaves a default hit.
        if (!_hasRaycastHit)
        {
            // Reset
            _raycastHit = default;
        }
    }

    /// <summary>
    /// Shows the remaining lock seconds with one decimal and a fill that empties as the lock runs;
    /// for example, lockDuration 5 with 1.5 seconds elapsed shows 3.5s and a fill of 0.7.
    /// </summary>
    private void UpdateLockCountdownDisplay()
    {
        _lockCountdownLabel.text = string.Format("{0:N1}s", laserGunInfo.lockDuration - _lockTimer);
        _lockFill.fillAmount = 1.0f - Mathf.Clamp01(_lockTimer / laserGunInfo.lockDuration);
    }
}
