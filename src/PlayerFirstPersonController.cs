/*
 * Moves a Rigidbody-driven first-person player on foot, in a vehicle, on rail cables, on conveyor
 * belts and with a hover pack, and picks its jump, land and footstep sounds. LateUpdate runs every
 * frame: it latches jump and sprint presses into flags, refreshes encumbrance, switches vehicle
 * state and moves the player along a rail cable. FixedUpdate then computes horizontal, vertical,
 * vehicle and belt motion into shared speed fields. Move turns those fields into a Rigidbody
 * velocity or forces for the current ControlState, and IsGrounded snaps the body to the ground and
 * tilts a helper object to the slope. The slope angle read from that helper feeds slipping and
 * ramp walking in the next step, and the latched input flags are cleared at the end of each
 * FixedUpdate.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;
using NaughtyAttributes;
using FHG_Utils = RFLib.Utilities;

/// <summary>
/// RequireComponent makes Unity add a Rigidbody to any object that gets this component, so the
/// GetComponent call in Awake finds one.
/// </summary>
[RequireComponent(typeof(Rigidbody))]
public class PlayerFirstPersonController : MonoBehaviour
{
	#region Singleton
	/// <summary>
	/// Awake assigns this, so when several controllers exist, instance returns the one whose Awake
	/// ran last.
	/// </summary>
	protected static PlayerFirstPersonController s_Instance;
	public static PlayerFirstPersonController instance { get { return s_Instance; } }
	#endregion
	#region PublicVariables
	#region EIIenControlSettings
	[Header("Ellen Control Settings")]
	public float maxWalkSpeed = 5f;
	public float maxRunSpeed = 8f;
	/// <summary>
	/// Together with maxFlySpeed this bounds m_VerticalSpeed at the end of
	/// CalculateVerticalMovement, so a fall never gets faster than 15 units per second with these
	/// defaults.
	/// </summary>
	public float maxFallSpeed = -15;
	public float maxFlySpeed = 15;
	/// <summary>
	/// Used only when testingNewParams is off. While grounded, vertical speed is held at -gravity *
	/// 0.3, which is -6 with the default of 20, to keep the player pressed to the ground.
	/// </summary>
	public float gravity = 20f;
	/// <summary>
	/// Upward speed given at takeoff in the constant-gravity mode. The derived mode uses
	/// maxJumpVelocity instead.
	/// </summary>
	public float jumpSpeed = 10f;
    #endregion EIIenControlSettings
    #region ReadOnlyVariables
    [Header("ReadOnly")]
    [NaughtyAttributes.ReadOnly] public float terrainManipulatorSlowDownMultiplier = 1f;
    [NaughtyAttributes.ReadOnly] public float scannerSlowDownMultiplier = 1f;
    [NaughtyAttributes.ReadOnly] public float flashlightSlowDownMultiplier = 1f;
    [NaughtyAttributes.ReadOnly] public float resourceFinderSlowDownMultiplier = 1f;
    /// <summary>
    /// Product of the tool multipliers, leaving out the flashlight and encumbrance, e.g. 0.5 * 0.8
    /// * 1 = 0.4.
    /// </summary>
    public float totalRotateSlowDownMultiplier => terrainManipulatorSlowDownMultiplier * scannerSlowDownMultiplier * resourceFinderSlowDownMultiplier;
    /// <summary>
    /// Scales desired walking speed in CalculateHorizontalMovement and includes encumbrance, e.g.
    /// scanner 0.5 with encumbrance 0.6 gives 0.3.
    /// </summary>
    public float totalTranslateSlowDownMultiplier => terrainManipulatorSlowDownMultiplier * scannerSlowDownMultiplier * flashlightSlowDownMultiplier * resourceFinderSlowDownMultiplier * encumbranceSlowDownMultiplier;
    #endregion
    [NaughtyAttributes.ReadOnly]
	[SerializeField] public bool m_IsGrounded = true;
	/// <summary>
	/// Copied from m_IsGrounded in FixedUpdate after PlayAudio and before Move. PlayAudio and the
	/// slipping logic therefore compare the newest ground result with the one from the step before.
	/// </summary>
	public bool m_PreviouslyGrounded = true;
	protected Collider[] m_OverlapResult = new Collider[8];
	[Header("Camera")]
	[Tooltip("The camera controller for this player")]
	[SerializeField] FirstPersonCameraController _camController;
	public FirstPersonCameraController camController { get { return _camController; } }
	public Camera cam;
    [SerializeField] Transform lookAtTarget;
	[SerializeField] Transform cameraTarget;
    [Tooltip("The CameraRig for this player")]
    [SerializeField] CameraRig _camRig;
    /// <summary>
    /// Returns whichever collider is enabled: the sphere while in the vehicle and the capsule
    /// otherwise, matching the switch in Awake and ToggleVehicle.
    /// </summary>
    public Collider playerCollider
    {
		get
		{
			return curControls == ControlState.VEHICLE ? pvCollider : bodyCollider;
		}
	}

	[Header("Helper Objects")]
	[SerializeField] GameObject groundOrientation;
	/// <summary>
	/// SetRespawnPoint unparents this transform, so it stays at its world pose while the player
	/// moves.
	/// </summary>
	[SerializeField] Transform respawnPoint;

	[Header("Physics")]
	public Rigidbody m_Rigidbody;
	/// <summary>
	/// Each source casts a sphere down from leg height, and the average hit distance decides how
	/// far IsGrounded moves the body up or down.
	/// </summary>
	[SerializeField] List<Transform> snapToGroundSources;
	/// <summary>
	/// The hits from these sources supply the positions and normals that IsGrounded uses to find
	/// the slope and to decide whether the player is grounded.
	/// </summary>
	[SerializeField] List<Transform> inclineRaycastSources;
	[SerializeField] CapsuleCollider bodyCollider;
	[SerializeField] SphereCollider pvCollider;
    [Range(.1f, .49f)][Tooltip("This represents the size of the players feet and affects player height. This size must be <1m (0.5m radius) to preserve the player fitting into 1m spaces. ")]
    [SerializeField] float groundSphereCastRadius = 0.4f;
    private float legRadius => groundSphereCastRadius;
	/// <summary>
	/// Extra cast length past legHeight, so ground a little below the feet still gets hit and
	/// snapped to.
	/// </summary>
	[SerializeField] float groundSnapping;
    /// <summary>
    /// World height of the capsule centre above the pivot. Ground casts start this high, e.g.
    /// centre y 0.9 at scale 1 gives 0.9.
    /// </summary>
    private float legHeight => bodyCollider.center.y * transform.lossyScale.y;
    [SerializeField] LayerMask groundLayer;
	[SerializeField] LayerMask aimLayer;
    /// <summary>
    /// While grounded on any layer in this mask, onSteepSlope is false, so the player never slips
    /// there.
    /// </summary>
    [SerializeField] LayerMask noSlippingMask;
    /// <summary>
    /// Set by the centre ray in IsGrounded and checked against noSlippingMask.
    /// </summary>
    int standingOnLayer = 0;
    VoxelMaterial currentWalkingVoxType = null;
	SoundType currentWalkingContextualSfx = SoundType.Default;
	bool hasContextualSound = false;
	/// <summary>
	/// Cache entry for one object's surface sound. lastUpdateTime decides which entry
	/// GetContextualSound evicts when the cache is full.
	/// </summary>
	public class CachedContextualSound
	{
		public SoundType sound;
		public int instanceId;
		public float lastUpdateTime;
	}
	/// <summary>
	/// Maps an object's instance id to its index in _cachedSounds. Eviction reuses a slot and
	/// rewrites both collections together, so the indices stay valid.
	/// </summary>
	readonly Dictionary<int, int> _objToCachedSoundMap = new Dictionary<int, int>();
	readonly List<CachedContextualSound> _cachedSounds = new List<CachedContextualSound>();
	/// <summary>
	/// Slope angles in degrees compared with inclineAngle. The static angle applies until slipping
	/// starts and the kinetic one while it lasts, so starting and stopping a slip can use different
	/// thresholds.
	/// </summary>
	[SerializeField] float staticSlippingAngle_Walking;
	[SerializeField] float kineticSlippingAngle_Walking;
	[SerializeField] float staticSlippingAngle_Running;
	[SerializeField] float kineticSlippingAngle_Running;
    
    Quaternion groundRotation = Quaternion.identity;
	private readonly int m_HashVerticalSpeed = Animator.StringToHash("verticalSpeed");
	private readonly int m_HashHorizontalSpeed = Animator.StringToHash("horizontalSpeed");
	private readonly int m_HashWalkSpeed = Animator.StringToHash("walkSpeed");
	private readonly int m_HashWalkMultiplier = Animator.StringToHash("walkMultiplier");
	private readonly int m_HashGrounded = Animator.StringToHash("grounded");
	private readonly int m_HashJump = Animator.StringToHash("jump");
	private readonly int m_HashLocomotion = Animator.StringToHash("Locomotion");
	private readonly int m_HashAirborne = Animator.StringToHash("Airborne");
	private readonly int m_HashLanding = Animator.StringToHash("Landing");
	private readonly int m_HashEllenDeath = Animator.StringToHash("EllenDeath");
	private readonly int m_HashBlockInput = Animator.StringToHash("BlockInput");
	/// <summary>
	/// Set only while grounded with jump released, so holding jump through a landing does not jump
	/// again.
	/// </summary>
	protected bool m_ReadyToJump;
	/// <summary>
	/// Target speed from input. CalculateBeltMovement can override it, and it must stay near zero
	/// for belt riding to start.
	/// </summary>
	protected float m_DesiredHorizontalSpeed;
	/// <summary>
	/// World-space velocity that Move actually applies on foot.
	/// </summary>
	protected Vector3 m_DesiredHorizontalVelocity;
	/// <summary>
	/// Ramped toward the desired speed. It drives animation, quest events and footstep checks,
	/// while Move uses the desired velocity directly.
	/// </summary>
	protected float m_HorizontalSpeed;
	protected float m_VerticalSpeed;
	#endregion
	#region AnimationVariables
	[Header("Animation")]
	public Animator cameraAnimator;
	[SerializeField] protected Animator _armsAnimator;
	/// <summary>
	/// Sent to the arms animator once, in OnEnable.
	/// </summary>
	[SerializeField] float walkAnimMultiplier;
	protected float m_AngleDiff;
	protected Renderer[] m_Renderers;
	#endregion
	protected bool m_Respawning;
	protected float m_IdleTimer;
    #region FirstPersonVariables
    [Header("First Person Variables")]
	[Tooltip("Enables the use of the new params")]
	[SerializeField] bool testingNewParams = false;
	[Tooltip("Height of the lowest jump")]
	[SerializeField] float peakMinHeight = 1f;
	[Tooltip("Height of the highest jump")]
	[SerializeField] float peakMaxHeight = 2f;
	[Tooltip("Duration of time spent in the air")]
	[SerializeField] float inAirDuration = 2f;
	[Tooltip("Ratio of time spent jumping up to falling down")]
	[Range(.1f, .9f)]
	[SerializeField] float jumpRatio = .5f;
	[Tooltip("Amount of directional change required before applying the In Air Speed Multiplier (in degrees)")]
	[SerializeField] float inAirDirectionChangeTolerance = 10f;
	[Tooltip("Speed multiplier to apply when changing directions while midair")]
	[SerializeField] float inAirSpeedMultiplier = .5f;
	/// <summary>
	/// Largest fraction of speed that encumbrance can remove. With 0.6 the player keeps at least
	/// 40% of their speed.
	/// </summary>
	[SerializeField] float maxEncumbrancePercentage = .6f;
	[Tooltip("The encumbrance slowdown cap. Player speed will drop to 1 minus this cap percentage.")]
	[SerializeField] AnimationCurve encumbranceCurve;
	[SerializeField] Unlock[] jumpUnlocks;
	/// <summary>
	/// Last seen state of each jumpUnlocks entry, sized in Awake. FixedUpdate recalculates the jump
	/// parameters when any entry changes.
	/// </summary>
	bool[] previousJumpUnlockState;
	/// <summary>
	/// Stays true from the first large in-air change of direction until landing, so the slowdown
	/// lasts for the rest of the jump.
	/// </summary>
	bool inAirSpeedMultiplierApplied;
	/// <summary>
	/// Input direction at takeoff. Move resets it to zero on landing.
	/// </summary>
	Vector2 jumpMoveInputDirection = Vector2.zero;
	[Tooltip("The calculated time to jump peak based on the total inAirDuration and jumpRatio of going up to going down.")]
	[ReadOnly][SerializeField] float timeToPeakMaxHeight;
	[Tooltip("The calculated time to the ground from jump peak based on the total inAirDuration and jumpRatio of going up to going down.")]
	[ReadOnly][SerializeField] float timePeakToGround;
	[Tooltip("The calculated gravity based on peakMaxHeight (highest point of jump) and timeToPeakMaxHeight (how much time it takes to get to the peak).")]
	[ReadOnly][SerializeField] float calculatedGravity;
	[Tooltip("The calculated gravity for the upward motion of the jump based on peakMaxHeight (highest point of jump) and timeToPeakMaxHeight (how much time it takes to get to the peak).")]
	[ReadOnly][SerializeField] float jumpAscentGravity;
	[Tooltip("The calculated gravity for the downward motion of the jump based on peakMaxHeight (highest point of jump) and timePeakToGround (how much time it takes to get from the peak to the ground).")]
	[ReadOnly][SerializeField] float jumpDescentGravity;
	[Tooltip("The calculated maxJumpVelocity based on peakMaxHeight (highest point of the highest jump) and calculated gravity.")]
	[ReadOnly][SerializeField] float maxJumpVelocity;
	[Tooltip("The calculated minJumpVelocity based on peakMinHeight (highest point of lowest jump) and calculated gravity. Positive vertical velocity caps out to this value when the jump button is released.")]
	[ReadOnly][SerializeField] float minJumpVelocity;
	/// <summary>
	/// Vertical force for the vehicle, set by CalculateVehicleMovement and applied by Move.
	/// </summary>
	float upDownForce;
    #endregion FirstPersonVariables
    #region AutoCrouchVariables
    [Header("Auto Crouch Variables")]
    [Tooltip("This value will increase the minimum height for Auto Crouching. It cannot exceed {Body Collider Height - (2 * Body Collider Radius)}")]
    [Range(0,0.735f)][SerializeField] float minCrouchHeightOffset = 0;
    #endregion AutoCrouchVariables
    #region PersonalVehicleVariables
    [Header("Personal Vehicle Variables")]
	[SerializeField] float vehicleStrafeSpeed = 7f;
	[SerializeField] float vehicleThrottleSpeed = 7f;
	[SerializeField] float vehicleVertStrafeSpeed = 3f;
    /// <summary>
    /// x holds strafe force and y holds throttle force. Move applies them along the camera's right
    /// and forward axes.
    /// </summary>
    Vector2 strafeThrottleVec = Vector2.zero;

	/// <summary>
	/// Used as Rigidbody drag only in the vehicle. Move sets drag to 0 in every other state.
	/// </summary>
	[SerializeField] float vehicleDrag = 1f;
	[SerializeField] float vehicleRadius = .45f;
    #endregion PersonalVehicleVariables
    #region SkyHookVariables
    [Header("Sky Hook Variables")]
	[SerializeField] Vector3 playerCableOffset = new Vector3(0f, -2f, 0f);
    #endregion SkyHookVariables
#region ReadOnlyVariables
    public bool IsCrouching => isCrouching;
    public LayerMask AimLayerMask { get => aimLayer; }
	public float horizontalSpeed { get { return m_HorizontalSpeed; } }
	public float verticalSpeed { get { return m_VerticalSpeed; } }
	public Animator armsAnimator { get { return _armsAnimator; } }
    public bool respawning => m_Respawning;
	public Transform PlayerAimSource { get => playerAimSource; }
	public bool hasCamHit { get => _hasCamHit; }
	public RaycastHit camHit { get => _camHit; }
	public RaycastHit camHitNoTrigger { get => _camHitNoTrigger; }
	public bool hasPlayerAimHit { get => _hasPlayerAimHit; }
	public RaycastHit playerAimHit { get => _playerAimHit; }
    public CameraRig camRig { get => _camRig; }
    /// <summary>
    /// groundOrientation's up axis points uphill along the ground, so its elevation above the
    /// horizontal is the slope angle. On flat ground IsGrounded makes that axis horizontal, giving
    /// 0. On a 30° ramp, up ≈ (0, 0.5, 0.866), and atan2(0.5, 0.866) = 30°.
    /// </summary>
    float inclineAngle { get { return Mathf.Abs(Mathf.Atan2(groundOrientation.transform.up.y, new Vector3(groundOrientation.transform.up.x, 0f, groundOrientation.transform.up.z).magnitude) * Mathf.Rad2Deg); } }
	#endregion
	/// <summary>
	/// Running needs both the sprint toggle or a held sprint, and a horizontal Rigidbody speed
	/// above 4. Scale by (1,0,1) drops the vertical part first, so falling fast does not count as
	/// running.
	/// </summary>
	public bool isRunning
	{
		get
		{
			if (runToggledOn || InputHandler.instance.SprintHeld)
			{
				return Vector3.Scale(Vector3.right + Vector3.forward, m_Rigidbody.velocity).magnitude > 4f;
			}
			return false;
		}
	}
    /// <summary>
    /// Threshold chosen by the gait and by whether the player is already slipping: static angles
    /// before a slip starts, kinetic angles during one.
    /// </summary>
    private float currentSlippingAngle =>
		isRunning ?
		(!wasSlipping ? staticSlippingAngle_Running : kineticSlippingAngle_Running) :
		(!wasSlipping ? staticSlippingAngle_Walking : kineticSlippingAngle_Walking);
    /// <summary>
    /// The angle is read first but is ignored when the player is grounded on a no-slip layer.
    /// OR-ing the layer bit into the mask leaves the mask unchanged only if the bit is already set.
    /// When airborne, the last slope angle still applies.
    /// </summary>
    private bool onSteepSlope
	{
		get
		{
			float angle = inclineAngle;
			if (m_IsGrounded && noSlippingMask == (noSlippingMask | 1 << standingOnLayer))
			{
				return false;
			}
			return angle > currentSlippingAngle;
		}
	}
	#region CachedVariables
    /// <summary>
    /// Reused by IsGrounded every step. They are cleared there instead of being allocated again.
    /// </summary>
    List<Vector3> _cachedHitPositions = new List<Vector3>();
	List<float> _cachedHitDistances = new List<float>();
	List<Vector3> _cachedHitNormals = new List<Vector3>();
    #endregion
    protected bool IsMoveInput
	{
		get
		{
			// Any nonzero stick or key input counts as input. It chooses acceleration over
			// deceleration.
			return !Mathf.Approximately(InputHandler.instance.MoveAxes.SqrMagnitude(), 0f);
		}
	}
    public bool IsAttachedToRail => curControls == ControlState.RAIL_RUNNER;
    protected RaycastHit _camHit = new RaycastHit();
	protected RaycastHit _camHitNoTrigger = new RaycastHit();
	protected RaycastHit _playerAimHit = new RaycastHit();
	protected bool _hasCamHit;
	protected bool _hasPlayerAimHit;
	[FormerlySerializedAs("playerAimSource")]
	[SerializeField] Transform playerAimSource;
    #region FirstPersonVariables
    /// <summary>
    /// Fraction of encumbered slots over the maximum, shaped by the curve and capped. E.g. 2 of 3
    /// gives 0.667; with a linear curve, 0.667 * 0.6 = 0.4, so the multiplier is 0.6. Max(…, 1)
    /// avoids dividing by zero when the maximum is 0.
    /// </summary>
    private float encumbranceSlowDownMultiplier => 1 - Mathf.Clamp(encumbranceCurve.Evaluate(Mathf.Clamp01((float)numEncumberedSlots / Mathf.Max(maxNumEncumberedSlots, 1))) * maxEncumbrancePercentage, 0, maxEncumbrancePercentage);
    #endregion FirstPersonVariables
	bool runToggledOn = false;
	const float k_GroundedRayDistance = 1f;
	/// <summary>
	/// Extra downward deceleration per second while rising with jump released, in the
	/// constant-gravity mode.
	/// </summary>
	const float k_JumpAbortSpeed = 10f;
	const float k_InverseOneEighty = 1f / 180f;
	/// <summary>
	/// Fraction of gravity kept as downward speed while grounded, so the player follows the ground
	/// downhill.
	/// </summary>
	const float k_StickingGravityProportion = 0.3f;
	/// <summary>
	/// Units per second squared that m_HorizontalSpeed gains with input, or loses without it using
	/// the deceleration value.
	/// </summary>
	const float k_GroundAcceleration = 20f;
	const float k_GroundDeceleration = 25f;
	#region PublicMethods
	/// <summary>
	/// curControls starts at its default, FIRST_PERSON, so the capsule is enabled and the vehicle
	/// sphere disabled. The jump parameters are computed before the first physics step.
	/// </summary>
	void Awake()
	{
		m_Rigidbody = GetComponent<Rigidbody>();
		bodyCollider.enabled = curControls != ControlState.VEHICLE;
		pvCollider.enabled = curControls == ControlState.VEHICLE;
		pvCollider.radius = vehicleRadius;
		CalculateParams();
		previousJumpUnlockState = new bool[jumpUnlocks.Length];
		s_Instance = this;
    }
    /// <summary>
    /// Splits the air time into rise and fall, then derives gravities from h = g t² / 2. E.g.
    /// duration 2, ratio 0.5 and peakMaxHeight 2 give 1 s each way, both gravities -4,
    /// maxJumpVelocity 4 and minJumpVelocity √(2 * 4 * 1) ≈ 2.83.
    /// </summary>
    void CalculateParams()
	{
		// GameState's jumpHeight scales the peak height, and falls back to 1 when there is no
		// GameState. It does not scale peakMinHeight.
		float jumpHeight = GameState.instance != null ? GameState.instance.jumpHeight : 1f;

		timeToPeakMaxHeight = inAirDuration * jumpRatio;
		timePeakToGround = inAirDuration * (1 - jumpRatio);

		jumpAscentGravity = -((2 * peakMaxHeight * jumpHeight) / (timeToPeakMaxHeight * timeToPeakMaxHeight));
		jumpDescentGravity = -((2 * peakMaxHeight * jumpHeight) / (timePeakToGround * timePeakToGround));

		// Resets the active gravity to the ascent value. Jump takeoff and the switch to descent in
		// CalculateVerticalMovement then change it during a jump.
		calculatedGravity = jumpAscentGravity;

		maxJumpVelocity = Mathf.Abs(calculatedGravity) * timeToPeakMaxHeight;
		minJumpVelocity = Mathf.Sqrt(2 * Mathf.Abs(calculatedGravity) * peakMinHeight);
    }
	#endregion
	#region UnRegion
	void OnEnable()
	{
		// Collects the renderers and re-applies the respawn pose, which also detaches the respawn
		// transform from its parent.
		m_Renderers = GetComponentsInChildren<Renderer>();
		Vector3 pos = respawnPoint.position;
		Quaternion rot = respawnPoint.rotation;
		SetRespawnPoint(pos, rot);

		//Set the players fall height to the height the player is at
		fallHeight = transform.position.y;

        // Start the delayed late fixed update
        StartCoroutine(LateFixedUpdateCoroutine());

        armsAnimator.SetFloat(m_HashWalkMultiplier, walkAnimMultiplier);

        // AutoCrouch measures against these sizes and restores them once nothing is overhead.
        originalCameraPosition = cameraTarget.transform.localPosition;
        originalBodyColliderPosition = bodyCollider.center;
        originalBodyColliderHeight = bodyCollider.height;
    }
    void FixedUpdate()
	{
        // Skips all player physics while the flow manager is transitioning.
        if (FlowManager.isTransitioning)
		{
			return;
		}

		// In free-camera cheat modes, only the camera is refreshed and the player does not move.
		if (Player.instance.cheats.freeCameraMode != PlayerCheats.FreeCameraMode.Normal)
		{
			Player.instance.camController.FixedUpdateRefresh();
			return;
		}

		// After a teleport the player stays frozen until a downward ray finds geometry on aimLayer
		// under them.
		if (m_Respawning)
		{
			if (Physics.Raycast(transform.position + Vector3.up * 0.1f, Vector3.down, out RaycastHit hit, 100000f, aimLayer, QueryTriggerInteraction.Ignore))
			{
				m_Respawning = false;
			}
			return;
		}

		// Polls each jump unlock and recomputes the jump parameters only when an unlock's state
		// changes.
		for (int i = 0; i < jumpUnlocks.Length; i++)
		{
			if (jumpUnlocks[i] != null)
			{
				bool unlocked = TechTreeState.instance.IsUnlockActive(jumpUnlocks[i].uniqueId);

				if (unlocked != previousJumpUnlockState[i])
				{
					previousJumpUnlockState[i] = unlocked;
					CalculateParams();
				}
			}
		}

		// float.MaxValue means no bottom boundary. Falling below the boundary while airborne
		// respawns the player at the nearest spawn.
		if (VoxelManager.instance.bottomBoundaryYPos != float.MaxValue && !m_IsGrounded && transform.position.y < VoxelManager.instance.bottomBoundaryYPos)
		{
			Respawn();
		}

		if (m_IsGrounded)
		{
			// Set the players fall height to the height the player is at while they are on the ground
			fallHeight = transform.position.y;
		}

		// Order matters: horizontal input is needed by the belt check, vertical speed is
		// overridden by belts, and all of them must be set before Move applies velocity.
		CalculateHorizontalMovement();
		CalculateVerticalMovement();
		CalculateVehicleMovement();
		CalculateBeltMovement();

		PlayAudio();

		// Aim rays use this step's camera before the body moves.
		UpdateAimingRaycasts();
		// The snapshot is taken before Move updates m_IsGrounded, so the next PlayAudio sees the
		// transition.
		m_PreviouslyGrounded = m_IsGrounded;
		Move();

		// The hover pack holds the body at a set height, so crouch resizing is skipped while it is
		// active.
		if (!hoverPackActive)
		{
			AutoCrouch();
		}
		UpdateThirdPersonView();
		CalculateBiomeFX();

		Player.instance.camController.FixedUpdateRefresh();

		// Clears the input latches from LateUpdate once one physics step has consumed them.
		jumpDownThisFixedFrame = false;
		jumpLongHeldThisFrame = false;
	}
	
	private void LateUpdate()
	{
		if (FlowManager.isTransitioning)
		{
			return;
		}

		// Inventory slots are ensured only when the slot count changes. The field starts at 0, so
		// the first nonzero count triggers it.
		int newSlotCount = GameState.instance.nonEncumberedSlotsCount;
		if (_prevNonEncumberedSlots != newSlotCount)
		{
			_prevNonEncumberedSlots = newSlotCount;
			// This method call does *not* recursively call itself, due to in-place repopulation logic
			Player.instance.inventory.myInv.EnsureMinNumberOfSlotsForPlayer(newSlotCount);
		}
		// Recomputed each frame for encumbranceSlowDownMultiplier.
		numEncumberedSlots = Player.instance.inventory.GetNumEncumberedSlots();
		// A quarter of the slots, rounded down, counts as fully encumbered, e.g. 10 slots give 2.
		maxNumEncumberedSlots = FHG_Utils.FloorToInt(newSlotCount * 0.25f);
		UIManager.instance.hud.SetEncumberedWarning(numEncumberedSlots > 0);

		if (Player.instance.cheats.freeCameraMode != PlayerCheats.FreeCameraMode.Normal)
		{
			Player.instance.camController.LateUpdateRefresh();
			return;
		}

		// Rail riding moves the body every frame with the frame's delta, outside the physics step.
		UpdateRailRunner(Time.deltaTime);

		// FixedUpdate can run zero or several times per frame. Latching presses here keeps them
		// until the next physics step reads and clears them.
		if (InputHandler.instance.JumpLongHold)
		{
			jumpLongHeldThisFrame = true;
		}
		if (InputHandler.instance.JumpDown)
		{
			jumpDownThisFixedFrame = true;
		}
		// Releasing jump off the rail lets the player grab a cable again.
		if (InputHandler.instance.JumpUp && curControls != ControlState.RAIL_RUNNER)
		{
			preventEngageZipGrinder = false;
		}
		// Each sprint press flips the toggle.
		if (InputHandler.instance.SprintDown)
		{
			runToggledOn = !runToggledOn;
		}
		// Unless the sprint-toggle setting is on, sprint ends as soon as the move input drops
		// below half.
		if (InputHandler.instance.MoveAxes.magnitude < 0.5f && !SettingsMenu.sprintModeToggle)
		{
			runToggledOn = false;
		}

		// A long cancel press leaves the vehicle.
		if (curControls == ControlState.VEHICLE && InputHandler.instance.CancelLongDown)
		{
			ToggleVehicle();
		}

		// A long interact press enters the vehicle when it is on the toolbar. The rail is detached
		// first so its cleanup runs.
		if (curControls != ControlState.VEHICLE && Player.instance.equipment.vehicle.equippedToToolbar && InputHandler.instance.InteractLongDown)
		{
			if (curControls == ControlState.RAIL_RUNNER)
			{
				DeactivateRailRunner();
			}
			ToggleVehicle();
		}

		Player.instance.camController.LateUpdateRefresh();

		// Raycast logic depends on updated trigger zones
		TriggerZoneUpdater.Update();
	}

    private void LateFixedUpdate()
    {
        if (Player.instance.cheats.freeCameraMode != PlayerCheats.FreeCameraMode.Normal)
        {
            return;
        }
    }

    private IEnumerator LateFixedUpdateCoroutine()
    {
        while (true)
        {
            // Resumes after each physics step. Unity stops the loop when the component is
            // disabled, and OnEnable starts a new one.
            yield return new WaitForFixedUpdate();
            LateFixedUpdate();
        }
    }

	/// <summary>
	/// Unparenting keeps the respawn point fixed in the world while the player moves.
	/// </summary>
	public void SetRespawnPoint(Vector3 pos, Quaternion rot)
	{
		respawnPoint.parent = null;
		respawnPoint.position = pos;
		respawnPoint.rotation = rot;
	}

	public void SetRunToggleState(bool enabled)
	{
		runToggledOn = enabled;
	}
    #endregion
    #region ProtectedMethods
    private void UpdateAimingRaycasts()
	{
		// Casts from the centre of the viewport out to the far clip plane, ignoring triggers.
		_hasCamHit = Physics.Raycast(cam.ViewportPointToRay(new Vector2(0.5f, 0.5f)), out _camHit, cam.farClipPlane, aimLayer, QueryTriggerInteraction.Ignore);
		if (hasCamHit)
		{
			// The third-person display looks at whatever the camera sees.
			lookAtTarget.position = camHit.point;
			// A second ray from the aim source toward the camera's hit point, 1 unit longer than
			// the gap so it reaches that surface. A nearer hit means something blocks the aim
			// source's line to the target.
			_hasPlayerAimHit = Physics.Raycast(playerAimSource.position, (camHit.point - playerAimSource.position).normalized, out _playerAimHit, FHG_Utils.Distance(camHit.point, playerAimSource.position) + 1, aimLayer, QueryTriggerInteraction.Ignore);
			if (!hasPlayerAimHit) { _playerAimHit = new RaycastHit(); }
		}
		else
		{
			// With no camera hit, the look target goes to the far clip distance straight ahead and
			// both hits are reset to empty.
			lookAtTarget.position = cam.transform.position + cam.transform.forward * cam.farClipPlane;
			_camHit = new RaycastHit();
			_playerAimHit = new RaycastHit();
		}

		// The cursor goes back to its default every physics step.
		UIManager.instance.hud.cursorDotUI.cursorSetting = CursorDotUI.CursorSetting.Default;
	}
	private void CalculateHorizontalMovement()
	{
		// Only on foot or on stilts. The vehicle and the rail use their own paths.
		if (curControls == ControlState.FIRST_PERSON || curControls == ControlState.STILTS)
        {
			//Create movement vector from inputs
            Vector2 inputDirectionVec = InputHandler.instance.MoveAxes;
			// The overhead drone view takes over the move input, so the player walks nowhere.
			if (Player.instance.builder.CurrentPerspective == PlayerBuilder.Perspective.OverheadDrone)
			{
				inputDirectionVec = Vector2.zero;
			}
			// Diagonal input longer than 1 is shortened so it is not faster, while partial stick
			// input keeps its length.
			if (inputDirectionVec.sqrMagnitude > 1f)
			{
				inputDirectionVec.Normalize();
			}

			//Apply slowdown when changing directions
			float mult = 1f;
			// Vector2.Angle returns 0 when either vector is zero, so this triggers only in the air
			// after a jump made with input, once the stick turns more than the tolerance. The
			// latch keeps the slowdown until landing.
			if (inAirSpeedMultiplierApplied || Vector2.Angle(jumpMoveInputDirection, inputDirectionVec) > inAirDirectionChangeTolerance)
			{
				mult = inAirSpeedMultiplier;
				inAirSpeedMultiplierApplied = true;
			}

			// E.g. full input while walking: 1 * 5 * 1 * 1 * 1 = 5; running gives 8; with
			// encumbrance 0.6 the walk drops to 3.
			m_DesiredHorizontalSpeed = inputDirectionVec.magnitude * (isRunning ? maxRunSpeed : maxWalkSpeed) * totalTranslateSlowDownMultiplier * mult * GameState.instance.GetPlayerWalkSpeedMultiplier();

			// The camera's forward is flattened to the horizontal, so looking up or down does not
			// change walking speed.
			Vector3 forwardVector = cam.transform.forward;
			forwardVector.y = 0f;
			forwardVector.Normalize();

            // Rotates the input (x strafe, y forward) into the camera's heading.
            m_DesiredHorizontalVelocity = Quaternion.LookRotation(forwardVector, Vector3.up) * new Vector3(inputDirectionVec.x, 0, inputDirectionVec.y) * m_DesiredHorizontalSpeed;

			float acceleration = IsMoveInput ? k_GroundAcceleration : k_GroundDeceleration;
			// At 20 units/s² and a fixed step of 0.02 s, the speed rises by 0.4 per step, so
			// reaching 5 takes 13 steps.
			m_HorizontalSpeed = Mathf.MoveTowards(m_HorizontalSpeed, m_DesiredHorizontalSpeed, acceleration * Time.fixedDeltaTime);

			// Quest walk and sprint events fire every step the ramped speed exceeds half the walk
			// speed, i.e. 2.5.
			if(m_HorizontalSpeed > maxWalkSpeed * 0.5f){
				PlayerQuestSystem.instance.OnWalk();
				if(isRunning){
					PlayerQuestSystem.instance.OnSprint();
				}
			}

			armsAnimator.SetFloat(m_HashWalkSpeed, m_HorizontalSpeed);
        }
	}
	private bool hoverPackActive => Player.instance.equipment.hoverPack.active;
    private void CalculateVerticalMovement()
    {
		if (curControls == ControlState.VEHICLE)
		{
			return;
		}

		// Must run first: it can turn the hover pack off, or snap the player to stilt height and
		// zero their vertical speed.
		bool pendingActivateHoverPack = UpdateHoverPackStatus();

        if (!InputHandler.instance.JumpHeld && m_IsGrounded)
        {
            m_ReadyToJump = true;
        }

		// On the rail, m_IsGrounded is ignored and the airborne branch handles jump-to-detach.
		if (m_IsGrounded && curControls != ControlState.RAIL_RUNNER)
        {
			// Downward sticking speed, e.g. -20 * 0.3 = -6 with constant gravity, or
			// calculatedGravity * 0.3 in the derived mode.
			m_VerticalSpeed = (testingNewParams ? calculatedGravity : -gravity) * k_StickingGravityProportion;

			// Crouching under a ceiling blocks jumping.
			if (jumpDownThisFixedFrame && m_ReadyToJump && !isCrouching)
            {
				// Starts the rise with the ascent gravity, scaled by the low-gravity multiplier.
				calculatedGravity = jumpAscentGravity * GameState.instance.GetPlayerLowGravityMultiplier();
                m_VerticalSpeed = testingNewParams ? maxJumpVelocity : jumpSpeed;
                // Clearing grounded now lets PlayAudio play the takeoff sound this step. isJumping
                // keeps IsGrounded from reporting ground again until the player descends.
                m_IsGrounded = false;
                m_ReadyToJump = false;
				isJumping = true;

                cameraAnimator.SetTrigger(m_HashJump);
				PlayerQuestSystem.instance.OnJump();
				// Records the takeoff direction for the in-air turn check.
				jumpMoveInputDirection = InputHandler.instance.MoveAxes;
			}
			else
			{
				// The extra downward speed grows with how far the slope exceeds the threshold.
				// E.g. threshold 40 and incline 65 give t = 25 / 50 = 0.5, lerp(5, 20, 0.5) = 12.5
				// with gravity 20, so 0.25 less per 0.02 s step.
				if (onSteepSlope)
                {
					// On the first slipping step after solid footing, the speed starts from 0 so
					// the slide does not begin at full sticking speed.
					if (!wasSlipping && m_PreviouslyGrounded)
					{
						m_VerticalSpeed = 0f;
					}
					else
					{
						m_VerticalSpeed = -gravity * k_StickingGravityProportion;
					}
					m_VerticalSpeed -= Mathf.Lerp(gravity / 4f, gravity, (inclineAngle - currentSlippingAngle) / (90f - currentSlippingAngle)) * Time.fixedDeltaTime;
					wasSlipping = true;
				}
				else
				{
					wasSlipping = false;
				}
			}
		}
        else
		{
			if (curControls == ControlState.RAIL_RUNNER)
			{
				// Jumping on the rail detaches, and the flag blocks an immediate re-grab until
				// jump is released.
				if (jumpDownThisFixedFrame)
				{
					DeactivateRailRunner();
					preventEngageZipGrinder = true;
				}
			}
			else
			{
				// A long jump hold in the air searches for a transit cable to ride.
				if (jumpLongHeldThisFrame && curControls != ControlState.RAIL_RUNNER)
				{
					RailRunner railRunner = Player.instance.equipment.railRunner;
					bool anyCableNearby = false;

					if (GameState.instance.CanUseRailRunner())
					{
						Transform camT = camRig.transform;
						// Sweeps a sphere upward along the camera rig's up axis, within the rail
						// runner's hook range and radius.
						RaycastHit[] hits = Physics.SphereCastAll(camT.position, railRunner.hookRadius, camT.up, railRunner.hookRange, (int)Player.instance.builder.defaultMask);
						foreach (RaycastHit hit in hits)
						{
							GameObject hitObject = hit.collider.gameObject;
							if (hitObject.layer == UsedLayers.Constructable)
							{
								GenericMachineInstanceRef mref = hitObject.FindMachineRef();
								if (mref._typeIndex == MachineTypeEnum.TransitCable)
								{
									anyCableNearby = true;

									// While re-grabbing is blocked, finding a cable only marks one
									// as nearby.
									if (preventEngageZipGrinder)
									{
										// We still have to break out so we don't "use" cables further down in the list, preventing "outlining" the right highlighted cable.
										break;
									}

									var mi = mref.Cast<TransitCableInstance>();
									Vector3 rayOrigin = hit.point;
									if (hit.distance <= 0f) // if the player is inside the cable collider, just use their position
									{
										rayOrigin = camRig.transform.position;
									}
									// Connects to the first cable that accepts, and stops
									// searching.
									if (railRunner.TryConnect(rayOrigin, Player.instance.cam.transform.forward, mi))
									{
										curControls = ControlState.RAIL_RUNNER;
										break;
									}
								}
							}
						}
					}

					if (curControls == ControlState.RAIL_RUNNER)
					{
						ActivateRailRunner();
					}
					else if (!anyCableNearby)
					{
						// With no cable in range, the block clears so the next long hold can grab.
						preventEngageZipGrinder = false;
					}
				}
				else if (jumpDownThisFixedFrame && GameState.instance.CanUseHoverPack())
                {
                    // A jump press in the air toggles the hover pack. On activation, this step's
                    // gravity is skipped so the player holds height.
                    if (!hoverPackActive)
                    {
                        ActivateHoverPack();
						pendingActivateHoverPack = true;
					}
					else
					{
						pendingActivateHoverPack = false;
                        DeactivateHoverPack();
                    }
                }
                else if (testingNewParams)
                {
					// Releasing jump caps the rise at minJumpVelocity, which gives a lower jump,
					// e.g. rising at 4 drops to about 2.83.
					if (InputHandler.instance.JumpUp && m_VerticalSpeed > minJumpVelocity)
					{
						m_VerticalSpeed = minJumpVelocity;
					}

					if (m_VerticalSpeed > 0f)
					{
						isJumping = true;
					}
				}
                else if (!InputHandler.instance.JumpHeld && m_VerticalSpeed > 0.0f)
                {
                    // Releasing jump while rising adds 10 units/s² of extra slowdown, 0.2 per 0.02
                    // s step, on top of gravity.
                    m_VerticalSpeed -= k_JumpAbortSpeed * Time.fixedDeltaTime;
					isJumping = true;
				}
				
				// Near-zero speeds snap to 0, so the approximate checks below see a clean value.
				if (Mathf.Approximately(m_VerticalSpeed, 0f))
				{
					m_VerticalSpeed = 0f;
				}

				if (!pendingActivateHoverPack)
				{
					// calculatedGravity is negative, so subtracting its negation lowers the speed.
					// E.g. -4 lowers it by 0.08 per 0.02 s step.
					m_VerticalSpeed -= (testingNewParams ? -calculatedGravity : gravity) * Time.fixedDeltaTime;
				}

				// Once falling, the descent gravity applies, and IsGrounded can report ground
				// again.
				if (m_VerticalSpeed < 0f)
				{
					isJumping = false;
					calculatedGravity = jumpDescentGravity * GameState.instance.GetPlayerLowGravityMultiplier();
				}
			}
        }
		
		// E.g. a fall speed of -20 becomes -15 with the defaults.
		m_VerticalSpeed = Mathf.Clamp(m_VerticalSpeed, maxFallSpeed, maxFlySpeed);
    }
	private void CalculateVehicleMovement()
	{
		if (curControls == ControlState.VEHICLE)
		{
			// Normalize makes any real input full length, so the vehicle uses on/off thrust, while
			// zero input stays zero.
			Vector2 inputDirectionVec = InputHandler.instance.MoveAxes;
			inputDirectionVec.Normalize();

			upDownForce = 0f;
			// Strafe up wins when both directions are held.
			if (InputHandler.instance.StrafeUp)
			{
				upDownForce = vehicleVertStrafeSpeed;
			}
			else if (InputHandler.instance.StrafeDown)
			{
				upDownForce = -vehicleVertStrafeSpeed;
			}

			strafeThrottleVec = new Vector2(inputDirectionVec.x * vehicleStrafeSpeed, inputDirectionVec.y * vehicleThrottleSpeed);
		}
    }
	
	private void CalculateBeltMovement()
    {
		// Cleared every step, so belt riding lasts only while the check below keeps passing.
		ridingBelt = false;
		if (!SettingsMenu.beltRidingEnabled)
        {
			return;
        }

		// Rides only when standing still on foot with no jump, hover pack or move input this step.
		// Any input cancels riding, because CalculateHorizontalMovement has already set the
		// desired speed.
		if (!jumpLongHeldThisFrame && !jumpDownThisFixedFrame && !isJumping && !hoverPackActive && m_IsGrounded && curControls == ControlState.FIRST_PERSON && Mathf.Abs(m_DesiredHorizontalSpeed) < 0.001f)
        {
			float bottomHeightOfPlayer = legHeight;
			// Casts a thin sphere from leg height down to 1 unit below the feet, against the
			// Constructable layer only.
			if (Physics.SphereCast(transform.position + Vector3.up * bottomHeightOfPlayer, 0.01f, Vector3.down, out RaycastHit hit, bottomHeightOfPlayer + 1, LayerMask.GetMask("Constructable"), QueryTriggerInteraction.Ignore))
            {
				var gm = GridManager.instance;
				Vector3Int voxPos = hit.point.GetVoxel();
				// The voxel containing the hit point is looked up in the grid to find the machine
				// there.
				if (gm.TryGetMachine(in voxPos, out var mr))
                {
					if (mr._typeIndex == MachineTypeEnum.Conveyor)
                    {
						ref var ci = ref mr.Get<ConveyorInstance>();
						var beltShape = ci.beltShape;
						switch (beltShape)
						{
							case ConveyorInstance.BeltShape.Straight:
							case ConveyorInstance.BeltShape.Clockwise:
							case ConveyorInstance.BeltShape.Counterclockwise:
								{
									// Takes the belt's speed at once, with no ramp, heading from
									// bezStart to bezEnd via NoY.
									m_DesiredHorizontalSpeed = ci.beltSpeed;
									m_DesiredHorizontalVelocity = FHG_Utils.DirectionTo(in ci.bezStart, in ci.bezEnd).NoY() * m_DesiredHorizontalSpeed;
									m_HorizontalSpeed = m_DesiredHorizontalSpeed;
									ridingBelt = true;
								}
								break;
							case ConveyorInstance.BeltShape.Up:
							case ConveyorInstance.BeltShape.Down:
                                {
									m_DesiredHorizontalSpeed = ci.beltSpeed;
									m_DesiredHorizontalVelocity = FHG_Utils.DirectionTo(in ci.bezStart, in ci.bezEnd).NoY() * m_DesiredHorizontalSpeed;
									m_HorizontalSpeed = m_DesiredHorizontalSpeed;
									// Sloped belts also set vertical speed from the direction's y
									// component. This overrides the value
									// CalculateVerticalMovement just computed.
									m_VerticalSpeed = (FHG_Utils.DirectionTo(in ci.bezStart, in ci.bezEnd).y * ci.beltSpeed);
									ridingBelt = true;
								}
								break;
							default:
								break;
						}
					}
                }
            }
		}
    }

	private void PlayAudio()
	{
		// m_IsGrounded comes from the previous Move, and m_PreviouslyGrounded from the step before
		// it, so the landing sound plays one step after contact.
		if (m_IsGrounded && !m_PreviouslyGrounded)
		{
			JumpLandSfx();
		}
		// Takeoff is detected in the same step, because a jump clears m_IsGrounded before this
		// runs. The upward-speed check skips walking off a ledge.
		if (!m_IsGrounded && m_PreviouslyGrounded && m_VerticalSpeed > 0f)
		{
			JumpTakeOffSfx();
		}
	}
	private void JumpTakeOffSfx()
    {
		// Surface priority: water first, then the cached contextual sound, then the voxel
		// material, then the default.
		if (PlayerInWater)
		{
			Player.instance.audio.GetActionSoundType(PlayerAction.JumpTakeOff, SoundType.Water).PlayRandomClip(true);
		}
		else if (hasContextualSound)
		{
			Player.instance.audio.GetActionSoundType(PlayerAction.JumpTakeOff, currentWalkingContextualSfx).PlayRandomClip(true);
		}
		else if (currentWalkingVoxType != null)
        {
			Player.instance.audio.GetActionSoundType(PlayerAction.JumpTakeOff, currentWalkingVoxType.soundType).PlayRandomClip(true);
		}
		else
        {
			Player.instance.audio.GetActionSoundType(PlayerAction.JumpTakeOff, SoundType.Default).PlayRandomClip(true);
		}
    }
	private void JumpLandSfx()
    {
		if (PlayerInWater)
		{
			Player.instance.audio.GetActionSoundType(PlayerAction.JumpLand, SoundType.Water).PlayRandomClip(true);
		}
		else if (hasContextualSound)
		{
			Player.instance.audio.GetActionSoundType(PlayerAction.JumpLand, currentWalkingContextualSfx).PlayRandomClip(true);
		}
		else if (currentWalkingVoxType != null)
        {
			Player.instance.audio.GetActionSoundType(PlayerAction.JumpLand, currentWalkingVoxType.soundType).PlayRandomClip(true);
		}
		else if (m_IsGrounded)
        {
			Player.instance.audio.GetActionSoundType(PlayerAction.JumpLand, SoundType.Default).PlayRandomClip(true);
		}
    }
	private void WalkSfx()
	{
		if (PlayerInWater)
		{
			var playerAction = isRunning ? PlayerAction.Run : PlayerAction.Walk;
			Player.instance.audio.GetActionSoundType(playerAction, SoundType.Water).PlayRandomClip(true);
		}
		else if (hasContextualSound)
		{
			var playerAction = isRunning ? PlayerAction.Run : PlayerAction.Walk;
			Player.instance.audio.GetActionSoundType(playerAction, currentWalkingContextualSfx).PlayRandomClip(true);
		}
		else if (currentWalkingVoxType != null)
        {
			var playerAction = isRunning ? PlayerAction.Run : PlayerAction.Walk;
			Player.instance.audio.GetActionSoundType(playerAction, currentWalkingVoxType.soundType).PlayRandomClip(true);
		}
		else if (m_IsGrounded && !isJumping)
		{
			var playerAction = isRunning ? PlayerAction.Run : PlayerAction.Walk;
			Player.instance.audio.GetActionSoundType(playerAction, SoundType.Default).PlayRandomClip(true);
		}
	}

	public void PlayFootstep()
	{
		// The camera bob triggers only when grounded and moving faster than 0.1. WalkSfx checks
		// its own conditions.
		if (m_IsGrounded && Mathf.Abs(horizontalSpeed) > 0.1f)
		{
			cameraAnimator.SetTrigger("step");
		}

		WalkSfx();
	}

	public bool PlayerInWater
	{
		get
		{
			// Without a networked player there are no body voxels to test, so the player counts as
			// dry.
			if (Player.instance.networkedPlayer == null)
			{
				return false;
			}
			var thirdPersonRef = Player.instance.networkedPlayer.display;
			var gm = GridManager.instance;
			if (thirdPersonRef != null)
			{
				var pvs = thirdPersonRef.playerVoxels;
				if (pvs != null)
				{
					// Any one body voxel in water is enough.
					foreach (var pv in pvs)
					{
						if (gm.CheckWaterVoxelAt(in pv))
						{
							return true;
						}
					}
				}
			}

			return false;
		}
	}

	public bool GetContextualSound(GameObject obj, out SoundType sound)
	{
        // Results are cached by instance id. A hit refreshes the entry's time and returns the
        // stored sound without looking it up again.
        var instanceId = obj.GetInstanceID();
        if (_objToCachedSoundMap.TryGetValue(instanceId, out var cachedIndex))
        {
            _cachedSounds[cachedIndex].lastUpdateTime = Time.time;
            sound = _cachedSounds[cachedIndex].sound;
            return (sound != SoundType.Default);
        }
        // Lookup order: the machine collider's sound if it is not the default, otherwise a
        // destructible Frobbable's sound. Default results are cached too and return false.
        var contextualHitSoundType = SoundType.Default;
        if (PropStreaming.MachineColliderManager.gameObjectToColliderInformation.TryGetValue(obj, out var colInfo) && colInfo.SoundType != SoundType.Default)
        {
            contextualHitSoundType = colInfo.SoundType;
        }
        else
        {
            var f = obj.GetComponent<Frobbable>();
            if (f != null && f.streamData.destructibleData != null)
            {
                contextualHitSoundType = f.streamData.destructibleData.soundType;
            }
        }

        // Up to 50 entries are appended. Each new entry's index is its position in the list.
        if (_cachedSounds.Count < 50)
        {
            // Still filling up the cache: simple case
            var cachedInfo = new CachedContextualSound()
            {
                sound = contextualHitSoundType,
                instanceId = instanceId,
                lastUpdateTime = Time.time
            };
            _objToCachedSoundMap[instanceId] = _cachedSounds.Count;
            _cachedSounds.Add(cachedInfo);
            sound = contextualHitSoundType;
            return (sound != SoundType.Default);
        }
        else
        {
            // Evict oldest in cache
            int oldestIndex = 0;
            // Linear scan for the smallest lastUpdateTime, and ties keep the lowest index. E.g. if
            // index 7 is oldest, its old id leaves the map and the new id takes slot 7.
            float oldestTime = float.MaxValue;
            for (int i = 0; i < _cachedSounds.Count; i++)
            {
                if (_cachedSounds[i].lastUpdateTime < oldestTime)
                {
                    oldestIndex = i;
                    oldestTime = _cachedSounds[i].lastUpdateTime;
                }
            }
            _objToCachedSoundMap.Remove(_cachedSounds[oldestIndex].instanceId);
            _objToCachedSoundMap[instanceId] = oldestIndex;
            _cachedSounds[oldestIndex].instanceId = instanceId;
            _cachedSounds[oldestIndex].sound = contextualHitSoundType;
            _cachedSounds[oldestIndex].lastUpdateTime = Time.time;
            sound = contextualHitSoundType;
            return (contextualHitSoundType != SoundType.Default);
        }
    }
    private void Move()
	{
		// Drag applies only in the vehicle, so walking is not damped.
		m_Rigidbody.drag = curControls == ControlState.VEHICLE ? vehicleDrag : 0;
		if (curControls == ControlState.VEHICLE)
		{
			// Forces follow the camera, including its pitch, so throttling while looking up
			// climbs.
			m_Rigidbody.AddForce(cam.transform.forward * strafeThrottleVec.y);
			m_Rigidbody.AddForce(cam.transform.right * strafeThrottleVec.x);
			m_Rigidbody.AddForce(Vector3.up * upDownForce);
		}
		else if (curControls == ControlState.RAIL_RUNNER)
		{
			// nothing here for now, the movement happens in UpdateRailRunner()
			m_Rigidbody.velocity = Vector3.zero;
		}
		else
		{
			Vector3 velocityToSet = Vector3.zero;

			// Surface sounds are reset each step and refilled by TryGetUnderfootSoundContext from
			// the hits here and in IsGrounded.
			currentWalkingVoxType = null;
			currentWalkingContextualSfx = SoundType.Default;
			hasContextualSound = false;
			if (m_IsGrounded)
			{
				// Use spherecastall to find all contextual sounds at once. Just push the velocity along the first result, RE: performance
				var castHits = Physics.SphereCastAll(transform.position + Vector3.up * 1f * 0.5f, 0.02f, (-Vector3.up), 1f, groundLayer, QueryTriggerInteraction.Ignore);
				if (castHits.Length > 0)
				{
					for (var j = 0; j < castHits.Length; j++)
					{
						// The first hit's velocity is projected onto a plane whose normal lies
						// halfway between the ground normal and up, so it tilts by half the slope.
						// The fixedDeltaTime factors cancel because projection is linear. On flat
						// ground the velocity is unchanged.
						var hit = castHits[j];
						// Only push the velocity vector along the first hit
						if (j == 0)
						{
							// Forward-dir is determined by player dir
							Vector3 velProjectedAlongTerrain = Vector3.ProjectOnPlane(m_DesiredHorizontalVelocity * Time.fixedDeltaTime, (hit.normal + Vector3.up).normalized) / Time.fixedDeltaTime;

							// On a steep slope, heading uphill cuts speed to as little as half:
							// the dot with the uphill direction is 1 → 0.5x, while across or
							// downhill gives 1x.
							if (onSteepSlope && !ridingBelt)
							{
								Vector3 directionOfFlat = new Vector3(groundOrientation.transform.up.x, 0, groundOrientation.transform.up.z).normalized;
								velocityToSet = velProjectedAlongTerrain * Mathf.Lerp(0.5f, 1.0f, 1.0f - Mathf.Clamp01(Vector3.Dot(velProjectedAlongTerrain.normalized, directionOfFlat)));
							}
							else if (ridingBelt)
                            {
								// Belt velocity is applied as is, without following the terrain.
								velocityToSet = m_DesiredHorizontalVelocity;
							}
							else
							{
								//Prevents sliding down a steep slope when slipping
								velocityToSet = velProjectedAlongTerrain;
							}
						}

						// Every hit is offered for sound context, but only the first one that
						// provides a sound is kept.
						TryGetUnderfootSoundContext(hit);
					}
				}
				else
				{
					velocityToSet = m_DesiredHorizontalVelocity;
				}
			}
			else
			{
				velocityToSet = m_DesiredHorizontalVelocity;
			}

			// While the hover pack is on and the player is not falling, the player rises at
			// raiseSpeed until reaching heightWithStilts, then holds with zero vertical velocity.
			if (hoverPackActive && m_VerticalSpeed > -0.0001f)
			{
				if (m_Rigidbody.position.y < heightWithStilts)
                {
					// raise the player until we get to the height of the stilts
					velocityToSet.y = Player.instance.equipment.hoverPack.raiseSpeed;
					// Zeroing the speed stops it being added again below while rising.
					m_VerticalSpeed = 0f;
                }
                else if(m_VerticalSpeed > -0.0001f)
                {
					// otherwise, stay stationary in the air
					velocityToSet.y = 0f;
				}
			}

			// Vertical speed adds on top of any slope-projected vertical part.
			velocityToSet.y += m_VerticalSpeed;

			if (m_IsGrounded && onSteepSlope)
			{
				// On a steep slope the body is pushed down the incline by |dot(uphill, up) *
				// vertical speed|, i.e. sin(slope) times that speed.
				velocityToSet -= groundOrientation.transform.up * Mathf.Abs(Vector3.Dot(groundOrientation.transform.up, Vector3.up) * m_VerticalSpeed);
			}

			// Velocity is set directly, replacing whatever the physics produced.
			m_Rigidbody.velocity = velocityToSet;

			bool wasGrounded = m_IsGrounded;
			// IsGrounded also snaps the position and reorients groundOrientation, so this must
			// follow the velocity set.
			m_IsGrounded = IsGrounded();
			cameraAnimator.SetBool(m_HashGrounded, m_IsGrounded);
			if (!wasGrounded && m_IsGrounded)
			{
				cameraAnimator.SetTrigger("land");
			}
			armsAnimator.SetBool(m_HashGrounded, m_IsGrounded);

			// Landing clears the in-air turn penalty and ends the hover pack.
			if (m_IsGrounded && !wasGrounded)
			{
				jumpMoveInputDirection = Vector2.zero;
				inAirSpeedMultiplierApplied = false;

				if (hoverPackActive)
				{
					DeactivateHoverPack();
				}
			}
			else if (!m_IsGrounded && wasGrounded)
            {
				// Leaving the ground records the takeoff height, which the hover pack uses as its
				// base.
				fallHeight = transform.position.y;
            }
		}
	}
	private void TryGetUnderfootSoundContext(in RaycastHit hit)
    {
		// The first hit that yields a sound in a step wins, and later hits are skipped.
		if (hasContextualSound)
		{
			return;
		}
		//Try get voxel underneath terrainHit point
		VoxelMaterial hitVoxType;
		// Samples the voxel one unit below the hit point.
		hitVoxType = VoxelManager.instance.GetVoxelType(hit.point + Vector3.down);

		// A hit with no voxel keeps the previous voxel type instead of clearing it.
		if (currentWalkingVoxType == null || (hitVoxType != null && currentWalkingVoxType != hitVoxType))
		{
			currentWalkingVoxType = hitVoxType;
		}

		hasContextualSound = GetContextualSound(hit.collider.gameObject, out currentWalkingContextualSfx);
		// With no object sound, a voxel whose sound is not the default stands in as the contextual
		// sound and stops further lookups this step.
		if (!hasContextualSound && currentWalkingVoxType != null && currentWalkingVoxType.soundType != currentWalkingContextualSfx)
		{
			currentWalkingContextualSfx = currentWalkingVoxType.soundType;
			hasContextualSound = true;
		}
	}

	private void UpdateThirdPersonView()
    {
		if (Player.instance.networkedPlayer != null)
        {
			// Mirrors the local player's pose and look target onto the networked third-person
			// display.
			Player.instance.networkedPlayer.display.UpdatePosition(Player.instance.transform, lookAtTarget);
		}
    }

    private bool IsGrounded()
    {
        // The lists are reused each step, so they must be cleared first.
        _cachedHitPositions.Clear();
        _cachedHitDistances.Clear();
        _cachedHitNormals.Clear();

        // Initial center checks, used for
        if (Physics.Raycast(transform.position + Vector3.up * legHeight, Vector3.down, out RaycastHit hit, legHeight * transform.localScale.y, groundLayer, QueryTriggerInteraction.Ignore))
        {
            // The centre ray only records the layer under the feet and the sound. It does not
            // decide whether the player is grounded.
            standingOnLayer = hit.collider.gameObject.layer;
            TryGetUnderfootSoundContext(hit);
        }

        // Sphere snapping checks
        foreach (Transform source in snapToGroundSources)
        {
            //Take the average of multiple hit distances for smoother snapping
            if (Physics.SphereCast(source.position + Vector3.up * legHeight, legRadius, Vector3.down, out RaycastHit sphereHit, legHeight + groundSnapping, groundLayer, QueryTriggerInteraction.Ignore))
            {
                // Only the distance is kept, for averaging below.
                _cachedHitDistances.Add(sphereHit.distance);
                TryGetUnderfootSoundContext(sphereHit);
            }
        }

        if (_cachedHitDistances.Count > 0)
        {
            float totalHitDistance = 0;
            for (int i = 0; i < _cachedHitDistances.Count; i++)
            {
                totalHitDistance += _cachedHitDistances[i];
            }
            float averageHitDistance = totalHitDistance / _cachedHitDistances.Count;
            // legHeight minus the average hit distance, e.g. 0.9 - 1.0 = -0.1 moves the body down
            // 0.1, and 0.9 - 0.8 moves it up 0.1.
            float distance = legHeight - averageHitDistance;

            //Prevents distance snapping from interfering with jump velocity
            if (m_Rigidbody.velocity.y <= 0)
            {
                // Snapping is skipped while rising, so it does not cancel a jump's upward motion.
                m_Rigidbody.transform.position = m_Rigidbody.transform.position + Vector3.up * distance;
            }
        }

        // Incline Raycast logic
        // Used to determine which way "flat" is relative to the ground, which is used to walk up ramps seamlessly.
        foreach (Transform inclineSource in inclineRaycastSources)
        {
            // Only these incline hits decide whether the player counts as grounded.
            if (Physics.SphereCast(inclineSource.position + Vector3.up * legHeight, legRadius, Vector3.down, out RaycastHit inclineHit, legHeight + groundSnapping, groundLayer, QueryTriggerInteraction.Ignore))
            {
                _cachedHitPositions.Add(inclineHit.point);
                _cachedHitNormals.Add(inclineHit.normal);
                TryGetUnderfootSoundContext(inclineHit);
            }
        }

        if (_cachedHitPositions.Count > 0)
        {
            Vector3 average = Vector3.zero;
            Vector3 smallestNormal = Vector3.up;
            // Starts at 1, so the steepest hit normal is chosen: the one with the smallest |dot|
            // with up. Ties go to the later hit.
            float normalWeight = 1;

            for (int i = 0; i < _cachedHitPositions.Count; i++)
            {
                average += _cachedHitPositions[i];

                if (Mathf.Abs(Vector3.Dot(_cachedHitNormals[i], Vector3.up)) <= normalWeight)
                {
                    normalWeight = Mathf.Abs(Vector3.Dot(_cachedHitNormals[i], Vector3.up));
                    smallestNormal = _cachedHitNormals[i];
                }
            }

            // Act like the player is in an endless ramp to prevent weird slide behaviors
            Vector3 rampPos = average / (float)_cachedHitPositions.Count;
            // Normals within about 8° of vertical (acos 0.99) count as flat.
            if (Vector3.Dot(smallestNormal, Vector3.up) < 0.99f)
            {
                // normal × up is a horizontal axis along the slope. Crossing that axis with the
                // normal gives the uphill direction within the surface.
                Vector3 rotationAxis = Vector3.Cross(smallestNormal, Vector3.up);
                groundRotation = Quaternion.FromToRotation(Vector3.up, Vector3.Cross(rotationAxis, smallestNormal));
                groundOrientation.transform.rotation = groundRotation;

                //Alternate rotation method that rotates with player direction (forward/backward) to create more natural ramp walking
                groundRotation = Quaternion.LookRotation(smallestNormal, groundOrientation.transform.up);

                // Horizontal part of the normal. A ray 0.5 units that way from the averaged hit
                // point that meets ground makes the orientation fall back to flat.
                Vector3 wallForward = (smallestNormal - (smallestNormal.y * Vector3.up)).normalized;
                Debug.DrawLine(rampPos + (smallestNormal * .001f), rampPos + (smallestNormal * 0.001f) + (wallForward * .5f), Color.magenta);
                if (Physics.Raycast(rampPos + (smallestNormal * 0.001f), wallForward, 0.5f, groundLayer, QueryTriggerInteraction.Ignore))
                {
                    // Forward up and up along the player's forward makes groundOrientation.up
                    // horizontal, so inclineAngle reads 0.
                    groundRotation = Quaternion.LookRotation(transform.up, transform.forward);
                }
            }
            else
            {
                groundRotation = Quaternion.LookRotation(transform.up, transform.forward);
            }
            groundOrientation.transform.rotation = groundRotation;
            // The helper sits 0.06 units off the averaged hit point along the chosen normal.
            groundOrientation.transform.position = rampPos + (smallestNormal * 0.06f);

            // Any incline hit counts as ground unless a jump is still rising, which keeps takeoff
            // from being snapped back.
            if (!isJumping)
            {
                return true;
            }
        }

        return false;
    }

    private void AutoCrouch()
	{
		// Checks where the body will be after this step's velocity, so it crouches before entering
		// a low gap.
		Vector3 predictedPosition = m_Rigidbody.transform.position + (m_Rigidbody.velocity * Time.fixedDeltaTime);
		
		// Cast a ray to determine the top-most position that the body collider has reached. Do not enter if over a water collider.
		if (Physics.SphereCast(bodyCollider.center - (Vector3.up * bodyCollider.height * 0.5f) + predictedPosition, bodyCollider.radius - 0.1f, Vector3.up, out RaycastHit hit, bodyCollider.height + groundSnapping + (originalBodyColliderHeight - bodyCollider.height) + (originalBodyColliderPosition.y - bodyCollider.center.y), groundLayer, QueryTriggerInteraction.Ignore))
        {
			// Over water the crouch state is left as it is.
			if (PlayerInWater)
			{
				return;
			}

			isCrouching = true;
			// Gap between the ceiling hit and the current collider top plus groundSnapping.
			// Positive means spare room, negative means the top must drop.
			float distance = hit.point.y - (((bodyCollider.center - (Vector3.up * bodyCollider.height * 0.5f)) + predictedPosition).y + (bodyCollider.height + groundSnapping));

			//Reset the offset
			Vector3 offsetAmount = Vector3.zero;

			// With spare room, height is restored first, then the centre, each limited to what was
			// removed.
			if (distance > 0)
			{
				// Reverse the changes made to scale the player and move it down back to the original position when there is ceiling above the player
				float totalHeightChange = originalBodyColliderHeight - bodyCollider.height;
				if (bodyCollider.height < originalBodyColliderHeight)
				{
					// E.g. 0.3 of room with 0.2 of height removed: height +0.2, centre +0.1,
					// leaving 0.1 for the centre step.
					float heightAmount = Mathf.Clamp(distance, 0, totalHeightChange);
					bodyCollider.height += heightAmount;
					bodyCollider.center += Vector3.up *  heightAmount * 0.5f;
					offsetAmount += heightAmount * Vector3.up;
					distance -= heightAmount;
				}
				if (bodyCollider.center.y < originalBodyColliderPosition.y && distance > 0)
				{
					float totalCenterChange = (originalBodyColliderPosition.y - bodyCollider.center.y);
					Vector3 centerAmount = Mathf.Clamp(distance, 0, totalCenterChange) * Vector3.up;
					bodyCollider.center += centerAmount;
					offsetAmount += centerAmount;
				}
			}
			else if (distance < 0)
			{
				// Half the current height. A centre at this value puts the collider's bottom at
				// the pivot.
				float currentCenter = (bodyCollider.height * 0.5f);
                // The smallest allowed height: the capsule's two end caps plus the crouch offset,
                // e.g. radius 0.3 gives 0.6.
                float minPossibleHeightOffset = (bodyCollider.radius * 2) + Mathf.Clamp(minCrouchHeightOffset, 0, minCrouchHeightOffset);
				float distanceToLowestCenter = bodyCollider.center.y - currentCenter;
				float maxScaleHeightDiff = originalBodyColliderHeight - minPossibleHeightOffset;

				// If lowering the centre plus shrinking cannot cover the drop, this step changes
				// nothing.
				if (Mathf.Abs(distance) <= distanceToLowestCenter + maxScaleHeightDiff)
				{
					if (bodyCollider.center.y > currentCenter)
					{
						// First lowers the centre down to half height. This part keeps the height
						// and moves the whole collider down.
						Vector3 centerAmount = Mathf.Clamp(distance, -distanceToLowestCenter, 0) * Vector3.up;
						bodyCollider.center += centerAmount;
						offsetAmount += centerAmount;
						distance -= centerAmount.y;
					}
					// Then shrinks the height and lowers the centre by half that amount, so the
					// bottom stays put. E.g. height 1.8 and centre 0.9 with a -0.3 gap become 1.5
					// and 0.75.
					if (bodyCollider.height > minPossibleHeightOffset &&  distance < 0)
					{
						float distanceToMinHeight = bodyCollider.height - minPossibleHeightOffset;
						float heightAmount = Mathf.Clamp(distance, -distanceToMinHeight, 0);
						bodyCollider.height += heightAmount;
						bodyCollider.center += Vector3.up * heightAmount * 0.5f;
						offsetAmount += heightAmount * Vector3.up;
						distance -= heightAmount;
					}
					if (distance < 0)
					{
						// Any gap left means the body cannot fit. Horizontal motion is stopped
						// while it points within the dot-0.1 cone of the direction first blocked,
						// and moving back out is allowed.
						Vector3 currentHorizontalVelocity = new Vector3(m_Rigidbody.velocity.x, 0f, m_Rigidbody.velocity.z).normalized;
						if (crouchLimitVelocity == Vector3.zero)
						{
							crouchLimitVelocity = currentHorizontalVelocity;
						}

						if (FHG_Utils.Dot(currentHorizontalVelocity, crouchLimitVelocity) > 0.1f)
						{
							m_Rigidbody.velocity = new Vector3(0f, m_Rigidbody.velocity.y, 0f);
						}
					}
					else
					{
						// Once the body fits, the blocked direction is forgotten.
						crouchLimitVelocity = Vector3.zero;
					}
				}
			}
			// The camera moves with the collider top, so the view drops and rises with the crouch.
			cameraTarget.localPosition += offsetAmount;
		}
        else
        {
			// Reset position ASAP
			if (cameraTarget.localPosition != originalCameraPosition)
			{
				// With nothing overhead, camera and collider snap back to their original sizes at
				// once.
				cameraTarget.localPosition = originalCameraPosition;
			}
			if (bodyCollider.center != originalBodyColliderPosition)
			{
				bodyCollider.center = originalBodyColliderPosition;
			}
			if (bodyCollider.height != originalBodyColliderHeight)
			{
				bodyCollider.height = originalBodyColliderHeight;
			}
			if (isCrouching)
			{
				isCrouching = false;
			}
		}
	}

	private Vector3 originalCameraPosition;
	private Vector3 originalBodyColliderPosition;
	private float originalBodyColliderHeight;

	/// <summary>
	/// Blocks jumping in CalculateVerticalMovement.
	/// </summary>
	private bool isCrouching = false;
	/// <summary>
	/// Zero means no direction is blocked yet. The first blocked step records one.
	/// </summary>
	private Vector3 crouchLimitVelocity = Vector3.zero;

	public void Respawn()
	{
		// Uses the spawn closest to the player.
		PlayerSpawnInfo spawnInfo = GameState.instance.GetSpawnInfoClosestToPlayer();
		TeleportToSpawnInfo(spawnInfo);
	}

	public void TeleportToSpawnInfo(PlayerSpawnInfo spawnInfo)
    {
		// Freezes FixedUpdate movement until ground is found under the new spot.
		m_Respawning = true;
		CameraOverlayFadeIn.instance.FadeOutInWithCallback(() =>
		{
			// Inside the fade callback the transform and the body's transform are both moved, and
			// all velocity is cleared.
			transform.position = spawnInfo.pos;
			camController.SlamToEulerRotation(spawnInfo.rot.eulerAngles);
			m_Rigidbody.transform.position = spawnInfo.pos;
			m_Rigidbody.velocity = Vector3.zero;
            m_Rigidbody.angularVelocity = Vector3.zero;

			// Reset so the hover pack does not measure from the old position.
			fallHeight = transform.position.y;

			camController.SlamToEulerRotation();
			camController.ForceUpdate();

			InputHandler.instance.sprintInputBlocked = false;

			// On respawn, refresh voxels around player
			StartCoroutine(FlowManager.instance.EmergencyRefreshVoxels());
		});
	}

	private void CalculateBiomeFX()
    {
	}
	public void TeleportTo(Vector3 position)
    {
		// Moves only the body's transform. Velocity and movement state are kept.
		m_Rigidbody.transform.position = position;
    }

	private void ActivateHoverPack()
    {
		// Targets the height the player left the ground from plus stiltHeight, e.g. takeoff at y
		// 10 with stilts 3 gives 13.
		this.heightWithStilts = fallHeight + Player.instance.equipment.hoverPack.stiltHeight;
		Player.instance.equipment.hoverPack.ActivateStilts();
		m_VerticalSpeed = 0;
		JumpTakeOffSfx();
	}

    private void DeactivateHoverPack()
    {
        Player.instance.equipment.hoverPack.DeactivateStilts();
		JumpLandSfx();
	}

    /// <summary>
    /// Returns true only while the pack is on and ground lies within stiltHeight +
    /// stiltThresholdFar below. With no ground in range, the pack stays on and gravity applies this
    /// step.
    /// </summary>
    private bool UpdateHoverPackStatus()
    {
        if (hoverPackActive)
        {
            // Locked controls or a lost permission turn the pack off.
            if (GameState.instance.lockControls)
            {
                DeactivateHoverPack();
				return false;
			}
            var stilts = Player.instance.equipment.hoverPack;
            if (!GameState.instance.CanUseHoverPack())
            {
                DeactivateHoverPack();
                return false;
			}
			if (Physics.Raycast(transform.position, Vector3.down, out RaycastHit groundLevel, stilts.stiltHeight + stilts.stiltThresholdFar, groundLayer))
			{
                // Ground closer than stiltThresholdClose turns the pack off.
                if (transform.position.y - groundLevel.point.y < stilts.stiltThresholdClose)
                {
                    Debug.LogFormat("Ground within {0} of player, disengaging hover pack", stilts.stiltThresholdClose);
                    DeactivateHoverPack();
                    return false;
                }

                // Falling to stilt height above the ground snaps the player to that height and
                // stops the fall. isJumping keeps IsGrounded false while hovering.
                if (m_VerticalSpeed <= -0.0001f && transform.position.y <= groundLevel.point.y + stilts.stiltHeight)
                {
                    // we fell to the stilts height. stay there.
                    m_VerticalSpeed = 0f;
                    fallHeight = groundLevel.point.y;
                    isJumping = true;
                    heightWithStilts = fallHeight + stilts.stiltHeight;
                    var pos = transform.position;
                    pos.y = heightWithStilts;
                    transform.position = pos;
                }
                return true;
			}
			else
			{
				return false;
			}
		}
		else
        {
			return false;
        }
	}

	/// <summary>
	/// Starts at the enum default, FIRST_PERSON.
	/// </summary>
	private ControlState curControls;
	/// <summary>
	/// Starts at 0, so the first nonzero slot count triggers the slot check.
	/// </summary>
	private int _prevNonEncumberedSlots = 0;
	private int numEncumberedSlots = 0;
	private int maxNumEncumberedSlots = 0;

	/// <summary>
	/// Chooses the kinetic slipping angle while set.
	/// </summary>
	bool wasSlipping = false;
	/// <summary>
	/// Set while rising. While it is true, IsGrounded reports false and default step sounds are
	/// muted.
	/// </summary>
	bool isJumping = false;
	/// <summary>
	/// Latched in LateUpdate and cleared at the end of FixedUpdate.
	/// </summary>
	bool jumpDownThisFixedFrame = false;
	float heightWithStilts = 0;
	bool jumpLongHeldThisFrame = false;
	bool playerReachedCable = false;
	/// <summary>
	/// Blocks grabbing a cable until jump is released or no cable is nearby.
	/// </summary>
	bool preventEngageZipGrinder = false;
	private bool ridingBelt = false;
	/// <summary>
	/// Updated while grounded, on leaving the ground and on respawn.
	/// </summary>
	private float fallHeight;

	private void ActivateRailRunner()
    {
		// Collisions are turned off while the rail moves the body directly. playerReachedCable
		// starts the approach to the cable.
		m_VerticalSpeed = 0f;
		m_Rigidbody.velocity = Vector3.zero;
		m_Rigidbody.detectCollisions = false;
		playerReachedCable = false;
    }
	private void DeactivateRailRunner()
    {
		// Ends the rail state and returns the player to first person.
		GameState.instance.zipGrinderState.Disconnect();
		curControls = ControlState.FIRST_PERSON;
		// With no ground anywhere below, the player is lifted by legHeight.
		if (!Physics.Raycast(transform.position, Vector3.down, out var _, Mathf.Infinity, groundLayer, QueryTriggerInteraction.Ignore))
		{
			transform.position += Vector3.up * (transform.localScale.y * legHeight);
		}
		m_Rigidbody.velocity = Vector3.zero;
		m_Rigidbody.detectCollisions = true;
    }
	private void UpdateRailRunner(float dt)
    {
		if (curControls == ControlState.RAIL_RUNNER)
        {
			ref var rrState = ref GameState.instance.zipGrinderState;
			RailRunner railRunner = Player.instance.equipment.railRunner;
			// Computes this frame's position on the cable with the offset applied.
			railRunner.MoveAlongRailRun(ref rrState, dt, out var resultPos, out var resultRot, playerCableOffset);
			rrState.rideTime += dt;

			if (!playerReachedCable)
			{
				// Until the player reaches the cable, they move toward it with a distance that
				// grows quickly with ride time, e.g. attachVelocity 10 at 0.2 s gives (10 + (1 +
				// 1)²) * dt = 14 * dt.
				float distTraversed = (railRunner.attachVelocity + Mathf.Pow((rrState.rideTime * 5f) + 1f, 2f)) * dt;
				var posToReach = resultPos;
				resultPos = Vector3.MoveTowards(m_Rigidbody.transform.position, posToReach, distTraversed);
				if (resultPos == posToReach)
				{
					playerReachedCable = true;
				}
			}
			var delta = resultPos - m_Rigidbody.transform.position;
			// A sphere sweep over the move on the Default layer. Any hit disconnects, and the move
			// is not applied.
			if (Physics.SphereCast(m_Rigidbody.transform.position, legRadius, delta.normalized, out var raycastHit, delta.magnitude, LayerMask.GetMask("Default"), QueryTriggerInteraction.Ignore))
			{
				rrState.Disconnect();
			}
			else
			{
				m_Rigidbody.transform.position = resultPos;
			}

			// A lost connection, from a hit or from MoveAlongRailRun, returns the player to first
			// person and allows re-grabbing.
			if (!rrState.isConnected)
			{
				DeactivateRailRunner();
                preventEngageZipGrinder = false;
			}
        }
    }

	public void ToggleVehicle()
    {
		// Switches only between the vehicle and first person. LateUpdate detaches the rail
		// beforehand.
		if (curControls == ControlState.VEHICLE)
		{
			curControls = ControlState.FIRST_PERSON;
		}
		else
		{
			curControls = ControlState.VEHICLE;
		}
		// Exactly one collider is enabled, matching playerCollider.
		bodyCollider.enabled = curControls != ControlState.VEHICLE;
		pvCollider.enabled = curControls == ControlState.VEHICLE;

		if (curControls == ControlState.VEHICLE)
        {
			UIManager.instance.hud.OnEnterVehicle();
		}
		else
        {
			UIManager.instance.hud.OnExitVehicle();
		}
	}

	private enum ControlState
	{
		FIRST_PERSON,
		STILTS,
		VEHICLE,
		RAIL_RUNNER
	}
	#endregion
}
