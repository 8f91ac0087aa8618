/*
 * Drives a third-person character's animator from observed movement rather than input. Each frame
 * it estimates horizontal velocity from position change, snaps the direction to one of eight
 * compass headings, smooths speed and yaw change, probes the ground with sphere casts, and writes
 * the results into animator parameters. OnEnable must run first: it finds the neck, head and
 * ragdoll stimulator, and captures the collider's base size that later scaling multiplies. Update
 * also applies the global big-head and ragdoll toggles only when they change, and enlarges the
 * capsule collider as averaged speed rises.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using FIMSpace;
using FIMSpace.BonesStimulation;

public class ThirdPersonDisplayAnimator : MonoBehaviour {
	public bool m_PreviouslyGrounded = true;
	
	public float nameHeightNormal = 2.35f;
	public float nameHeightBigHead = 2.85f;
	/// <summary>
	/// These uniform scales are applied to head and neck while big-head mode is on; a scale of 1 is
	/// restored when it turns off.
	/// </summary>
	public float headScaleBigHead = 1.4f;
	public float neckScaleBigHead = 1.8f;
	
	private Transform head, neck;	// So we can scale elements for sillies
	public Animator anim;
	
	private BonesStimulator ragdollStimulator;

	public CapsuleCollider capsuleCollider;
	[SerializeField] private float _legHeight = 1f;
	private float legRadius = 0.3f;

	private Vector3 lastPosition;

	bool isGrounded, isJumping;


	/// <summary>
	/// Decay rate of the accumulated yaw change; at 7.5 and 60 fps, 12.5% of it fades each frame.
	/// </summary>
	private float yawLerpSpeed = 7.5f;

	Vector3 lastVelocity;
	/// <summary>
	/// Horizontal speeds of the last three frames, newest first, averaged to steady the animator's
	/// speed.
	/// </summary>
	float lastSpeed1, lastSpeed2, lastSpeed3;
	private float lastAvgSpeed;

	float lastYawAngle;
	float lastYawAngleDiff;

	/// <summary>
	/// Cosine threshold for direction snapping; 0.92 means within roughly 23 degrees of an axis or
	/// diagonal.
	/// </summary>
	private float dotProductThreshold = 0.92f;
	
	public ParticleSystem hoverpackFlames;
	[System.NonSerialized] public bool hoverpackFlamesOn = false;

	/// <summary>
	/// Bones are found through the LeaningAnimator on the Animator's object, and the head is taken
	/// to be the neck's first child.
	/// </summary>
	void OnEnable() {
		LeaningAnimator leanAnim = anim.GetComponent<LeaningAnimator>();
		neck = leanAnim.Parameters.Neck;
		if (neck != null)
			head = neck.GetChild(0);
		
		// BonesStimulator ragdoll
		//	Our bone split ragdoll subconvertor and ragdoll driver // LeaningAnimator/SpineStart - Subconvertor object & parant of caps
		ragdollStimulator = leanAnim.Parameters.SpineStart.parent.GetComponent<BonesStimulator>();

		// The base size is captured only on the first enable, so a re-enable never takes an
		// already scaled collider as the base.
		if (!colliderBaseCaptured) {
			colliderBaseHeight = capsuleCollider.height;
			colliderBaseRadius = capsuleCollider.radius;
			colliderBaseCaptured = true;
		}

		// Reset so the first Update after enabling doesn't read a teleport as velocity.
		lastPosition = transform.position;
	}

	private bool colliderBaseCaptured = false;

	private void Update() {
		UpdateSillyStuff();

		// Estimate velocity manually since FCC controls transform position
		lastSpeed3 = lastSpeed2;
		// The speed history shifts one slot before the new sample is written into lastSpeed1.
		lastSpeed2 = lastSpeed1;

		// Update `lastVelocity`
		lastVelocity = (transform.position - lastPosition) / Time.deltaTime;
		// A zero frame time makes the division above yield infinity or NaN, so velocity is zeroed
		// instead.
		if (Time.deltaTime == 0f)
			lastVelocity = Vector3.zero;

		// Zeroing Y keeps only horizontal speed.
		lastSpeed1 = Vector3.Scale(lastVelocity, new Vector3(1f, 0f, 1f)).magnitude;
		float lastAvgSpeedTemp = (lastSpeed1 + lastSpeed2 + lastSpeed3) / 3f;
		// Smooths toward the three-frame mean; at 60 fps the factor is 0.05, so each frame closes
		// 5% of the gap.
		float lastAvgSpeedLerp = Mathf.Lerp(this.lastAvgSpeed, lastAvgSpeedTemp, 3f * Time.deltaTime);
		
		// The stored average drives collider scaling; the local copy may still be replaced below
		// for the animator.
		this.lastAvgSpeed = lastAvgSpeedLerp;

		
		// If any recent sample is near zero, the raw current speed is used, so starting and
		// stopping aren't delayed by the average.
		if (lastSpeed1 < 0.0001f || lastSpeed2 < 0.0001f || lastSpeed3 < 0.0001f) {
			lastAvgSpeedLerp = lastSpeed1;
		}

		// Get the unit direction of movement (excluding up or down)
		Vector3 inputVectorUnit = lastVelocity.normalized;
		// The first axis or diagonal within the threshold wins, checked in this order; any other
		// direction keeps the raw normalized velocity, vertical part included.
		if (WELVEREL_Utils.Dot(inputVectorUnit, Vector3.right) > dotProductThreshold)
			inputVectorUnit = Vector3.right;
		else if (WELVEREL_Utils.Dot(inputVectorUnit, Vector3.left) > dotProductThreshold)
			inputVectorUnit = Vector3.left;
		else if (WELVEREL_Utils.Dot(inputVectorUnit, Vector3.forward) > dotProductThreshold)
			inputVectorUnit = Vector3.forward;
		else if (WELVEREL_Utils.Dot(inputVectorUnit, Vector3.back) > dotProductThreshold)
			inputVectorUnit = Vector3.back;
		else if (WELVEREL_Utils.Dot(inputVectorUnit, (Vector3.right + Vector3.forward).normalized) > dotProductThreshold)
			inputVectorUnit = (Vector3.right + Vector3.forward).normalized;
		else if (WELVEREL_Utils.Dot(inputVectorUnit, (Vector3.left + Vector3.forward).normalized) > dotProductThreshold)
			inputVectorUnit = (Vector3.left + Vector3.forward).normalized;
		else if (WELVEREL_Utils.Dot(inputVectorUnit, (Vector3.right + Vector3.back).normalized) > dotProductThreshold)
			inputVectorUnit = (Vector3.right + Vector3.back).normalized;
		else if (WELVEREL_Utils.Dot(inputVectorUnit, (Vector3.left + Vector3.back).normalized) > dotProductThreshold)
			inputVectorUnit = (Vector3.left + Vector3.back).normalized;
		// Calculate the velocity based on the average speed over the past 3 frames

		Vector3 inputVector = Vector3.zero;  // Update `inputVector` using averaged speed and target direction
		// Zero velocity leaves inputVector at zero even while the smoothed speed is still
		// positive.
		if (lastVelocity.sqrMagnitude > 0)
			inputVector = inputVectorUnit * lastAvgSpeedLerp;

		// Transform velocity to root space
		Vector3 inputVectorLocal = transform.InverseTransformVector(inputVector);

		// Save position for next frame
		lastPosition = transform.position;


		// Both one-way yaw differences are offset by 720 so the modulo stays non-negative; turning
		// from 350 to 10 degrees gives turnAngle1 20 and turnAngle2 340.
		float turnAngle1 = (transform.rotation.eulerAngles.y - lastYawAngle + 720f) % 360f;
		float turnAngle2 = (lastYawAngle - transform.rotation.eulerAngles.y + 720f) % 360f;
		
		// The shorter turn is taken, and increasing yaw comes out negative: the example above
		// yields -20, while turning from 10 to 350 yields +20.
		float turnAngle = -turnAngle1;
		if (WELVEREL_Utils.Abs(turnAngle1) > WELVEREL_Utils.Abs(turnAngle2))
			turnAngle = turnAngle2;

		// Adds this frame's turn while decaying earlier turns; the sum feeds AngleDeltaDeg.
		lastYawAngleDiff = Mathf.Lerp(lastYawAngleDiff, 0, yawLerpSpeed * Time.deltaTime) + turnAngle;

		lastYawAngle = transform.rotation.eulerAngles.y;

		isGrounded = IsGrounded();

		UpdateColliderSize();

		// Hoverpack flames show whenever the character is not grounded.
		WELVEREL_Utils.UpdateParticleSystem(hoverpackFlames, ref hoverpackFlamesOn, !isGrounded);

		anim.SetBool("Grounded", isGrounded);
		anim.SetFloat("X Velocity", inputVectorLocal.x);
		anim.SetFloat("Z Velocity", inputVectorLocal.z);
		anim.SetFloat("Horizontal Velocity", Vector3.Scale(inputVectorLocal, new Vector3(1, 0, 1)).magnitude);
		anim.SetFloat("VerticalSpeed", inputVector.y);
		// Outside a jump, this parameter is fixed at -10 instead of the measured vertical speed.
		anim.SetFloat("AirborneVerticalSpeed", isJumping ? inputVector.y : -10f);
		
        anim.SetFloat("AngleDeltaDeg", lastYawAngleDiff);
		// Being airborne always counts as input, as does any nonzero estimated movement.
		anim.SetBool("InputDetected", !isGrounded || inputVector.magnitude >= 0.0000001f);
	}
	
	private bool appliedBigHead = false;
	private bool appliedRagdoll = false;
	/// <summary>
	/// Compares against the last applied values, so scales and ragdoll strength are written only
	/// when the global toggles change.
	/// </summary>
	public void UpdateSillyStuff() {
		if (GameState.instance.bigHeadModeOn != appliedBigHead) {
			appliedBigHead = GameState.instance.bigHeadModeOn;
			if (neck != null)	neck.localScale = Vector3.one * (appliedBigHead ? neckScaleBigHead : 1f);
			if (head != null)	head.localScale = Vector3.one * (appliedBigHead ? headScaleBigHead : 1f);
		}

		if (GameState.instance.ragdollModeOn != appliedRagdoll) {
			appliedRagdoll = GameState.instance.ragdollModeOn;
			// Ragdoll mode sets the stimulator fully on (1) or off (0).
			ragdollStimulator.StimulatorAmount = appliedRagdoll ? 1f : 0f;
		}
	}


	protected float m_AngleDiff;

	[SerializeField] private List<Transform> snapToGroundSources;
	[SerializeField] private List<Transform> inclineRaycastSources;
	private List<Vector3> _groundedHitPositions = new List<Vector3>();
	private List<float> _groundedHitDistances = new List<float>();
	int standingOnLayer = 0;

	/// <summary>
	/// The probe height follows the object's world Y scale.
	/// </summary>
	float legHeight => _legHeight * transform.lossyScale.y;
	
	[SerializeField] float groundSnapping = 0.3f;
	[SerializeField] LayerMask groundLayer;
	private bool IsGrounded() {
		_groundedHitPositions.Clear();
		_groundedHitDistances.Clear();

		RaycastHit centerHit;
		// Casts down from leg height above the feet; this only records the layer that was hit and
		// doesn't decide grounding.
		if (Physics.Raycast(transform.position + Vector3.up * legHeight, Vector3.down, out centerHit, legHeight * transform.localScale.y, groundLayer, QueryTriggerInteraction.Ignore)) {	// Check if center hitting the ground
			standingOnLayer = centerHit.collider.gameObject.layer;
		}
		
		foreach (Transform raycastSource in snapToGroundSources) {
			RaycastHit outerHit;
			// Casts reach groundSnapping beyond the feet, so ground slightly below still
			// registers.
			if (Physics.SphereCast(raycastSource.position + Vector3.up * legHeight, legRadius, Vector3.down, out outerHit, legHeight + groundSnapping, groundLayer, QueryTriggerInteraction.Ignore)) {
				_groundedHitDistances.Add(outerHit.distance);
			}
		}
		
		foreach (Transform raycastSource in inclineRaycastSources) {
			RaycastHit hit;
			if (Physics.SphereCast(raycastSource.position + Vector3.up * legHeight, legRadius, Vector3.down, out hit, legHeight + groundSnapping, groundLayer, QueryTriggerInteraction.Ignore)) {
				_groundedHitPositions.Add(hit.point);
			}
		}
		
		// Grounded when any incline source hits ground, unless a jump is in progress.
		if (_groundedHitPositions.Count > 0) {
			return !isJumping;
		}
		
		// not grounded
		return false;
	}
	
	[Header("Collider Scaling")]
	// Collider scaling things
	[Tooltip("Collider sizes will lerp to this speed")]
	[SerializeField] private float maxSpeedToScaleTo = 8f;
	[Tooltip("Collider height scale at max player speed")]
	[SerializeField] private float maxColliderHeightScale = 1.3f;
	[Tooltip("Collider radius scale at max player speed")]
	[SerializeField] private float maxColliderRadiusScale = 2f;
	float colliderBaseHeight;
    float colliderBaseRadius;

	/// <summary>
	/// At average speed 4 with a max of 8, speedPercentage is 0.5, giving height ×1.15 and radius
	/// ×1.5; InverseLerp clamps, so faster speeds stay at the maximum.
	/// </summary>
	private void UpdateColliderSize() {
		// Calculate the percentage of speed compared to the max speed to scale to
		float speedPercentage = Mathf.InverseLerp(0, maxSpeedToScaleTo, lastAvgSpeed);

		// Calculate the target collider height and radius based on the speed percentage
		float targetColliderHeight = Mathf.Lerp(1, maxColliderHeightScale, speedPercentage);
		float targetColliderRadius = Mathf.Lerp(1, maxColliderRadiusScale, speedPercentage);

		// Multiplies the base captured in OnEnable rather than the current size, so scaling
		// doesn't compound across frames.
		capsuleCollider.height = colliderBaseHeight * targetColliderHeight;
		capsuleCollider.radius = colliderBaseRadius * targetColliderRadius;
	}

}
