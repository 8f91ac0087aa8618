using UnityEngine;

/// <summary>
/// The laser gun of the multiplayer games: its timings (cooldown between shots, how long a hit
/// player stays locked and then invincible), its reach and the look of its shots. Pressing use
/// fires the LaserGun equipment.
/// </summary>
[CreateAssetMenu(fileName = "LaserGunInfo_", menuName = "Resources/Equippable/Laser Gun Info")]
public class LaserGunInfo : EquippableResourceInfo
{
	[Header("Laser Gun")]
	[Tooltip("Seconds between two shots.")]
	public float cooldown = 1f;

	[Tooltip("Seconds a hit player's gun stays locked.")]
	public float lockDuration = 3f;

	[Tooltip("Seconds a player stays invincible after the lock ends.")]
	public float invincibilityDuration = 2f;

	[Tooltip("How far a shot reaches; a shot that hits nothing ends this far along the aim.")]
	public float rayDistance = 100f;

	[Header("Shot Visuals")]
	public LineRenderer lineTracePrefab;

	[Tooltip("How far the trace has faded over its time on screen (0 to 1 in and out).")]
	public AnimationCurve lineTraceAlphaCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);

	[Tooltip("Seconds a shot's trace stays on screen.")]
	public float timeToLeaveShotOnScreen = 0.5f;

	[Tooltip("How far hit particles are pushed along the shot, off a surface that is not terrain.")]
	public float vfxForwardPush = 0.1f;

	public ParticleSystem hitIndicatorVFX;

	public ParticleSystem hitPlayerIndicatorVFX;

	[Header("Own Hit")]
	public float ownHitScreenShakeIntensity = 0.5f;

	[Tooltip("Seconds the hit post-process takes to fade.")]
	public float ownHitPostProcessDuration = 1f;

	[Tooltip("How far the hit post-process has faded over its duration (0 to 1 in and out).")]
	public AnimationCurve ownHitAnimationCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);

	/// <summary>
	/// The player's own gun.
	/// </summary>
	private LaserGun laserGun
	{
		get
		{
			if (Player.instance == null)
			{
				return null;
			}
			return Player.instance.equipment.GetEquipment<LaserGun>(this);
		}
	}

	/// <summary>
	/// One shot per press; holding does not fire again.
	/// </summary>
	public override void OnPress()
	{
		LaserGun gun = laserGun;
		if (gun != null)
		{
			gun.OnPress();
		}
	}

	/// <summary>
	/// The gun is not automatic: a held button fires nothing more.
	/// </summary>
	public override void OnHold()
	{
	}

	/// <summary>
	/// The gun is out and aims while it is on the toolbar and selected.
	/// </summary>
	public override void OnEquip()
	{
		LaserGun gun = laserGun;
		if (gun != null)
		{
			gun.equippedToToolbar = true;
		}
	}

	public override void OnUnequip()
	{
		LaserGun gun = laserGun;
		if (gun != null)
		{
			gun.equippedToToolbar = false;
		}
	}

	/// <summary>
	/// The LaserGun equipment runs its own timers and effects every frame, held or not.
	/// </summary>
	public override void OnUpdate(bool isSelected)
	{
	}
}
